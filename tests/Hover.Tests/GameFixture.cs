using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Hover;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hover.Tests
{
    /// <summary>
    /// One Engine for the whole run, made and driven on a thread of its own, since its graphics
    /// context belongs to the thread that made it. Keys are pressed through the keyboard state
    /// that the platform fills from the window's events.
    /// </summary>
    public class GameFixture : IDisposable
    {
        static readonly List<Keys> keysDown = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        internal Engine Engine;
        internal HighscoreServer.Server Highscores = new HighscoreServer.Server(FreePort(), new[] { "1\t2026-12-01\tNEWS\tA new level is out\thttp://example.com/news" });

        public GameFixture()
        {
            Highscores.Start();
            Engine.highscoreUrl = Highscores.Url;
            new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();
            Run(() =>
            {
                Engine = new Engine();
                Engine.IsFixedTimeStep = false;
                Engine.RunOneFrame();
            });
        }

        public void Run(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Runs the game loop for the given frames with these keys held.
        /// </summary>
        public void Frames(int count, params Keys[] held)
        {
            Run(() =>
            {
                keysDown.Clear();
                keysDown.AddRange(held);
                for (int i = 0; i < count; i++)
                    Engine.RunOneFrame();
                keysDown.Clear();
            });
        }

        /// <summary>
        /// Waits up to ten seconds for the highscore workers, which run on threads of their own.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        internal T Field<T>(string name)
        {
            return FieldOf<T>(Engine, name);
        }

        internal T FieldOf<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        internal void SetField(string name, object value)
        {
            typeof(Engine).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Engine, value);
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Run(() => Engine.Dispose());
            work.CompleteAdding();
            Highscores.Stop();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
