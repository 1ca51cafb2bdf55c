/*
 * Builds the main window: a header strip above three tabs, one to check this computer, one to look
 * up an email domain, and one with offer and contact details. The computer check switches from a
 * consent panel to a progress panel. Porneste runs Verificator one layer at a time on a worker
 * thread and posts each status change back through UI. Gata then shows the totals and opens the
 * saved report. The domain tab awaits Scanner.Run on the thread pool, lists its checks sorted by
 * severity and saves a report. The helpers Para, Buton, Link and Coloana give every control the
 * same fonts, palette and margins.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;

namespace ZenvoVan {
  /// <summary>
  /// Keeps references to the controls that the builder methods create, so the run methods can
  /// update them later on the UI thread.
  /// </summary>
  public sealed class MainForm : Form {
    /// <summary>
    /// Content width in pixels. Paragraphs, the progress bar and the status table use it directly;
    /// the scan list widens it by 20 and item titles narrow it by 130.
    /// </summary>
    const int W = 600;

    // Paleta: fundal alb, text #1B2733, accent turcoaz.
    static readonly Color Negru = Color.Black;
    static readonly Color Text1 = Color.FromArgb(27, 39, 51);
    static readonly Color Turcoaz = Color.FromArgb(23, 162, 184);
    static readonly Color Gri   = Color.FromArgb(87, 96, 106);
    /// <summary>
    /// Green, yellow and red act as traffic-light colours, both for each layer's status and for the
    /// domain score.
    /// </summary>
    static readonly Color Verde = Color.FromArgb(26, 127, 55);
    static readonly Color Galben= Color.FromArgb(154, 103, 0);
    static readonly Color Rosu  = Color.FromArgb(207, 34, 46);
    /// <summary>
    /// Indexed by layer number in ConstruiesteProgres, so entry i colours the bar beside layer i.
    /// </summary>
    static readonly Color[] CuloriStrat = {
      Color.FromArgb(31,111,235), Color.FromArgb(23,162,184), Color.FromArgb(130,80,223),
      Color.FromArgb(251,133,0),  Color.FromArgb(45,164,78) };
    /// <summary>
    /// Indexed by the layer index k in Porneste to build the step text shown above the progress
    /// bar.
    /// </summary>
    static readonly string[] TextPas = {
      "Verific rețeaua (router, firewall, Wi-Fi, site-uri periculoase)…",
      "Verific dispozitivul (sistem, actualizări, antivirus, criptare)…",
      "Verific utilizatorii (conturi și drepturi de administrator)…" };

    // Versiunea, citită din versiunea assembly-ului (major.minor.build).
    public static readonly string Versiune =
        "v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

    TabControl tabs;
    Panel paginaAcord, paginaProgres;
    CheckBox chkAcord;
    Button btnStart, btnRaport, btnOferta, btnDinNou;
    Label lblPas, lblRezumat;
    ProgressBar bara;
    /// <summary>
    /// One status label per layer, sized from Verificator.Straturi so that index i matches layer i;
    /// ConstruiesteProgres fills it and Porneste resets it.
    /// </summary>
    readonly Label[] stareStrat = new Label[Verificator.Straturi.Length];
    /// <summary>
    /// Path of the last saved computer report; it stays null until a run saves one, and the report
    /// button checks for null before opening it.
    /// </summary>
    string caleRaport;

    // Pagina „Email și domeniu”.
    TextBox txtDomeniu;
    Button btnScan, btnRaportScan;
    Label lblScan, lblNota;
    FlowLayoutPanel listaScan;
    /// <summary>
    /// Path of the last saved domain report, opened by btnRaportScan.
    /// </summary>
    string caleRaportScan;

    /// <summary>
    /// Declared with a string last parameter, so the text is passed as a pointer to a Unicode
    /// buffer for the duration of the call; only SetCue uses it.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, string l);

    /// <summary>
    /// Sets up the window at a fixed size, then adds the tab control and the header.
    /// </summary>
    public MainForm() {
      Text = "Securitate DradeLor iT";
      // With DPI scaling on a 96 DPI base, the pixel sizes written throughout this class grow on
      // screens set above 100% scale.
      AutoScaleMode = AutoScaleMode.Dpi;
      AutoScaleDimensions = new SizeF(96F, 96F);
      Font = new Font("Segoe UI", 10F);
      BackColor = Color.White;
      FormBorderStyle = FormBorderStyle.FixedSingle;
      MaximizeBox = false;
      StartPosition = FormStartPosition.CenterScreen;
      ClientSize = new Size(680, 640);
      // If the icon can't be read from the executable, the window keeps the default icon.
      try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

      // Antetul cu logo. Conținutul din taburi începe sub antet.
      tabs = new TabControl();
      tabs.Dock = DockStyle.Fill;
      tabs.Padding = new Point(16, 6);
      tabs.Font = new Font("Segoe UI Semibold", 10F);
      tabs.TabPages.Add(PaginaCalculator());
      tabs.TabPages.Add(PaginaScan());
      tabs.TabPages.Add(PaginaOferta());
      // Docking is laid out from the last added control back to the first. Adding the Fill tab
      // control before the Top header therefore lets the header claim its strip first, and the
      // tabs take what remains; swapping the two Add calls would hide the tab headers under it.
      Controls.Add(tabs);
      Controls.Add(Antet());
    }

    // ---------------------------------------------------------------- antet

    Control Antet() {
      // A black panel 88 pixels high holding the logo, the name and the slogan at fixed positions.
      Panel a = new Panel();
      a.Dock = DockStyle.Top; a.Height = 88; a.BackColor = Negru;
      PictureBox logo = new PictureBox();
      logo.SizeMode = PictureBoxSizeMode.Zoom;
      logo.Location = new Point(20, 12); logo.Size = new Size(60, 64);
      // If the resource "logo.png" is missing, GetManifestResourceStream returns null and
      // Image.FromStream throws. The catch leaves the picture box empty instead of stopping the
      // window.
      try {
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("logo.png"))
          logo.Image = Image.FromStream(s);
      } catch { }
      a.Controls.Add(logo);
      Label nume = new Label();
      nume.Text = "Securitate DradeLor iT"; nume.ForeColor = Color.White;
      nume.Font = new Font("Segoe UI Semibold", 17F);
      nume.AutoSize = true; nume.Location = new Point(92, 14);
      a.Controls.Add(nume);
      Label slogan = new Label();
      slogan.Text = "Securitate iT ca Fundație, nu ca Reacție.";
      slogan.ForeColor = Color.FromArgb(208, 208, 208);
      slogan.AutoSize = true; slogan.Location = new Point(95, 52);
      a.Controls.Add(slogan);
      return a;
    }

    /// <summary>
    /// Shared styling for each tab page: white background, inner padding and the base font.
    /// </summary>
    static TabPage Pagina(string titlu) {
      TabPage p = new TabPage(titlu); p.BackColor = Color.White;
      p.Padding = new Padding(20, 16, 20, 12);
      p.Font = new Font("Segoe UI", 10F);
      return p;
    }

    // ---------------------------------------------------------------- calculator

    TabPage PaginaCalculator() {
      // Both panels fill the page. The progress panel is hidden, so the consent panel shows first;
      // the two flows switch between them by toggling Visible.
      TabPage p = Pagina("Calculatorul tău");
      p.Controls.Add(ConstruiesteProgres());
      p.Controls.Add(ConstruiesteAcord());
      paginaProgres.Visible = false;
      return p;
    }

    Control ConstruiesteAcord() {
      paginaAcord = new Panel(); paginaAcord.Dock = DockStyle.Fill;
      FlowLayoutPanel col = Coloana();
      col.Controls.Add(Para("Verifică în câteva secunde cât de bine este protejat acest " +
        "calculator: rețeaua, dispozitivul și conturile de utilizator.", W, 0, true));
      col.Controls.Add(Para("✔  Doar CITEȘTE setările. Nu modifică nimic pe calculator.\n" +
        "✔  Nu trimite date nicăieri. Raportul rămâne pe calculatorul tău, pe Desktop.\n" +
        "✔  În raport găsești și câteva întrebări opționale, pentru ce nu se poate măsura " +
        "automat (inclusiv protecția familiei și copiile de siguranță).", W, 10));
      chkAcord = new CheckBox();
      chkAcord.Text = "Sunt de acord să fie verificat acest calculator (doar citire).";
      chkAcord.AutoSize = true; chkAcord.Margin = new Padding(0, 18, 0, 0);
      chkAcord.Font = new Font("Segoe UI Semibold", 10F);
      // The lambda reads the btnStart field only when the event fires, so it works even though the
      // button is created below. Start stays enabled only while the box is ticked.
      chkAcord.CheckedChanged += (s, e) => { btnStart.Enabled = chkAcord.Checked; };
      col.Controls.Add(chkAcord);
      btnStart = Buton("Pornește verificarea", Negru, Color.White, 240);
      btnStart.Margin = new Padding(0, 16, 0, 0);
      btnStart.Enabled = false;
      btnStart.Click += (s, e) => Porneste();
      col.Controls.Add(btnStart);
      LinkLabel gdpr = Link("Politica de confidențialitate", "https://scan.scutdigital.example/confidentialitate.html");
      gdpr.Margin = new Padding(0, 22, 0, 0); col.Controls.Add(gdpr);
      col.Controls.Add(Para("Firma Demo S.R.L. · contact@scutdigital.example · " + Versiune, W, 6, false, Gri, 8.5F));
      paginaAcord.Controls.Add(col);
      return paginaAcord;
    }

    /// <summary>
    /// Builds the step label, the progress bar, a table with one row per layer (colour bar, name,
    /// status), a hidden summary and three hidden buttons.
    /// </summary>
    Control ConstruiesteProgres() {
      paginaProgres = new Panel(); paginaProgres.Dock = DockStyle.Fill;
      FlowLayoutPanel col = Coloana();
      lblPas = Para("Pregătesc verificarea…", W, 0, true);
      col.Controls.Add(lblPas);
      bara = new ProgressBar();
      // The maximum equals the layer count, and Porneste sets Value to k+1 after layer k; with
      // three layers the bar is full once the third finishes.
      bara.Width = W; bara.Height = 10; bara.Maximum = Verificator.Straturi.Length;
      bara.Margin = new Padding(0, 10, 0, 12);
      bara.Style = ProgressBarStyle.Continuous;
      col.Controls.Add(bara);
      int n = Verificator.Straturi.Length;
      TableLayoutPanel tl = new TableLayoutPanel();
      // Columns are 22 pixels for the colour bar, 150 for the layer name, and the rest for the
      // status text.
      tl.ColumnCount = 3; tl.RowCount = n; tl.Width = W; tl.AutoSize = true;
      tl.Margin = new Padding(0);
      tl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
      tl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150));
      tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
      for (int i = 0; i < n; i++) {
        tl.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
        Panel dot = new Panel();
        dot.BackColor = CuloriStrat[i]; dot.Width = 6; dot.Height = 22;
        dot.Margin = new Padding(0, 6, 0, 0);
        tl.Controls.Add(dot, 0, i);
        Label ls = new Label();
        // Layers are shown numbered from 1, so index 0 reads "1. " followed by its name.
        ls.Text = (i + 1) + ". " + Verificator.Straturi[i];
        ls.AutoSize = true; ls.Font = new Font("Segoe UI Semibold", 10F);
        ls.Margin = new Padding(0, 8, 0, 0);
        tl.Controls.Add(ls, 1, i);
        stareStrat[i] = new Label();
        stareStrat[i].Text = "în așteptare"; stareStrat[i].AutoSize = true;
        stareStrat[i].ForeColor = Gri; stareStrat[i].Margin = new Padding(0, 8, 0, 0);
        tl.Controls.Add(stareStrat[i], 2, i);
      }
      col.Controls.Add(tl);
      lblRezumat = Para("", W, 14, true); lblRezumat.Visible = false;
      col.Controls.Add(lblRezumat);

      FlowLayoutPanel fp = new FlowLayoutPanel();
      fp.AutoSize = true; fp.Margin = new Padding(0, 14, 0, 0); fp.WrapContents = false;
      btnRaport = Buton("Deschide raportul", Negru, Color.White, 180);
      btnRaport.Click += (s, e) => { if (caleRaport != null) Deschide(caleRaport); };
      btnOferta = Buton("Calculează oferta", Color.White, Text1, 180);
      btnOferta.Click += (s, e) => Deschide("https://oferta.scutdigital.example");
      btnDinNou = Buton("Verifică din nou", Color.White, Text1, 160);
      // Going back unticks the box, and its CheckedChanged handler disables Start, so each new run
      // needs consent again.
      btnDinNou.Click += (s, e) => {
        paginaProgres.Visible = false; paginaAcord.Visible = true; chkAcord.Checked = false;
      };
      // All three buttons stay hidden until Gata shows the ones that apply.
      foreach (Button b in new[] { btnRaport, btnOferta, btnDinNou }) {
        b.Visible = false; b.Margin = new Padding(0, 0, 10, 0); fp.Controls.Add(b);
      }
      col.Controls.Add(fp);
      paginaProgres.Controls.Add(col);
      return paginaProgres;
    }

    // ---------------------------------------------------------------- verificarea

    void Porneste() {
      // Resets the progress panel on every run, so a second run starts from an empty bar and
      // waiting labels.
      paginaAcord.Visible = false; paginaProgres.Visible = true;
      lblRezumat.Visible = false; lblRezumat.ForeColor = Text1;
      foreach (Button b in new[] { btnRaport, btnOferta, btnDinNou }) b.Visible = false;
      bara.Value = 0;
      for (int i = 0; i < stareStrat.Length; i++) {
        stareStrat[i].Text = "în așteptare"; stareStrat[i].ForeColor = Gri;
      }
      UseWaitCursor = true;
      // For each layer the worker shows "in progress", runs RuleazaStrat(k), counts the results
      // whose Strat equals that layer's name, and shows the counts. All control changes go through
      // UI.
      Thread tr = new Thread(delegate() {
        var ver = new Verificator();
        int n = Verificator.Straturi.Length;
        for (int i = 0; i < n; i++) {
          // k is a fresh copy for each pass; the delegates run later on the UI thread and would
          // otherwise read the shared loop variable i after it had moved on.
          int k = i;
          UI(delegate() {
            lblPas.Text = "[" + (k + 1) + "/" + n + "] " + TextPas[k] + " Te rog așteaptă.";
            stareStrat[k].Text = "se verifică…"; stareStrat[k].ForeColor = Turcoaz;
          });
          ver.RuleazaStrat(k);
          int rs, at, ok;
          Raport.Numara(ver.Rezultate.Where(r => r.Strat == Verificator.Straturi[k]), out rs, out at, out ok);
          UI(delegate() {
            stareStrat[k].Text = ok + " în regulă · " + at + " de verificat · " + rs + " riscuri";
            // Any risk turns the row red; otherwise anything left to check turns it yellow;
            // otherwise it is green. For example, 0 risks and 2 to check gives yellow.
            stareStrat[k].ForeColor = rs > 0 ? Rosu : (at > 0 ? Galben : Verde);
            bara.Value = k + 1;
          });
        }
        string cale = null, eroare = null;
        // If generating or saving fails, cale stays null and the exception message is kept, so
        // Gata can show it.
        try { cale = Raport.Salveaza(Raport.Genereaza(ver.Rezultate, Versiune)); }
        catch (Exception ex) { eroare = ex.Message; }
        int nR, nA, nO;
        // The totals are counted over all results, not over a single layer.
        Raport.Numara(ver.Rezultate, out nR, out nA, out nO);
        UI(delegate() { Gata(cale, eroare, nR, nA, nO); });
      });
      // As a background thread it doesn't keep the process alive after the window closes. The
      // apartment state has to be set before Start.
      tr.IsBackground = true; tr.SetApartmentState(ApartmentState.STA); tr.Start();
    }

    /// <summary>
    /// Runs on the UI thread once the worker is done. On success it stores the path, shows the
    /// report button and opens the report; on failure it shows the error in red. The offer and
    /// retry buttons appear in both cases.
    /// </summary>
    void Gata(string cale, string eroare, int nR, int nA, int nO) {
      UseWaitCursor = false; caleRaport = cale;
      lblPas.Text = "Verificarea s-a terminat.";
      lblRezumat.Visible = true;
      if (cale != null) {
        lblRezumat.Text = "Rezumat: " + nR + " riscuri, " + nA + " de verificat, " + nO + " în regulă." +
          "\nRaportul complet (cu explicații și întrebările opționale) a fost salvat pe " +
          "calculatorul tău și se deschide în browser.";
        btnRaport.Visible = true; Deschide(cale);
      } else {
        lblRezumat.Text = "Rezumat: " + nR + " riscuri, " + nA + " de verificat, " + nO + " în regulă." +
          "\nNu am putut salva raportul: " + eroare;   // motivul real, nu o scuză generică
        lblRezumat.ForeColor = Rosu;
      }
      btnOferta.Visible = btnDinNou.Visible = true;
    }

    // ---------------------------------------------------------------- email și domeniu

    TabPage PaginaScan() {
      // Builds the domain tab: input row, result line, scrolling check list, buttons and a note.
      TabPage p = Pagina("Email și domeniu");
      FlowLayoutPanel col = Coloana();
      col.Controls.Add(Para("Cât de ușor poate cineva să trimită emailuri în numele firmei tale?", W, 0, true));
      col.Controls.Add(Para("Scrie domeniul firmei sau o adresă de email. Verificăm doar " +
        "informații publice: dacă emailurile firmei pot fi falsificate, cum e protejat " +
        "domeniul și dacă site-ul e securizat.", W, 6, false, Gri, 9.5F));

      FlowLayoutPanel rand = new FlowLayoutPanel();
      rand.AutoSize = true; rand.WrapContents = false; rand.Margin = new Padding(0, 14, 0, 0);
      txtDomeniu = new TextBox();
      txtDomeniu.Width = 380; txtDomeniu.Font = new Font("Segoe UI", 12F);
      txtDomeniu.Margin = new Padding(0, 0, 10, 0);
      SetCue(txtDomeniu, "firmata.ro sau nume@firmata.ro");
      btnScan = Buton("Verifică", Negru, Color.White, 150);
      btnScan.Height = 34;
      // Both the button and the Enter key call Scaneaza, and its opening guard drops a second call
      // while a scan is still running.
      btnScan.Click += async (s, e) => await Scaneaza();
      txtDomeniu.KeyDown += async (s, e) => {
        // SuppressKeyPress stops Enter from being passed on to the single-line TextBox.
        if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; await Scaneaza(); }
      };
      rand.Controls.Add(txtDomeniu); rand.Controls.Add(btnScan);
      col.Controls.Add(rand);

      lblScan = Para("", W, 12, true, null, 11F);
      col.Controls.Add(lblScan);

      listaScan = new FlowLayoutPanel();
      listaScan.FlowDirection = FlowDirection.TopDown;
      listaScan.WrapContents = false; listaScan.AutoScroll = true;
      // The height is fixed with AutoScroll on, so a long list of checks scrolls inside the panel
      // instead of stretching the page.
      listaScan.Width = W + 20; listaScan.Height = 250;
      listaScan.Margin = new Padding(0, 6, 0, 0);
      col.Controls.Add(listaScan);

      FlowLayoutPanel fp = new FlowLayoutPanel();
      fp.AutoSize = true; fp.Margin = new Padding(0, 8, 0, 0); fp.WrapContents = false;
      btnRaportScan = Buton("Raport complet, cu soluții", Negru, Color.White, 230);
      btnRaportScan.Visible = false;
      btnRaportScan.Click += (s, e) => { if (caleRaportScan != null) Deschide(caleRaportScan); };
      Button btnO = Buton("Calculează oferta", Color.White, Text1, 180);
      btnO.Click += (s, e) => Deschide("https://oferta.scutdigital.example");
      btnRaportScan.Margin = new Padding(0, 0, 10, 0); btnO.Margin = new Padding(0, 0, 10, 0);
      fp.Controls.Add(btnRaportScan); fp.Controls.Add(btnO);
      col.Controls.Add(fp);

      lblNota = Para("Domeniile verificate nu sunt salvate nicăieri. Interogările DNS se " +
        "fac prin DNS-over-HTTPS (Cloudflare, cu rezervă Google).", W, 8, false, Gri, 8.5F);
      col.Controls.Add(lblNota);
      p.Controls.Add(col);
      return p;
    }

    async Task Scaneaza() {
      // btnScan is disabled for the whole scan, which makes this check the re-entry guard.
      if (!btnScan.Enabled) return;
      btnScan.Enabled = false; btnRaportScan.Visible = false;
      UseWaitCursor = true;
      listaScan.Controls.Clear();
      lblScan.ForeColor = Text1;
      lblScan.Text = "Verific domeniul… Te rog așteaptă (10–20 de secunde).";
      ScanResult r;
      // The text is read here on the UI thread, because the lambda below runs on a pool thread and
      // must not touch controls.
      string domeniu = txtDomeniu.Text;
      try { r = await Task.Run(() => Scanner.Run(domeniu)); }
      catch { r = new ScanResult { Error = "Nu am putut face verificarea acum. Mai încearcă o dată." }; }
      // Re-enabled before the result is examined, so the button also comes back on the error path.
      UseWaitCursor = false; btnScan.Enabled = true;

      // On failure the message is shown in red and the list stays empty.
      if (!r.Ok) { lblScan.Text = r.Error; lblScan.ForeColor = Rosu; return; }
      lblScan.Text = r.Domain + ":  nota " + r.Grade + "  (" + r.Score + "/100)" +
        (r.ReceivesMail ? "" : "  ·  domeniul nu primește email");
      // A score of 75 or more is green, 60 to 74 is yellow, and below 60 is red; a score of 68,
      // for example, shows yellow.
      lblScan.ForeColor = r.Score >= 75 ? Verde : (r.Score >= 60 ? Galben : Rosu);

      // Layout is suspended while the rows are added, so the panel is arranged once at the end
      // rather than once per row.
      listaScan.SuspendLayout();
      // "bad" sorts first, then "warn", then "info", then every other status, including "ok".
      // OrderBy is stable, so checks keep their scanner order within each group.
      foreach (ScanItem c in r.Checks
          .OrderBy(x => x.Status == "bad" ? 0 : (x.Status == "warn" ? 1 : (x.Status == "info" ? 2 : 3)))) {
        FlowLayoutPanel rand = new FlowLayoutPanel();
        rand.AutoSize = true; rand.WrapContents = false; rand.Margin = new Padding(0, 0, 0, 4);
        string eti; Color culoare;
        // Any status outside the three named ones is shown as grey "Info".
        if (c.Status == "ok") { eti = "În regulă"; culoare = Verde; }
        else if (c.Status == "warn") { eti = "De îmbunătățit"; culoare = Galben; }
        else if (c.Status == "bad") { eti = "Risc"; culoare = Rosu; }
        else { eti = "Info"; culoare = Gri; }
        Label l = new Label();
        l.Text = eti; l.ForeColor = culoare; l.Font = new Font("Segoe UI Semibold", 9F);
        l.Width = 110; l.Margin = new Padding(0, 2, 6, 0);
        rand.Controls.Add(l);
        Label t = new Label();
        // Titles wrap at W-130, which leaves room for the 110-pixel status label and its 6-pixel
        // margin.
        t.Text = c.Title; t.AutoSize = true; t.MaximumSize = new Size(W - 130, 0);
        t.Margin = new Padding(0, 1, 0, 0);
        rand.Controls.Add(t);
        listaScan.Controls.Add(rand);
      }
      listaScan.ResumeLayout();

      try {
        // The file name is built from the domain. If saving fails the error is ignored and the
        // report button stays hidden.
        caleRaportScan = Raport.SalveazaCu(Raport.GenereazaScan(r, Versiune), "Securitate-DradeLor-iT-Email-" + r.Domain);
        btnRaportScan.Visible = true;
      } catch { }
    }

    // ---------------------------------------------------------------- ofertă

    TabPage PaginaOferta() {
      // Static offer and contact page; its links and button only open addresses through Deschide.
      TabPage p = Pagina("Ofertă și contact");
      FlowLayoutPanel col = Coloana();
      col.Controls.Add(Para("Securitate iT ca Fundație, nu ca Reacție.", W, 0, true, null, 12F));
      col.Controls.Add(Para("DradeLor iT® protejează antreprenori, firme mici și familii: rețeaua, " +
        "dispozitivele, utilizatorii, familia și copiile de siguranță. Antivirusul acoperă " +
        "doar o parte.", W, 8));
      col.Controls.Add(Para("Cât costă pentru tine?", W, 18, true));
      col.Controls.Add(Para("Completezi ce ai în firmă și vezi prețul pe loc. Evaluarea de o " +
        "oră este gratuită, fără obligații.", W, 4, false, Gri));
      Button bo = Buton("Calculează oferta", Negru, Color.White, 220);
      bo.Margin = new Padding(0, 10, 0, 0);
      bo.Click += (s, e) => Deschide("https://oferta.scutdigital.example");
      col.Controls.Add(bo);
      col.Controls.Add(Para("Contact", W, 22, true));
      LinkLabel em = Link("contact@scutdigital.example", "mailto:contact@scutdigital.example");
      em.Margin = new Padding(0, 6, 0, 0); col.Controls.Add(em);
      col.Controls.Add(Para("+40 700 000 000", W, 4));
      LinkLabel www = Link("ScutDigital.example", "https://scutdigital.example");
      www.Margin = new Padding(0, 4, 0, 0); col.Controls.Add(www);
      LinkLabel sc = Link("Scanerul online: scan.ScutDigital.example", "https://scan.scutdigital.example");
      sc.Margin = new Padding(0, 4, 0, 0); col.Controls.Add(sc);
      col.Controls.Add(Para("Firma Demo S.R.L. · CUI 00000000 · Iași", W, 22, false, Gri, 8.5F));
      LinkLabel gdpr = Link("Politica de confidențialitate", "https://scan.scutdigital.example/confidentialitate.html");
      gdpr.Margin = new Padding(0, 4, 0, 0); col.Controls.Add(gdpr);
      col.Controls.Add(Para("Securitate DradeLor iT " + Versiune, W, 4, false, Gri, 8.5F));
      p.Controls.Add(col);
      return p;
    }

    // ---------------------------------------------------------------- utilitare

    void UI(Action a) { try { if (!IsDisposed) BeginInvoke(a); } catch { } }

    /// <summary>
    /// With UseShellExecute on, a file path opens in its associated program and a URL opens in the
    /// default browser; any failure is ignored.
    /// </summary>
    static void Deschide(string tinta) {
      try { Process.Start(new ProcessStartInfo(tinta) { UseShellExecute = true }); } catch { }
    }

    /// <summary>
    /// Top-down column without wrapping, filling its parent and scrolling when the content is
    /// taller.
    /// </summary>
    static FlowLayoutPanel Coloana() {
      FlowLayoutPanel fp = new FlowLayoutPanel();
      fp.Dock = DockStyle.Fill; fp.FlowDirection = FlowDirection.TopDown;
      fp.WrapContents = false; fp.AutoScroll = true;
      return fp;
    }
    /// <summary>
    /// MaximumSize with width w and height 0 makes the auto-sized label wrap at w and grow
    /// downward. Only the top margin is set, and a null colour falls back to Text1.
    /// </summary>
    static Label Para(string text, int w, int top = 0, bool bold = false, Color? color = null, float size = 10F) {
      Label l = new Label(); l.Text = text; l.AutoSize = true; l.MaximumSize = new Size(w, 0);
      l.Margin = new Padding(0, top, 0, 0);
      l.Font = new Font(bold ? "Segoe UI Semibold" : "Segoe UI", size);
      l.ForeColor = color ?? Text1;
      return l;
    }
    /// <summary>
    /// Link coloured like body text; a click hands the URL to Deschide.
    /// </summary>
    static LinkLabel Link(string text, string url) {
      LinkLabel l = new LinkLabel();
      l.Text = text; l.AutoSize = true;
      l.LinkColor = Text1; l.ActiveLinkColor = Gri; l.VisitedLinkColor = Text1;
      l.LinkClicked += (s, e) => Deschide(url);
      return l;
    }
    /// <summary>
    /// Flat button of fixed width and 40-pixel height, in the given colours.
    /// </summary>
    static Button Buton(string text, Color fundal, Color culoareText, int w) {
      Button b = new Button();
      b.Text = text; b.Width = w; b.Height = 40;
      b.FlatStyle = FlatStyle.Flat;
      b.BackColor = fundal; b.ForeColor = culoareText;
      b.Font = new Font("Segoe UI Semibold", 10F);
      b.Cursor = Cursors.Hand; b.UseVisualStyleBackColor = false;
      // Chenar gri pentru butoanele deschise la culoare, aceeași culoare ca fundalul pentru celelalte.
      b.FlatAppearance.BorderColor = fundal.GetBrightness() > 0.9F
          ? Color.FromArgb(140, 149, 159) : fundal;
      // A disabled button turns light grey, and enabling it again restores the original fill
      // colour.
      b.EnabledChanged += (s, e) => {
        b.BackColor = b.Enabled ? fundal : Color.FromArgb(208, 215, 222);
      };
      return b;
    }

    // Text indicativ în TextBox (EM_SETCUEBANNER).
    static void SetCue(TextBox t, string cue) {
      // The message is sent on HandleCreated because it needs the native edit control, so it is
      // also sent again if the handle is recreated. wParam 1 keeps the hint visible while the box
      // has focus, until the user types.
      t.HandleCreated += (s, e) => SendMessage(t.Handle, 0x1501, (IntPtr)1, cue);
    }
  }
}
