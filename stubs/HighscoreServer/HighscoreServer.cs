// A stand-in for the game's highscore server, for machines that can't reach the real one. It is not
// the real server: a small HTTP server on 127.0.0.1 that keeps the submitted scores in memory, loses
// them when it stops, and answers the four requests the game makes from them. News lines come only
// from the file given at its start.
//
//   dotnet run --project stubs/HighscoreServer -- [--port 5080] [--news FILE]
//
// FILE holds one news line a line, five tab-separated fields: id, date, title, message, link.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace HighscoreServer
{
    public class Server
    {
        class Score
        {
            public string Game, Name, Time, Custom, Mode, Version;
            public int Points;
            public int Seconds { get { int t; int.TryParse(Time, out t); return t / 10000 * 3600 + t / 100 % 100 * 60 + t % 100; } }
            public override string ToString() { return string.Join("\t", Name, Points, Time, Custom, Mode, Version); }
        }

        readonly HttpListener listener = new HttpListener();
        readonly List<Score> scores = new List<Score>();
        readonly List<string> news;

        public string Url { get; private set; }

        /// <param name="news">News lines of five tab-separated fields; other lines are left out.</param>
        public Server(int port, IEnumerable<string> news)
        {
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            this.news = news.Where(line => line.Split('\t').Length == 5).ToList();
        }

        public static void Main(string[] args)
        {
            int port = 5080;
            string[] newsLines = new string[0];
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--news") newsLines = File.ReadAllLines(args[i + 1]);
            }
            Server server = new Server(port, newsLines);
            server.Start();
            Console.WriteLine("Highscore stand-in at " + server.Url + "; set HOVER_HIGHSCORE_URL=" + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    byte[] body = Encoding.UTF8.GetBytes(Answer(context.Request.QueryString));
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception) { context.Response.StatusCode = 400; }
                context.Response.Close();
            }
        }

        /// <summary>
        /// insertscore=GAME stores a score; showscores=GAME lists the best scores, limit at most, or
        /// only those of best=NAME; stats=GAME gives the totals of name=NAME and of everyone, then
        /// the news. Lists are a score a line of tab-separated fields: name, score, time (hhmmss),
        /// custom, mode, version.
        /// </summary>
        public string Answer(NameValueCollection query)
        {
            lock (scores)
            {
                if (query["insertscore"] != null)
                {
                    scores.Add(new Score
                    {
                        Game = query["insertscore"], Name = query["name"], Points = int.Parse(query["score"]), Time = query["time"],
                        Custom = query["custom"], Mode = query["mode"], Version = query["version"]
                    });
                    return "OK";
                }
                if (query["showscores"] != null)
                {
                    IEnumerable<Score> list = scores.Where(s => s.Game == query["showscores"]);
                    if (query["best"] != null)
                        list = list.Where(s => s.Name == query["best"]);
                    list = list.OrderByDescending(s => s.Points);
                    if (query["limit"] != null)
                        list = list.Take(int.Parse(query["limit"]));
                    return string.Join("\n", list);
                }
                if (query["stats"] != null)
                {
                    List<Score> all = scores.Where(s => s.Game == query["stats"]).ToList();
                    List<Score> own = all.Where(s => s.Name == query["name"]).ToList();
                    string reply = string.Join("<br>", "STATS", own.Sum(s => s.Seconds), own.Sum(s => s.Points), own.Count,
                        all.Sum(s => s.Seconds), all.Sum(s => s.Points), all.Count);
                    if (news.Count > 0)
                        reply += "<br>" + string.Join("\t", news);
                    return reply;
                }
            }
            throw new ArgumentException("Unknown request");
        }
    }
}
