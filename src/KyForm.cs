/*
 * Builds a shared window frame: a white header with a clickable mark, title, subtitle and a
 * right-docked button strip, a red and yellow stripe, and a dark footer with a status label and a
 * site link. It also has a padded Body panel where subclasses put their content. The mark, the
 * header button and F1 all open a modal About dialog built from the constructor's arguments. With
 * a --kyshot= argument, Shown runs a timed sequence that calls the warm-up hooks, picks the window
 * to capture, copies its screen area to a PNG and exits.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ObleRio
{
  // ObleRio standard corporate form:
  //  Header: 48x48 ObleRio Mark that opens the About window on click, app name,
  //  subtitle and a "ObleRio haqqında" button on the right.
  //  Footer: dark strip with the status label and a clickable site link at the right.
  public class KyForm : Form
  {
    /// <summary>
    /// Docked to fill the space left between header, stripe and footer; subclasses add their
    /// controls here, inside a 12-pixel padding.
    /// </summary>
    protected readonly Panel Body;
    /// <summary>
    /// Docked right inside the header and auto-sized, so buttons added by subclasses flow beside
    /// the About button and widen the strip.
    /// </summary>
    protected readonly FlowLayoutPanel HeaderButtons;
    readonly Label _status;
    /// <summary>
    /// Kept so every About dialog is built from the constructor's arguments, whether opened by
    /// click, by F1 or by the screenshot mode.
    /// </summary>
    readonly string _title, _subtitle, _aboutText;

    public KyForm(string title, string subtitle, string aboutText)
    {
      _title = title; _subtitle = subtitle; _aboutText = aboutText;
      Text = title + " – ObleRio";
      Icon = Ky.AppIcon;
      Font = Ky.UiFont;
      BackColor = Ky.Back;
      AutoScaleMode = AutoScaleMode.Dpi;   // quality at increased text scaling
      StartPosition = FormStartPosition.CenterScreen;
      MinimumSize = new Size(900, 600);
      Size = new Size(1200, 780);

      Panel header = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Color.White };
      PictureBox mark = new PictureBox
      {
        Image = Ky.Mark,
        SizeMode = PictureBoxSizeMode.Zoom,
        Size = new Size(48, 48),
        Location = new Point(14, 10),
        Cursor = Cursors.Hand
      };
      mark.Click += delegate { ShowAbout(); };
      Label hTitle = new Label
      {
        Text = title, Font = Ky.TitleFont, ForeColor = Ky.Dark,
        AutoSize = true, Location = new Point(70, 9)
      };
      Label hSub = new Label
      {
        Text = subtitle, Font = Ky.SubFont, ForeColor = Ky.Gray,
        AutoSize = true, Location = new Point(72, 40)
      };
      HeaderButtons = new FlowLayoutPanel
      {
        Dock = DockStyle.Right, AutoSize = true,
        AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false,
        Padding = new Padding(0, 18, 12, 0), BackColor = Color.White
      };
      HeaderButtons.Controls.Add(Ky.Btn("ObleRio haqqında", false,
                                        delegate { ShowAbout(); }));
      // HeaderButtons claims the right edge by docking, while the mark and labels keep fixed
      // positions to its left.
      header.Controls.AddRange(new Control[] { HeaderButtons, mark, hTitle, hSub });

      Panel stripe = new Panel { Dock = DockStyle.Top, Height = 4 };
      stripe.Paint += delegate (object s, PaintEventArgs e)
      {
        // The split point is 62 percent of the width in integer math: a 1000-pixel stripe gets red
        // over 0–620 and yellow over 620–1000.
        int f = stripe.Width * 62 / 100;
        using (SolidBrush r = new SolidBrush(Ky.Red))
          e.Graphics.FillRectangle(r, 0, 0, f, 4);
        using (SolidBrush y = new SolidBrush(Ky.Yellow))
          e.Graphics.FillRectangle(y, f, 0, stripe.Width - f, 4);
      };
      // Forces a repaint on resize, because the split point depends on the current width.
      stripe.Resize += delegate { stripe.Invalidate(); };

      Panel foot = new Panel { Dock = DockStyle.Bottom, Height = 28, BackColor = Ky.Dark };
      _status = new Label
      {
        Dock = DockStyle.Fill, ForeColor = Color.White,
        TextAlign = ContentAlignment.MiddleLeft,
        Padding = new Padding(10, 0, 0, 0), Text = "Hazırdır"
      };
      LinkLabel site = new LinkLabel
      {
        Dock = DockStyle.Right, AutoSize = true,
        TextAlign = ContentAlignment.MiddleRight,
        Padding = new Padding(0, 6, 10, 0),
        Text = "ObleRio · 1C proqramlaşdırma və təhsil mərkəzi · " + Ky.SiteShort,
        LinkColor = Ky.Yellow, ActiveLinkColor = Color.White,
        LinkBehavior = LinkBehavior.HoverUnderline
      };
      // The link covers only the trailing address, so the start index is the text length minus the
      // address length; the text must keep the address at its end.
      site.LinkArea = new LinkArea(site.Text.Length - Ky.SiteShort.Length, Ky.SiteShort.Length);
      site.LinkClicked += delegate { Ky.OpenUrl(Ky.Site); };
      // The Fill label is added before the Right-docked link, so the link takes its edge first and
      // the label fills what remains.
      foot.Controls.Add(_status);
      foot.Controls.Add(site);

      Body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12), BackColor = Ky.Back };
      // Add order matters for docking. Body (Fill) goes in first so it only takes the space the
      // later Top and Bottom panels leave. Header is added after stripe so that it sits above the
      // stripe.
      Controls.Add(Body);
      Controls.Add(stripe);
      Controls.Add(header);
      Controls.Add(foot);   // Bottom strip

      // F1 = ObleRio About window.
      KeyPreview = true;
      // KeyPreview lets the form see F1 before the focused child control does; Handled stops the
      // key from going further.
      KeyDown += delegate (object s, KeyEventArgs e)
      {
        if (e.KeyCode == Keys.F1) { ShowAbout(); e.Handled = true; }
      };

      // --kyshot=file.png : verification mode - saves a PNG of the shown window
      // region after a short delay and exits. Without this argument it works as usual.
      string shot = Environment.GetCommandLineArgs()
        .FirstOrDefault(a => a.StartsWith("--kyshot="));
      if (shot != null)
      {
        // With --kyabout also given, the About dialog is captured instead of the main form.
        bool about = Environment.GetCommandLineArgs().Contains("--kyabout");
        // The handler runs on the UI thread, and the delays give layout, the warm-up hook and
        // painting time to settle before the screen copy.
        Shown += async delegate
        {
          await Task.Delay(1500);
          // Any exception from the warm-up hook is dropped, so the screenshot and exit still
          // happen.
          try { await PrepareShotAsync(); } catch { }
          await Task.Delay(1500);

          // ShotTarget is set when a subclass opens a child window through ShowCentered; otherwise
          // the main form is captured.
          Form target = ShotTarget ?? this;
          if (about)
          {
            KyAbout ab = new KyAbout(_title, _subtitle, _aboutText);
            ab.StartPosition = FormStartPosition.CenterParent;
            // Shown non-modally with Show so this handler keeps running; ShowDialog would block
            // until the dialog closed.
            ab.Show(this);
            target = ab;
            await Task.Delay(800);
          }

          // CopyFromScreen copies whatever pixels are on screen. The target is therefore raised
          // above other windows, activated and repainted, then given time to draw.
          target.TopMost = true;
          target.Activate();
          target.Refresh();
          await Task.Delay(600);

          Rectangle r = target.Bounds;
          RECT rc;
          const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;
          // A zero return (S_OK) means the DWM frame bounds were read; these leave out the
          // invisible resize border that Bounds includes. On failure, Bounds is kept.
          if (DwmGetWindowAttribute(target.Handle, DWMWA_EXTENDED_FRAME_BOUNDS,
                out rc, Marshal.SizeOf(typeof(RECT))) == 0)
            r = Rectangle.FromLTRB(rc.L, rc.T, rc.R, rc.B);
          // Drops the 9-character "--kyshot=" prefix: "--kyshot=out.png" gives "out.png", which
          // resolves against the working directory.
          string path = shot.Substring(9);
          using (Bitmap bmp = new Bitmap(r.Width, r.Height))
          {
            using (Graphics g = Graphics.FromImage(bmp))
              g.CopyFromScreen(r.Location, Point.Empty, r.Size);
            bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
          }
          // Exits after saving, so this mode never leaves the window open for use.
          Application.Exit();
        };
      }
    }

    // Hook run before the verification screenshot; does nothing by default.
    protected virtual void PrepareShot() { }

    /// Async verification warm-up before the screenshot.
    /// Projects override this with their own awaits before the screenshot.
    protected virtual Task PrepareShotAsync()
    {
      // An override of only PrepareShot still runs through here. An override of PrepareShotAsync
      // replaces this call unless it calls the base.
      PrepareShot();
      return Task.CompletedTask;
    }

    // Top-level non-modal window: centered over the main form.
    protected void ShowCentered(Form f)
    {
      // Manual start position, so the location set after Show is not replaced by a default
      // placement.
      f.StartPosition = FormStartPosition.Manual;
      f.Show(this);
      // Centers on the owner: with Left 100, Width 1200 and a 400-wide child, x = 100 + (1200 −
      // 400) / 2 = 500. The y value works the same way with Top and Height.
      f.Location = new Point(Left + (Width - f.Width) / 2,
                             Top + (Height - f.Height) / 2);
      // Remembers the last window opened this way as the one the screenshot mode captures.
      ShotTarget = f;
    }

    /// <summary>
    /// Sequential layout matches the native RECT of four ints (left, top, right, bottom) that
    /// DwmGetWindowAttribute writes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct RECT { public int L, T, R, B; }

    /// <summary>Form whose bounds --kyshot captures (set by ShowCentered).</summary>
    protected Form ShotTarget;

    [DllImport("dwmapi.dll")]
    private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attr,
                                                    out RECT rect, int size);

    public string Status
    {
      get { return _status.Text; }
      // Refresh repaints at once, so a new status shows even when the caller keeps the UI thread
      // busy afterwards.
      set { _status.Text = value; _status.Refresh(); }
    }

    /// <summary>ObleRio (About) corporate window.</summary>
    public void ShowAbout()
    {
      // ShowDialog blocks until the dialog closes and the using then disposes it, so each call
      // builds a fresh dialog.
      using (KyAbout about = new KyAbout(_title, _subtitle, _aboutText))
        about.ShowDialog(this);
    }
  }

  /// <summary>Corporate "About" window of an application (shared by all projects):
  /// application name, ObleRio logo and information about ObleRio.</summary>
  public class KyAbout : Form
  {
    /// <summary>
    /// Builds a fixed, auto-sizing dialog from a one-column table. The table holds a two-column top
    /// row (logo and application text), a separator stripe, text labels and a button row.
    /// </summary>
    public KyAbout(string app, string subtitle, string aboutApp)
    {
      // Makes an auto-sized label that wraps at the given width; a MaximumSize height of 0 leaves
      // the height unbounded, so long text grows downward.
      Label L(string text, Font font, Color color, int width, Padding margin)
      {
        return new Label
        {
          Text = text, Font = font, ForeColor = color, AutoSize = true,
          MaximumSize = new Size(width, 0), Margin = margin
        };
      }

      Text = "ObleRio haqqında";
      Icon = Ky.AppIcon;
      Font = Ky.UiFont;
      BackColor = Color.White;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      AutoScaleMode = AutoScaleMode.Dpi;
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      // The 20-pixel padding matches root's location at (20, 20), and GrowAndShrink sizes the
      // dialog to its content plus this margin.
      Padding = new Padding(20);

      TableLayoutPanel root = new TableLayoutPanel
      {
        ColumnCount = 1, AutoSize = true,
        AutoSizeMode = AutoSizeMode.GrowAndShrink,
        Location = new Point(20, 20)
      };

      TableLayoutPanel top = new TableLayoutPanel
      {
        ColumnCount = 2, AutoSize = true,
        AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(0)
      };
      PictureBox logo = new PictureBox
      {
        Image = Ky.Logo, SizeMode = PictureBoxSizeMode.Zoom,
        Size = new Size(200, 200), Margin = new Padding(0, 0, 16, 0)
      };
      FlowLayoutPanel header = new FlowLayoutPanel
      {
        FlowDirection = FlowDirection.TopDown, AutoSize = true,
        AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = new Padding(0)
      };
      // Header labels wrap at 424 so that logo 200 + margin 16 + 424 = 640, the width of the
      // separator and the lower text.
      header.Controls.Add(L(app, Ky.TitleFont, Ky.Dark, 424, new Padding(0, 4, 0, 2)));
      header.Controls.Add(L("Versiya " + Ky.Version + " · pulsuz tətbiq",
                            Ky.SubFont, Ky.Gray, 424, new Padding(2, 0, 0, 10)));
      header.Controls.Add(L(aboutApp, Ky.UiFont, Ky.Dark, 424, new Padding(2, 0, 0, 0)));
      top.Controls.Add(logo, 0, 0);
      top.Controls.Add(header, 1, 0);
      root.Controls.Add(top);

      // Same 62 percent red and yellow split as the main form's stripe: at 640 wide, red covers
      // 0–396.
      Panel sep = new Panel { Size = new Size(640, 3), Margin = new Padding(0, 14, 0, 10) };
      sep.Paint += delegate (object s, PaintEventArgs e)
      {
        using (SolidBrush r = new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(r, 0, 0, sep.Width * 62 / 100, 3);
        using (SolidBrush y = new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(y, sep.Width * 62 / 100, 0, sep.Width, 3);
      };
      root.Controls.Add(sep);

      root.Controls.Add(L("ObleRio – 1C proqramlaşdırma və təhsil mərkəzi",
                          Ky.UiBold, Ky.Red, 640, new Padding(0, 0, 0, 6)));
      root.Controls.Add(L("ObleRio Bakıda fəaliyyət göstərən komandadır: 1C proqramlaşdırma, sistem inteqrasiyası, n8n əsaslı biznes avtomatlaşdırması və 1C təlimləri (fərdi və korporativ kurslar) üzrə xidmət göstərir.",
                          Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
      root.Controls.Add(L(Ky.SiteShort + " saytında pulsuz 1C emalları, onlayn alətlər (əmək haqqı, kredit, ƏDV kalkulyatorları, QR Studio), 1C xətaları kataloqu, kurs proqramı və məqalələr var. Bu tətbiq ObleRio tərəfindən pulsuz paylanır.",
                          Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
      root.Controls.Add(L("Sayt: " + Ky.SiteShort + "   ·   Telefon: " + Ky.Phone,
                          Ky.UiFont, Ky.Gray, 640, new Padding(0, 0, 0, 12)));

      // A RightToLeft flow puts the first added button at the right edge, so "Bağla" is rightmost
      // and the site button sits to its left.
      FlowLayoutPanel btns = new FlowLayoutPanel
      {
        FlowDirection = FlowDirection.RightToLeft,
        Size = new Size(640, 40), Margin = new Padding(0)
      };
      Button ok = Ky.Btn("Bağla", false, delegate { Close(); });
      Button site = Ky.Btn(Ky.SiteShort + " saytına keç", true,
                           delegate { Ky.OpenUrl(Ky.Site); });
      btns.Controls.Add(ok);
      btns.Controls.Add(site);
      root.Controls.Add(btns);

      // Both Enter and Esc trigger the close button.
      AcceptButton = ok;
      CancelButton = ok;
      Controls.Add(root);
    }
  }
}
