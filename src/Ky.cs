/*
 * Shared helpers for the WinForms UI: a fixed palette and font set, lazily loaded embedded images
 * and icon, and methods that apply that palette to buttons, grids, trees and tabs. It also holds a
 * byte-size formatter and the error reporting used by every window. Run is the entry path: it
 * installs the exception handlers, builds the first form through the given factory and starts the
 * message loop. Error, Info and the handlers route messages to LogError instead of a message box
 * whenever a --kyshot= argument is on the command line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace ObleRio
{
    public static class Ky
    {
        public const string Site = "https://oblerio.example";
        public const string SiteShort = "oblerio.example";
        public const string Phone = "+000 00 000 00 00";
        /// <summary>
        /// Palette read by Btn, StyleGrid, StyleTree and StyleTabs, so changing a value restyles
        /// every control set up through these helpers.
        /// </summary>
        public static readonly Color Red = Color.FromArgb(225, 6, 11);
        public static readonly Color RedDark = Color.FromArgb(184, 5, 9);
        public static readonly Color RedLight = Color.FromArgb(253, 232, 232);
        public static readonly Color Yellow = Color.FromArgb(251, 195, 4);
        public static readonly Color YellowLight = Color.FromArgb(255, 246, 214);
        public static readonly Color Dark = Color.FromArgb(26, 33, 39);
        public static readonly Color Gray = Color.FromArgb(107, 114, 128);
        public static readonly Color Line = Color.FromArgb(229, 231, 235);
        public static readonly Color Back = Color.FromArgb(247, 247, 248);
        public static readonly Color Green = Color.FromArgb(22, 138, 62);

        /// <summary>
        /// Shared instances assigned to many controls, so each styled control refers to the same
        /// Font object.
        /// </summary>
        public static readonly Font UiFont = new Font("Segoe UI", 9.5f);
        public static readonly Font UiBold = new Font("Segoe UI Semibold", 9.5f);
        public static readonly Font TitleFont = new Font("Segoe UI Semibold", 15f);
        public static readonly Font SubFont = new Font("Segoe UI", 9f);
        public static readonly Font Mono = new Font("Consolas", 10f);

        private static Image _logo, _mark;
        /// <summary>
        /// Loaded on first access and cached in the backing field, so the embedded resource is
        /// decoded once after the first successful load.
        /// </summary>
        public static Image Logo { get { return _logo ?? (_logo = Res("oblerio_logo.png")); } }
        public static Image Mark { get { return _mark ?? (_mark = Res("oblerio_mark.png")); } }
        private static Icon _icon;
        public static Icon AppIcon
        {
            get
            {
                if (_icon == null)
                    using (Stream st = Assembly.GetExecutingAssembly().GetManifestResourceStream("oblerio.ico")) _icon = new Icon(st);
                return _icon;
            }
        }

        /// <summary>
        /// The decoded image is copied into a new Bitmap before the stream and temporary image are
        /// disposed, because an Image from Image.FromStream needs its stream open for its whole
        /// life.
        /// </summary>
        static Image Res(string n)
        {
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(n))
            using (Image i = Image.FromStream(s)) return new Bitmap(i);
        }

        public static string Version
        {
            get { var v = Assembly.GetExecutingAssembly().GetName().Version; return v.Major + "." + v.Minor + "." + v.Build; }
        }

        public static void OpenUrl(string url)
        {
            // UseShellExecute lets the shell open the URL with its registered handler; any failure
            // is swallowed and the caller gets no feedback.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch { }
        }

        /// <summary>
        /// Primary buttons get the bold font and a red fill that darkens on hover and press; others
        /// are white with a light border and yellow hover and press shades. Flat style is what
        /// makes the FlatAppearance colors apply, and UseVisualStyleBackColor is turned off so the
        /// theme does not replace BackColor.
        /// </summary>
        public static Button Btn(string text, bool primary = false, EventHandler click = null)
        {
            Button b = new Button();
            b.Text = text; b.AutoSize = true; b.FlatStyle = FlatStyle.Flat;
            b.Font = primary ? Ky.UiBold : Ky.UiFont;
            b.BackColor = primary ? Ky.Red : Color.White;
            b.ForeColor = primary ? Color.White : Ky.Dark;
            b.Padding = new Padding(10, 3, 10, 3);
            b.Margin = new Padding(0, 0, 6, 0);
            b.Cursor = Cursors.Hand;
            b.MinimumSize = new Size(0, 32);
            b.FlatAppearance.BorderColor = primary ? Ky.Red : Ky.Line;
            b.FlatAppearance.MouseOverBackColor = primary ? Ky.RedDark : Ky.YellowLight;
            b.FlatAppearance.MouseDownBackColor = primary ? Ky.RedDark : Ky.Yellow;
            b.UseVisualStyleBackColor = false;
            if (click != null) b.Click += click;
            return b;
        }

        public static void StyleGrid(DataGridView g)
        {
            g.BackgroundColor = Color.White; g.BorderStyle = BorderStyle.None;
            // Header colors set below take effect only with header visual styles off.
            g.EnableHeadersVisualStyles = false;
            g.ColumnHeadersDefaultCellStyle.BackColor = Dark;
            g.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            g.ColumnHeadersDefaultCellStyle.Font = UiBold;
            g.ColumnHeadersDefaultCellStyle.SelectionBackColor = Dark;
            g.ColumnHeadersDefaultCellStyle.Padding = new Padding(4, 0, 4, 0);
            g.ColumnHeadersHeight = 32;
            g.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            g.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            g.DefaultCellStyle.Font = UiFont;
            g.DefaultCellStyle.SelectionBackColor = RedLight;
            g.DefaultCellStyle.SelectionForeColor = Dark;
            g.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(250, 250, 251);
            g.GridColor = Line;
            g.RowHeadersVisible = false;
            g.RowTemplate.Height = 26;
            g.AllowUserToAddRows = false;
            g.AllowUserToResizeRows = false;
            g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            g.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            g.ShowCellToolTips = false;
        }

        public static void StyleTree(TreeView t)
        {
            t.BorderStyle = BorderStyle.None;
            t.Font = UiFont;
            t.ItemHeight = 24;
            t.HideSelection = false;
            t.FullRowSelect = true;
            t.ShowLines = false;
            t.ForeColor = Dark;
        }

        public static void StyleTabs(TabControl tc)
        {
            // With OwnerDrawFixed the tabs are painted only by the DrawItem handler below, and
            // Fixed sizing gives every tab the same 150x32 size.
            tc.DrawMode = TabDrawMode.OwnerDrawFixed;
            tc.SizeMode = TabSizeMode.Fixed;
            tc.ItemSize = new Size(150, 32);
            tc.Font = UiFont;
            tc.DrawItem += delegate(object s, DrawItemEventArgs e)
            {
                Rectangle r = tc.GetTabRect(e.Index);
                bool sel = (e.Index == tc.SelectedIndex);
                using (SolidBrush b = new SolidBrush(sel ? Color.White : Back)) e.Graphics.FillRectangle(b, r);
                if (sel)
                {
                    // The selected tab gets a 3-pixel bottom bar, red over two thirds and yellow
                    // over the rest. The yellow width is Width minus the red width, so integer
                    // division leaves no gap: at width 151 red covers 100 pixels and yellow 51.
                    using (SolidBrush b = new SolidBrush(Red)) e.Graphics.FillRectangle(b, r.X, r.Bottom - 3, r.Width * 2 / 3, 3);
                    using (SolidBrush b = new SolidBrush(Yellow)) e.Graphics.FillRectangle(b, r.X + r.Width * 2 / 3, r.Bottom - 3, r.Width - r.Width * 2 / 3, 3);
                }
                TextRenderer.DrawText(e.Graphics, tc.TabPages[e.Index].Text, sel ? UiBold : UiFont, r,
                    sel ? Dark : Gray, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            };
        }

        /// <summary>
        /// Binary units, one decimal below a gigabyte and two above: 1536 gives 1.5 KB, 5368709120
        /// gives 5.00 GB. The decimal separator follows the current culture, and negative values
        /// fall into the bytes branch.
        /// </summary>
        public static string Hr(long bytes)
        {
            if (bytes < 1024) return bytes + " B";
            if (bytes < 1024 * 1024) return (bytes / 1024.0).ToString("0.0") + " KB";
            if (bytes < 1024L * 1024 * 1024) return (bytes / 1048576.0).ToString("0.0") + " MB";
            return (bytes / 1073741824.0).ToString("0.00") + " GB";
        }

        public static bool ShotMode
        {
            get
            {
                // Arguments are rescanned on every read; any argument starting with --kyshot=
                // turns the mode on, whatever follows the equals sign.
                foreach (string a in Environment.GetCommandLineArgs())
                    if (a.StartsWith("--kyshot=")) return true;
                return false;
            }
        }
        public static void Error(IWin32Window owner, Exception ex, string what = null)
        {
            // In this mode nothing modal is shown; only the exception goes to the log, without the
            // what line.
            if (ShotMode) { LogError(ex); return; }
            MessageBox.Show(owner, (what != null ? what + "\n\n" : "") + ex.Message,
                "Xəta", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        public static void Info(IWin32Window owner, string text)
        {
            // The text is wrapped in an Exception so LogError can record it; the entry shows as an
            // Exception with an Info: message.
            if (ShotMode) { LogError(new Exception("Info: " + text)); return; }
            MessageBox.Show(owner, text, "ObleRio", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void Run(Func<Form> create)
        {
            // Both calls have to come before any window is created, which is why create runs only
            // after them.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // UI-thread exceptions are logged and reported while the message loop keeps running;
            // other threads only reach the log, and an ExceptionObject that is not an Exception
            // gives an empty entry.
            Application.ThreadException += delegate(object s, System.Threading.ThreadExceptionEventArgs e)
            {
                LogError(e.Exception);
                Error(null, e.Exception, "Gözlənilməz xəta baş verdi.");
            };
            AppDomain.CurrentDomain.UnhandledException += delegate(object s, UnhandledExceptionEventArgs e)
            {
                LogError(e.ExceptionObject as Exception);
            };
            Form f;
            // If building the form fails, the error is logged and shown, and Run returns without
            // starting the message loop.
            try { f = create(); }
            catch (Exception ex) { LogError(ex); Error(null, ex, "Tətbiq açılmadı."); return; }
            Application.Run(f);
        }

        // Xətalar Temp\oblerio_xeta.log faylına yazılır
        public static void LogError(Exception ex)
        {
            // Each entry holds the local time, the product name and ex.ToString() with type,
            // message and stack trace, then a blank line; write errors are swallowed so the
            // handlers calling this cannot throw again.
            try
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "oblerio_xeta.log"),
                    DateTime.Now + " " + Application.ProductName + "\r\n" + ex + "\r\n\r\n");
            }
            catch { }
        }
    }
}
