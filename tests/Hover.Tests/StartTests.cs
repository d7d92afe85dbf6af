/*
 * Starts level 7, runs five frames, and checks that the player is alive, that the second row is
 * solid rock except for a gap at column 5, and that the font1 font is loaded.
 */
using Xunit;

namespace Hover.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture game;
        public StartTests(GameFixture game) { this.game = game; }

        [Fact]
        public void TheGameStartsOnALevelWithOneWayDown()
        {
            game.Run(() => game.Engine.StartLevel(7));
            game.Frames(5);
            game.Run(() =>
            {
                Assert.True(Player.S.Alive);
                Row second = Level.S.Rows[1];
                for (int i = 0; i < 16; i++)
                    Assert.Equal(i != 5, second.Blocks[i] != null && second.Blocks[i].Type == BlockType.Block);
                Assert.NotNull(Data.Font["font1"]);
            });
        }
    }
}
