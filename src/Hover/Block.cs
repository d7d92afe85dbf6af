/*
 * Holds one 32-pixel cell of a level row: a solid tile, floor or ceiling spikes, a stalactite, or
 * a fuel, bomb-pack or artifact pickup, chosen by BlockType in the constructor, which also places
 * the block in its row's Blocks array. Row drives it each frame through Update and Draw. Update
 * runs the death countdown, the stalactite fall and pickup detection, and Die applies each type's
 * effect. A falling stalactite moves from the row's grid into the row's ExtraBlocks list and is
 * tracked in the static FallingList until it dies. SetTileID picks a solid tile's sprite from
 * which of its eight neighbours are solid Blocks, so it needs rows above and below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hover
{
    class Block
    : Sprite
    {
        /// <summary>
        /// Block keeps Collides true; the spike, stalactite, fuel, bomb-pack and artifact types
        /// clear it, so Row.Collide does not push the player out of them.
        /// </summary>
        public bool Collides = true;
        public BlockType Type;
        /// <summary>
        /// Hit box in world pixels, built from Position and the SourceRec size; the spike types
        /// shrink it to a thin strip.
        /// </summary>
        public Rectangle Rect;

        public int GridX;
        public bool Falling = false;
        /// <summary>
        /// Death countdown in frames: -1 while alive, set positive by Die, and the block leaves its
        /// cell when it reaches zero.
        /// </summary>
        public int Dead = -1;

        public Row Parent;

        /// <summary>
        /// Random decoration overlays for solid Blocks: l0 is always drawn, l1 only when b1 is set,
        /// and l2 at offset v2 only when b2 is set, each with its own rotation r0 to r2.
        /// </summary>
        Rectangle l0, l1, l2;
        bool b1 = false;
        bool b2 = false;
        Vector2 v2;
        float r0, r1, r2;

        const bool borderOutofBounds = false;

        /// <summary>
        /// Index of the artifact this block stands for, or -1 for every other type; Update and Die
        /// test it to treat artifacts as pickups.
        /// </summary>
        int artifactID = -1;

        public Block(Row parent, BlockType type, int gridX)
        {
            Parent = parent;
            GridX = gridX;
            // Storing itself in the row's array means a new block replaces whatever held that
            // cell, so callers often discard the constructed object.
            parent.Blocks[gridX] = this;

            Type = type;
            Position = new Vector2(gridX * 32, parent.PosY);
            // Artifact types come at or after BlockType.Artifact, so the offset is the artifact
            // index; for example, BlockType.Artifact + 2 gives artifactID 2.
            if (type >= BlockType.Artifact)
            {
                artifactID = type - BlockType.Artifact;
                SourceRec = Engine.artifactRects[artifactID];
                Collides = false;
                Position.X += 8;
                Position.Y += 16;
            }
            switch (type)
            {
                case BlockType.Block:
                    SourceRec = new Rectangle(160, 0, 32, 32);
                    Tex = Engine.Tile1;
                    int cs = 32;
                    l0 = new Rectangle(Level.S.Rnd.Next(3) * cs, 96, cs, cs);
                    // Next(3) gives 0, 1 or 2, so the rotation is 0, π or 2π and the overlay is
                    // drawn either upright or turned half way.
                    r0 = (float)(Level.S.Rnd.Next(3) * Math.PI);

                    // The second roll is only made when the first fails, so l1 appears 30% of the
                    // time and l2 about 0.7 × 0.15 ≈ 10.5% of the time.
                    if (Level.S.Rnd.NextDouble() > 0.7f)
                    {
                        b1 = true;
                        l1 = new Rectangle(Level.S.Rnd.Next(3) * cs, 64, cs, cs);
                        r1 = (float)(Level.S.Rnd.Next(3) * Math.PI);
                    }
                    else if (Level.S.Rnd.NextDouble() > 0.85f)
                    {
                        b2 = true;
                        l2 = new Rectangle(96 + Level.S.Rnd.Next(2) * 16, 64 + Level.S.Rnd.Next(2) * 16, 16, 16);
                        r2 = (float)(Level.S.Rnd.Next(3) * Math.PI);
                        // The offset falls in 11 to 23, then is truncated to whole pixels, giving
                        // 11 to 22.
                        v2 = new Vector2(11 + (float)Level.S.Rnd.NextDouble() * 12, 11 + (float)Level.S.Rnd.NextDouble() * 12);
                        v2 = new Vector2((int)v2.X, (int)v2.Y);
                    }
                    break;
                case BlockType.SpikesFloor:
                    Position.Y += 16;
                    SourceRec = new Rectangle(192, 16, 32, 16);
                    Collides = false;
                    break;
                case BlockType.SpikesCeeling:
                    if (Level.S.Rnd.NextDouble() > 0.5)
                        SourceRec = new Rectangle(192, 0, 32, 16);
                    else
                        SourceRec = new Rectangle(128, 0, 32, 16);
                    Collides = false;
                    break;
                case BlockType.Stalagtite:
                    SourceRec = new Rectangle(160, 32, 32, 32);
                    Collides = false;
                    break;
                case BlockType.Fuel:
                    SourceRec = new Rectangle(224, 0, 32, 32);
                    Collides = false;
                    break;
                case BlockType.BombPack:
                    SourceRec = new Rectangle(224, 32, 32, 32);
                    Collides = false;
                    break;

                default:
                    break;
            }
            // The hit box starts as the full sprite rectangle at Position, so an artifact's box
            // includes its (8, 16) shift.
            Rect = new Rectangle((int)Position.X, (int)Position.Y, SourceRec.Width, SourceRec.Height);
            switch (type)
            {
                // Floor spikes already sit 16 px down, so the box becomes the cell's bottom 3 px
                // (13 px into the 16 px sprite), inset 4 px on each side to 24 × 3.
                case BlockType.SpikesFloor:
                    Rect.Height = 3;
                    Rect.Y += 13;
                    Rect.X += 4;
                    Rect.Width -= 8;
                    break;
                // Ceiling spikes keep the top 3 px of the cell, with the same 4 px inset.
                case BlockType.SpikesCeeling:
                    Rect.Height = 3;
                    Rect.X += 4;
                    Rect.Width -= 8;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Every stalactite currently falling: FallStalagtite adds to it and Die removes from it.
        /// </summary>
        static public List<Block> FallingList = new List<Block>();
        /// <summary>
        /// Velocity is used only while Falling and starts at zero, which the fall code uses to spot
        /// the first frame.
        /// </summary>
        Vector2 Velocity;

        public override void Update()
        {
            // Dead counts down frames after death so the death sprite shows briefly; at zero the
            // cell is cleared, unless a fallen block's replacement holds it.
            if (Dead > 0)
            {
                Dead--;
                if (Dead == 0)
                {
                    if (Parent.Blocks[GridX] == this)
                        Parent.Blocks[GridX] = null;
                    return;
                }
            }
            if (Falling)
            {
                // On the first frame of the fall, the block hands its grid cell to a ceiling-spike
                // block and carries on as an entry in Parent.ExtraBlocks, so Row keeps updating
                // and drawing it; the neighbouring rows re-tile because the cell changed.
                if (Velocity.Y == 0)
                {
                    SourceRec = new Rectangle(160, 0, 32, 32);
                    if (Parent.Above != null)
                        Parent.Above.CalcTiles();
                    Parent.CalcTiles();
                    if (Parent.Below != null)
                        Parent.Below.CalcTiles();

                    Parent.ExtraBlocks.Add(this);

                    // The constructor stores the spikes in Parent.Blocks[GridX], displacing this
                    // block, and their sprite is then forced to one of the two ceiling variants.
                    Block b = new Block(Parent, BlockType.SpikesCeeling, GridX);
                    b.SourceRec = new Rectangle(128, 0, 32, 16);
                }
                // Falls with gravityItems acceleration capped at maxDownItem px/frame.
                Velocity.Y = Math.Min(Player.maxDownItem, Velocity.Y + Player.gravityItems);
                Position.Y += Velocity.Y;
                // A stalactite that drops 200 px below the camera position is discarded.
                if (Position.Y > Engine.CamPos.Y + 200)
                {
                    Die();
                    return;
                }

                // This gives the index of the row under the block, counted from the first row:
                // with Rows[0].PosY = 32 and Position.Y = 100, (100 − 32) / 32 = 2, plus 1 gives
                // row 3.
                int nextRow = (int)((Position.Y - Level.S.Rows[0].PosY) / 32) + 1;
                if (nextRow >= Level.S.Rows.Count)
                {
                    Die();
                    return;
                }
                Block nextBelow = Level.S.Rows[nextRow].Blocks[GridX];
                // The stalactite shatters on reaching a row whose cell in this column is a solid
                // Block; other types in that cell don't stop it.
                if (nextBelow != null && nextBelow.Type == BlockType.Block)
                {
                    Die();
                    return;
                }

                Vector2 P = Player.S.Position;
                // The hit test uses a 12 px radius around a point near the stalactite's top-left.
                // The player dies only if it falls faster than 1.7 px per frame and the player is
                // more than 4 px below that point; otherwise it just breaks.
                Vector2 B = Position + new Vector2(10.5f, 4);
                float dist = Vector2.DistanceSquared(P, B);
                if (dist < 12 * 12)
                {
                    Die();
                    if (Velocity.Y > 1.7f && P.Y - 4 > B.Y)
                        Player.S.Die(DeathReason.Stalagtite);
                    return;
                }

                // Passes the fall line and the player distance to Ward each frame.
                Ward.SetLine("fall", Player.S.Position, Position, Color.Red);
                Ward.Watch("Fall dist", Vector2.Distance(Player.S.Position, Position + Origin));
            }

            // Pickups are collected by distance, not by Rect. This check repeats every frame
            // during the countdown, and Die's Dead > 0 guard keeps the effect from applying twice.
            if (Type == BlockType.Fuel || artifactID >= 0 || Type == BlockType.BombPack)
            {
                Vector2 P = Player.S.Position;
                Vector2 B = Position + new Vector2(8, 8);
                // The constructor shifts artifact positions by (8, 16); their target point is
                // moved up 12 px.
                if (artifactID >= 0)
                    B += new Vector2(0, -12);
                float dist = Vector2.DistanceSquared(P, B);
                if (dist < Player.ItemDistSq)
                {
                    Die();
                }
            }
        }

        /// <summary>
        /// Starting a fall twice has no extra effect; Update handles the fall from the next frame
        /// through the Falling flag.
        /// </summary>
        public void FallStalagtite()
        {
            if (Falling) return;
            Falling = true;
            Engine.PlaySound("stalagtitedrop");
            FallingList.Add(this);
        }

        Vector2 varOrigin = new Vector2(16, 16);
        /// <summary>
        /// Draws the base sprite, then the overlays from Engine.Spritesheet rotated about the tile
        /// centre (16, 16), so a π turn flips an overlay within the same 32 px cell. l2 turns about
        /// its own 16 px centre at offset v2.
        /// </summary>
        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);

            sb.Draw(Engine.Spritesheet, Position + varOrigin, l0, Color, r0, varOrigin, 1, SpriteEffects.None, 1);
            if (b1)
                sb.Draw(Engine.Spritesheet, Position + varOrigin, l1, Color, r1, varOrigin, 1, SpriteEffects.None, 1);
            if (b2)
                sb.Draw(Engine.Spritesheet, Position + v2, l2, Color, r2, new Vector2(8, 8), 1, SpriteEffects.None, 1);
        }

        /// <summary>
        /// Applies the type's effect once and starts the death countdown: 5 frames for stalactites,
        /// 1 for fuel, and 3 for artifacts and bomb packs. Other types leave Dead at -1, so for
        /// them dying only ends a fall.
        /// </summary>
        public void Die()
        {
            if (Dead > 0) return;

            if (Falling)
                FallingList.Remove(this);
            Falling = false;
            if (Type == BlockType.Stalagtite)
            {
                // Switches to the shattered sprite for the five-frame countdown.
                SourceRec = new Rectangle(192, 32, 32, 32);
                Dead = 5;
                Engine.PlaySound("stalagtite");
            }
            else if (Type == BlockType.Fuel)
            {
                Dead = 1;
                Engine.PlaySound("fuel");
                // Each fuel pickup adds fuelRefill, capped at fuelMax.
                Player.S.fuel = Math.Min(Player.fuelMax, Player.S.fuel + Player.fuelRefill);
            }
            else if (artifactID >= 0)
            {
                Dead = 3;
                Engine.UnlockArtifact(artifactID);
            }
            else if (Type == BlockType.BombPack)
            {
                Dead = 3;
                // Each bomb pack gives three bombs.
                Player.S.Bombs += 3;
                Engine.PlaySound("bombpickup");
            }
        }

        /// <summary>
        /// Picks the tile rectangle based on the surrounding blocks.
        /// </summary>
        public Rectangle SetTileID(int gridSize)
        {
            // Square grid cells.
            return SetTileID(new Point2(gridSize, gridSize));
        }
        /// <summary>
        /// Picks the tile rectangle based on the surrounding blocks.
        /// </summary>
        public Rectangle SetTileID(Point2 gridSize)
        {
            Point2 T;

            // getBorders sets each neighbour's flag in exactly one of the two masks. HasFlag with
            // a combined value needs every listed bit, so each test below matches a full pattern.
            var borders = Direction.None;
            var connections = Direction.None;
            getBorders(ref borders, ref connections);

            // Patterns are tested in this order and the first match wins: all four sides open, all
            // four solid, three open sides, two opposite open sides, one open side (split by which
            // diagonals beside it are solid), then two adjacent open sides.
            if (borders.HasFlag(Direction.East | Direction.West | Direction.North | Direction.South))
            {
                T = new Point2(2, 1);
            }
            else if (connections.HasFlag(Direction.East | Direction.West | Direction.North | Direction.South))
            {
                // Solid on all four sides: an open diagonal picks a corner variant, checked in the
                // order NW, NE, SW, SE.
                if (borders.HasFlag(Direction.NorthWest))
                    T = new Point2(3, 3);
                else if (borders.HasFlag(Direction.NorthEast))
                    T = new Point2(2, 3);
                else if (borders.HasFlag(Direction.SouthWest))
                    T = new Point2(3, 2);
                else if (borders.HasFlag(Direction.SouthEast))
                    T = new Point2(2, 2);
                else
                    T = new Point2(3, 1);
            }
            else if (borders.HasFlag(Direction.East | Direction.North | Direction.South) && connections.HasFlag(Direction.West))
                T = new Point2(4, 0);
            else if (borders.HasFlag(Direction.West | Direction.North | Direction.South) && connections.HasFlag(Direction.East))
                T = new Point2(2, 0);
            else if (borders.HasFlag(Direction.East | Direction.West | Direction.North) && connections.HasFlag(Direction.South))
                T = new Point2(4, 1);
            else if (borders.HasFlag(Direction.East | Direction.West | Direction.South) && connections.HasFlag(Direction.North))
                T = new Point2(4, 3);
            else if (borders.HasFlag(Direction.North | Direction.South) && connections.HasFlag(Direction.East | Direction.West))
                T = new Point2(3, 0);
            else if (borders.HasFlag(Direction.East | Direction.West) && connections.HasFlag(Direction.North | Direction.South))
                T = new Point2(4, 2);

            else if (connections.HasFlag(Direction.East | Direction.North | Direction.South) && borders.HasFlag(Direction.West))
                if (!connections.HasFlag(Direction.NorthEast) && !connections.HasFlag(Direction.SouthEast))
                    T = new Point2(8, 3);
                else if (!connections.HasFlag(Direction.SouthEast))
                    T = new Point2(6, 2);
                else if (!connections.HasFlag(Direction.NorthEast))
                    T = new Point2(6, 3);
                else
                    T = new Point2(5, 3);
            else if (connections.HasFlag(Direction.West | Direction.North | Direction.South) && borders.HasFlag(Direction.East))
                if (!connections.HasFlag(Direction.NorthWest) && !connections.HasFlag(Direction.SouthWest))
                    T = new Point2(8, 2);
                else if (!connections.HasFlag(Direction.SouthWest))
                    T = new Point2(7, 2);
                else if (!connections.HasFlag(Direction.NorthWest))
                    T = new Point2(7, 3);
                else
                    T = new Point2(5, 2);
            else if (connections.HasFlag(Direction.East | Direction.West | Direction.North) && borders.HasFlag(Direction.South))
                if (!connections.HasFlag(Direction.NorthEast) && !connections.HasFlag(Direction.NorthWest))
                    T = new Point2(8, 1);
                else if (!connections.HasFlag(Direction.NorthWest))
                    T = new Point2(7, 1);
                else if (!connections.HasFlag(Direction.NorthEast))
                    T = new Point2(6, 1);
                else
                    T = new Point2(5, 1);
            else if (connections.HasFlag(Direction.East | Direction.West | Direction.South) && borders.HasFlag(Direction.North))
                if (!connections.HasFlag(Direction.SouthEast) && !connections.HasFlag(Direction.SouthWest))
                    T = new Point2(8, 0);
                else if (!connections.HasFlag(Direction.SouthWest))
                    T = new Point2(7, 0);
                else if (!connections.HasFlag(Direction.SouthEast))
                    T = new Point2(6, 0);
                else
                    T = new Point2(5, 0);

            else if (borders.HasFlag(Direction.West | Direction.North))
            {
                // For two adjacent open sides, the diagonal opposite them picks the variant; for
                // example, open West and North with a solid SouthEast gives (0, 0), otherwise (0,
                // 2).
                if (connections.HasFlag(Direction.SouthEast))
                    T = new Point2(0, 0);
                else
                    T = new Point2(0, 2);
            }
            else if (borders.HasFlag(Direction.East | Direction.North))
            {
                if (connections.HasFlag(Direction.SouthWest))
                    T = new Point2(1, 0);
                else
                    T = new Point2(1, 2);
            }
            else if (borders.HasFlag(Direction.West | Direction.South))
            {
                if (connections.HasFlag(Direction.NorthEast))
                    T = new Point2(0, 1);
                else
                    T = new Point2(0, 3);
            }
            else if (borders.HasFlag(Direction.East | Direction.South))
            {
                if (connections.HasFlag(Direction.NorthWest))
                    T = new Point2(1, 1);
                else
                    T = new Point2(1, 3);
            }

            else
            {
                // Fallback when no earlier pattern matched.
                T = new Point2(8, 0);
            }
            // Converts the atlas cell to pixels: T = (2, 1) with gridSize 32 gives Rectangle(64,
            // 32, 32, 32).
            return new Rectangle(T.X * gridSize.X, T.Y * gridSize.Y, gridSize.X, gridSize.Y);
        }
        /// <summary>
        /// Classifies the eight neighbours using the rows above and below. Parent.Below is read
        /// without a null check, so callers need a row below; Row.CalcTiles returns early
        /// otherwise.
        /// </summary>
        void getBorders(ref Direction borders, ref Direction connected)
        {
            var above = Parent.Above != null ? Parent.Above.Blocks : null;
            var current = Parent.Blocks;
            var below = Parent.Below.Blocks;
            setBorder(ref borders, ref connected, Direction.NorthWest, above, GridX - 1);
            setBorder(ref borders, ref connected, Direction.North, above, GridX);
            setBorder(ref borders, ref connected, Direction.NorthEast, above, GridX + 1);
            setBorder(ref borders, ref connected, Direction.West, current, GridX - 1);
            setBorder(ref borders, ref connected, Direction.East, current, GridX + 1);
            setBorder(ref borders, ref connected, Direction.SouthWest, below, GridX - 1);
            setBorder(ref borders, ref connected, Direction.South, below, GridX);
            setBorder(ref borders, ref connected, Direction.SouthEast, below, GridX + 1);
        }
        /// <summary>
        /// A neighbour is a border when it is empty or not a solid Block, and connected when it is
        /// one. Cells beyond the row ends, or in a missing row above, count as connected, so the
        /// grid edges tile as if solid.
        /// </summary>
        void setBorder(ref Direction borders, ref Direction connected, Direction relationship, Block[] col, int id)
        {
            Block block;
            if (col != null && id >= 0 && id < col.Length)
            {
                block = col[id];
                if (block == null || block.Type != BlockType.Block)
                    borders |= relationship;
                else
                    connected |= relationship;
            }
            else
            {
                connected |= relationship;
            }
        }
    }
}
