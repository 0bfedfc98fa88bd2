/*
 * Covers byte-size formatting under the Azerbaijani culture, appending to the error log, and a
 * factory passed to Ky.Run that throws. The thrown exception must reach the log, and a dialog
 * titled "Xəta" must appear. The log file is shared, so each test checks its own unique marker or
 * a growth in length, not the whole content.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ObleRio.Tests
{
    public class KyTests
    {
        /// <summary>
        /// The temp-folder log file that the assertions read.
        /// </summary>
        static readonly string Log = Path.Combine(Path.GetTempPath(), "oblerio_xeta.log");

        /// <summary>
        /// With a comma as decimal separator, 1536 = 1.5 × 1024 becomes "1,5 KB" and 3221225472 = 3
        /// × 1024³ becomes "3,00 GB".
        /// </summary>
        [Theory]
        [InlineData(512L, "512 B")]
        [InlineData(1536L, "1,5 KB")]
        [InlineData(5767168L, "5,5 MB")]
        [InlineData(3221225472L, "3,00 GB")]
        public void HrPicksTheUnitAndUsesTheCulturesSeparator(long bytes, string text)
        {
            // The thread culture is restored in finally, so later tests on this thread keep their
            // own culture.
            CultureInfo was = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("az-Latn-AZ");
            try { Assert.Equal(text, Ky.Hr(bytes)); }
            finally { Thread.CurrentThread.CurrentCulture = was; }
        }

        [Fact]
        public void LogErrorAppendsEntriesEvenForNull()
        {
            // A GUID marker identifies this entry in a log that builds up across runs.
            string marker = Guid.NewGuid().ToString();
            Ky.LogError(new InvalidOperationException(marker));
            string text = File.ReadAllText(Log);
            Assert.Contains("InvalidOperationException: " + marker, text);
            Ky.LogError(null);
            // For null the test only requires that the log grew.
            Assert.True(File.ReadAllText(Log).Length > text.Length);
        }

        [Fact]
        public void RunLogsAndShowsACreateThatThrows()
        {
            string marker = Guid.NewGuid().ToString();
            string caption = null;
            using (System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // Closes the error dialog and keeps its caption.
                t.Tick += delegate
                {
                    // Closes every open form, and the caption of the last one is kept for the
                    // assertion.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        caption = f.Text;
                        f.Close();
                    }
                };
                t.Start();
                Ky.Run(delegate { if (marker != null) throw new ApplicationException(marker); return new Form(); });
            }
            Assert.Contains(marker, File.ReadAllText(Log));
            Assert.Equal("Xəta", caption);
        }
    }
}
