/*
 * Checks the online highscore path, both against the fixture's server and against a local
 * HttpListener with canned replies. die sets a name and a score, dies, and waits until fetchScore
 * is clear and the list shows the entry, so the submit and the read-back must both finish.
 * fetchFrom points Engine.highscoreUrl at the canned server, sets fetchScore to start a fetch,
 * waits for success or a counted failure, and then restores the fixture's URL. Engine statics are
 * shared between tests, so each one waits for any fetch in progress before starting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Hover.Tests
{
    [Collection("Game")]
    public class HighscoreTests
    {
        readonly GameFixture game;
        public HighscoreTests(GameFixture game) { this.game = game; }

        void die(string name, int score)
        {
            game.Run(() =>
            {
                Engine.SetName = name;
                game.Engine.StartLevel(3);
                Engine.Score = score;
                Player.S.Die(DeathReason.Fall);
            });
            // The list text separates name and score with two spaces.
            GameFixture.WaitFor(() => !Engine.fetchScore && game.Field<string>("highscore").Contains(name + "  " + score));
        }

        [Fact]
        public void ADeathSubmitsTheScoreAndTheDeathScreenReadsTheListsBack()
        {
            die("Alice", 500);
            die("Bob", 400);
            Assert.Contains("Alice  500", game.Field<string>("highscore"));
            Assert.StartsWith("400 (", game.Field<string>("highscoreper"));
            string[] stats = game.Field<string[]>("hsStats");
            Assert.Equal(new[] { "400", "1" }, new[] { stats[2], stats[3] });
            Assert.True(int.Parse(stats[6]) >= 2);
            OnlineMessage news = Assert.Single(game.Field<List<OnlineMessage>>("msgsThreaded"));
            Assert.Equal(new[] { "NEWS", "A new level is out", "http://example.com/news" }, new[] { news.Title, news.Message, news.Link });
        }

        [Fact]
        public void F3OnANewsLineHandsItsLinkToTheShell()
        {
            die("Carol", 10);
            string dir = Directory.CreateTempSubdirectory().FullName, opened = Path.Combine(dir, "opened");
            // A shell script named xdg-open, placed first on PATH, writes its first argument to a
            // file, capturing what the game hands to the desktop opener.
            File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            File.SetUnixFileMode(Path.Combine(dir, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                game.Frames(1, Keys.F3);
                // The script runs in a process of its own, so the test polls until the file has
                // content.
                GameFixture.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
                Assert.Equal("http://example.com/news\n", File.ReadAllText(opened));
            }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
        }

        /// <summary>
        /// Points the game at a server that gives these replies, asks for a fetch, and waits until
        /// it has passed or failed.
        /// </summary>
        void fetchFrom(string list, string stats)
        {
            HttpListener canned = new HttpListener();
            string url = "http://127.0.0.1:" + GameFixture.FreePort() + "/";
            canned.Prefixes.Add(url);
            canned.Start();
            new Thread(() =>
            {
                while (canned.IsListening)
                {
                    HttpListenerContext c;
                    // GetContext throws once the listener is closed, which ends this thread.
                    try { c = canned.GetContext(); } catch (Exception) { return; }
                    // Requests carrying a stats query parameter get the stats reply, and all
                    // others get the list.
                    byte[] body = Encoding.UTF8.GetBytes(c.Request.QueryString["stats"] != null ? stats : list);
                    c.Response.OutputStream.Write(body, 0, body.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            // Waits for any earlier fetch to finish, so that fetch cannot land on the canned
            // server.
            GameFixture.WaitFor(() => !Engine.fetchScore);
            Engine.highscoreUrl = url;
            Engine.fetchScore = true;
            // A failed reply need not clear fetchScore, so a rise in hsFail also ends the wait.
            GameFixture.WaitFor(() => !Engine.fetchScore || game.Field<int>("hsFail") > 0);
            Engine.highscoreUrl = game.Highscores.Url;
            canned.Close();
        }

        [Fact]
        public void RepliesAreReadByTheirRules()
        {
            string row = "\t1\t2\t3\t4\t5\n";
            // Seven full rows and one with a field missing. The short row is dropped, the first
            // five fill highscore and the next two fill highscore2, numbered 1 to 7. In the stats
            // reply, the non-number in the fourth <br> field shows as "..." in hsStats[3].
            fetchFrom("a" + row + "b" + row + "short\t1\t2\t3\t4\nc" + row + "d" + row + "e" + row + "f" + row + "g" + row,
                "head<br>60<br>7<br>nan<br>1<br>2<br>3");
            Assert.Equal("1: a  1\n2: b  1\n3: c  1\n4: d  1\n5: e  1\n", game.Field<string>("highscore"));
            Assert.Equal("6: f  1\n7: g  1\n", game.Field<string>("highscore2"));
            Assert.Equal("...", game.Field<string[]>("hsStats")[3]);

            // An empty list counts as a failure: fetchScore stays set and hsStats is untouched.
            // Once the URL is restored, the fetch still pending completes with hsFail back at 0.
            fetchFrom("", "head<br>1<br>2");
            Assert.True(Engine.fetchScore);
            Assert.Equal("...", game.Field<string[]>("hsStats")[3]);
            GameFixture.WaitFor(() => !Engine.fetchScore && game.Field<int>("hsFail") == 0);
        }
    }
}
