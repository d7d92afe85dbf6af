/*
 * Samples the Tools.Randomize helpers thousands of times and checks their bounds. Integer and
 * float upper bounds are exclusive, and colour channels stay within the given range except where a
 * minimum high value lifts one of them.
 */
using Tools;
using Xunit;

namespace Hover.Tests
{
    public class RandomizeTests
    {
        [Fact]
        public void ValuesStayInTheirRanges()
        {
            for (int i = 0; i < 2000; i++)
            {
                Assert.InRange(Randomize.Int(3, 7), 3, 6);
                float f = Randomize.Float(2, 6);
                Assert.True(f >= 2 && f < 6);
                var v = Randomize.Vector2(1, 2);
                Assert.True(v.X >= 1 && v.X < 2 && v.Y >= 1 && v.Y < 2);
                var c = Randomize.Color();
                // Default colours never reach 255 in any channel.
                Assert.True(c.R < 255 && c.G < 255 && c.B < 255);
            }
        }

        [Fact]
        public void AColorBelowItsMinHighValueHasOneChannelRaisedToIt()
        {
            for (int i = 0; i < 500; i++)
            {
                // Channels drawn from 0 to 9 all fall short of 200, so exactly one is raised to
                // 200 and the other two stay under 10.
                var dark = Randomize.Color(0, 10, 200);
                var channels = new[] { dark.R, dark.G, dark.B };
                Assert.Single(channels, b => b == 200);
                Assert.Equal(2, System.Linq.Enumerable.Count(channels, b => b < 10));

                // When every channel already starts at 200 or more, none is changed.
                var bright = Randomize.Color(200, 256, 100);
                Assert.True(bright.R >= 200 && bright.G >= 200 && bright.B >= 200);
            }
        }
    }
}
