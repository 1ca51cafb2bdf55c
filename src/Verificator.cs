/*
 * Runs a set of automated Windows security checks in three layers (network, devices, users) and
 * stores each outcome as a Rezultat with a layer, check name, status and user-facing message. It
 * also holds fixed self-assessment questions for the same layers plus two question-only areas. A
 * caller builds one Verificator, calls RuleazaStrat with each index of Straturi and then reads
 * Rezultate. Every check runs inside Safe, so one failing probe adds a single unmeasured INFO
 * entry and the rest of the layer still runs. The probes read the registry, WMI, COM objects,
 * netsh and whoami output, netapi32 and DNS. EsteAdmin, fixed at construction, decides which
 * BitLocker path is tried.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZenvoVan
{
    // =========================================================
    //  MOTORUL DE VERIFICARE
    // =========================================================
    public sealed class Verificator
    {
        /// <summary>
        /// Shared output list; Add takes a lock on it, so different layers can run on separate
        /// threads without corrupting it, and readers should take the same lock while checks may
        /// still be running.
        /// </summary>
        public readonly List<Rezultat> Rezultate = new List<Rezultat>();
        /// <summary>
        /// Computed once when the object is built, so a later change in elevation is not seen; the
        /// BitLocker check branches on it and passes it on as the Masurat flag.
        /// </summary>
        public readonly bool EsteAdmin = ProcesAdmin();

        /// <summary>
        /// The order matters: RuleazaStrat maps index 0, 1 and 2 to these three layers in this
        /// order, and the same strings are keys in Intrebari.
        /// </summary>
        public static readonly string[] Straturi = { "Rețea", "Dispozitive", "Utilizatori" };
        /// <summary>
        /// Areas that appear only as keys in Intrebari; RuleazaStrat has no automated check for
        /// them.
        /// </summary>
        public static readonly string[] DoarIntrebari = { "Familie", "Backup" };

        /// <summary>
        /// Lower-case substrings matched against an adapter's name and description joined by a
        /// space, so any adapter whose text contains "vpn" anywhere is also skipped.
        /// </summary>
        private static readonly string[] VpnNume =
        { "radmin", "hamachi", "zerotier", "tailscale", "wireguard", "openvpn", "tap-windows", "vpn" };

        /// <summary>
        /// Message that Safe records when a check throws before it can report anything.
        /// </summary>
        private const string NuAmPutut = "Nu am putut verifica automat pe acest calculator – de verificat manual.";

        /// <summary>
        /// Yes/no questions grouped by area, keyed by the names in Straturi and DoarIntrebari; each
        /// area here has three questions.
        /// </summary>
        public static readonly Dictionary<string, string[]> Intrebari = new Dictionary<string, string[]>
        {
            { "Rețea", new[]
                {
                    "Ai o rețea Wi-Fi SEPARATĂ pentru oaspeți?",
                    "Ai schimbat parola de administrare a routerului față de cea din fabrică?",
                    "Firmware-ul routerului a fost actualizat în ultimul an?",
                } },
            { "Dispozitive", new[]
                {
                    "Toate dispozitivele (inclusiv telefoanele) au ecranul blocat cu PIN, parolă sau amprentă?",
                    "Discurile tuturor laptopurilor sunt criptate?",
                    "Ai o regulă pentru dispozitivele personale folosite la muncă?",
                } },
            { "Utilizatori", new[]
                {
                    "Folosești verificarea în 2 pași (MFA) pe email și pe conturile importante?",
                    "Fiecare persoană are contul ei (fără conturi comune)?",
                    "Ai o procedură clară când pleacă un angajat (dezactivarea conturilor)?",
                } },
            { "Familie", new[]
                {
                    "Copiii au control parental pe dispozitivele lor?",
                    "Dispozitivele familiei sunt separate de cele de serviciu?",
                    "Ați vorbit în familie despre înșelătoriile online (phishing)?",
                } },
            { "Backup", new[]
                {
                    "Ai copii de siguranță AUTOMATE ale datelor importante?",
                    "Copiile respectă regula 3-2-1 (3 copii, 2 medii, 1 în altă locație)?",
                    "Ai TESTAT vreodată o restaurare din backup?",
                } },
        };

        // ---------- colectare ----------
        private void Add(string strat, string ver, Stare st, string det, bool masurat = true)
        {
            // Masurat defaults to true; callers pass false for advisory or unreadable results that
            // come from no automated measurement.
            lock (Rezultate) Rezultate.Add(new Rezultat
            {
                Strat = strat, Verificare = ver, Stare = st, Detaliu = det, Masurat = masurat,
            });
        }

        /// <summary>
        /// Runs one check and turns any exception, including WMI, COM or timeout failures, into an
        /// INFO entry marked unmeasured under the same layer and check name.
        /// </summary>
        private void Safe(string strat, string ver, Action a)
        {
            try { a(); }
            catch
            {
                Add(strat, ver, Stare.INFO, NuAmPutut, false);
            }
        }

        /// <summary>
        /// Any index other than 0, 1 or 2 does nothing and adds no results.
        /// </summary>
        public void RuleazaStrat(int i)
        {
            if (i == 0) Retea();
            else if (i == 1) Dispozitive();
            else if (i == 2) Utilizatori();
        }

        /// <summary>
        /// Information class passed to GetTokenInformation in ContEsteAdmin; the value comes back
        /// as a single int.
        /// </summary>
        private const int TokenElevationType = 18;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr token, int cls, out int info, int len, out int retLen);

        /// <summary>
        /// With UAC, a filtered token of an administrator account is not in the Administrators
        /// role, so this is true mainly when the process runs elevated; any failure counts as not
        /// admin.
        /// </summary>
        private static bool ProcesAdmin()
        {
            try
            {
                WindowsPrincipal wp = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return wp.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch { return false; }
        }

        // ---------- helpere ----------
        private static object RegVal(string subKey, string name)
        {
            // The 64-bit view makes a 32-bit process read the real HKLM keys instead of the
            // redirected ones; a missing key gives null, and so does a missing value.
            using (RegistryKey hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = hk.OpenSubKey(subKey))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// Uses a 20-second timeout, and ReturnImmediately is off so results are fetched fully; the
        /// list is built before the searcher is disposed, so callers can read properties
        /// afterwards. A missing namespace or class makes this throw.
        /// </summary>
        private static List<ManagementObject> Wmi(string scope, string query)
        {
            EnumerationOptions opts = new EnumerationOptions
            { Timeout = TimeSpan.FromSeconds(20), ReturnImmediately = false };
            using (ManagementObjectSearcher s = new ManagementObjectSearcher(
                new ManagementScope(scope), new ObjectQuery(query), opts))
            {
                return s.Get().Cast<ManagementObject>().ToList();
            }
        }

        private static string Ruleaza(string exe, string args, int ms = 15000)
        {
            // A bare file name such as "netsh.exe" is resolved to the system directory, for
            // example C:\Windows\System32\netsh.exe, instead of being searched on PATH.
            if (exe.IndexOf(Path.DirectorySeparatorChar) < 0)
                exe = Path.Combine(Environment.SystemDirectory, exe);
            ProcessStartInfo psi = new ProcessStartInfo(exe, args)
            {
                UseShellExecute = false, CreateNoWindow = true,
                RedirectStandardOutput = true, RedirectStandardError = true,
            };
            using (Process p = Process.Start(psi))
            {
                Task<string> outT = p.StandardOutput.ReadToEndAsync(); // nu blochează dacă ieșirea e mare
                // On timeout, 15 seconds by default, the process is killed and an empty string is
                // returned, so callers treat a hung tool as if it produced no output.
                if (!p.WaitForExit(ms))
                {
                    try { p.Kill(); } catch { }
                    return "";
                }
                // Reached only after the process has exited, so the read task completes without
                // blocking for long.
                return outT.Result ?? "";
            }
        }

        // Rulează o funcție cu limită de timp
        private static T CuTimeout<T>(Func<T> f, int ms, T implicit_)
        {
            // On timeout the default value is returned but the task keeps running in the
            // background; if f throws before the deadline, Wait rethrows it wrapped in an
            // AggregateException.
            Task<T> t = Task.Run(f);
            return t.Wait(ms) ? t.Result : implicit_;
        }

        // Routerul principal: ruta implicită cu cea mai mică metrică (incl. metrica interfeței),
        // sărind adaptoarele virtuale / VPN.
        private string RouterPrincipal()
        {
            try
            {
                List<ManagementObject> rute = Wmi("root\\StandardCimv2",
                    "SELECT InterfaceIndex, NextHop, RouteMetric FROM MSFT_NetRoute WHERE DestinationPrefix='0.0.0.0/0'");
                // Maps each IPv4 interface index to its interface metric, which Windows adds to
                // the route metric to pick a route.
                Dictionary<uint, uint> ifs = Wmi("root\\StandardCimv2",
                        "SELECT InterfaceIndex, InterfaceMetric, AddressFamily FROM MSFT_NetIPInterface WHERE AddressFamily=2")
                    .ToDictionary(i => Convert.ToUInt32(i["InterfaceIndex"]),
                                  i => Convert.ToUInt32(i["InterfaceMetric"]));
                // Active adapters keyed by IPv4 interface index, valued by lower-cased "name
                // description"; adapters without IPv4 properties are dropped, and GroupBy keeps
                // the first adapter when two share an index.
                Dictionary<uint, string> nume = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up)
                    // IPv4InterfaceProperties se ia fiecare o singură dată (nu de 3 ori per NIC)
                    .Select(n =>
                    {
                        IPv4InterfaceProperties ip = null;
                        try { ip = n.GetIPProperties().GetIPv4Properties(); } catch { }
                        return new { n, ip };
                    })
                    .Where(x => x.ip != null)
                    .GroupBy(x => (uint)x.ip.Index)
                    .ToDictionary(g => g.Key,
                                  g => (g.First().n.Name + " " + g.First().n.Description).ToLowerInvariant());

                var princ = rute.Select(r => new
                    {
                        idx = Convert.ToUInt32(r["InterfaceIndex"]),
                        hop = Convert.ToString(r["NextHop"]),
                        m = Convert.ToUInt32(r["RouteMetric"]),
                    })
                    .Where(r => nume.ContainsKey(r.idx)
                                && !VpnNume.Any(v => nume[r.idx].Contains(v))
                                && r.hop != "0.0.0.0")
                    .OrderBy(r => r.m + (ifs.TryGetValue(r.idx, out uint im) ? im : 0))
                    .FirstOrDefault();
                // If no route qualifies or WMI fails, the fallback takes the first non-zero IPv4
                // gateway of any up, non-VPN adapter, or null if there is none; exceptions there
                // reach Safe.
                if (princ != null) return princ.hop;
            }
            catch { }
            // plan B
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up
                            && !VpnNume.Any(v => (n.Name + " " + n.Description).ToLowerInvariant().Contains(v)))
                .SelectMany(n => n.GetIPProperties().GatewayAddresses)
                .Select(g => g.Address)
                .Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !a.Equals(IPAddress.Any))
                .Select(a => a.ToString())
                .FirstOrDefault();
        }

        // ---------- STRAT 1: REȚEA ----------
        private void Retea()
        {
            // Always INFO and unmeasured: the check only finds the gateway address and asks the
            // user to check the router password by hand.
            Safe("Rețea", "Router (gateway)", () =>
            {
                string r = RouterPrincipal();
                if (r != null)
                    Add("Rețea", "Router (gateway)", Stare.INFO,
                        "Routerul tău are adresa " + r + ". Verifică MANUAL că parola de administrare NU este cea din fabrică (deschide http://" + r + " în browser).", false);
                else
                    Add("Rețea", "Router (gateway)", Stare.INFO, "Nu am găsit un router (gateway) activ.", false);
            });

            Safe("Rețea", "Firewall Windows", () =>
            {
                // The ProgID is required (second argument true), so a missing COM class throws and
                // Safe records INFO.
                dynamic fw = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2", true));
                List<string> off = new List<string>();
                // FirewallEnabled is indexed by profile type; the code reads types 1, 2 and 4 and
                // labels them Domain, Private and Public, and any disabled one makes the whole
                // check RISC.
                if (!(bool)fw.FirewallEnabled[1]) off.Add("Domeniu");
                if (!(bool)fw.FirewallEnabled[2]) off.Add("Privat");
                if (!(bool)fw.FirewallEnabled[4]) off.Add("Public");
                if (off.Count > 0)
                    Add("Rețea", "Firewall Windows", Stare.RISC, "Oprit pe profilul: " + string.Join(", ", off) + ".");
                else
                    Add("Rețea", "Firewall Windows", Stare.OK, "Pornit pe toate profilurile (Domeniu / Privat / Public).");
            });

            Safe("Rețea", "Wi-Fi – criptare", () =>
            {
                // Only the first Authentication line is used, in English or Romanian netsh output,
                // so with several wireless interfaces only the first is judged; empty output from
                // a timeout also lands in the no-Wi-Fi branch.
                Match m = Regex.Match(Ruleaza("netsh.exe", "wlan show interfaces"),
                    @"^\s*(Authentication|Autentificare)\s*:\s*(.+)$",
                    RegexOptions.IgnoreCase | RegexOptions.Multiline);
                if (m.Success)
                {
                    string auth = m.Groups[2].Value.Trim();
                    // "Open" or "Deschis" anywhere in the value, in any case, counts as
                    // unencrypted; any other text is reported as OK along with the value itself.
                    if (Regex.IsMatch(auth, "Open|Deschis", RegexOptions.IgnoreCase))
                        Add("Rețea", "Wi-Fi – criptare", Stare.RISC, "Rețea Wi-Fi necriptată (deschisă). Oricine din apropiere poate vedea traficul.");
                    else
                        Add("Rețea", "Wi-Fi – criptare", Stare.OK, "Criptare activă (" + auth + ").");
                }
                else Add("Rețea", "Wi-Fi – criptare", Stare.INFO, "Fără Wi-Fi activ (probabil conectat prin cablu).", false);
            });

            Safe("Rețea", "Acces la distanță (RDP)", () =>
            {
                object v = RegVal(@"SYSTEM\CurrentControlSet\Control\Terminal Server", "fDenyTSConnections");
                // Only an explicit DWORD 0 means RDP is allowed; a missing or non-integer value is
                // reported as off.
                if (v is int && (int)v == 0)
                    Add("Rețea", "Acces la distanță (RDP)", Stare.ATENTIE,
                        "Desktopul la distanță (RDP) este PORNIT. Dacă nu îl folosești, mai bine oprit; dacă îl folosești, doar prin VPN și verificare în 2 pași.");
                else
                    Add("Rețea", "Acces la distanță (RDP)", Stare.OK, "Desktopul la distanță (RDP) este oprit.");
            });

            Safe("Rețea", "Protocol vechi SMBv1", () =>
            {
                object clientSmb1 = RegVal(@"SYSTEM\CurrentControlSet\Services\mrxsmb10", "Start");
                object smb1 = RegVal(@"SYSTEM\CurrentControlSet\Services\LanmanServer\Parameters", "SMB1");
                // SMBv1 counts as on if the client driver's Start value is anything other than 4,
                // or the server SMB1 value is anything other than 0; absent values count as off.
                bool activ = (clientSmb1 is int && (int)clientSmb1 != 4) || (smb1 is int && (int)smb1 != 0);
                if (activ)
                    Add("Rețea", "Protocol vechi SMBv1", Stare.RISC,
                        "Protocolul vechi de partajare SMBv1 este PORNIT. Prin el s-a răspândit ransomware-ul WannaCry. Recomandat oprit.");
                else
                    Add("Rețea", "Protocol vechi SMBv1", Stare.OK, "Protocolul vechi SMBv1 este oprit.");
            });

            // Runs the DNS filtering test under this layer's name.
            FiltrareDns("Rețea");
        }

        // ---------- STRAT 2: DISPOZITIVE ----------
        private void Dispozitive()
        {
            Safe("Dispozitive", "Sistem de operare", () =>
            {
                // First() throws if WMI returns no row, and int.Parse throws on a non-numeric
                // build; both end in Safe's INFO entry.
                ManagementObject os = Wmi("root\\cimv2", "SELECT Caption, BuildNumber FROM Win32_OperatingSystem").First();
                string caption = Convert.ToString(os["Caption"]).Trim();
                int build = int.Parse(Convert.ToString(os["BuildNumber"]));
                // Build thresholds: 22000 and up is OK, 19041 to 21999 is ATENTIE, anything lower
                // is RISC; for example build 19045 gives ATENTIE.
                if (build >= 22000)
                    Add("Dispozitive", "Sistem de operare", Stare.OK,
                        string.Format("{0} (build {1}) – suportat.", caption, build));
                else if (build >= 19041)
                    Add("Dispozitive", "Sistem de operare", Stare.ATENTIE,
                        string.Format("{0} (build {1}). Windows 10 nu mai primește actualizări gratuite din octombrie 2025 – planifică trecerea la Windows 11.", caption, build));
                else
                    Add("Dispozitive", "Sistem de operare", Stare.RISC,
                        string.Format("{0} (build {1}) – versiune veche, fără actualizări de securitate.", caption, build));
            });

            Safe("Dispozitive", "Actualizări Windows", () =>
            {
                DateTime? last = null;
                try
                {
                    dynamic au = Activator.CreateInstance(Type.GetTypeFromProgID("Microsoft.Update.AutoUpdate", true));
                    dynamic res = au.Results;
                    object d = res.LastInstallationSuccessDate;
                    // Dates in or before the year 2000 are ignored so that a placeholder date is
                    // not treated as a real install.
                    if (d is DateTime && ((DateTime)d).Year > 2000) last = (DateTime)d;
                }
                catch { }

                if (last.HasValue)
                {
                    // Whole days, truncated: 40 or fewer is OK, 41 to 90 is ATENTIE, more is RISC;
                    // for example 40.9 days becomes 40 and is OK.
                    int zile = (int)(DateTime.Now - last.Value).TotalDays;
                    if (zile <= 40) Add("Dispozitive", "Actualizări Windows", Stare.OK, string.Format("Ultima actualizare reușită acum {0} zile.", zile));
                    else if (zile <= 90) Add("Dispozitive", "Actualizări Windows", Stare.ATENTIE, string.Format("Ultima actualizare reușită acum {0} zile – verifică Windows Update.", zile));
                    else Add("Dispozitive", "Actualizări Windows", Stare.RISC, string.Format("Ultima actualizare reușită acum {0} zile. Calculatorul are găuri de securitate cunoscute și neînchise.", zile));
                }
                else Add("Dispozitive", "Actualizări Windows", Stare.INFO, "Nu am putut citi data ultimei actualizări – verifică în Windows Update.", false);
            });

            Safe("Dispozitive", "Antivirus", () =>
            {
                List<ManagementObject> av = null;
                try { av = Wmi("root\\SecurityCenter2", "SELECT displayName, productState FROM AntiVirusProduct"); }
                catch { }

                // A null list means the SecurityCenter2 query failed; an empty list means it
                // worked but nothing is registered. In both cases Defender's own WMI status is
                // tried next.
                if (av == null || av.Count == 0)
                {
                    try
                    {
                        ManagementObject def = Wmi("root\\Microsoft\\Windows\\Defender",
                            "SELECT AntivirusEnabled, RealTimeProtectionEnabled FROM MSFT_MpComputerStatus").First();
                        if ((bool)def["AntivirusEnabled"] && (bool)def["RealTimeProtectionEnabled"])
                            Add("Dispozitive", "Antivirus", Stare.OK, "Microsoft Defender activ, protecția în timp real pornită.");
                        else
                            Add("Dispozitive", "Antivirus", Stare.RISC, "Microsoft Defender e prezent, dar protecția în timp real e OPRITĂ. Calculatorul nu e apărat de programe periculoase.");
                    }
                    catch
                    {
                        // If Defender cannot be read either, an empty list (the query worked)
                        // gives a measured RISC "no antivirus", while a failed query gives an
                        // unmeasured INFO.
                        if (av != null) Add("Dispozitive", "Antivirus", Stare.RISC, "Nu am detectat niciun antivirus.");
                        else Add("Dispozitive", "Antivirus", Stare.INFO, "Nu am putut citi starea antivirusului (verifică manual).", false);
                    }
                    return;
                }

                // Products registered more than once are named only once.
                string nume = string.Join(", ", av.Select(a => Convert.ToString(a["displayName"])).Distinct());
                // One product with bit 0x1000 set in productState is enough for OK; the check does
                // not look at the other bits.
                bool activ = av.Any(a => (Convert.ToUInt32(a["productState"]) & 0x1000) != 0);
                if (activ) Add("Dispozitive", "Antivirus", Stare.OK, "Activ: " + nume + ".");
                else Add("Dispozitive", "Antivirus", Stare.RISC, "Antivirus instalat, dar INACTIV sau neactualizat: " + nume + ". Calculatorul nu e apărat cum trebuie.");
            });

            // BitLocker: dacă nu putem confirma sigur criptarea,
            // tratăm ca necriptat (mai sigur pentru laptopurile pe teren).
            Safe("Dispozitive", "Criptare disc (BitLocker)", () =>
            {
                // Falls back to "C:" if the variable is missing; the drive string is used both in
                // the WQL filter and in the messages.
                string sys = Environment.GetEnvironmentVariable("SystemDrive") ?? "C:";
                string stareDisc = null; // "on", "off", "progress", "suspended"
                if (EsteAdmin)
                {
                    try
                    {
                        // Backslashes and single quotes are escaped so the drive letter is a valid
                        // WQL string literal.
                        string sysWql = sys.Replace("\\", "\\\\").Replace("'", "\\'");
                        ManagementObject v = Wmi("root\\cimv2\\Security\\MicrosoftVolumeEncryption",
                            "SELECT ProtectionStatus, ConversionStatus FROM Win32_EncryptableVolume WHERE DriveLetter='" + sysWql + "'")
                            .FirstOrDefault();
                        if (v != null)
                        {
                            uint pr = Convert.ToUInt32(v["ProtectionStatus"]);
                            uint cv = Convert.ToUInt32(v["ConversionStatus"]);
                            // Protection on wins over conversion state; with protection off,
                            // ConversionStatus 2 gives "progress", 1 gives "suspended", and any
                            // other value gives "off".
                            if (pr == 1) stareDisc = "on";
                            else if (cv == 2) stareDisc = "progress";
                            else if (cv == 1) stareDisc = "suspended";
                            else stareDisc = "off";
                        }
                    }
                    catch { }
                }
                // The Shell property is the fallback when the process is not elevated or the WMI
                // read gives nothing. Values outside 1–6 leave stareDisc null, which lands in the
                // default branch.
                if (stareDisc == null)
                {
                    // Exceptions here are not caught locally, so a Shell failure goes to Safe and
                    // the result becomes INFO instead of the RISC default below.
                    dynamic sh = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application", true));
                    object val = sh.NameSpace(sys + "\\").Self.ExtendedProperty("System.Volume.BitLockerProtection");
                    if (val != null)
                    {
                        switch (Convert.ToInt32(val))
                        {
                            case 1: case 6: stareDisc = "on"; break;   // Protected / HardwareProtected (ON)
                            case 2: case 4: stareDisc = "off"; break;
                            case 3: stareDisc = "progress"; break;
                            case 5: stareDisc = "suspended"; break;
                        }
                    }
                }

                // Each known state gives one result; a null state, meaning neither source gave an
                // answer, falls to the default branch.
                switch (stareDisc)
                {
                    case "on":
                        Add("Dispozitive", "Criptare disc (BitLocker)", Stare.OK, "Discul " + sys + " este criptat.");
                        break;
                    case "progress":
                        Add("Dispozitive", "Criptare disc (BitLocker)", Stare.ATENTIE, "Criptarea discului " + sys + " este în curs.");
                        break;
                    case "suspended":
                        Add("Dispozitive", "Criptare disc (BitLocker)", Stare.ATENTIE, "Discul " + sys + " este criptat, dar protecția BitLocker este suspendată.");
                        break;
                    case "off":
                        Add("Dispozitive", "Criptare disc (BitLocker)", Stare.RISC, "Discul " + sys + " NU este criptat. Dacă laptopul este furat sau pierdut, datele pot fi citite.");
                        break;
                    // The default is always RISC, but it is marked measured only when the process
                    // is elevated, because only then was the WMI read attempted.
                    default:
                        // nu a putut confirma → tratăm ca necriptat
                        Add("Dispozitive", "Criptare disc (BitLocker)", Stare.RISC,
                            EsteAdmin
                                ? "Nu am găsit criptare BitLocker pe discul " + sys + ". Dacă laptopul e furat sau pierdut, datele pot fi citite. (Dacă folosești altă soluție de criptare, verifică manual.)"
                                : "Nu am putut confirma că discul " + sys + " e criptat, deci îl tratăm ca necriptat. Pentru o citire sigură, pornește verificarea ca administrator.",
                            EsteAdmin);
                        break;
                }
            });

            Safe("Dispozitive", "Secure Boot", () =>
            {
                // Value 1 is OK, any other integer is ATENTIE, and a missing value is INFO and
                // unmeasured.
                object v = RegVal(@"SYSTEM\CurrentControlSet\Control\SecureBoot\State", "UEFISecureBootEnabled");
                if (v is int && (int)v == 1) Add("Dispozitive", "Secure Boot", Stare.OK, "Pornit – calculatorul pornește doar cu software de încredere.");
                else if (v is int) Add("Dispozitive", "Secure Boot", Stare.ATENTIE, "Oprit. Se poate activa din setările UEFI (BIOS).");
                else Add("Dispozitive", "Secure Boot", Stare.INFO, "Indisponibil (BIOS vechi, fără UEFI).", false);
            });
        }

        // ---------- STRAT 3: UTILIZATORI ----------
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LOCALGROUP_MEMBERS_INFO_3 { public string DomainAndName; }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetLocalGroupGetMembers(string server, string group, int level,
            out IntPtr buf, int prefMax, out int read, out int total, IntPtr resume);

        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buf);

        // Verifică dacă contul curent este administrator:
        // 1) procesul rulează ridicat;
        // 2) tipul de elevare din token arată un cont de administrator;
        // 3) altfel, grupurile contului (whoami) conțin grupul Administrators.
        private static bool ContEsteAdmin()
        {
            // A positive answer here skips the token and whoami checks.
            if (ProcesAdmin()) return true; // rulați ca administrator
            try
            {
                using (WindowsIdentity id = WindowsIdentity.GetCurrent())
                {
                    int elev, n;
                    // Length 4 fits the single int the call writes; if the call fails or returns
                    // any other type, the code goes on to the whoami check.
                    if (GetTokenInformation(id.Token, TokenElevationType, out elev, 4, out n))
                        if (elev == 2 || elev == 3) return true; // full/limited admin token
                }
            }
            catch { }
            try
            {
                // Searches the whoami output for the Administrators group's SID string rather than
                // its name, so localized group names still match; empty output from a timeout
                // counts as not admin.
                return Ruleaza("whoami.exe", "/groups")
                    .Contains(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Value);
            }
            catch { return false; }
        }

        private void Utilizatori()
        {
            Safe("Utilizatori", "Cont curent", () =>
            {
                if (ContEsteAdmin())
                    Add("Utilizatori", "Cont curent", Stare.RISC,
                        "Contul cu care lucrezi zilnic este ADMINISTRATOR. Orice program pornit din greșeală (un atașament, un link) primește control total asupra calculatorului. Recomandat: cont standard pentru lucru și un cont separat de administrator, folosit doar la instalări.");
                else
                    Add("Utilizatori", "Cont curent", Stare.OK, "Contul curent este standard (fără drepturi de administrator) – bine.");
            });

            Safe("Utilizatori", "Conturi de administrator", () =>
            {
                // Runs the netapi32 enumeration with a 15-second limit; null covers both a failed
                // call and a timeout, while an exception inside reaches Safe through Wait.
                List<string> m = CuTimeout(MembriAdministratori, 15000, null);
                if (m == null)
                {
                    Add("Utilizatori", "Conturi de administrator", Stare.INFO, "Nu am putut citi grupul Administratori.", false);
                    return;
                }
                string lista = string.Join(", ", m);
                // Up to two members is OK, three or more is ATENTIE; for example three members
                // gives ATENTIE and the list of all three names.
                if (m.Count <= 2)
                    Add("Utilizatori", "Conturi de administrator", Stare.OK, string.Format("{0} cont(uri) de administrator: {1}.", m.Count, lista));
                else
                    Add("Utilizatori", "Conturi de administrator", Stare.ATENTIE, string.Format("{0} conturi de administrator (multe): {1}.", m.Count, lista));
            });

            Safe("Utilizatori", "Contul Administrator încorporat", () =>
            {
                // The built-in administrator is found by its SID ending in -500, so renaming the
                // account does not hide it.
                ManagementObject incorporat = Wmi("root\\cimv2", "SELECT Name, SID, Disabled FROM Win32_UserAccount WHERE LocalAccount=True")
                    .FirstOrDefault(u => Convert.ToString(u["SID"]).EndsWith("-500"));
                // The current user's own SID is checked first, so working as the built-in account
                // is reported even if it is enabled or renamed.
                if ((WindowsIdentity.GetCurrent().User != null ? WindowsIdentity.GetCurrent().User.Value : "").EndsWith("-500"))
                    Add("Utilizatori", "Contul Administrator încorporat", Stare.RISC,
                        "Lucrezi chiar cu contul Administrator încorporat al Windows. E primul cont încercat de atacatori și nu cere confirmare (UAC) la modificări. Recomandat: cont personal standard, iar contul Administrator dezactivat.");
                else if (incorporat != null && !(bool)incorporat["Disabled"])
                    Add("Utilizatori", "Contul Administrator încorporat", Stare.RISC,
                        string.Format("Contul Administrator încorporat („{0}”) este ACTIV. E primul cont încercat de atacatori. Recomandat dezactivat.", incorporat["Name"]));
                else Add("Utilizatori", "Contul Administrator încorporat", Stare.OK, "Contul Administrator încorporat este dezactivat.");
            });

            Safe("Utilizatori", "Conturi fără parolă", () =>
            {
                // Only enabled accounts with PasswordRequired false are listed; disabled ones are
                // ignored whatever their password setting.
                List<string> noPass = Wmi("root\\cimv2", "SELECT Name, Disabled, PasswordRequired FROM Win32_UserAccount WHERE LocalAccount=True")
                    .Where(u => !(bool)u["Disabled"] && !(bool)u["PasswordRequired"])
                    .Select(u => Convert.ToString(u["Name"])).ToList();
                if (noPass.Count > 0)
                    Add("Utilizatori", "Conturi fără parolă", Stare.RISC,
                        "Conturi active care pot avea parola goală: " + string.Join(", ", noPass) + ". Oricine stă la calculator poate intra pe ele.");
                else Add("Utilizatori", "Conturi fără parolă", Stare.OK, "Toate conturile locale active cer parolă.");
            });

            Safe("Utilizatori", "Cont Guest (oaspete)", () =>
            {
                // The guest account is found by its SID ending in -501; if it is absent, the check
                // reports it as disabled.
                ManagementObject g = Wmi("root\\cimv2", "SELECT SID, Disabled FROM Win32_UserAccount WHERE LocalAccount=True")
                    .FirstOrDefault(u => Convert.ToString(u["SID"]).EndsWith("-501"));
                if (g != null && !(bool)g["Disabled"]) Add("Utilizatori", "Cont Guest (oaspete)", Stare.RISC, "Contul Guest este ACTIV – recomandat dezactivat.");
                else Add("Utilizatori", "Cont Guest (oaspete)", Stare.OK, "Contul Guest este dezactivat.");
            });

            Safe("Utilizatori", "Control cont (UAC)", () =>
            {
                // Only an explicit 0 counts as UAC off; a missing value is reported as on.
                object v = RegVal(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA");
                if (v is int && (int)v == 0)
                    Add("Utilizatori", "Control cont (UAC)", Stare.RISC, "UAC este OPRIT – programele pot primi drepturi depline fără să te întrebe. Recomandat pornit.");
                else Add("Utilizatori", "Control cont (UAC)", Stare.OK, "UAC este pornit – Windows cere confirmare înainte de modificări importante.");
            });
        }

        // Grupul Administratori prin API nativ (fără parsare de text)
        private static List<string> MembriAdministratori()
        {
            // The group name is resolved from its well-known SID so that it works on localized
            // Windows, and the "BUILTIN\" style prefix is stripped because the API wants the bare
            // local group name.
            string numeGrup = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null)
                .Translate(typeof(NTAccount)).Value;
            int bs = numeGrup.IndexOf('\\');
            if (bs >= 0) numeGrup = numeGrup.Substring(bs + 1);

            IntPtr buf;
            int read, total;
            // Level 3 returns DOMAIN\name strings; -1 asks for all entries in one buffer, so read
            // is the full count and no resume handle is needed. Any nonzero status returns null.
            if (NetLocalGroupGetMembers(null, numeGrup, 3, out buf, -1, out read, out total, IntPtr.Zero) != 0)
                return null;
            try
            {
                List<string> lista = new List<string>();
                // Entries sit back to back in the buffer, so entry i is at offset i times the
                // struct size.
                int sz = Marshal.SizeOf(typeof(LOCALGROUP_MEMBERS_INFO_3));
                for (int i = 0; i < read; i++)
                {
                    LOCALGROUP_MEMBERS_INFO_3 info = (LOCALGROUP_MEMBERS_INFO_3)
                        Marshal.PtrToStructure(IntPtr.Add(buf, i * sz), typeof(LOCALGROUP_MEMBERS_INFO_3));
                    lista.Add(info.DomainAndName);
                }
                return lista;
            }
            finally { NetApiBufferFree(buf); }
        }

        // ---------- DNS / internet ----------
        private static bool Rezolva(string host, out IPAddress[] adr)
        {
            // The lambda catches lookup errors itself, so the result is false on failure, and also
            // false after 6 seconds with an empty address array.
            IPAddress[] tmp = null;
            bool ok = CuTimeout(() => { try { tmp = Dns.GetHostAddresses(host); return true; } catch { return false; } }, 6000, false);
            adr = tmp ?? new IPAddress[0];
            return ok;
        }

        private void FiltrareDns(string strat)
        {
            Safe(strat, "Blocarea site-urilor periculoase", () =>
            {
                IPAddress[] bun, periculos;
                // A known public host must resolve first; if it does not, the machine is treated
                // as offline and the filter test is skipped with an unmeasured INFO.
                if (!Rezolva("www.microsoft.com", out bun))
                { Add(strat, "Blocarea site-urilor periculoase", Stare.INFO, "Nu am putut testa (fără conexiune la internet).", false); return; }
                bool blocat = !Rezolva("malware.testcategory.com", out periculos) ||
                              periculos.Any(x => x.Equals(IPAddress.Any));
                if (blocat) Add(strat, "Blocarea site-urilor periculoase", Stare.OK, "Rețeaua blochează site-urile periculoase de test (filtru DNS activ).");
                else Add(strat, "Blocarea site-urilor periculoase", Stare.ATENTIE, "Rețeaua nu pare să blocheze site-urile periculoase. „Nedetectat” nu înseamnă neapărat „neprotejat”; o variantă simplă este un filtru DNS setat pe router (de exemplu 1.1.1.3).");
            });
        }
    }
}
