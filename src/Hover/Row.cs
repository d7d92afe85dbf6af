/*
 * Holds one horizontal strip of the level, 16 cells of 32 px, linked to the rows above and below.
 * The constructor appends the row to level.Rows and links it under the previous last row.
 * RandomBlocks fills solid cells from Perlin noise. Initialize carves an open path joined to the
 * row above, colours the solid blocks, and has the row above place hazards and pickups through
 * InitializePost, which needs its row below. Each frame, Update triggers stalactites over the
 * player and updates the blocks, and Collide resolves the player's move against this row's block
 * rectangles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hover
{
    class Row
    {
        /// <summary>
        /// A counter shared by all rows: each new row takes the next number, and PosY = RowNum ×
        /// 32, so RowNum 5 sits at y = 160.
        /// </summary>
        static public int CurrentRowNum = 0;
        const int RowWidth = 16;
        const int size = 32;
        public int PosY;
        public int RowNum;
        public Level Level;

        public Row Above;
        public Row Below;

        Rectangle block = new Rectangle(160, 0, 32, 32);
        Rectangle spikes = new Rectangle(128, 32, 32, 32);

        public Row(Level level)
        {
            RowNum = ++CurrentRowNum;
            if (level.Rows.Count > 0)
            {
                Above = level.Rows[level.Rows.Count - 1];
                Above.Below = this;
                // Each new row computes the tiles of the row three above it.
                if (Above.Above != null && Above.Above.Above != null)
                    Above.Above.Above.CalcTiles();
            }
            Level = level;
            level.Rows.Add(this);
            PosY = RowNum * size;
        }

        public Block[] Blocks = new Block[RowWidth];
        /// <summary>
        /// Marks open cells joined to the open path in the row above; Initialize spreads the marks
        /// and guarantees at least one per row.
        /// </summary>
        public bool[] Greens = new bool[RowWidth];
        /// <summary>
        /// Blocks displaced from their cell, such as falling stalactites, which this row keeps
        /// updating and drawing until their countdown ends.
        /// </summary>
        public List<Block> ExtraBlocks = new List<Block>();

        /// <summary>
        /// Holds the columns that were green in the row above. The fallback carve picks one of
        /// them, so the row above needs at least one green cell.
        /// </summary>
        List<int> open = new List<int>();
        public void Initialize()
        {
            if (Above != null)
            {
                open.Clear();
                bool hadAny = false;
                for (int i = 0; i < Above.Blocks.Length; i++)
                {
                    if (Above.Greens[i])
                    {
                        open.Add(i);
                        if (Blocks[i] == null)
                        {
                            Greens[i] = true;
                            hadAny = true;
                        }
                    }
                }
                // If every cell under the green path is filled, a random green column from above
                // is cleared. For example, with the row above green only at column 3 and Blocks[3]
                // filled, Blocks[3] becomes null and Greens[3] true.
                if (!hadAny)
                {
                    int i = open[Level.Rnd.Next(open.Count)];
                    Blocks[i] = null;
                    Greens[i] = true;
                }

                // Two sweeps, left to right then right to left, spread green sideways, so every
                // empty cell in an unbroken run that touches the path is marked.
                for (int gi = 1; gi < Blocks.Length; gi++)
                {
                    if (Greens[gi - 1] && Blocks[gi] == null)
                        Greens[gi] = true;
                }
                for (int gi = Blocks.Length - 2; gi >= 0; gi--)
                {
                    if (Greens[gi + 1] && Blocks[gi] == null)
                        Greens[gi] = true;
                }

                // The row above places its hazards and pickups only now, because InitializePost
                // reads Below's cells.
                Above.InitializePost();
            }

            for (int i = 0; i < Blocks.Length; i++)
            {
                var block = Blocks[i];
                if (block != null && block.Type == BlockType.Block)
                {
                    // Scaling column and row number keeps nearby blocks close in colour. (n + 1) /
                    // 4 maps a noise value n from -1..1 to 0..0.5, so noise 0.2 gives a channel of
                    // 0.5 + 0.3 = 0.8.
                    float X = i * 0.9129394f * 0.12f;
                    float Y = RowNum * 0.9738395f * 0.12f;
                    float r = Level.S.Perlin.Noise(1394 + X, 3848 + Y);
                    float g = Level.S.Perlin.Noise(-1394 + X, 3848 + Y);
                    float b = Level.S.Perlin.Noise(9394 + X, -3848 + Y);
                    float s = Level.S.Perlin.Noise(-9394 + i * 0.9129394f * 0.2f, -3848 + RowNum * 0.9738395f * 0.2f);
                    r = (r + 1) / 4;
                    g = (g + 1) / 4;
                    b = (b + 1) / 4;
                    s = (s + 1) / 4;

                    float av = s > 0.3f ? 0f : 0;
                    block.Color = new Color(0.5f + r - av, 0.5f + g - av, 0.5f + b - av);
                }
            }
        }

        /// <summary>
        /// Places pickups and hazards in this row; rows numbered below Level.startingRowTraps are
        /// left as they are, and Below must already exist.
        /// </summary>
        public void InitializePost()
        {
            for (int i = 0; i < Blocks.Length; i++)
            {
                if (RowNum < Level.startingRowTraps)
                    continue;

                var block = Blocks[i];
                // An empty cell resting on any block can get the next artifact or, failing that,
                // fuel.
                if (block == null && Below != null)
                {
                    var below = Below.Blocks[i];
                    if (below != null)
                    {
                        // Artifacts spawn in order, each once the row is deeper than its listed
                        // depth; a fuel roll on the same cell is then dropped.
                        if (Level.S.artifactsSpawned < Engine.artifactDepths.Length && 
                            RowNum > Engine.artifactDepths[Level.artifactsSpawned])
                        {
                            Blocks[i] = new Block(this, BlockType.Artifact + Level.artifactsSpawned, i);
                            Level.artifactsSpawned++;
                        }
                        // Fuel spawns when the roll exceeds SpawnFuel(RowNum), so a return value
                        // of 0.9 means a 10% chance.
                        if (Level.Rnd.NextDouble() > Level.SpawnFuel(RowNum) && Blocks[i] == null)
                            Blocks[i] = new Block(this, BlockType.Fuel, i);
                    }
                }
                // block still holds the cell's value from before the pickup step. Empty above with
                // something below gives a bomb pack, else a second roll for floor spikes. A solid
                // Block above with nothing below gives a stalactite, else a second roll for
                // ceiling spikes.
                if (block != null && Above != null)
                {
                    var above = Above.Blocks[i];
                    var below = Below.Blocks[i];
                    if (above == null && below != null)
                    {
                        if (Level.S.Rnd.NextDouble() > Level.BombChance(RowNum))
                            Blocks[i] = new Block(this, BlockType.BombPack, i);
                        else
                            if (Level.S.Rnd.NextDouble() > Level.SpikeFloorChance(RowNum))
                                Blocks[i] = new Block(this, BlockType.SpikesFloor, i);
                    }
                    if (above != null && above.Type == BlockType.Block && below == null)
                    {
                        if (Level.S.Rnd.NextDouble() > Level.SpikeCeelingChance(RowNum))
                            Blocks[i] = new Block(this, BlockType.Stalagtite, i);
                        else
                            if (Level.S.Rnd.NextDouble() > Level.StalagniteChance(RowNum))
                                Blocks[i] = new Block(this, BlockType.SpikesCeeling, i);
                    }
                }
            }
        }
        /// <summary>
        /// Re-tiles every solid Block in the row; does nothing until a row below exists, because
        /// SetTileID reads Parent.Below.
        /// </summary>
        public void CalcTiles()
        {
            if (Below == null)
                return;
            for (int i = 0; i < Blocks.Length; i++)
            {
                var block = Blocks[i];
                if (block != null && block.Type == BlockType.Block)
                    block.SourceRec = block.SetTileID(size);
            }
        }

        public void Update()
        {
            // When the player is up to 250 px below this row, the stalactite in the player's
            // column drops. With X = 100 the column is (100 + 5) / 32 = 3, clamped to 0..15.
            if (Player.S.Position.Y > PosY && 
                Player.S.Position.Y - 250 < PosY)
            {
                int col = MathHelper.Clamp((int)((Player.S.Position.X + 5) / 32), 0, Blocks.Length - 1);
                var block = Blocks[col];
                if (block != null && block.Type == BlockType.Stalagtite && !block.Falling)
                    block.FallStalagtite();
            }

            // Block.Update may replace or clear cells in Blocks during this loop; assigning array
            // slots doesn't break a foreach over an array.
            foreach (var item in Blocks)
            {
                if (item != null)
                    item.Update();
            }
            // A displaced block is dropped from the list once its death countdown reaches zero.
            for (int i = 0; i < ExtraBlocks.Count; i++)
            {
                ExtraBlocks[i].Update();
                if (ExtraBlocks[i].Dead == 0)
                    ExtraBlocks.RemoveAt(i);
            }
        }
        public void Draw(SpriteBatch sb)
        {
            // Displaced blocks are drawn before the grid cells.
            foreach (Block b in ExtraBlocks)
                b.Draw(sb);
            for (int i = 0; i < Blocks.Length; i++)
            {
                if (Blocks[i] != null)
                    Blocks[i].Draw(sb);
            }
        }

        /// <summary>
        /// Creates a solid Block wherever Perlin noise at the scaled (column, row) exceeds the
        /// level's cutoff for this depth; the constructor stores it in Blocks.
        /// </summary>
        public void RandomBlocks()
        {
            for (int i = 0; i < RowWidth; i++)
            {
                float h = 0.5f;
                float x = i * 0.4394934f * h;
                float y = RowNum * 0.63489735f * h;
                var noise = Level.S.Perlin.Noise(x, y);
                if (noise > Level.S.PerlinCutoff(RowNum))
                    new Block(this, BlockType.Block, i);
            }
        }

        /// <summary>
        /// Shortens velocity so the player's moved box stops at colliding blocks, and returns true
        /// if the moved box touched any block, non-colliding ones included. V is built once from
        /// the incoming velocity, so every block is tested against the unadjusted move.
        /// </summary>
        public bool Collide(Player player, ref Vector2 velocity)
        {
            AABB P = new AABB(player.Position, player.Size);
            var V = new AABB(P.X + velocity.X, P.Y + velocity.Y, P.Width, P.Height);
            bool collided = false;

            foreach (Block block in Blocks)
            {
                if (block == null)
                    continue;

                var B = block.Rect;
                if (V.Intersects(B))
                {
                    collided = true;
                    // These are the overlap depths from each side; the comparisons below pick the
                    // side with least overlap, checking the top, then the right, then the left,
                    // with the underside as the remaining case.
                    float t = V.Bottom - B.Top;
                    float b = B.Bottom - V.Top;
                    float r = B.Right - V.Left;
                    float l = V.Right - B.Left;

                    if (t < b && t < l && t < r)
                    {
                        // A landing on a solid Block after falling at least Player.fallDeath px
                        // since fallStart kills the player. A colliding block sets velocity.Y so
                        // the player's bottom meets its top: with bottom 100, top 102 and velocity
                        // 5, velocity becomes 2.
                        if (block.Type == BlockType.Block && Player.S.Position.Y - Player.S.fallStart >= Player.fallDeath)
                            player.Die(DeathReason.Fall);
                        if (block.Collides)
                            velocity.Y = B.Top - P.Bottom;
                        player.GroundSafe = 0;
                        // Floor spikes don't stop the player, so velocity.Y is still the incoming
                        // downward speed here.
                        if (block.Type == BlockType.SpikesFloor && velocity.Y > 0.3f)
                            player.Die(DeathReason.Spikes);
                    }
                    else if (r < b && r < l)
                    {
                        // The player is moved so its left edge meets the block's right edge.
                        if (block.Collides)
                            velocity.X = B.Right - P.Left;
                    }
                    else if (l < b)
                    {
                        if (block.Collides)
                            velocity.X = B.Left - P.Right;
                    }
                    else
                    {
                        // On a hit from below, the move is cut so the player's top meets the
                        // block's bottom; ceiling spikes kill when the player rises faster than
                        // 0.3 px per frame.
                        if (block.Collides)
                            velocity.Y = B.Bottom - P.Y;
                        if (block.Type == BlockType.SpikesCeeling && velocity.Y < -0.3f)
                            player.Die(DeathReason.Spikes);
                    }
                }
            }

            return collided;
        }

        public override string ToString()
        {
            return "Row: " + RowNum;
        }
    }
}
