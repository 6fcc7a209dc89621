/*
 * The program editor: the line number and address columns beside the text, the insertion menu that
 * fits the caret's place, Syntax options, and Open, Save and Save as of .msuprog files.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ModbusSpecialUtility
{
    public partial class MainForm
    {
        private const string ProgTitle = "Modbus Special Utility";

        private static string ProgAddressText(int address, bool hex)
        {
            if (!hex)
            {
                return address.ToString();
            }
            string text = address.ToString("X");
            return (char.IsLetter(text[0]) ? "0" : "") + text + "h";
        }

        /// <summary>
        /// textBox3 numbers the lines of textBox1; textBox4 shows, line for line, each instruction's address
        /// ("@ n" sets the next one; blank, comment and "@" lines have none). A change of the text enables Save.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            string[] lines = ProgLines(this.textBox1.Text);
            StringBuilder numbers = new StringBuilder();
            StringBuilder addresses = new StringBuilder();
            int address = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    numbers.Append("\r\n");
                    addresses.Append("\r\n");
                }
                numbers.Append(i + 1);
                int at;
                string code;
                int kind = ProgLineKind(lines[i], out at, out code);
                if (kind == 1 && at >= 0)
                {
                    address = at;
                }
                else if (kind == 2)
                {
                    addresses.Append(ProgAddressText(address++, this.bHEXprogAddr));
                }
            }
            this.textBox3.Text = numbers.ToString();
            this.textBox4.Text = addresses.ToString();
            if (sender != null)
            {
                this.сохранитьToolStripMenuItem.Enabled = true;
            }
        }

        /// <summary>
        /// The insertion menu that fits the text before the caret on its line, with namberOfArg, bConstComma,
        /// bSpase and bNoConst set for its handlers; null where none fits.
        /// </summary>
        internal ContextMenuStrip ProgMenuAtCaret()
        {
            string text = this.textBox1.Text;
            string before = text.Substring(0, Math.Min(this.textBox1.SelectionStart, text.Length));
            before = before.Substring(before.LastIndexOf('\n') + 1).TrimStart();
            if (before.Length == 0)
            {
                return this.contextMenuStripAddInstruction;
            }
            int n = 0;
            while (n < before.Length && char.IsLetter(before[n]))
            {
                n++;
            }
            int op = Array.IndexOf(ProgMnemonics, before.Substring(0, n).ToUpperInvariant());
            string rest = before.Substring(n);
            if (op < 0 || (rest.Length > 0 && !char.IsWhiteSpace(rest[0])))
            {
                return null;
            }
            char form = ProgForms[op];
            int comma = rest.IndexOf(',');
            this.bConstComma = false;
            if (rest.Trim().Length == 0)
            {
                this.bSpase = rest.Length == 0;
                if ("BSU".IndexOf(form) >= 0)
                {
                    this.namberOfArg = form == 'U' ? 1 : 2;
                    return this.contextMenuStripAddArg1;
                }
                this.bConstComma = form == 'F';
                return "TARF".IndexOf(form) >= 0 ? this.contextMenuStripAddConst : null;
            }
            if (comma < 0 || rest.Substring(0, comma).Trim().Length == 0 || rest.Substring(comma + 1).Trim().Length != 0)
            {
                return null;
            }
            this.bSpase = comma == rest.Length - 1;
            if (form == 'B')
            {
                this.bNoConst = rest.IndexOf('[') >= 0;
                return this.contextMenuStripAddArg2;
            }
            return form == 'S' || form == 'F' ? this.contextMenuStripAddConst : null;
        }

        /// <summary>
        /// The caret place nearest to a point of textBox1 (Mono's GetCharIndexFromPosition misses an empty last
        /// line and the end of the last line).
        /// </summary>
        private int ProgCharIndexAt(Point point)
        {
            string text = this.textBox1.Text;
            int start = 0;
            for (int i = text.IndexOf('\n'); i >= 0 && this.textBox1.GetPositionFromCharIndex(i + 1).Y <= point.Y; i = text.IndexOf('\n', i + 1))
            {
                start = i + 1;
            }
            int end = text.IndexOf('\n', start);
            end = end < 0 ? text.Length : end > start && text[end - 1] == '\r' ? end - 1 : end;
            while (start < end && this.textBox1.GetPositionFromCharIndex(start).X + this.textBox1.GetPositionFromCharIndex(start + 1).X < 2 * point.X)
            {
                start++;
            }
            return start;
        }

        /// <summary>A right click puts the caret where it was made and opens the insertion menu that fits there.</summary>
        private void textBox1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            if (this.textBox1.ContextMenu == null)
            {
                // an empty menu keeps the TextBox's own Cut/Copy/Paste menu (Mono) from opening
                this.textBox1.ContextMenu = new ContextMenu();
            }
            this.textBox1.SelectionStart = this.ProgCharIndexAt(e.Location);
            this.textBox1.SelectionLength = 0;
            ContextMenuStrip menu = this.ProgMenuAtCaret();
            if (menu != null)
            {
                menu.Show(this.textBox1, e.Location);
            }
        }

        /// <summary>
        /// After a constant is inserted from an insertion menu's box, the editor takes the keys and the
        /// focus back: under Mono a menu closed by Close() keeps the keyboard until one of its items is
        /// clicked, so its title item is.
        /// </summary>
        private void ProgEditorTakesKeysBack(ToolStripItem title)
        {
            title.PerformClick();
            this.textBox1.Focus();
        }

        /// <summary>Program -> Syntax options: the instruction menu at the caret; its items show their hints on hover.</summary>
        private void подсказкаСинтаксисаToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int caret = this.textBox1.SelectionStart;
            Point point = this.textBox1.GetPositionFromCharIndex(caret > 0 && caret == this.textBox1.TextLength ? caret - 1 : caret);
            this.textBox1.Focus();
            this.contextMenuStripAddInstruction.Show(this.textBox1, new Point(point.X, point.Y + this.textBox1.Font.Height));
        }

        private void SetProgPath(string path)
        {
            this.progPath = path;
            this.Text = ProgTitle + " - " + Path.GetFileName(path);
            this.сохранитьToolStripMenuItem.Enabled = false;
        }

        /// <summary>Puts the file's text into the editor; false (after saying why) when it cannot be read.</summary>
        internal bool OpenProgFile(string path)
        {
            string text;
            try
            {
                text = File.ReadAllText(path, Encoding.UTF8);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, ex.Message, "Open", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            this.textBox1.Text = text;
            this.SetProgPath(path);
            return true;
        }

        /// <summary>Writes the editor's text as typed (UTF-8); false (after saying why) when it cannot.</summary>
        internal bool SaveProgFile(string path)
        {
            try
            {
                File.WriteAllText(path, this.textBox1.Text, new UTF8Encoding(false));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, ex.Message, "Save", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            this.SetProgPath(path);
            return true;
        }

        private void открытьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.openFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                this.OpenProgFile(this.openFileDialog1.FileName);
            }
        }

        private void сохранитьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.progPath))
            {
                this.сохранитьКакToolStripMenuItem_Click(sender, e);
            }
            else
            {
                this.SaveProgFile(this.progPath);
            }
        }

        private void сохранитьКакToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.saveFileDialog1.DefaultExt = "msuprog";
            this.saveFileDialog1.FileName = string.IsNullOrEmpty(this.progPath) ? "" : Path.GetFileName(this.progPath);
            if (this.saveFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                this.SaveProgFile(this.saveFileDialog1.FileName);
            }
        }
    }
}
