/*
 * xUnit tests for the computer check and its report. One test runs every layer of Verificator,
 * saves the report to the Desktop and checks that the summary, every layer, every row and the
 * questions appear HTML-encoded. A theory writes a single registry value, runs one layer and
 * checks the state of a named row. A last test checks that Numara leaves INFO out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Win32;
using Xunit;

namespace ZenvoVan.Tests
{
    // The registry checks read Mono's registry, which MONO_REGISTRY_PATH points at a folder of the test run.
    public class CalculatorTests
    {
        /// <summary>
        /// Encodes the same way as the report, so expected strings can be searched for in the saved
        /// HTML.
        /// </summary>
        private static string H(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        [Fact]
        public void Verificarea_salveaza_pe_Desktop_raportul_cu_straturile_randurile_si_intrebarile()
        {
            // Saving fails if the Desktop folder is absent, so it is created first.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            Verificator ver = new Verificator();
            // Every layer runs on one Verificator, so its Rezultate collects the rows of all of
            // them.
            for (int i = 0; i < Verificator.Straturi.Length; i++) ver.RuleazaStrat(i);
            int rs, at, ok;
            Raport.Numara(ver.Rezultate, out rs, out at, out ok);

            string cale = Raport.Salveaza(Raport.Genereaza(ver.Rezultate, "v1.0.0"));

            string html = File.ReadAllText(cale);
            // The counts are recomputed with Numara on the same rows, so this checks the wording
            // rather than particular numbers.
            Assert.Contains(H("Rezumat: " + rs + " riscuri, " + at + " de verificat, " + ok + " în regulă."), html);
            foreach (string strat in Verificator.Straturi)
            {
                Assert.Contains(H(strat), html);
                // Every layer must yield at least one row.
                Assert.Contains(ver.Rezultate, r => r.Strat == strat);
            }
            foreach (Rezultat r in ver.Rezultate)
            {
                Assert.Contains(H(r.Verificare), html);
                Assert.Contains(H(r.Detaliu), html);
            }
            // Under Mono, WMI and COM are missing, so some rows are not measured.
            Assert.Contains(H("Info (nemăsurat automat)"), html);
            // Questions under the Familie and Backup keys must be printed as well.
            foreach (string q in Verificator.Intrebari["Familie"].Concat(Verificator.Intrebari["Backup"]))
                Assert.Contains(H(q), html);
            File.Delete(cale);
        }

        [Theory]
        [InlineData(0, @"SYSTEM\CurrentControlSet\Control\Terminal Server", "fDenyTSConnections", 0, "Acces la distanță (RDP)", Stare.ATENTIE)]
        [InlineData(0, @"SYSTEM\CurrentControlSet\Services\LanmanServer\Parameters", "SMB1", 1, "Protocol vechi SMBv1", Stare.RISC)]
        [InlineData(1, @"SYSTEM\CurrentControlSet\Control\SecureBoot\State", "UEFISecureBootEnabled", 1, "Secure Boot", Stare.OK)]
        [InlineData(1, @"SYSTEM\CurrentControlSet\Control\SecureBoot\State", "UEFISecureBootEnabled", null, "Secure Boot", Stare.INFO)]
        [InlineData(2, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA", 0, "Control cont (UAC)", Stare.RISC)]
        public void Verificarile_din_registru(int strat, string cheie, string valoare, object date, string verificare, Stare asteptat)
        {
            // Works on the 64-bit view of HKLM. CreateSubKey opens the key, or creates it if it is
            // missing.
            using (RegistryKey hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey k = hk.CreateSubKey(cheie))
            {
                // A null date means the value must be absent; for example, with no
                // UEFISecureBootEnabled value, Secure Boot is INFO. The false argument stops
                // DeleteValue from throwing when the value is already gone.
                if (date == null) k.DeleteValue(valoare, false);
                else k.SetValue(valoare, date, RegistryValueKind.DWord);
                // The value is deleted even when the assertion fails, so one case cannot carry
                // over into the next.
                try
                {
                    Verificator ver = new Verificator();
                    ver.RuleazaStrat(strat);
                    // Single requires exactly one row with that name among the layer's results.
                    Assert.Equal(asteptat, ver.Rezultate.Single(r => r.Verificare == verificare).Stare);
                }
                finally { k.DeleteValue(valoare, false); }
            }
        }

        [Fact]
        public void Numara_riscurile_atentiile_si_ok_fara_info()
        {
            // Two RISC, one ATENTIE, one OK and one INFO must count as 2, 1 and 1.
            List<Rezultat> l = new[] { Stare.RISC, Stare.RISC, Stare.ATENTIE, Stare.OK, Stare.INFO }
                .Select(s => new Rezultat { Stare = s }).ToList();
            int rs, at, ok;
            Raport.Numara(l, out rs, out at, out ok);
            Assert.Equal(new[] { 2, 1, 1 }, new[] { rs, at, ok });
        }
    }
}
