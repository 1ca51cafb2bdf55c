/*
 * Rates a domain's public email and web setup from DNS answers fetched over DNS-over-HTTPS, plus
 * one HTTPS request to the site. Run normalises the input, then looks up MX, TXT for SPF, TXT at
 * _dmarc and TXT at several DKIM selectors. Each lookup goes through Intreaba, and Date reduces
 * the JSON answer to the record strings of one type. Every check appends one ScanItem to the
 * shared ScanResult through Adauga, in a fixed order, and the score and grade are computed only
 * after all items are in. Bad input and a nonexistent domain return a ScanResult with Error set,
 * while a failure of every resolver throws instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace ZenvoVan
{
    /// <summary>
    /// One line of the email report: a status string, a title and the fix shown next to it.
    /// Raport.GenereazaScan turns the status into a label.
    /// </summary>
    public sealed class ScanItem
    {
        /// <summary>
        /// "ok", "warn", "bad" or "info".
        /// </summary>
        public string Status;
        public string Title;
        /// <summary>
        /// The solution shown in the report.
        /// </summary>
        public string Fix;
    }

    /// <summary>
    /// The outcome of Scanner.Run. Either only Error is set, which makes Ok false, or the domain,
    /// score, grade, mail flag and checks are filled in.
    /// </summary>
    public sealed class ScanResult
    {
        public string Error;
        public bool Ok { get { return Error == null; } }
        public string Domain;
        public string Grade;
        public int Score;
        public bool ReceivesMail;
        public readonly List<ScanItem> Checks = new List<ScanItem>();
    }

    // =========================================================
    //  VERIFICAREA DOMENIULUI (doar informații publice, prin DNS-over-HTTPS)
    // =========================================================
    public static class Scanner
    {
        /// <summary>
        /// When set, this environment variable holds the DNS-over-HTTPS URLs to ask, separated by
        /// spaces, in place of Cloudflare's and Google's.
        /// </summary>
        public const string VariabilaDoh = "ZENVOVAN_DOH";

        /// <summary>
        /// Tried in this order when the environment variable is unset or blank.
        /// </summary>
        private static readonly string[] DohImplicit =
        { "https://cloudflare-dns.com/dns-query", "https://dns.google/resolve" };

        /// <summary>
        /// Selector names are tried in this order. A DKIM key is looked up at
        /// selector._domainkey.domain, so a key published under any other selector is not found.
        /// </summary>
        private static readonly string[] SelectoareDkim =
        { "default", "google", "selector1", "selector2", "k1", "dkim", "mail" };

        private static readonly Regex Domeniu = new Regex(
            @"^(?=.{1,253}$)([a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?\.)+[a-z][a-z0-9-]{0,61}[a-z0-9]$");

        /// <summary>
        /// DNS record type numbers for MX and TXT, as they appear in the "type" field of each JSON
        /// answer row.
        /// </summary>
        private const int TipMx = 15, TipTxt = 16;

        public static ScanResult Run(string text)
        {
            // The input is trimmed and lowercased before matching, because the pattern accepts
            // lowercase only.
            string d = (text ?? "").Trim().ToLowerInvariant();
            d = d.Substring(d.LastIndexOf('@') + 1).TrimEnd('.');
            // This check runs before any query, so empty or malformed input returns an error even
            // when no resolver is reachable.
            if (!Domeniu.IsMatch(d))
                return new ScanResult { Error = "Scrie un domeniu valid (de exemplu firmata.ro) sau o adresă de email." };

            Dictionary<string, object> mx = Intreaba(d, "MX");
            // DNS status 3 is NXDOMAIN, meaning the name does not exist at all. That is different
            // from a name that exists but has no MX records, which gives status 0 and no Answer.
            if (Convert.ToInt32(mx["Status"]) == 3)
                return new ScanResult { Error = "Domeniul " + d + " nu există." };

            ScanResult r = new ScanResult { Domain = d };
            List<string> servere = Date(mx, TipMx);
            r.ReceivesMail = servere.Count > 0;
            if (r.ReceivesMail)
                Adauga(r, "ok", "Domeniul primește email (servere MX: " + string.Join(", ", servere) + ").", "Nimic de făcut.");
            else
                Adauga(r, "info", "Domeniul nu primește email (nu are înregistrări MX).",
                    "Dacă domeniul nu trimite email, publică totuși SPF „v=spf1 -all” și DMARC „p=reject”, ca să nu poată fi falsificat.");

            // Every TXT string starting with v=spf1, in any case, is kept so that Spf can see
            // duplicates. For DMARC only the first matching string at _dmarc is used.
            Spf(r, Date(Intreaba(d, "TXT"), TipTxt).Where(t => t.StartsWith("v=spf1", StringComparison.OrdinalIgnoreCase)).ToList());
            Dmarc(r, Date(Intreaba("_dmarc." + d, "TXT"), TipTxt).FirstOrDefault(t => t.StartsWith("v=DMARC1", StringComparison.OrdinalIgnoreCase)));

            // Lookups run lazily and stop at the first selector that returns any TXT record, so at
            // most seven lookups are made.
            string selector = SelectoareDkim.FirstOrDefault(s => Date(Intreaba(s + "._domainkey." + d, "TXT"), TipTxt).Count > 0);
            if (selector != null)
                Adauga(r, "ok", "DKIM: emailurile sunt semnate (selectorul „" + selector + "”).", "Nimic de făcut.");
            else
                Adauga(r, "info", "DKIM: nu am găsit o cheie la selectoarele obișnuite (selectoarele nu sunt publice, deci poate exista).",
                    "Verifică în serviciul de email că semnarea DKIM este pornită și cheia publicată în DNS.");

            // DNSSEC is judged from the AD flag of the MX answer. A response without that flag
            // counts as unsigned.
            if (mx.ContainsKey("AD") && Convert.ToBoolean(mx["AD"]))
                Adauga(r, "ok", "DNSSEC: răspunsurile DNS ale domeniului sunt semnate.", "Nimic de făcut.");
            else
                Adauga(r, "warn", "DNSSEC: domeniul nu este semnat, răspunsurile DNS pot fi falsificate.",
                    "Activează DNSSEC la furnizorul DNS și publică cheia (DS) la registrar.");

            // The site check runs last, so its item is always the last in Checks.
            Site(r);

            // Each bad item costs 20 points and each warn item 10, while ok and info cost nothing.
            // For example, two bad and two warn items give 100 - 40 - 20 = 40, which is grade D. A
            // score below zero still maps to F.
            r.Score = 100 - 20 * r.Checks.Count(c => c.Status == "bad") - 10 * r.Checks.Count(c => c.Status == "warn");
            // In step with MainForm's colours: A and B green (75+), C yellow (60–74), D and F red.
            r.Grade = r.Score >= 90 ? "A" : (r.Score >= 75 ? "B" : (r.Score >= 60 ? "C" : (r.Score >= 40 ? "D" : "F")));
            return r;
        }

        private static void Adauga(ScanResult r, string status, string titlu, string solutie)
        {
            r.Checks.Add(new ScanItem { Status = status, Title = titlu, Fix = solutie });
        }

        private static void Spf(ScanResult r, List<string> spf)
        {
            const string Solutie = "Publică o singură înregistrare SPF care se termină cu „-all”, de exemplu „v=spf1 mx -all”.";
            // Having no SPF string and having more than one are both bad, and both stop here
            // without looking at the all mechanism.
            if (spf.Count == 0)
            {
                Adauga(r, "bad", "SPF lipsește: oricine poate trimite emailuri în numele domeniului.", Solutie);
                return;
            }
            if (spf.Count > 1)
            {
                Adauga(r, "bad", "SPF: " + spf.Count + " înregistrări SPF; serverele le resping pe toate.", Solutie);
                return;
            }
            // Without an "all" mechanism the result is neutral, as with "?all".
            Match m = Regex.Match(spf[0], @"(?:^|\s)([-+~?]?)all(?:\s|$)", RegexOptions.IgnoreCase);
            // An empty qualifier is SPF's default "+", so "v=spf1 mx all" falls in the same bad
            // branch as "+all". "~" and "?" land in the warn branch.
            string q = m.Success ? m.Groups[1].Value : "?";
            if (q == "" || q == "+")
                Adauga(r, "bad", "SPF se termină cu „+all”: permite oricui să trimită în numele domeniului.", Solutie);
            else if (q == "-")
                Adauga(r, "ok", "SPF strict („-all”): doar serverele firmei pot trimite.", "Nimic de făcut.");
            else
                Adauga(r, "warn", "SPF permisiv („" + q + "all”): emailurile falsificate sunt doar marcate, nu respinse.", Solutie);
        }

        private static void Dmarc(ScanResult r, string dmarc)
        {
            const string Solutie = "Publică la _dmarc o politică DMARC „p=quarantine” sau „p=reject”, de exemplu „v=DMARC1; p=reject”.";
            // The p tag is taken at the record start or after a semicolon, ignoring spaces and
            // case. A null record is matched as an empty string, so the group is simply empty.
            Match m = Regex.Match(dmarc ?? "", @"(?:^|;)\s*p\s*=\s*(\w+)", RegexOptions.IgnoreCase);
            string p = m.Groups[1].Value.ToLowerInvariant();
            // A missing record is bad, quarantine or reject is ok, and any other value, including
            // a record with no p tag, is warn.
            if (dmarc == null)
                Adauga(r, "bad", "DMARC lipsește: emailurile falsificate în numele firmei ajung la destinatari.", Solutie);
            else if (p == "quarantine" || p == "reject")
                Adauga(r, "ok", "DMARC activ („p=" + p + "”): emailurile falsificate sunt oprite.", "Nimic de făcut.");
            else
                Adauga(r, "warn", "DMARC doar monitorizează („p=none”): emailurile falsificate trec.", Solutie);
        }

        private static void Site(ScanResult r)
        {
            const string Solutie = "Instalează pe site un certificat HTTPS valid (de exemplu gratuit, de la Let's Encrypt) și reînnoiește-l automat.";
            try
            {
                // Only https on the bare domain is tried, with a 10-second timeout. The body is
                // never read; the response is disposed at once.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://" + r.Domain + "/");
                req.Timeout = 10000;
                using (req.GetResponse()) { }
            }
            catch (WebException ex)
            {
                // An HTTP error status still came over a valid certificate.
                if (ex.Response == null)
                {
                    // With no response, the connection or TLS handshake itself failed.
                    // TrustFailure means the certificate was rejected; any other status, such as a
                    // timeout or a name-resolution failure, is shown by its WebExceptionStatus
                    // name.
                    Adauga(r, "bad", ex.Status == WebExceptionStatus.TrustFailure
                        ? "Site-ul https://" + r.Domain + " are un certificat care nu este valid."
                        : "Site-ul https://" + r.Domain + " nu răspunde prin HTTPS (" + ex.Status + ").", Solutie);
                    return;
                }
                // The error response is closed to release the connection, and control then falls
                // through to the ok item below.
                ex.Response.Close();
            }
            Adauga(r, "ok", "Site-ul https://" + r.Domain + " răspunde printr-un certificat valid.", "Nimic de făcut.");
        }

        // Întrebare DNS-over-HTTPS (JSON): primul server care răspunde; dacă niciunul nu răspunde, aruncă.
        private static Dictionary<string, object> Intreaba(string nume, string tip)
        {
            // The variable is read on every query, so changing it between runs takes effect at
            // once; the tests rely on this.
            string lista = Environment.GetEnvironmentVariable(VariabilaDoh);
            // A null separator array splits on any whitespace, and empty entries are dropped, so
            // several spaces between URLs do no harm.
            string[] servere = string.IsNullOrWhiteSpace(lista) ? DohImplicit : lista.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Exception ultima = null;
            foreach (string url in servere)
            {
                try
                {
                    // The name is percent-escaped for the query string, while tip is passed as a
                    // literal such as "MX" or "TXT".
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url + "?name=" + Uri.EscapeDataString(nume) + "&type=" + tip);
                    req.Accept = "application/dns-json";
                    // Each server gets its own 8-second timeout before the next one is tried.
                    req.Timeout = 8000;
                    using (WebResponse resp = req.GetResponse())
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                        return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(sr.ReadToEnd());
                }
                catch (Exception ex) { ultima = ex; }
            }
            // Reached only when every server has failed, with the last failure kept as the inner
            // exception. Run does not catch this, so callers see a WebException.
            throw new WebException("Niciun server DNS-over-HTTPS nu a răspuns.", ultima);
        }

        // Datele rândurilor din Answer cu tipul cerut; la TXT, bucățile dintre ghilimele sunt lipite.
        private static List<string> Date(Dictionary<string, object> raspuns, int tip)
        {
            object ans;
            // If Answer is missing or is not an array, as for a name with no records of the asked
            // type, the result is an empty list.
            if (!raspuns.TryGetValue("Answer", out ans) || !(ans is object[])) return new List<string>();
            // Rows of other types in the answer are filtered out by type number. A TXT datum such
            // as "\"v=spf1 \" \"-all\"" has its quoted pieces joined into "v=spf1 -all", and
            // backslash escapes stay as written.
            return ((object[])ans).Cast<Dictionary<string, object>>()
                .Where(a => Convert.ToInt32(a["type"]) == tip)
                .Select(a => Convert.ToString(a["data"]))
                .Select(s => tip != TipTxt || !s.StartsWith("\"") ? s
                    : string.Concat(Regex.Matches(s, "\"((?:[^\"\\\\]|\\\\.)*)\"").Cast<Match>().Select(m => m.Groups[1].Value)))
                .ToList();
        }
    }
}
