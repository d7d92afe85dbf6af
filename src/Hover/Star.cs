/*
 * A background star drifts left at up to 0.05 per frame. About one frame in a hundred it flashes
 * to 255, then dims by 10 per frame back to its base. Once past the left edge it respawns at the
 * right.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hover
{
    class Star
    {
        Vector2 pos;
        byte strength, strBase;
        float xvel;

        public Star()
        {
            Spawn();
            // Spawn puts every star at the right edge; the constructor then scatters X across the
            // screen.
            this.pos.X = Engine.Rnd.Next(Engine.GameRes.X);
        }

        public void Spawn()
        {
            this.xvel = (float)Engine.Rnd.NextDouble() * 0.05f;
            // Faster stars are brighter: base brightness is 150 to about 259, held at 255 so the
            // byte does not wrap.
            this.strBase = (byte)MathHelper.Min(255, Engine.Rnd.Next(100) + 150 + xvel * 200);
            this.strength = strBase;
            // With GameRes.Y 240, Y spans -510 to 209.
            this.pos = new Vector2(Engine.GameRes.X, Engine.Rnd.Next(Engine.GameRes.Y * 3) - Engine.GameRes.Y * 2 - 30);
        }

        public void Update()
        {
            if (Engine.Rnd.NextDouble() > 0.99f) this.strength = 255;
            if (this.strength > strBase) this.strength = (byte)MathHelper.Max(strBase, this.strength - 10);
            pos.X -= xvel;
            if (pos.X < 0) Spawn();
        }

        public void Draw(SpriteBatch sb)
        {
            sb.Draw(Engine.Pixel, pos, new Color(strength, strength, strength));
        }
    }
}
