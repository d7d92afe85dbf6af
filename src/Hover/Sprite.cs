/*
 * Base drawable: a position with a draw offset, plus a source rectangle on a texture that defaults
 * to Engine.Spritesheet, and tint, rotation, origin and flip. Update does nothing unless
 * overridden.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hover
{
    class Sprite
    {
        public Vector2 Position;
        public Vector2 DrawOffset;
        public Texture2D Tex;
        public Rectangle SourceRec;
        public Color Color = Color.White;
        public SpriteEffects Effects;
        public Vector2 Origin;
        public float Rotation;

        public Sprite()
        {
            Tex = Engine.Spritesheet;
        }

        public virtual void Update()
        {

        }

        public virtual void Draw(SpriteBatch sb)
        {
            // DrawOffset moves only the image, not Position, which movement and bounds use.
            Vector2 pos = Position + DrawOffset;
            sb.Draw(
                Tex,
                pos,
                SourceRec,
                Color,
                Rotation,
                Origin,
                1f,
                Effects,
                1f);
        }
    }
}
