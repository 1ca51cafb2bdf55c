// Stand-in for the public DNS-over-HTTPS resolvers (Cloudflare, Google), which cannot be reached
// here. A small DNS-over-HTTPS JSON server on a loopback port that answers from a zone file, with
// only what Scanner sends and reads: GET ?name=…&type=… gives Status 3 for a name the zone does not
// hold, Status 0 with no Answer for a known name without that type, else Answer rows (name, type,
// TTL, data), with AD set for names the zone marks as signed.
// Start: mono doh.exe <zone file> <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace ZenvoVan.Doh
{
    public static class Program
    {
        private static readonly Dictionary<string, int> Tipuri = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "A", 1 }, { "MX", 15 }, { "TXT", 16 },
        };

        public static void Main(string[] args)
        {
            Porneste(args[0], int.Parse(args[1]));
            Console.WriteLine("DNS-over-HTTPS: http://127.0.0.1:" + args[1] + "/dns-query");
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Nume(string n)
        {
            return n.Trim().TrimEnd('.').ToLowerInvariant();
        }

        public static HttpListener Porneste(string fisierZona, int port)
        {
            List<string[]> randuri = new List<string[]>();
            List<string> semnate = new List<string>();
            foreach (string linie in File.ReadAllLines(fisierZona).Select(l => l.Trim()))
            {
                if (linie == "" || linie.StartsWith("#")) continue;
                string[] p = linie.Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
                if (p[0] == "signed") semnate.Add(Nume(p[1]));
                else randuri.Add(new[] { Nume(p[0]), p[1].ToUpperInvariant(), p[2], p[3].Trim() });
            }

            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            new Thread(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = server.GetContext(); }
                    catch { return; }
                    string nume = Nume(ctx.Request.QueryString["name"] ?? "");
                    string tip = (ctx.Request.QueryString["type"] ?? "A").ToUpperInvariant();
                    Dictionary<string, object> raspuns = new Dictionary<string, object>();
                    List<string[]> alNumelui = randuri.Where(r => r[0] == nume).ToList();
                    raspuns["Status"] = alNumelui.Count == 0 ? 3 : 0;
                    raspuns["AD"] = semnate.Any(s => nume == s || nume.EndsWith("." + s));
                    List<object> ans = alNumelui.Where(r => r[1] == tip).Select(r => (object)new Dictionary<string, object>
                    {
                        { "name", r[0] + "." }, { "type", Tipuri[r[1]] }, { "TTL", int.Parse(r[2]) }, { "data", r[3] },
                    }).ToList();
                    if (ans.Count > 0) raspuns["Answer"] = ans;
                    byte[] corp = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(raspuns));
                    ctx.Response.ContentType = "application/dns-json";
                    ctx.Response.OutputStream.Write(corp, 0, corp.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return server;
        }
    }
}
