/*
 * xUnit tests that run Scanner.Run against the local DNS-over-HTTPS server from ZenvoVan.Doh. The
 * static constructor starts that server once, on a loopback port, with a zone built from zona.txt
 * plus extra domains. Each call goes through Run, which first points the resolver variable at one
 * or more URLs, so every test chooses which resolvers are reachable and in what order. The tests
 * check scores, grades and the order of checks, the saved email report, input normalisation and
 * errors, and fallback from one resolver to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ZenvoVan.Tests
{
    // Runs Scanner against the DNS-over-HTTPS stand-in in stubs/doh, started here on a free loopback
    // port with the example zone and a few more domains for the SPF and DMARC rules.
    public class ScanTests
    {
        /// <summary>
        /// Viu is the URL of the running server. Mort points at another free port where nothing
        /// listens, so any query sent there fails.
        /// </summary>
        private static readonly string Viu, Mort;

        static ScanTests()
        {
            string zona = Path.GetTempFileName();
            // The extra lines define plus.test with +all; doua.test, which is signed and has two
            // SPF records and a quarantine policy; and neutru.test with ?all and p=none. None of
            // them has MX records.
            File.WriteAllText(zona, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zona.txt")) +
                "plus.test TXT 60 \"v=spf1 +all\"\n" +
                "signed doua.test\ndoua.test TXT 60 \"v=spf1 mx -all\"\ndoua.test TXT 60 \"v=spf1 a -all\"\n" +
                "_dmarc.doua.test TXT 60 \"v=DMARC1; p=quarantine\"\n" +
                "neutru.test TXT 60 \"v=spf1 mx ?all\"\n_dmarc.neutru.test TXT 60 \"v=DMARC1; p=none\"\n");
            int port = PortLiber();
            ZenvoVan.Doh.Program.Porneste(zona, port);
            Viu = "http://127.0.0.1:" + port + "/dns-query";
            Mort = "http://127.0.0.1:" + PortLiber() + "/dns-query";
        }

        private static int PortLiber()
        {
            // Port 0 lets the system choose a free loopback port. The listener is stopped right
            // away, so the port can be given to the server or left with nothing listening.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static ScanResult Run(string servere, string text)
        {
            // The variable applies to the whole process and Scanner reads it on every query, so
            // each call sets it just before running.
            Environment.SetEnvironmentVariable(Scanner.VariabilaDoh, servere);
            return Scanner.Run(text);
        }

        [Fact]
        public void Scanarea_da_nota_verificarile_si_raportul_cu_solutii()
        {
            ScanResult bine = Run(Viu, "bine.test"), slab = Run(Viu, "slab.test");
            // For bine.test, five ok checks and a bad site check give 100 - 20 = 80, which is
            // grade B.
            Assert.Equal(new object[] { "bine.test", "B", 80, true }, new object[] { bine.Domain, bine.Grade, bine.Score, bine.ReceivesMail });
            Assert.Equal(new[] { "ok", "ok", "ok", "ok", "ok", "bad" }, bine.Checks.Select(c => c.Status));
            Assert.Equal(new object[] { "D", 40 }, new object[] { slab.Grade, slab.Score });
            // For slab.test, two bad and two warn items give 100 - 40 - 20 = 40, which is grade D;
            // the info item for DKIM costs nothing.
            Assert.Equal(new[] { "ok", "warn", "bad", "info", "warn", "bad" }, slab.Checks.Select(c => c.Status));

            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            string cale = Raport.SalveazaCu(Raport.GenereazaScan(slab, "v1.0.0"), "Securitate-DradeLor-iT-Email-" + slab.Domain);

            string html = File.ReadAllText(cale);
            Assert.Contains("slab.test", html);
            Assert.Contains(WebUtility.HtmlEncode("Nota D (40/100)"), html);
            foreach (ScanItem c in slab.Checks)
            {
                Assert.Contains(WebUtility.HtmlEncode(c.Title), html);
                Assert.Contains(WebUtility.HtmlEncode(c.Fix), html);
            }
            File.Delete(cale);
        }

        [Theory]
        [InlineData("plus.test", "bad", "bad", "F")]
        [InlineData("doua.test", "bad", "ok", "C")]
        [InlineData("neutru.test", "warn", "warn", "D")]
        public void Regulile_SPF_DMARC_si_nota(string domeniu, string spf, string dmarc, string nota)
        {
            ScanResult r = Run(Viu, domeniu);
            Assert.Equal(spf, r.Checks.Single(c => c.Title.StartsWith("SPF")).Status);
            Assert.Equal(dmarc, r.Checks.Single(c => c.Title.StartsWith("DMARC")).Status);
            // plus.test has bad SPF, DMARC and site (-60) and warn DNSSEC (-10), giving 30 and F.
            // doua.test has bad SPF and site, giving 60 and C. neutru.test has three warn items
            // and a bad site, giving 50 and D.
            Assert.Equal(nota, r.Grade);
            // None of these domains has MX records.
            Assert.False(r.ReceivesMail);
        }

        [Fact]
        public void Intrarea_goala_sau_inexistenta_da_eroare_iar_emailul_da_domeniul()
        {
            // With only a dead resolver, a query would throw: these errors make none.
            Assert.False(Run(Mort, "").Ok);
            // Spaces, capitals and the part before @ are removed before the lookup.
            Assert.Equal("bine.test", Run(Viu, "  Contact@Bine.Test ").Domain);
            // The server answers status 3 for a name not in its zone, so Run returns an error
            // rather than a result.
            Assert.False(Run(Viu, "nu-exista.test").Ok);
        }

        [Fact]
        public void Serverele_DoH_se_incearca_pe_rand_iar_fara_niciunul_Run_arunca()
        {
            // The dead URL fails first and the live one is tried next, so the grade matches the
            // single-server run.
            Assert.Equal("B", Run(Mort + " " + Viu, "bine.test").Grade);
            // With only the dead URL, Intreaba throws, and Run lets the WebException through.
            Assert.Throws<WebException>(() => Run(Mort, "bine.test"));
        }
    }
}
