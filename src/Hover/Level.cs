/*
 * Builds and runs the world the player falls through. One seed drives both a Random and a Perlin
 * generator. The constructor registers the instance as Level.S and lays two fixed opening rows.
 * Each Update advances rows and stars, appends random rows below the camera view, and trims old
 * rows. Draw paints stars, then the tiled background, then the rows.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hover
{
    class Level
    {
        public static Level S;
        public Random Rnd;
        public Perlin Perlin;

        private List<Star> stars = new List<Star>();
        private float surfaceHeight = 172;
        private Rectangle[] bgRecs = { new Rectangle(192,128,64,64), new Rectangle(128,128,64,64), new Rectangle(64,128,64,64), new Rectangle(0,128,64,64)};
        public List<Row> Rows = new List<Row>();

        public const int startingRow = 4;
        public const int startingRowTraps = 9;

        public int artifactsSpawned = 0;

        public float ScoreStart;

        public Level(int seed)
        {
            S = this;
            Rnd = new Random(seed);
            this.Perlin = new Perlin(seed);
            Row.CurrentRowNum = startingRow;

            Row startrow = new Row(this);
            for (int i = 0; i < startrow.Blocks.Length; i++) startrow.Greens[i] = true;
            startrow.Initialize();

            startrow = new Row(this);
            // The second row is solid except column 5, whose green flag is set instead.
            for (int i = 0; i < startrow.Blocks.Length; i++) if (i != 5) new Block(startrow, BlockType.Block, i);
            startrow.Greens[5] = true;
            startrow.Initialize();

            ScoreStart = Rows[1].PosY;
            //new Star Field

            for(int x = 0; x < 400; x++) stars.Add(new Star());

            if (Engine.TEST)
            {
                Rows[0].Blocks[1] = new Block(Rows[0], BlockType.Artifact1, 1);
                Rows[0].Blocks[3] = new Block(Rows[0], BlockType.Fuel, 3);
                Rows[0].Blocks[9] = new Block(Rows[0], BlockType.Stalagtite, 9);
           }
        }

        public void Update()
        {
            foreach (Row r in Rows) r.Update();
            foreach (Star s in stars) s.Update();

            // This method never changes Row.CurrentRowNum, so the loop relies on row creation
            // advancing it. With CamPos.Y 0 and GameRes.Y 240 the bound is 360 / 32 = 11.25, so
            // rows are made while the counter is 11 or less.
            while(Row.CurrentRowNum < (Engine.CamPos.Y + Engine.GameRes.Y + 120)/32f)
            {
                Row r = new Row(this);
                r.RandomBlocks();
                r.Initialize();
            }

            // At most one row is dropped per Update, the oldest at index 0.
            if (Rows.Count > 40) Rows.RemoveAt(0);

            Ward.Watch("Row.CurrentRownum", Row.CurrentRowNum);
            Ward.Watch("Rows.Count", Rows.Count);
        }

        public void Draw(SpriteBatch sb)
        {
            foreach (Star s in stars) s.Draw(sb);

            // Snaps to the 64-pixel tile grid: CamPos.Y 150 gives 150 - 22 = 128; y starting at -2
            // adds tiles above that line.
            float firstPosY = Engine.CamPos.Y - (Engine.CamPos.Y % 64);
            for (int x = 0; x < Engine.GameRes.X/64; x++)
            {
                for (int y = -2; y < Engine.GameRes.Y/64 + 1; y++)
                {

                    Vector2 pos = new Vector2(64 * x, firstPosY + 64 * y);
                    if (pos.Y > surfaceHeight)
                    {
                        // Gives a fixed, irregular tile per spot: at (64,192), 256 × 1.55342 =
                        // 397.68, mod 4 = 1.68, truncated to 1.
                        int index = Math.Abs((int)((pos.X+pos.Y)*1.553420f % bgRecs.Length));
                        sb.Draw(Engine.Spritesheet, pos, bgRecs[index], Color.White);
                    }
                }
            }
            foreach (Row r in Rows) r.Draw(sb);
        }

        public void Collide(Player player, ref Vector2 Velocity)
        {
            // Every row gets the same velocity by reference, in list order, so later rows see
            // earlier rows' changes.
            foreach(Row r in Rows) r.Collide(player, ref Velocity);
        }

        /// <summary>
        /// 0.1 at height 0, falling 0.001 per unit to a floor of -0.3 from height 400.
        /// </summary>
        public float PerlinCutoff(int height)
        {
            return .1f - Math.Min(.4f, height * .001f);
        }

        /// <summary>
        /// 0.3 at height 0, reaching its floor of 0.1 at height 200.
        /// </summary>
        public float SpikeFloorChance(int height)
        {
            return Math.Max(.1f, .3f - height * .001f);
        }

        /// <summary>
        /// Rises from 0.97 to its cap of 0.99 at height 20.
        /// </summary>
        public float BombChance(int height)
        {
            return .97f + Math.Min(.02f, height * .001f);
        }
        /// <summary>
        /// Unbounded: 0.4 at height 0, zero at 800, negative beyond.
        /// </summary>
        public float SpikeCeelingChance(int height)
        {
            return .4f - height * .0005f;
        }
        /// <summary>
        /// 0.3 at height 0, zero at 600, negative beyond.
        /// </summary>
        public float StalagniteChance(int height)
        {
            return .3f - height * .0005f;
        }
        public float SpawnFuel(int height)
        {
            return 0.98f;
        }
    }
}
