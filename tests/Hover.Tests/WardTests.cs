/*
 * Exercises the Ward debugging tools: watches, show and hide filters, counters, logging, a timer
 * graph drawn into a render target, and watch values kept in a registry file. Each test gets a
 * fresh temporary HOME before Ward.Initialize runs, and Dispose restores the real one, so a
 * registry file written by one test is never read by another. Private fields such as Counters,
 * Timers and graphics are reached by reflection. Ward's state is static, so tests remove the
 * watches they make.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Hover.Tests
{
    /// <summary>
    /// Ward's registry is the stand-in's file under the user's home, here a home of the test's own.
    /// The game's graphics device draws the panels.
    /// </summary>
    [Collection("Game")]
    public class WardTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own directory.
        /// </summary>
        readonly string home = Directory.CreateTempSubdirectory().FullName;
        readonly string realHome = Environment.GetEnvironmentVariable("HOME");
        readonly GameFixture game;

        public class Holder { public string Text; }

        public WardTests(GameFixture game)
        {
            this.game = game;
            Environment.SetEnvironmentVariable("HOME", home);
            // Initialize runs after HOME changes, so the registry is looked up under the new home.
            Ward.Initialize("Software\\HoverTests\\");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", realHome);
        }

        [Fact]
        public void AWatchIsMadeUpdatedAndReplacedByAnotherType()
        {
            Ward.xWatchInt made = Ward.Watch("Test.value", 5);
            // Watching the same name again returns the existing watch with its value updated.
            Assert.Same(made, Ward.Watch("Test.value", 7));
            Assert.Equal(7, made.Value);
            // A value of another type under the same name replaces the watch with a new
            // xWatchString.
            Ward.xWatchString replaced = Ward.Watch("Test.value", "seven");
            Assert.Equal("seven", replaced.Value);
            Ward.RemoveWatch("Test.value");

            // A member holding null is read as such every update.
            Ward.WatchVariable("Test", new Holder(), "Text").UpdateValue();
            Ward.RemoveWatch("Test.Text");
        }

        [Fact]
        public void ShowFiltersWinOverHideFilters()
        {
            Ward.xWatchInt one = Ward.Watch("Filter.one", 1), two = Ward.Watch("Filter.two", 2);
            // Filters match part of the name without regard to case, so FILTER hides both
            // Filter.one and Filter.two.
            Ward.HideWatch("FILTER");
            Assert.False(one.Visible || two.Visible);
            Ward.ShowWatch("two");
            Assert.False(one.Visible);
            Assert.True(two.Visible);

            // Taking a filter back re-checks the watches.
            Ward.HideWatch("two");
            Assert.False(two.Visible);
            // Showing "filter" matches both watches and, since show beats hide, makes them visible
            // despite the hide filters for FILTER and two.
            Ward.ShowWatch("filter");
            Assert.True(one.Visible && two.Visible);
            Ward.RemoveWatch("Filter.one");
            Ward.RemoveWatch("Filter.two");
        }

        [Fact]
        public void CountsGoByLowerCasedNamesAndAddedAmountsOnlyWhileActive()
        {
            // Counters is private and keyed by lower-cased name, and TwoInts.One holds the running
            // count.
            var counters = (Dictionary<string, TwoInts>)typeof(Ward).GetField("Counters", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Ward.Count("Hits");
            Ward.Count("hits");
            Assert.Equal(2, counters["hits"].One);
            Ward.Active = false;
            // With Active false the 5 is dropped. Once Active is true again, HITS adds 5 to reach
            // 7.
            Ward.Count("Hits", 5);
            Assert.Equal(2, counters["hits"].One);
            Ward.Active = true;
            Ward.Count("HITS", 5);
            Ward.Active = false;
            Assert.Equal(7, counters["hits"].One);
        }

        [Fact]
        public void LogSkipsSeenMessagesOnlyWhenAsked()
        {
            int logged = 0;
            LogEvent count = (msg, type) => logged++;
            Ward.OnLog += count;
            Ward.Log("once");
            // Passing true skips a message already logged, so the second "once" is dropped while
            // the third, sent without the flag, goes through.
            Ward.Log("once", true);
            Ward.Log("once");
            // "fresh" has not been seen before, so the skip flag lets it through, making three
            // events in all.
            Ward.Log("fresh", Ward.LogType.GeneralEvent, true);
            Ward.OnLog -= count;
            Assert.Equal(3, logged);
            // An empty message throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => Ward.Log(""));
        }

        [Fact]
        public void AGraphWritesItsTimesBesideIt()
        {
            game.Run(() =>
            {
                GraphicsDevice gd = game.Engine.GraphicsDevice;
                // Ward draws through its private graphics field, which is set here to the game's
                // device.
                typeof(Ward).GetField("graphics", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, gd);
                Ward.SetGraph("Frame", 16, 40, 20, false, Color.Transparent);
                // A Work timer under Frame with LatestTime 8 gives the graph a line to show.
                Ward.CreateTimer("Frame", "Work").LatestTime = 8;
                object graph = ((IDictionary)typeof(Ward).GetField("Timers", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))["Frame"];
                // Update is invoked on the graph before Draw, so the graph has taken in the
                // timer's time before it is drawn.
                graph.GetType().GetMethod("Update").Invoke(graph, null);

                // Drawing into a 200 by 40 target lets the pixels be read back afterwards.
                RenderTarget2D target = new RenderTarget2D(gd, 200, 40);
                gd.SetRenderTarget(target);
                gd.Clear(Color.Transparent);
                SpriteBatch sb = new SpriteBatch(gd);
                sb.Begin();
                graph.GetType().GetMethod("Draw").Invoke(graph, new object[] { sb, Engine.font1 });
                sb.End();
                gd.SetRenderTarget(null);
                Color[] pixels = new Color[200 * 40];
                target.GetData(pixels);
                // The graph's name and total, and under them the timer's line.
                Assert.Contains(pixels.Where((c, i) => i % 200 > 44 && i / 200 < Engine.font1.LineSpacing), c => c.A > 0);
                // The pixel array runs row by row across the 200-wide target, so i % 200 is x and
                // i / 200 is y. Opaque pixels must appear to the right of x 44 both within the
                // first line's height and below it.
                Assert.Contains(pixels.Where((c, i) => i % 200 > 44 && i / 200 > Engine.font1.LineSpacing), c => c.A > 0);
            });
        }

        [Fact]
        public void AWatchKeptInTheRegistryHasItsValueWhenMadeAgain()
        {
            Ward.xWatchFloat kept = Ward.Watch("Kept.speed", 1f, 0, 10, null, true);
            // EditAdd raises the float from 1 to 1.02.
            kept.EditAdd();
            Ward.RemoveWatch("Kept.speed");
            // The last argument true keeps the value in the registry, so the watch made again with
            // a default of 1 comes back at 1.02.
            Assert.Equal(1.02f, Ward.Watch("Kept.speed", 1f, 0, 10, null, true).Value);
            // The registry is the .ward-registry file in HOME, with name and value separated by
            // tabs.
            Assert.Contains("\tKept.speed\t1.02", File.ReadAllText(Path.Combine(home, ".ward-registry")));
            Ward.RemoveWatch("Kept.speed");
        }
    }
}
