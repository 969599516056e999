// Stand-in for the game's online score server (not the real server): a plain in-memory HTTP service for ManagePoints' requests at /scores/api/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ScoreServer
{
    public class ScoreService
    {
        readonly Dictionary<string, List<int>> scores = new Dictionary<string, List<int>>();

        public static string Md5(string s)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
        }

        // requestTarget: the request line's target, a full address (as a proxy receives it) or a path; null when it is no API request
        public string Handle(string requestTarget)
        {
            string path = requestTarget;
            int start = path.IndexOf("://", StringComparison.Ordinal);
            if (start >= 0)
            {
                int slash = path.IndexOf('/', start + 3);
                path = slash < 0 ? "/" : path.Substring(slash);
            }
            int q = path.IndexOf('?');
            string query = q < 0 ? "" : path.Substring(q + 1);
            path = q < 0 ? path : path.Substring(0, q);
            if (path.TrimEnd('/') != "/scores/api") return null;
            var args = new Dictionary<string, string>();
            foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                args[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            lock (scores)
            {
                string email, score, t, key, sig, sync, who;
                int points;
                if (args.TryGetValue("score", out score) && args.TryGetValue("email", out email) && args.TryGetValue("t", out t)
                    && args.TryGetValue("key", out key) && args.TryGetValue("sig", out sig))
                {
                    if (sig != Md5(score + t + email + key) || !int.TryParse(score, out points)) return "ERROR";
                    return sig + ":" + (Submit(email, points) ? 1 : 0);
                }
                if (args.TryGetValue("email", out email) && args.TryGetValue("sync", out sync))
                {
                    if (!int.TryParse(sync.Substring(sync.LastIndexOf(':') + 1), out points)) return "ERROR";
                    return "SYNC:" + (Submit(email, points) ? 1 : 0);
                }
                if (args.TryGetValue("bestscore", out _))
                    return "TOP|" + string.Join(";", scores.SelectMany(e => e.Value.Select(p => (who: e.Key, points: p))).OrderByDescending(e => e.points)
                        .Take(10).Select(e => Md5(e.who) + ":" + e.points));
                if (args.TryGetValue("yourscore", out who))
                    return "YOUR:" + (scores.TryGetValue(who, out var list) ? string.Join(";", list.OrderByDescending(x => x)) : "");
                return "ERROR";
            }
        }

        // keeps the score; true when it is that email's new best
        bool Submit(string email, int points)
        {
            if (!scores.TryGetValue(email, out var list)) scores[email] = list = new List<int>();
            bool best = list.Count == 0 || points > list.Max();
            list.Add(points);
            return best;
        }

        public void Run(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Score server on 127.0.0.1:" + port + " (point the game at it with http_proxy=http://127.0.0.1:" + port + ")");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine() ?? "";
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    string[] parts = requestLine.Split(' ');
                    string body = parts.Length >= 2 && parts[0] == "GET" ? Handle(parts[1]) : null;
                    Console.WriteLine(requestLine + " -> " + (body ?? "404"));
                    var bytes = Encoding.UTF8.GetBytes(body ?? "Not found");
                    var head = Encoding.ASCII.GetBytes((body == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK")
                        + "\r\nContent-Type: text/plain\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head);
                    stream.Write(bytes);
                }
                catch (IOException) { }
            }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            new ScoreService().Run(args.Length > 0 ? int.Parse(args[0]) : 8080);
        }
    }
}
