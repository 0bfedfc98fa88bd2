/*
 * Builds fake 1C installations in a unique temp folder and checks what KyOneC reports. Platforms
 * reads version folders from the folder made current. Bases reads an ibases.v8i file that
 * XDG_CONFIG_HOME points to. Each test restores the changed process state before removing its
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ObleRio.Tests
{
    public class OneCTests
    {
        static string TempDir()
        {
            string d = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(d);
            return d;
        }

        [Fact]
        public void PlatformsListsVersionFoldersWithTheExeNewestFirst()
        {
            string d = TempDir(), was = Directory.GetCurrentDirectory();
            foreach (string v in new[] { "8.3.9.1", "8.3.10.2" })
            {
                Directory.CreateDirectory(Path.Combine(d, "1cv8", v, "bin"));
                File.WriteAllText(Path.Combine(d, "1cv8", v, "bin", "1cv8.exe"), "");
            }
            Directory.CreateDirectory(Path.Combine(d, "1cv8", "8.3.11.1", "bin"));
            Directory.CreateDirectory(Path.Combine(d, "1cv8", "common", "bin"));
            File.WriteAllText(Path.Combine(d, "1cv8", "common", "bin", "1cv8.exe"), "");
            // The previous directory is restored in finally before the delete, because Windows
            // cannot delete the current directory.
            Directory.SetCurrentDirectory(d);
            try
            {
                var platforms = KyOneC.Platforms();
                // Under Mono both program folders are the current one, so each version comes twice.
                Assert.Equal(new[] { "8.3.10.2 (64-bit)", "8.3.10.2 (32-bit)", "8.3.9.1 (64-bit)", "8.3.9.1 (32-bit)" },
                             platforms.Select(p => p.ToString()));
                Assert.EndsWith(Path.Combine("8.3.10.2", "bin", "1cv8.exe"), platforms[0].Exe);
            }
            finally { Directory.SetCurrentDirectory(was); Directory.Delete(d, true); }
        }

        [Fact]
        public void BasesReadsSectionsSortedWithTheirLastConnect()
        {
            string d = TempDir(), was = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Directory.CreateDirectory(Path.Combine(d, "1C", "1CEStart"));
            // The file is written with a UTF-8 byte order mark. A Connect line before the first
            // section has no base, and Zeta has two Connect lines of which only the last shows in
            // the result.
            File.WriteAllText(Path.Combine(d, "1C", "1CEStart", "ibases.v8i"),
                "Connect=File=\"/orphan\";\r\n[Zeta]\r\nConnect=File=\"/old\";\r\nConnect=Srvr=\"s\";Ref=\"r\";File=\"/srv/zeta\";\r\n" +
                "[Alpha]\r\nConnect=Srvr=\"s1\";Ref=\"acc\";\r\n[Mid]\r\nConnect=ws=\"http://localhost/ib\";\r\n[None]\r\nConnect=Usr=x;\r\n",
                new UTF8Encoding(true));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", d);
            try
            {
                var bases = KyOneC.Bases();
                // Bases come back sorted by name, whatever order they have in the file.
                Assert.Equal(new[] { "Alpha", "Mid", "None", "Zeta" }, bases.Select(b => b.Name));
                // Srvr plus Ref give /S"server\ref", ws gives /WS, a File entry gives /F even when
                // Srvr is also present, and a line with none of these gives null.
                Assert.Equal(new[] { "/S\"s1\\acc\"", "/WS\"http://localhost/ib\"", null, "/F\"/srv/zeta\"" },
                             bases.Select(b => b.Arg));
            }
            finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", was); Directory.Delete(d, true); }
        }
    }
}
