/*
 * Builds a demo window with three tabs: a 1C code viewer with a search bar, a read-only grid of
 * infobases, and a tree of installed platforms. The infobase and platform lists are read once,
 * while the constructor runs. They are used to fill the grid and the tree, and their counts become
 * the initial status text. Main only hands Ky.Run a delegate that creates the window.
 */
using System;
using System.Windows.Forms;

namespace ObleRio.Example
{
    static class Program
    {
        /// <summary>
        /// Windows Forms UI threads must run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Ky.Run(() => new ExampleForm());
        }
    }

    // Nümunə pəncərə: kod görünüşü, infobazalar və platformalar
    class ExampleForm : KyForm
    {
        /// <summary>
        /// The sample covers a compile directive, a line comment, a string continued onto a second
        /// line with "|", a number literal and an If block.
        /// </summary>
        const string Sample = "&НаСервере\r\nПроцедура Привет(Знач Имя) Экспорт\r\n" +
            "    // приветствие\r\n    Текст = \"Привет, \" + Имя + \"!\r\n    |Сумма: \" + 1.5;\r\n" +
            "    Если Текст <> \"\" Тогда\r\n        Сообщить(Текст);\r\n    КонецЕсли;\r\nКонецПроцедуры\r\n";

        public ExampleForm()
            : base("Nümunə", "ObleRio dəstinin hissələri bir pəncərədə",
                   "Bu nümunə 1C kodunu rəngli göstərir, quraşdırılmış 1C platformalarını və infobazaları siyahılayır.")
        {
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            Ky.StyleTabs(tabs);

            // The code view fills whatever space the search bar leaves.
            KyCodeView code = new KyCodeView { Dock = DockStyle.Fill };
            code.ShowCode(Sample);
            TextBox what = new TextBox { Width = 220, Margin = new Padding(0, 5, 6, 0) };
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(0, 0, 0, 6) };
            bar.Controls.Add(what);
            // Each click searches for the current text in the box and reports either the found
            // text or a miss in the status line.
            bar.Controls.Add(Ky.Btn("Tap", true, delegate
            {
                Status = code.FindNext(what.Text) ? "Tapıldı: " + what.Text : "Tapılmadı";
            }));
            TabPage codePage = new TabPage("1C kodu");
            codePage.Controls.Add(code);
            // The bar is added after the code view, so it is docked first and takes the top strip,
            // and the fill-docked code view gets the remainder.
            codePage.Controls.Add(bar);

            var bases = KyOneC.Bases();
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true };
            Ky.StyleGrid(grid);
            grid.Columns.Add("Name", "Ad");
            grid.Columns.Add("Arg", "1cv8 parametri");
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // One row per infobase: its name, then its 1cv8 argument.
            foreach (var b in bases) grid.Rows.Add(b.Name, b.Arg);
            TabPage basePage = new TabPage("İnfobazalar");
            basePage.Controls.Add(grid);

            var platforms = KyOneC.Platforms();
            TreeView tree = new TreeView { Dock = DockStyle.Fill };
            Ky.StyleTree(tree);
            // Each platform becomes a top node labelled by its ToString, with its exe path as the
            // only child.
            foreach (var p in platforms) tree.Nodes.Add(p.ToString()).Nodes.Add(p.Exe);
            tree.ExpandAll();
            TabPage platPage = new TabPage("Platformalar");
            platPage.Controls.Add(tree);

            tabs.TabPages.AddRange(new[] { codePage, basePage, platPage });
            Body.Controls.Add(tabs);
            // The status reports, for example, "Platformalar: 2, infobazalar: 4" when there are
            // two platforms and four infobases.
            Status = "Platformalar: " + platforms.Count + ", infobazalar: " + bases.Count;
        }
    }
}
