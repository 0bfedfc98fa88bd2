/*
 * Finds installed platform builds under both Program Files folders and reads the information-base
 * list from ibases.v8i in the roaming AppData folder. Platforms and Bases build a fresh sorted
 * list on every call, and Base.Arg turns a base's Connect string into a /F, /S or /WS command-line
 * argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ObleRio
{
    public static class KyOneC
    {
        public class Platform
        {
            public string Version;   // 8.3.24.1343
            public string Exe;       // yol 1cv8.exe
            public string Arch;      // 64-bit / 32-bit
            public override string ToString() { return Version + " (" + Arch + ")"; }
        }

        public class Base
        {
            public string Name;      // siyahıda ad
            public string Connect;   // Connect sətri
            public override string ToString() { return Name; }
            // 1cv8 üçün parametr: /F"папка" və ya /S"server\база"
            public string Arg
            {
                get
                {
                    // составное имя базы с пробелами всегда берётся в кавычки
                    var m = Regex.Match(Connect ?? "", @"File=""?([^"";]*)", RegexOptions.IgnoreCase);
                    // Patterns are tried in the order File, Srvr followed directly by Ref, then
                    // ws, and the first match wins; each value stops at a quote or semicolon.
                    // Srvr="srv";Ref="demo" gives /S"srv\demo", and null comes back when nothing
                    // matches.
                    if (m.Success) return "/F\"" + m.Groups[1].Value + "\"";
                    var s = Regex.Match(Connect ?? "", @"Srvr=""?([^"";]*)""?;\s*Ref=""?([^"";]*)", RegexOptions.IgnoreCase);
                    if (s.Success) return "/S\"" + s.Groups[1].Value + "\\" + s.Groups[2].Value + "\"";
                    var w = Regex.Match(Connect ?? "", @"ws=""?([^"";]*)", RegexOptions.IgnoreCase);
                    if (w.Success) return "/WS\"" + w.Groups[1].Value + "\"";
                    return null;
                }
            }
        }

        // Program Files-da 1cv8 qovluğundan quraşdırılmış platformalar
        public static List<Platform> Platforms()
        {
            var list = new List<Platform>();
            foreach (var root in new[] { new { p = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), a = "64-bit" },
                                         new { p = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), a = "32-bit" } })
            {
                // The Arch label comes from the folder being searched, not from the executable.
                string dir = Path.Combine(root.p, "1cv8");
                if (!Directory.Exists(dir)) continue;
                foreach (var d in Directory.GetDirectories(dir))
                {
                    string exe = Path.Combine(d, "bin", "1cv8.exe");
                    string nm = Path.GetFileName(d);
                    // Only subfolders named as four dot-separated numbers that contain
                    // bin\1cv8.exe are listed.
                    if (File.Exists(exe) && Regex.IsMatch(nm, @"^\d+\.\d+\.\d+\.\d+$"))
                        list.Add(new Platform { Version = nm, Exe = exe, Arch = root.a });
                }
            }
            return list.OrderByDescending(p => new Version(p.Version)).ThenBy(p => p.Arch == "64-bit" ? 0 : 1).ToList();
        }

        // Информационные базы из списка платформы (%AppData%\1C\1CEStart\ibases.v8i)
        public static List<Base> Bases()
        {
            var list = new List<Base>();
            string f = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"1C\1CEStart\ibases.v8i");
            if (!File.Exists(f)) return list;
            Base cur = null;
            foreach (var raw in File.ReadAllLines(f, Encoding.UTF8))
            {
                // Trimming and dropping a leading BOM let the first section header match.
                string ln = raw.Trim().TrimStart('\uFEFF');
                // A [Name] line starts a new base, and a Connect= line sets the most recent one,
                // the last such line winning; other keys and lines before the first header are
                // ignored.
                if (ln.StartsWith("[") && ln.EndsWith("]")) { cur = new Base { Name = ln.Substring(1, ln.Length - 2) }; list.Add(cur); }
                else if (cur != null && ln.StartsWith("Connect=", StringComparison.OrdinalIgnoreCase)) cur.Connect = ln.Substring(8);
            }
            // Sorted with the default culture-aware string comparer.
            return list.OrderBy(b => b.Name).ToList();
        }
    }
}
