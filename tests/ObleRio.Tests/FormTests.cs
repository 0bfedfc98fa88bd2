/*
 * Tests the main-window shell through TestForm, which exposes KyForm's protected body, header
 * buttons and key handling. The tests cover the window layout, the about dialog, F1 handling, the
 * screenshot mode of the built example program, Ky.Run and button and tab styling. Modal dialogs
 * are closed from a Windows Forms timer, whose ticks keep running inside the dialog's message
 * loop.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObleRio.Tests
{
    // A program's main window, as programs subclass KyForm.
    class TestForm : KyForm
    {
        public TestForm() : base("Sınaq", "Alt başlıq", "Sınaq proqramı haqqında") { }
        public Panel BodyPanel { get { return Body; } }
        public FlowLayoutPanel Buttons { get { return HeaderButtons; } }
        /// <summary>
        /// Calls OnKeyDown directly, so key handling can be tested without real keyboard input.
        /// </summary>
        public void Press(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
    }

    public class FormTests
    {
        /// <summary>
        /// Collects the control's own text first, then the texts of all its descendants, depth
        /// first.
        /// </summary>
        static string[] Texts(Control c)
        {
            return new[] { c.Text }.Concat(c.Controls.Cast<Control>().SelectMany(Texts)).ToArray();
        }

        // Runs act, which should open a modal KyAbout; a timer closes it through its Esc button.
        static bool ClosesAbout(Action act)
        {
            bool seen = false;
            // If act returns without opening a modal loop, the timer is disposed before it can
            // tick, so seen stays false.
            using (Timer t = new Timer { Interval = 200 })
            {
                t.Tick += delegate
                {
                    // ToList takes a snapshot because closing a dialog changes
                    // Application.OpenForms while it is being walked.
                    foreach (KyAbout a in Application.OpenForms.OfType<KyAbout>().ToList())
                    {
                        seen = true;
                        ((Button)a.CancelButton).PerformClick();
                    }
                };
                t.Start();
                act();
            }
            return seen;
        }

        [Fact]
        public void MainWindowLaysOutHeaderStripeBodyAndFooter()
        {
            using (TestForm f = new TestForm())
            {
                f.Show();
                Application.DoEvents();
                Assert.Equal("Sınaq – ObleRio", f.Text);
                Assert.Equal("ObleRio haqqında", f.Buttons.Controls[0].Text);
                Control body = f.BodyPanel, header = f.Buttons.Parent;
                // The stripe is the only top-docked control other than the header.
                Control stripe = f.Controls.Cast<Control>().Single(c => c.Dock == DockStyle.Top && c != header);
                Control foot = f.Controls.Cast<Control>().Single(c => c.Dock == DockStyle.Bottom);
                Assert.Equal(new Size(48, 48), Ky.Mark.Size);
                Assert.Equal(new Size(32, 32), Ky.AppIcon.Size);
                // Each band must start exactly where the previous one ends, with no gaps down to
                // the bottom of the client area.
                Assert.Equal(0, header.Top);
                Assert.Equal(header.Bottom, stripe.Top);
                Assert.Equal(stripe.Bottom, body.Top);
                Assert.Equal(foot.Top, body.Bottom);
                Assert.Equal(f.ClientSize.Height, foot.Bottom);
                f.Status = "Yükləndi";
                // Texts collects the footer's descendants too, so the status can sit in any child
                // label.
                Assert.Contains("Yükləndi", Texts(foot));
            }
        }

        [Fact]
        public void AboutShowsAppAndVersionAndClosesOnItsButton()
        {
            using (KyAbout a = new KyAbout("Sınaq", "Alt başlıq", "Sınaq proqramı haqqında"))
            {
                string[] texts = Texts(a);
                Assert.Contains("Sınaq", texts);
                Assert.Contains("Versiya " + Ky.Version + " · pulsuz tətbiq", texts);
                Assert.Contains("Sınaq proqramı haqqında", texts);
                Assert.Equal(new Size(200, 200), Ky.Logo.Size);
                // One button serves for both Enter and Esc.
                Assert.Same(a.AcceptButton, a.CancelButton);
                Assert.Equal("Bağla", ((Button)a.AcceptButton).Text);
                // Shown fires once the dialog is up, so the click closes it and ShowDialog
                // returns.
                a.Shown += delegate { ((Button)a.AcceptButton).PerformClick(); };
                a.ShowDialog();
                Assert.False(a.Visible);
            }
            // The expected version is major.minor.build of the assembly version, for example
            // "1.2.3".
            Assert.Equal(typeof(Ky).Assembly.GetName().Version.ToString(3), Ky.Version);
        }

        [Fact]
        public void F1AndTheHeaderButtonOpenAbout()
        {
            using (TestForm f = new TestForm())
            {
                f.Show();
                Assert.True(ClosesAbout(delegate { f.Press(Keys.F1); }));
                Assert.True(ClosesAbout(delegate { ((Button)f.Buttons.Controls[0]).PerformClick(); }));
                // F2 opens nothing, so no dialog is seen.
                Assert.False(ClosesAbout(delegate { f.Press(Keys.F2); }));
            }
        }

        [Fact]
        public void ShotModeSavesTheWindowAndExits()
        {
            // Goes up five levels, from tests/ObleRio.Tests/bin/Debug/net48, to reach the
            // repository root.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            string exe = Path.Combine(root, "example/bin/Debug/net48/ObleRio.Example.exe");
            string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // Outside Windows the exe runs under mono, with its quoted path passed as the first
            // argument.
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            ProcessStartInfo si = new ProcessStartInfo(windows ? exe : "mono",
                (windows ? "" : "\"" + exe + "\" ") + "--kyshot=\"" + png + "\"") { UseShellExecute = false };
            using (Process p = Process.Start(si))
            {
                // Waits up to 60 seconds and then requires a clean exit code.
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
            // The image is disposed before the delete, because Image.FromFile keeps the file
            // locked while the image is open.
            using (Image i = Image.FromFile(png)) Assert.Equal(new Size(1200, 780), i.Size);
            File.Delete(png);
        }

        [Fact]
        public void RunShowsTheCreatedFormAndReturnsWhenItCloses()
        {
            Form shown = null;
            Ky.Run(delegate
            {
                Form f = new Form();
                // The form closes itself on its first display, so the run finishes without any
                // user action.
                f.Shown += delegate { shown = f; f.Close(); };
                return f;
            });
            Assert.NotNull(shown);
            // The form handed back by the delegate is expected to be disposed once the call
            // returns.
            Assert.True(shown.IsDisposed);
        }

        [Fact]
        public void ButtonsAndTabsTakeTheBrandStyle()
        {
            bool clicked = false;
            Button primary = Ky.Btn("Sına", true, delegate { clicked = true; });
            Button plain = Ky.Btn("Sadə");
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add("Bir");
            tabs.TabPages.Add("İki");
            Ky.StyleTabs(tabs);
            using (Form f = new Form { ClientSize = new Size(400, 200) })
            {
                f.Controls.Add(tabs);
                f.Controls.Add(primary);
                f.Controls.Add(plain);
                f.Show();
                primary.PerformClick();
                Assert.True(clicked);
                Assert.Equal(Ky.Red, primary.BackColor);
                Assert.Equal(Color.White, plain.BackColor);
                Assert.Equal(TabDrawMode.OwnerDrawFixed, tabs.DrawMode);
                Assert.Equal(new Size(150, 32), tabs.ItemSize);
                using (Bitmap b = new Bitmap(400, 200))
                {
                    tabs.DrawToBitmap(b, new Rectangle(0, 0, 400, 200));
                    Rectangle r = tabs.GetTabRect(0);
                    // Samples the bottom row of pixels of the first tab: near the left edge it
                    // should be red, near the right edge yellow.
                    Assert.Equal(Ky.Red.ToArgb(), b.GetPixel(r.X + 10, r.Bottom - 1).ToArgb());
                    Assert.Equal(Ky.Yellow.ToArgb(), b.GetPixel(r.Right - 10, r.Bottom - 1).ToArgb());
                }
            }
        }
    }
}
