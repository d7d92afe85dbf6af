/*
 * Plays the game through the shared GameFixture. Each test starts a level, places the player or
 * builds blocks inside game.Run, steps the loop with game.Frames while given keys are held, and
 * reads state back through get. play must come first, because later steps assume a level whose
 * camera has started and whose player has settled. Score, Player.S and Level.S are static and
 * shared across tests, so every test begins with play or StartLevel instead of relying on what an
 * earlier test left behind.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Hover.Tests
{
    /// <summary>
    /// The jobs of a played game, driven through the Engine's own loop with keys held as a player
    /// holds them; where a place is needed the player or a block is put there first.
    /// </summary>
    [Collection("Game")]
    public class GameplayTests
    {
        readonly GameFixture game;
        public GameplayTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// A new level whose camera the first key press has started, as a player starts one.
        /// </summary>
        void play(int seed = 11)
        {
            game.Run(() =>
            {
                game.Engine.StartLevel(seed);
                // gameStartTime is moved a second into the past, so the level reads as already
                // begun when the Space press below arrives.
                Engine.gameStartTime = DateTime.Now.AddSeconds(-1);
            });
            game.Frames(1, Keys.Space);
            // Ninety frames with no keys pass before the test takes over, so every test starts
            // from the same idle state.
            game.Frames(90);
        }

        /// <summary>
        /// Runs read inside game.Run and carries its value out through a captured local. default(T)
        /// comes back only if the delegate never ran.
        /// </summary>
        T get<T>(Func<T> read) { T value = default(T); game.Run(() => value = read()); return value; }

        /// <summary>
        /// Moves the player and zeroes velocity. fallStart is also reset to y, so the teleport
        /// itself never counts as fall height toward a fall death.
        /// </summary>
        void put(float x, float y)
        {
            game.Run(() =>
            {
                Player.S.Position = new Vector2(x, y);
                Player.S.Velocity = Vector2.Zero;
                Player.S.fallStart = y;
            });
        }

        Block block(int row, int col, BlockType type)
        {
            // Constructing a Block with a row and column places it into that row's Blocks.
            // Elsewhere the tests discard the returned object and rely on that side effect alone.
            return get(() => new Block(Level.S.Rows[row], type, col));
        }

        [Fact]
        public void WalkRunStopAtTheEdgesAndLookDown()
        {
            play();
            float x = get(() => Player.S.Position.X);
            game.Frames(20, Keys.Right);
            float walked = get(() => Player.S.Position.X) - x;
            game.Frames(20, Keys.Right, Keys.LeftShift);
            float ran = get(() => Player.S.Position.X) - x - walked;
            // Twenty frames of walking cover 36 to 40 pixels, which is just under 2 pixels a
            // frame.
            Assert.InRange(walked, 36, 40);
            // ran is what the second 20 frames covered beyond a walk's distance. With walked 38,
            // ran near 68 gives the ratio of about 1.8 required here.
            Assert.InRange(ran / walked, 1.7f, 1.9f);

            // D steers right like the Right key. After 200 frames X must sit exactly at the screen
            // width minus the sprite width, showing the right edge clamps.
            game.Frames(200, Keys.D);
            Assert.Equal(Engine.GameRes.X - get(() => Player.S.SourceRec.Width), get(() => Player.S.Position.X));
            put(40, 164);
            // From x 40, 30 frames of A at about 2 pixels a frame would pass 0, so an exact 0
            // shows the left edge clamps too.
            game.Frames(30, Keys.A);
            Assert.Equal(0, get(() => Player.S.Position.X));

            // After 10 still frames Down alone sets LookDown, and the same key pressed together
            // with Right clears it.
            game.Frames(10);
            game.Frames(1, Keys.Down);
            Assert.True(get(() => Player.S.LookDown));
            game.Frames(1, Keys.Down, Keys.Right);
            Assert.False(get(() => Player.S.LookDown));
        }

        /// <summary>
        /// Drops the player onto the floor at x 300, y 164, presses Space, and keeps Space held for
        /// the first held frames of the next 40. It returns the smallest Y seen; Y grows downward,
        /// so a smaller result means a higher jump.
        /// </summary>
        float apex(int held)
        {
            put(300, 164);
            // Five frames let the player stand on the ground before jumping.
            game.Frames(5);
            float top = 164;
            game.Frames(1, Keys.Space);
            for (int i = 0; i < 40; i++)
            {
                if (i < held) game.Frames(1, Keys.Space); else game.Frames(1);
                top = Math.Min(top, get(() => Player.S.Position.Y));
            }
            return top;
        }

        [Fact]
        public void JumpHopAndJetpackOnFuel()
        {
            play();
            float full = apex(40), hop = apex(0);
            // A held jump must peak more than 30 pixels above 164, and a tapped one at least 10
            // pixels lower than the held one.
            Assert.True(full < 164 - 30 && hop > full + 10, full + " " + hop);

            // A second press in the air burns fuel and holds the climb at 2 a frame.
            put(300, 164);
            game.Frames(5);
            game.Frames(1, Keys.Space);
            // Three frames after the jump the player is airborne, so the Up frames that follow use
            // the jetpack, one unit of fuel per frame: 30 frames leave fuelMax - 30.
            game.Frames(3);
            game.Frames(30, Keys.Up);
            Assert.Equal(-2, get(() => Player.S.Velocity.Y));
            Assert.Equal(Player.fuelMax - 30, get(() => Player.S.fuel));
            Assert.Equal(Color.LightGreen, get(() => Player.S.fuelColor));

            // The bar's colour follows the fuel; landing tops it up to the minimum.
            game.Run(() => Player.S.fuel = 60);
            // Each fuel value set by hand is followed by an Up frame so the colour is recomputed.
            // Full gives light green, 60 yellow, 10 orange and 0 red.
            game.Frames(1, Keys.Up);
            Assert.Equal(Color.Yellow, get(() => Player.S.fuelColor));
            game.Run(() => Player.S.fuel = 10);
            game.Frames(1, Keys.Up);
            Assert.Equal(Color.Orange, get(() => Player.S.fuelColor));
            game.Run(() => Player.S.fuel = 3);
            // Three Up frames starting from a fuel of 3 leave exactly 0.
            game.Frames(3, Keys.Up);
            Assert.Equal(0, get(() => Player.S.fuel));
            Assert.Equal(Color.Red, get(() => Player.S.fuelColor));
            // After 120 frames the player is back on the floor, and landing has raised the empty
            // tank to fuelMin.
            game.Frames(120);
            Assert.Equal(Player.fuelMin, get(() => Player.S.fuel));
        }

        [Fact]
        public void AFuelPickupAddsSixtyUpToTheMost()
        {
            play();
            // With 32-pixel cells, column 6 spans x 192 to 224, so a Fuel block there overlaps the
            // player at x 200 and two frames are enough to collect it. From 100 the first pickup
            // gives 160, and the second is held to fuelMax.
            put(200, 164);
            game.Run(() => Player.S.fuel = 100);
            block(0, 6, BlockType.Fuel);
            game.Frames(2);
            Assert.Equal(160, get(() => Player.S.fuel));
            block(0, 6, BlockType.Fuel);
            game.Frames(2);
            Assert.Equal(Player.fuelMax, get(() => Player.S.fuel));
        }

        [Fact]
        public void GoingDeeperMakesRowsBelowDropsThemAboveAndScoresTheRowsPassed()
        {
            play();
            // x 171 sits over column 5 (160 to 192), the one gap in the second row, so the player
            // falls straight down the shaft cleared below.
            put(171, 164);
            // Maps each artifact index to the row it was last seen in. SortedDictionary walks the
            // keys in order for the depth check at the end.
            var artifacts = new System.Collections.Generic.SortedDictionary<int, int>();
            for (int frame = 0; frame < 400; frame++)
            {
                // A shaft down column 5, the gap in the second row, as bombs would dig it.
                game.Run(() =>
                {
                    foreach (Row row in Level.S.Rows)
                    {
                        // Column 5 is emptied in every row on every frame, including rows made as
                        // the camera descends, so the shaft stays open for all 400 frames.
                        row.Blocks[5] = null;
                        foreach (Block b in row.Blocks)
                            if (b != null && b.Type >= BlockType.Artifact)
                                artifacts[b.Type - BlockType.Artifact] = row.RowNum;
                    }
                });
                game.Frames(1);
            }
            game.Run(() =>
            {
                Assert.True(Player.S.Alive);
                // Score is the number of whole 32-pixel rows between ScoreStart and the player's
                // Y: 3200 pixels further down gives 100.
                Assert.Equal((int)((Player.S.Position.Y - Level.S.ScoreStart) / 32), Engine.Score);
                // Rows left above are dropped as new ones are made, so no more than 41 are kept
                // and the first has moved past RowNum 20.
                Assert.True(Level.S.Rows.Count <= 41 && Level.S.Rows[0].RowNum > 20);
                // The lowest row must reach at least 120 pixels past the bottom of the view, so
                // rows exist before they scroll into sight.
                Assert.True(Level.S.Rows.Last().PosY + 32 >= Engine.CamPos.Y + Engine.GameRes.Y + 120);
                Assert.True(Level.S.artifactsSpawned >= 3);
            });
            int last = 0;
            foreach (var artifact in artifacts)
            {
                // Each artifact must lie deeper than its entry in artifactDepths, and a higher
                // index never lies shallower than a lower one.
                Assert.True(artifact.Value > Engine.artifactDepths[artifact.Key] && artifact.Value >= last);
                last = artifact.Value;
            }
            Assert.NotEmpty(artifacts);

            // This level's fuel roll falls on the cell of its third artifact, made as the camera
            // comes down to row 40; the artifact stays.
            game.Run(() =>
            {
                game.Engine.StartLevel(34);
                // Setting CamPos.Y directly and calling Update once makes the rows down to that
                // depth without stepping any frames.
                Engine.CamPos.Y = 1000;
                Level.S.Update();
                Assert.Equal(3, Level.S.Rows.SelectMany(r => r.Blocks).Count(b => b != null && b.Type >= BlockType.Artifact));
            });
        }

        [Fact]
        public void PickingUpAnArtifactShowsItAndAddsItsScore()
        {
            play();
            // x 202 overlaps column 6, where the artifact is placed.
            put(202, 164);
            int score = get(() => Engine.Score);
            // The offset from BlockType.Artifact is the artifact's index, here 4, into
            // artifactsFound and artifactComments.
            block(0, 6, BlockType.Artifact + 4);
            game.Frames(2);
            game.Run(() =>
            {
                Assert.True(Engine.artifactsFound[4]);
                Assert.Equal(score + 50, Engine.Score);
                Assert.Equal("Lunar Lander", Engine.artifactTitle);
                Assert.True(Engine.artifactTime > 0 && Engine.commentTime > 0);
                // commentText must be one of the lines listed in artifactComments[4].
                Assert.Contains(Engine.commentText, Engine.artifactComments[4]);
            });
            // Only the first ten add score; ids outside the table are ignored.
            game.Run(() =>
            {
                // The title checked after both calls is the one set by 12, and the score is
                // unchanged, so 16 altered nothing.
                Engine.UnlockArtifact(12);
                Engine.UnlockArtifact(16);
                Assert.Equal(score + 50, Engine.Score);
                Assert.Equal("Jennys Loveletter", Engine.artifactTitle);
            });
        }

        [Fact]
        public void ABombThrownAtTheWallClearsTheCellsAroundIt()
        {
            play();
            // From x 440, a bomb thrown right passes the 16 columns (512 pixels) of the level.
            put(440, 164);
            Assert.Equal(3, get(() => Player.S.Bombs));
            // Z with Right held in the same frame throws rightward, and the bomb count drops from
            // 3 to 2.
            game.Frames(1, Keys.Z, Keys.Right);
            Assert.Equal(2, get(() => Player.S.Bombs));
            game.Frames(100);
            game.Run(() =>
            {
                // It flies off the right edge and blows up at the side wall once it falls to the
                // second row, leaving rows 0 and 1 whole.
                Vector2 blast = Engine.S.eExplosion.EmitterPosition + new Vector2(8, 8);
                // EmitterPosition plus 8,8 is taken as the blast's centre. It must be at or beyond
                // x 512 and within the first 5 pixels of row 1.
                Assert.True(blast.X >= 16 * 32 && blast.Y >= Level.S.Rows[1].PosY && blast.Y < Level.S.Rows[1].PosY + 5, blast.ToString());
                Assert.NotNull(Level.S.Rows[1].Blocks[15]);
                Assert.True(Player.S.Alive);
            });
        }

        [Fact]
        public void AnExplosionClearsThreeByThreeButRowsZeroAndOneAndLoneSpikes()
        {
            play(5);
            game.Run(() =>
            {
                // Rows 1 to 6 are filled solid, so every cell found empty afterwards was cleared
                // by a blast.
                for (int r = 1; r < 7; r++)
                    for (int c = 0; c < 16; c++)
                        new Block(Level.S.Rows[r], BlockType.Block, c);
                // A spike left with nothing above and below goes; one under rock stays.
                new Block(Level.S.Rows[5], BlockType.SpikesFloor, 10);
                new Block(Level.S.Rows[5], BlockType.SpikesFloor, 11);
                // Emptying row 6 column 10 leaves the spike at row 5 column 10 with nothing under
                // it, while its neighbour in column 11 still has rock below.
                Level.S.Rows[6].Blocks[10] = null;

                Bomb bomb = new Bomb();
                // 9 * 32 + 16 = 304 is the centre of column 9, and the y is the centre of row 3.
                // The blast therefore covers columns 8 to 10 and rows 2 to 4.
                bomb.Position = new Vector2(9 * 32 + 16, Level.S.Rows[3].PosY + 16);
                bomb.Explode();
                // A cell must be empty exactly when it lies in that 3 by 3 square, or in column 10
                // at rows 5 and 6: the lone spike and the cell already cleared under it.
                for (int r = 1; r < 7; r++)
                    for (int c = 7; c < 15; c++)
                        Assert.Equal(r >= 2 && r <= 4 && c >= 8 && c <= 10 || c == 10 && r >= 5 && r <= 6, Level.S.Rows[r].Blocks[c] == null);
                Assert.Equal(BlockType.SpikesFloor, Level.S.Rows[5].Blocks[11].Type);

                bomb = new Bomb();
                // A blast centred in row 1 clears row 2 below it but leaves row 1 itself.
                bomb.Position = new Vector2(2 * 32 + 16, Level.S.Rows[1].PosY + 16);
                bomb.Explode();
                Assert.NotNull(Level.S.Rows[1].Blocks[2]);
                Assert.Null(Level.S.Rows[2].Blocks[2]);
            });
        }

        [Fact]
        public void ABombBlowsUpOnAFallingStalactiteAndABombPackAddsThree()
        {
            play();
            game.Run(() =>
            {
                // A stalactite set falling is held in Block.FallingList. A bomb placed 20,10
                // inside it explodes on its first Update, and the stalactite leaves the list.
                Block stalactite = new Block(Level.S.Rows[0], BlockType.Stalagtite, 2);
                stalactite.FallStalagtite();
                Bomb bomb = new Bomb();
                bomb.Position = stalactite.Position + new Vector2(20, 10);
                bomb.Update();
                Assert.True(bomb.Exploded);
                Assert.DoesNotContain(stalactite, Block.FallingList);
            });
            put(200, 164);
            // A BombPack on the player's cell adds three to the three bombs a level starts with,
            // giving 6.
            block(0, 6, BlockType.BombPack);
            game.Frames(2);
            Assert.Equal(6, get(() => Player.S.Bombs));

            // One that falls onto rock shatters and leaves the ceiling spike that took its cell.
            game.Run(() =>
            {
                new Block(Level.S.Rows[1], BlockType.Block, 3);
                new Block(Level.S.Rows[0], BlockType.Stalagtite, 3).FallStalagtite();
            });
            game.Frames(10);
            Assert.Equal(BlockType.SpikesCeeling, get(() => Level.S.Rows[0].Blocks[3]?.Type));
        }

        /// <summary>
        /// Steps the given number of frames, then returns null if the player is alive and the
        /// recorded DeathReason otherwise.
        /// </summary>
        DeathReason? fate(int frames)
        {
            game.Frames(frames);
            return get(() => Player.S.Alive ? (DeathReason?)null : Player.S.DeathReason);
        }

        [Fact]
        public void HazardsKillWithTheirReason()
        {
            play();
            // A drop of 7 rows plus 6 pixels (230) must kill, while 6 rows plus 20 (212) must not,
            // so the fatal height lies between the two.
            put(300, 164 - 7 * 32 - 6);
            Assert.Equal(DeathReason.Fall, fate(80));
            play();
            put(300, 164 - 6 * 32 - 20);
            Assert.Null(fate(80));

            play();
            // A floor spike in column 9 (288 to 320) lies under x 300 and kills the player dropped
            // onto it from y 100.
            block(0, 9, BlockType.SpikesFloor);
            put(300, 100);
            Assert.Equal(DeathReason.Spikes, fate(40));
            play();
            // A ceiling spike in row 0 column 9 is reached by jumping up into it from the floor.
            block(0, 9, BlockType.SpikesCeeling);
            put(300, 164);
            game.Frames(1, Keys.Space);
            Assert.Equal(DeathReason.Spikes, fate(5));

            // Once the camera has come down and the rows below are made, a stalactite hangs four
            // rows above the player.
            play();
            // put is repeated every frame so the player stays at y 324 rather than falling while
            // the camera comes down.
            for (int i = 0; i < 60; i++)
            {
                put(330, 324);
                game.Frames(1);
            }
            game.Run(() =>
            {
                // Rows 2 to 5 of column 10 are opened and rock put in row 6, giving the stalactite
                // placed in row 2 a clear drop onto the player at x 330, which lies in column 10.
                for (int r = 2; r < 6; r++)
                    Level.S.Rows[r].Blocks[10] = null;
                new Block(Level.S.Rows[6], BlockType.Block, 10);
            });
            put(330, 324);
            block(2, 10, BlockType.Stalagtite);
            Assert.Equal(DeathReason.Stalagtite, fate(60));

            play();
            put(300, 164);
            // A bomb thrown with no direction key held must be the cause of death within 80
            // frames.
            game.Frames(1, Keys.Z);
            Assert.Equal(DeathReason.Bomb, fate(80));
        }

        [Fact]
        public void AfterDeathJumpRestartsOnceTheScreenHasShown()
        {
            play();
            // Score, bombs and fuel are all changed before the death, so the restart can be seen
            // resetting each one.
            game.Run(() => { Engine.Score = 12; Player.S.Bombs = 0; Player.S.fuel = 0; Player.S.Die(DeathReason.Fall); });
            // A Space press right after death does not restart. Only after 45 more frames does the
            // next press bring the player back.
            game.Frames(1, Keys.Space);
            Assert.False(get(() => Player.S.Alive));
            game.Frames(45);
            game.Frames(1, Keys.Space);
            game.Run(() =>
            {
                Assert.True(Player.S.Alive);
                Assert.Equal(0, Engine.Score);
                Assert.Equal(3, Player.S.Bombs);
                Assert.Equal(Player.fuelMax, Player.S.fuel);
            });
            Level before = get(() => Level.S);
            // E starts a new Level object even while the player is alive.
            game.Frames(1, Keys.E);
            Assert.NotSame(before, get(() => Level.S));

            // E while high on the jetpack: the new level's fall counts from the start, not from up there.
            play();
            game.Frames(1, Keys.Space);
            game.Frames(3);
            game.Frames(120, Keys.Up);
            // After the climb, fallStart sits more than fallDeath above the floor. Without a
            // reset, landing in the new level would count as a fatal fall.
            Assert.True(get(() => Player.S.fallStart) < 163 - Player.fallDeath);
            game.Frames(1, Keys.E);
            game.Frames(60);
            Assert.True(get(() => Player.S.Alive));
            Assert.Equal(0, get(() => Engine.Score));
        }

        /// <summary>
        /// Holds each key set for one frame, then releases for a frame, so the next set is read as
        /// a fresh press.
        /// </summary>
        void type(params Keys[][] presses)
        {
            foreach (Keys[] keys in presses)
            {
                game.Frames(1, keys);
                game.Frames(1);
            }
        }

        [Fact]
        public void F2EditsTheNameOnTheIntroScreen()
        {
            game.Run(() => game.Engine.StartLevel(2));
            game.Frames(2);
            // Shift with A types 'A', then B and 3 are typed, Backspace removes the 3 and 4 takes
            // its place, so Enter stores "Ab4".
            type(new[] { Keys.F2 }, new[] { Keys.LeftShift, Keys.A }, new[] { Keys.B }, new[] { Keys.D3 }, new[] { Keys.Back },
                new[] { Keys.D4 }, new[] { Keys.Enter });
            Assert.Equal("Ab4", get(() => Engine.SetName));
            Assert.False(get(() => Engine.editingName));

            // F2 followed straight away by Enter leaves SetName equal to the machine name.
            type(new[] { Keys.F2 }, new[] { Keys.Enter });
            Assert.Equal(Environment.MachineName, get(() => Engine.SetName));

            // Not while playing.
            play();
            type(new[] { Keys.F2 });
            Assert.False(get(() => Engine.editingName));

            game.Run(() => Engine.SetName = "Jo_e! 9-x");
            // GetName drops the underscore and the exclamation mark but keeps letters, digits,
            // spaces and hyphens.
            Assert.Equal("Joe 9-x", get(() => Engine.GetName()));
        }

        [Fact]
        public void HelpMuteMusicFullScreenTilesAndGarbage()
        {
            play();
            type(new[] { Keys.F1 });
            Assert.True(game.Field<bool>("showHelp"));
            type(new[] { Keys.F1 });
            Assert.False(game.Field<bool>("showHelp"));

            type(new[] { Keys.M });
            Assert.Equal(SoundState.Stopped, game.Field<SoundEffectInstance>("music").State);
            type(new[] { Keys.M });
            SoundEffectInstance music = game.Field<SoundEffectInstance>("music");
            Assert.Equal(SoundState.Playing, music.State);
            // When the track ends a new one starts.
            game.Run(() => music.Stop());
            // Stopping the instance by hand makes the track look finished, and the next frame
            // swaps in a different instance that is playing.
            game.Frames(1);
            Assert.NotSame(music, game.Field<SoundEffectInstance>("music"));
            Assert.Equal(SoundState.Playing, game.Field<SoundEffectInstance>("music").State);

            // The first F11 leaves borderless mode for a window sized to GameRes, and the second
            // returns to borderless.
            type(new[] { Keys.F11 });
            game.Run(() =>
            {
                Assert.False(game.Engine.Window.IsBorderless);
                Assert.Equal(new Point(Engine.GameRes.X, Engine.GameRes.Y), new Point(Engine.graphics.PreferredBackBufferWidth, Engine.graphics.PreferredBackBufferHeight));
            });
            type(new[] { Keys.F11 });
            Assert.True(get(() => game.Engine.Window.IsBorderless));

            Rectangle tile = get(() => Level.S.Rows[1].Blocks[9].SourceRec);
            // Blanking one tile's SourceRec and pressing X picks the tiles again, giving back the
            // same rectangle, so the choice is repeatable.
            game.Run(() => Level.S.Rows[1].Blocks[9].SourceRec = Rectangle.Empty);
            type(new[] { Keys.X });
            Assert.Equal(tile, get(() => Level.S.Rows[1].Blocks[9].SourceRec));

            // C must force a generation-2 collection, seen as a rise in GC.CollectionCount(2).
            int collections = GC.CollectionCount(2);
            type(new[] { Keys.C });
            Assert.True(GC.CollectionCount(2) > collections);
        }

        [Fact]
        public void TheHiddenArtifacts()
        {
            play();
            // All found flags are cleared and the friend is switched on, so each unlock below is
            // seen fresh.
            game.Run(() => { Array.Clear(Engine.artifactsFound); game.Engine.friend = true; });
            put(0, 164);
            // At x 0, 200 frames of Left leave artifact 14 locked and 5 more unlock it, so pushing
            // against the left edge long enough is what counts.
            game.Frames(200, Keys.Left);
            Assert.False(get(() => Engine.artifactsFound[14]));
            game.Frames(5, Keys.Left);
            Assert.True(get(() => Engine.artifactsFound[14]));

            // A visit to y 720 followed by a return to the floor unlocks 15, and a visit to y -400
            // unlocks 10.
            put(300, 720);
            game.Frames(1);
            put(300, 164);
            game.Frames(1);
            Assert.True(get(() => Engine.artifactsFound[15]));

            put(300, -400);
            game.Frames(1);
            Assert.True(get(() => Engine.artifactsFound[10]));

            put(300, 164);
            // The friend's last line while standing near him.
            game.Run(() => game.Engine.chatIndex = Engine.helpTexts.Length - 2);
            // With chatIndex on the second-to-last help text and chatTime at 1, the next frames
            // move to the last line, which unlocks 12.
            game.SetField("chatTime", 1);
            game.Frames(2);
            Assert.True(get(() => Engine.artifactsFound[12]));

            // Three bombs thrown to land by the ship blow it up.
            for (int i = 0; i < 3; i++)
            {
                // Each bomb is thrown right from x 300 and given 60 frames to land. Three of them
                // must set shipDamage to 3, unlock 13, start the ship explosion and stop the
                // smoke.
                put(300, 164);
                game.Frames(1, Keys.Z, Keys.Right);
                game.Frames(60);
            }
            game.Run(() =>
            {
                Assert.True(Player.S.Alive);
                Assert.Equal(3, Engine.shipDamage);
                Assert.True(Engine.artifactsFound[13]);
                Assert.True(Engine.shipExplode > 0 && game.Engine.eShipExpl.SpawnEnable);
                Assert.False(game.Engine.eSmoke1.SpawnEnable);
            });

            play();
            game.Run(() => game.Engine.friend = true);
            // A bomb thrown right from x 150 reaches the friend, who is then gone, and artifact 11
            // is unlocked.
            put(150, 164);
            game.Frames(1, Keys.Z, Keys.Right);
            game.Frames(60);
            game.Run(() =>
            {
                Assert.False(game.Engine.friend);
                Assert.True(Engine.artifactsFound[11]);
            });
        }

        [Fact]
        public void TheFriendTalksCommentsShowTheShipSmokesAndBlastsFlare()
        {
            play();
            put(300, 164);
            // Thirty frames near x 300 move the chat to index 1.
            game.Frames(30);
            Assert.Equal(1, get(() => game.Engine.chatIndex));
            // Walking to x 420 gives a comment. commentTime is then zeroed, so the comment at x 5
            // is not held back by the first one.
            put(420, 164);
            game.Frames(1);
            Assert.StartsWith("The last thing I remember", get(() => Engine.commentText));
            game.Run(() => Engine.commentTime = 0);
            put(5, 164);
            game.Frames(1);
            Assert.Equal("Nothing over here..", get(() => Engine.commentText));

            // The ship's smoke rises while it stands; a blast's particles flare through three
            // frames and are gone once their 0.3 s is over.
            Particle2DSystem explosion = game.Field<Particle2DSystem>("pExplosion");
            // live copies a particle system's particles list into an array inside game.Run, so
            // later LINQ works on a snapshot.
            Func<Particle2DSystem, Particle2D[]> live = system => get(() => game.FieldOf<System.Collections.Generic.List<Particle2D>>(system, "particles").ToArray());
            // Some smoke particle must be above y 120, showing the plume rising from the ship.
            Assert.Contains(live(game.Field<Particle2DSystem>("pSmoke")), p => p.Position.Y < 120);
            game.Run(() => Engine.Explode(new Vector2(100, 150)));
            game.Frames(15);
            Particle2D[] blast = live(explosion).Where(p => p.Emitter == game.Engine.eExplosion).ToArray();
            // Blast particles draw from texture sources at X 176 and 192. Seeing both after 15
            // frames shows the flare changing frames.
            Assert.Contains(blast, p => p.TexSource.X == 176);
            Assert.Contains(blast, p => p.TexSource.X == 192);
            // Forty-five frames in all must outlast the blast's 0.3 s lifetime.
            game.Frames(30);
            Assert.DoesNotContain(live(explosion), p => p.Emitter == game.Engine.eExplosion);
        }

        [Fact]
        public void EverySoundTheGamePlaysIsThere()
        {
            // Most effects are keyed with an Audio\ prefix, while gravity and jet1 are looked up
            // under bare names.
            foreach (string name in "artifact bomb4 bombpickup die1 die2 die3 fuel jump3 jump4 jump5 stalagtite stalagtitedrop talk".Split(' '))
                Assert.True(Data.Sfx.ContainsKey("Audio\\" + name), name);
            Assert.True(Data.Sfx.ContainsKey("gravity") && Data.Sfx.ContainsKey("jet1"));
        }
    }
}
