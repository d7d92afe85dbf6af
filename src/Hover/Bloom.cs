using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hover
{
    /// <summary>
    /// Draws sceneRenderTarget to the window, scaled up with point sampling, and adds a glow over
    /// it: the parts of the scene brighter than the threshold are taken at half size, blurred
    /// across and then down, and added on top. Effect files can't be built on every machine, so
    /// each pass is a SpriteBatch draw into a render target with a blend state.
    /// </summary>
    class BloomComponent : DrawableGameComponent
    {
        public RenderTarget2D sceneRenderTarget;
        public BloomSettings Settings;

        const int blurRadius = 7;
        static readonly BlendState reverseSubtract = new BlendState
        {
            ColorBlendFunction = BlendFunction.ReverseSubtract,
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.Zero,
            AlphaDestinationBlend = Blend.One
        };

        SpriteBatch sb;
        Texture2D pixel;
        RenderTarget2D bright, blurred;

        public BloomComponent(Game game)
            : base(game) { }

        protected override void LoadContent()
        {
            sb = new SpriteBatch(GraphicsDevice);
            pixel = new Texture2D(GraphicsDevice, 1, 1);
            pixel.SetData(new[] { Color.White });
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            int w = sceneRenderTarget.Width / 2, h = sceneRenderTarget.Height / 2;
            if (bright == null)
            {
                bright = new RenderTarget2D(GraphicsDevice, w, h);
                blurred = new RenderTarget2D(GraphicsDevice, w, h);
            }
            Rectangle half = new Rectangle(0, 0, w, h);

            // The scene at half size, less the threshold on every channel.
            GraphicsDevice.SetRenderTarget(bright);
            GraphicsDevice.Clear(Color.Black);
            sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null);
            sb.Draw(sceneRenderTarget, half, Color.White);
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, reverseSubtract);
            sb.Draw(pixel, half, new Color(new Vector3(Settings.BloomThreshold)));
            sb.End();

            blur(bright, blurred, Vector2.UnitX);
            blur(blurred, bright, Vector2.UnitY);

            // Scaled by 1 / (1 - threshold), so the brightest parts reach full strength again.
            float bloomScale = Settings.BloomIntensity / Math.Max(0.01f, 1 - Settings.BloomThreshold);
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);
            Rectangle window = new Rectangle(0, 0, GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight);
            sb.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, null, null);
            drawScaled(sceneRenderTarget, window, Settings.BaseIntensity);
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, null);
            drawScaled(bright, window, bloomScale);
            sb.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Adds offset copies of the source, weighted by a Gaussian curve whose width is the blur
        /// amount, one texel apart along the direction.
        /// </summary>
        void blur(RenderTarget2D source, RenderTarget2D target, Vector2 direction)
        {
            float[] weights = new float[blurRadius * 2 + 1];
            float total = 0;
            for (int i = -blurRadius; i <= blurRadius; i++)
                total += weights[i + blurRadius] = (float)Math.Exp(-(i * i) / (2 * Settings.BlurAmount * Settings.BlurAmount));

            GraphicsDevice.SetRenderTarget(target);
            GraphicsDevice.Clear(Color.Black);
            sb.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, null, null);
            for (int i = -blurRadius; i <= blurRadius; i++)
                sb.Draw(source, direction * i, new Color(new Vector3(weights[i + blurRadius] / total)));
            sb.End();
        }

        /// <summary>
        /// A tint can only darken, so an intensity above 1 is drawn as several added copies.
        /// </summary>
        void drawScaled(Texture2D texture, Rectangle destination, float intensity)
        {
            for (; intensity > 0; intensity--)
                sb.Draw(texture, destination, new Color(new Vector3(Math.Min(1, intensity))));
        }
    }

    /// <summary>
    /// How the bloom looks: the brightness above which the scene glows, how far the glow spreads
    /// in texels, and how strongly the glow and the scene are drawn. The saturation values are
    /// kept with the rest; the passes draw colours as they are, which is a saturation of 1.
    /// </summary>
    class BloomSettings
    {
        public string Name;
        public float BloomThreshold;
        public float BlurAmount;
        public float BloomIntensity;
        public float BaseIntensity;
        public float BloomSaturation;
        public float BaseSaturation;

        public BloomSettings(string name, float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }
    }
}
