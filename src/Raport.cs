/*
 * Builds the HTML reports as strings and writes them to the current user's Desktop. Genereaza
 * turns a list of Rezultat rows into one table per layer of Verificator.Straturi, each followed by
 * its optional questions, then adds sections made only of questions. GenereazaScan turns a
 * ScanResult into a single table. Both start from Inceput, which writes the head, the style and a
 * dated title, and they pass every piece of text through H so it is HTML-encoded. Saving is a
 * separate step: the caller passes the finished string to Salveaza or SalveazaCu, which return the
 * written path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ZenvoVan
{
    // =========================================================
    //  RAPOARTELE HTML (salvate pe Desktop)
    // =========================================================
    public static class Raport
    {
        /// <summary>
        /// The class names OK, ATENTIE, RISC and INFO match the Stare names, because Genereaza
        /// writes a row's Stare straight into the class attribute; renaming either side loses the
        /// colour.
        /// </summary>
        private const string Stil =
            "body{font-family:'Segoe UI',sans-serif;color:#1B2733;max-width:900px;margin:24px auto}" +
            "table{border-collapse:collapse;width:100%}td,th{border:1px solid #d0d7de;padding:6px;text-align:left;vertical-align:top}" +
            ".OK{color:#1A7F37}.ATENTIE{color:#9A6700}.RISC{color:#CF222E}.INFO{color:#57606A}";

        // INFO nu intră în niciun număr.
        public static void Numara(IEnumerable<Rezultat> rezultate, out int riscuri, out int atentie, out int ok)
        {
            // For the states RISC, RISC, ATENTIE, OK and INFO this gives 2, 1 and 1, and an empty
            // sequence gives 0, 0 and 0.
            riscuri = atentie = ok = 0;
            foreach (Rezultat r in rezultate)
            {
                if (r.Stare == Stare.RISC) riscuri++;
                else if (r.Stare == Stare.ATENTIE) atentie++;
                else if (r.Stare == Stare.OK) ok++;
            }
        }

        /// <summary>
        /// Every piece of report text goes through here. Null becomes empty, and characters such as
        /// &lt; and &amp; are escaped, so row text cannot break the markup.
        /// </summary>
        private static string H(string text)
        {
            return WebUtility.HtmlEncode(text ?? "");
        }

        /// <summary>
        /// Any value other than OK, ATENTIE and RISC, which in practice means INFO, reads as
        /// "Info".
        /// </summary>
        private static string InCuvinte(Stare st)
        {
            switch (st)
            {
                case Stare.OK: return "În regulă";
                case Stare.ATENTIE: return "De verificat";
                case Stare.RISC: return "Risc";
                default: return "Info";
            }
        }

        /// <summary>
        /// Returns an open builder: html, head and body are opened here, and the caller must append
        /// the closing tags. The title is used both in the title element and as the h1.
        /// </summary>
        private static StringBuilder Inceput(string titlu, string versiune)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<!DOCTYPE html><html lang=\"ro\"><head><meta charset=\"utf-8\"><title>").Append(H(titlu))
              .Append("</title><style>").Append(Stil).Append("</style></head><body><h1>").Append(H(titlu)).Append("</h1>");
            // Uses local time in dd.MM.yyyy HH:mm form, followed by the version string the caller
            // passes.
            sb.Append("<p>").Append(H("Data: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm") + " · Securitate DradeLor iT " + versiune)).Append("</p>");
            return sb;
        }

        private static void Intrebari(StringBuilder sb, string strat)
        {
            string[] intrebari;
            // A layer or subject with no entry in Verificator.Intrebari gets no question section
            // at all, rather than an empty list.
            if (!Verificator.Intrebari.TryGetValue(strat, out intrebari)) return;
            sb.Append("<h3>Întrebări opționale</h3><ul>");
            foreach (string q in intrebari)
                sb.Append("<li>").Append(H(q)).Append(" &#9744; Da &#9744; Nu</li>");
            sb.Append("</ul>");
        }

        public static string Genereaza(List<Rezultat> rezultate, string versiune)
        {
            StringBuilder sb = Inceput("Raportul de securitate al calculatorului", versiune);
            int rs, at, ok;
            // The summary uses the same Numara counts, so INFO rows never appear in it.
            Numara(rezultate, out rs, out at, out ok);
            sb.Append("<p><b>").Append(H("Rezumat: " + rs + " riscuri, " + at + " de verificat, " + ok + " în regulă.")).Append("</b></p>");
            // Layers follow the order of Verificator.Straturi and are numbered from 1. A row whose
            // Strat is not in that array never appears in the report.
            for (int i = 0; i < Verificator.Straturi.Length; i++)
            {
                string strat = Verificator.Straturi[i];
                sb.Append("<h2>").Append(H((i + 1) + ". " + strat)).Append("</h2>");
                sb.Append("<table><tr><th>Verificare</th><th>Stare</th><th>Explicație</th></tr>");
                foreach (Rezultat r in rezultate.Where(x => x.Strat == strat))
                {
                    // When Masurat is false the label gets " (nemăsurat automat)" added, so an
                    // unmeasured INFO row reads "Info (nemăsurat automat)".
                    sb.Append("<tr><td>").Append(H(r.Verificare)).Append("</td><td class=\"").Append(r.Stare).Append("\">")
                      .Append(H(InCuvinte(r.Stare) + (r.Masurat ? "" : " (nemăsurat automat)")))
                      .Append("</td><td>").Append(H(r.Detaliu)).Append("</td></tr>");
                }
                sb.Append("</table>");
                Intrebari(sb, strat);
            }
            // Subjects in DoarIntrebari get a heading and their questions, but no results table
            // and no number.
            foreach (string subiect in Verificator.DoarIntrebari)
            {
                sb.Append("<h2>").Append(H(subiect)).Append("</h2>");
                Intrebari(sb, subiect);
            }
            return sb.Append("</body></html>").ToString();
        }

        public static string GenereazaScan(ScanResult r, string versiune)
        {
            StringBuilder sb = Inceput("Email și domeniu: " + r.Domain, versiune);
            // A domain without MX records gets a note after the grade, for example "Nota F
            // (30/100) · domeniul nu primește email".
            sb.Append("<p><b>").Append(H("Nota " + r.Grade + " (" + r.Score + "/100)")).Append("</b>")
              .Append(r.ReceivesMail ? "" : H(" · domeniul nu primește email")).Append("</p>");
            sb.Append("<table><tr><th>Stare</th><th>Verificare</th><th>Soluție</th></tr>");
            foreach (ScanItem c in r.Checks)
            {
                // Any status string other than "ok", "warn" and "bad", including "info", falls
                // through to "Info".
                string eti = c.Status == "ok" ? "În regulă" : (c.Status == "warn" ? "De îmbunătățit" : (c.Status == "bad" ? "Risc" : "Info"));
                sb.Append("<tr><td>").Append(H(eti)).Append("</td><td>").Append(H(c.Title))
                  .Append("</td><td>").Append(H(c.Fix)).Append("</td></tr>");
            }
            return sb.Append("</table></body></html>").ToString();
        }

        // Raportul calculatorului, pe Desktop, în stilul numelui raportului de email.
        public static string Salveaza(string html)
        {
            // The file name carries the machine name, so a second save on the same machine
            // replaces the first file.
            return SalveazaCu(html, "Securitate-DradeLor-iT-Calculator-" + Environment.MachineName);
        }

        public static string SalveazaCu(string html, string nume)
        {
            // The Desktop folder must already exist; the tests create it before saving.
            string cale = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), nume + ".html");
            // Written as UTF-8 with a byte-order mark, matching the meta charset set in Inceput.
            // An existing file with that name is overwritten.
            File.WriteAllText(cale, html, new UTF8Encoding(true));
            return cale;
        }
    }
}
