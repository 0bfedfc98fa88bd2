/*
 * Read-only RichTextBox that shows source text with syntax colors by converting it to RTF.
 * ShowCode picks XmlRtf or BslRtf; each scans the text once from left to right and cuts it into
 * runs such as comments, strings, keywords and tags. Every run goes with a color index to Esc,
 * which escapes it into a builder that starts with Head. FindNext searches the shown text from the
 * end of the current selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ObleRio
{
    // 1C (BSL) və XML üçün rəngli kod görünüşü (RTF ilə)
    public class KyCodeView : RichTextBox
    {
        /// <summary>
        /// RTF prefix with one font and a color table whose leading empty entry is index 0, so the
        /// color numbers passed to Esc count from 1 in listed order (1 is the same dark as
        /// Ky.Dark). \fs20 is in half-points, giving 10 pt to match Ky.Mono.
        /// </summary>
        const string Head = @"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0\fmodern Consolas;}}{\colortbl;\red26\green33\blue39;\red200\green6\blue11;\red22\green128\blue61;\red150\green75\blue0;\red124\green58\blue180;\red29\green78\blue216;}\f0\fs20 ";

        public KyCodeView()
        {
            ReadOnly = true;
            BackColor = Color.White;
            BorderStyle = BorderStyle.None;
            Font = Ky.Mono;
            // Without wrapping, each source line stays on one row and long lines use the
            // horizontal scroll bar.
            WordWrap = false;
            DetectUrls = false;
            HideSelection = false;
            ScrollBars = RichTextBoxScrollBars.Both;
        }

        // 1 500 000 simvoldan uzun mətn rəngsiz göstərilir (performans üçün)
        public void ShowCode(string text, bool xml = false)
        {
            // Null is shown as empty text.
            text = text ?? "";
            if (text.Length > 1500000) { Rtf = null; Text = text; return; }
            SuspendLayout();
            Rtf = xml ? XmlRtf(text) : BslRtf(text);
            // Moving the caret to the start makes the view open at the top.
            SelectionStart = 0;
            ScrollToCaret();
            ResumeLayout();
        }

        /// <summary>
        /// Each run starts with \cfN plus \b when bold; the trailing space ends the control word so
        /// it does not merge with the run's first letter. Bold is closed with \b0, but the color
        /// stays set until the next run's \cf, and an empty run writes nothing.
        /// </summary>
        static void Esc(StringBuilder sb, string s, int color, bool bold = false)
        {
            if (s.Length == 0) return;
            sb.Append(@"\cf").Append(color).Append(bold ? @"\b " : " ");
            foreach (char ch in s)
            {
                switch (ch)
                {
                    case '\\': sb.Append(@"\\"); break;
                    case '{': sb.Append(@"\{"); break;
                    case '}': sb.Append(@"\}"); break;
                    // LF becomes \par and CR is dropped, so CRLF and LF line ends both give one
                    // paragraph break.
                    case '\n': sb.Append(@"\par" + "\r\n"); break;
                    case '\r': break;
                    case '\t': sb.Append(@"\tab "); break;
                    default:
                        if (ch > 127) sb.Append(@"\u").Append((int)(short)ch).Append('?');
                        else sb.Append(ch);
                        break;
                }
            }
            if (bold) sb.Append(@"\b0 ");
        }

        /// <summary>
        /// OrdinalIgnoreCase makes ENDIF and endif match the EndIf entry, and Cyrillic spellings
        /// match the same way.
        /// </summary>
        static readonly HashSet<string> Kw = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Процедура","Функция","КонецПроцедуры","КонецФункции","Если","Тогда","ИначеЕсли","Иначе",
            "КонецЕсли","Для","Каждого","Из","По","Цикл","КонецЦикла","Пока","Возврат","Перем","Экспорт",
            "Новый","Попытка","Исключение","КонецПопытки","ВызватьИсключение","И","Или","Не","Истина",
            "Ложь","Неопределено","Знач","Продолжить","Прервать","Перейти","Выполнить","Асинх","Ждать","NULL",
            "Procedure","Function","EndProcedure","EndFunction","If","Then","ElsIf","Else","EndIf","For",
            "Each","In","To","Do","EndDo","While","Return","Var","Export","New","Try","Except","EndTry",
            "Raise","And","Or","Not","True","False","Undefined","Val","Continue","Break","Execute","Async","Await"
        };

        public static string BslRtf(string t)
        {
            var sb = new StringBuilder(t.Length * 3 + 200);
            sb.Append(Head);
            int i = 0, n = t.Length;
            while (i < n)
            {
                char c = t[i];
                // A comment runs up to the next LF but not over it, so the newline is emitted by
                // the fallback branch.
                if (c == '/' && i + 1 < n && t[i + 1] == '/')
                {
                    int e = t.IndexOf('\n', i); if (e < 0) e = n;
                    Esc(sb, t.Substring(i, e - i), 3); i = e;
                }
                else if (c == '"')
                {
                    int j = i + 1;
                    while (j < n)
                    {
                        // A doubled quote is an escaped quote and does not end the string, so
                        // "a""b" is a single run.
                        if (t[j] == '"') { if (j + 1 < n && t[j + 1] == '"') { j += 2; continue; } j++; break; }
                        if (t[j] == '\n')
                        {
                            // строка в 1С может переноситься через | в начале следующей строки
                            int k = j + 1;
                            while (k < n && (t[k] == ' ' || t[k] == '\t' || t[k] == '\r')) k++;
                            if (k < n && t[k] == '|') { j = k + 1; continue; }
                            // With no | continuation the string ends at the line break, which is
                            // included in the run; an unclosed string never spreads past its line.
                            j++; break;
                        }
                        j++;
                    }
                    Esc(sb, t.Substring(i, j - i), 4); i = j;
                }
                else if ((c == '&' || c == '#') && (i == 0 || t[i - 1] == '\n' || char.IsWhiteSpace(t[i - 1])))
                {
                    // директива компиляции &НаСервере / #Область
                    int j = i + 1;
                    while (j < n && (char.IsLetterOrDigit(t[j]) || t[j] == '_')) j++;
                    // Only & or # at the start or after whitespace counts, so an & inside an
                    // expression goes to the fallback branch; the run takes the letters, digits
                    // and underscores after it.
                    Esc(sb, t.Substring(i, j - i), 5, true); i = j;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int j = i + 1;
                    while (j < n && (char.IsLetterOrDigit(t[j]) || t[j] == '_')) j++;
                    string w = t.Substring(i, j - i);
                    bool kw = Kw.Contains(w);
                    // Keywords are bold in color 2; other identifiers use the plain color 1.
                    Esc(sb, w, kw ? 2 : 1, kw); i = j;
                }
                else if (char.IsDigit(c))
                {
                    int j = i + 1;
                    while (j < n && (char.IsDigit(t[j]) || t[j] == '.')) j++;
                    // Digits and dots form one run, so 3.14 is a single number, while x1 stays an
                    // identifier because a letter came first.
                    Esc(sb, t.Substring(i, j - i), 6); i = j;
                }
                else
                {
                    // Punctuation and whitespace are consumed up to any character that can begin
                    // another token, including / and &, so // and directives are still found after
                    // it. Every branch advances i by at least one, so the loop ends.
                    int j = i + 1;
                    while (j < n && !char.IsLetterOrDigit(t[j]) && t[j] != '"' && t[j] != '/' && t[j] != '&' && t[j] != '#' && t[j] != '_') j++;
                    Esc(sb, t.Substring(i, j - i), 1); i = j;
                }
            }
            // The closing brace matches the group opened in Head.
            return sb.Append('}').ToString();
        }

        public static string XmlRtf(string t)
        {
            var sb = new StringBuilder(t.Length * 3 + 200);
            sb.Append(Head);
            int i = 0, n = t.Length;
            while (i < n)
            {
                if (t[i] == '<')
                {
                    // A comment runs through its -->, or to the end of the text if unclosed.
                    if (string.CompareOrdinal(t, i, "<!--", 0, 4) == 0)
                    {
                        int e = t.IndexOf("-->", i); e = e < 0 ? n : e + 3;
                        Esc(sb, t.Substring(i, e - i), 3); i = e;
                        continue;
                    }
                    // Without a closing > the rest of the text is treated as one tag.
                    int g = t.IndexOf('>', i); if (g < 0) g = n - 1;
                    string tag = t.Substring(i, g - i + 1);
                    // имя тега
                    int k = 1;
                    while (k < tag.Length && !char.IsWhiteSpace(tag[k]) && tag[k] != '>' && (tag[k] != '/' || k <= 1)) k++;
                    // The name covers <, an optional / right after it and the name, stopping at
                    // whitespace, > or a later /: </a> splits into </a and >, <br/> into <br and
                    // />.
                    Esc(sb, tag.Substring(0, k), 2, true);
                    string rest = tag.Substring(k);
                    // атрибуты
                    int p = 0, nr = rest.Length;
                    // The remainder alternates between unquoted text in color 5 and double-quoted
                    // values, quotes included, in color 4: ` id="x">` gives ` id=`, `"x"` and `>`.
                    // An unclosed quote runs to the end of the tag.
                    while (p < nr)
                    {
                        int q1 = rest.IndexOf('"', p);
                        if (q1 < 0) { Esc(sb, rest.Substring(p), 5); break; }
                        Esc(sb, rest.Substring(p, q1 - p), 5);
                        int q2 = rest.IndexOf('"', q1 + 1);
                        if (q2 < 0) q2 = rest.Length - 1;
                        Esc(sb, rest.Substring(q1, q2 - q1 + 1), 4);
                        p = q2 + 1;
                    }
                    i = g + 1;
                }
                else
                {
                    int j = t.IndexOf('<', i); if (j < 0) j = n;
                    Esc(sb, t.Substring(i, j - i), 1); i = j;
                }
            }
            return sb.Append('}').ToString();
        }

        // Növbəti uyğunluğa sarar (dövrəli); tapıldı-tapılmadı qaytarır
        public bool FindNext(string what)
        {
            if (string.IsNullOrEmpty(what)) return false;
            // Starting after the selection skips the current match: a selection at 10 with length
            // 3 searches from 13. Find selects what it finds, so repeated calls step through the
            // matches.
            int from = SelectionStart + SelectionLength;
            int i = Find(what, Math.Min(from, TextLength), RichTextBoxFinds.None);
            if (i < 0) i = Find(what, 0, RichTextBoxFinds.None);
            if (i >= 0) { Focus(); ScrollToCaret(); return true; }
            return false;
        }
    }
}
