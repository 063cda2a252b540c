// Part of the stand-in for the FarPoint spreadsheet control: the in-place editor of FpSpread. An
// unlocked cell is edited in a control fitting its cell type (a TextBox, a MaskedTextBox with the
// mask, a ComboBox with the items); EditChange is raised while typing (for a list to choose from,
// once the choice is in the cell, before Change), KeyDown and KeyPress of the editor are raised by
// the spread. Committing sets the cell's Text through the sheet (its value
// parsed by the cell type, formulas recalculated) and raises Change when the value changed.
using System;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;

namespace FarPoint.Win.Spread
{
    public partial class FpSpread
    {
        private Control editor;
        private SheetView editSheet;
        private int editRow, editColumn;

        /// <summary>Opens the editor on the active cell (typed: the character that started it, replacing the text); false when the cell can't be edited in place.</summary>
        private bool BeginEdit(string typed)
        {
            SheetView sheet = ActiveSheet;
            if (sheet == null || editor != null) return false;
            int row = sheet.ActiveRowIndex, col = sheet.ActiveColumnIndex;
            ICellType type = sheet.Cells[row, col].CellType;
            if (!Editable(sheet, row, col) || type is CheckBoxCellType || type is ButtonCellType) return false;
            string text = sheet.TextOf(row, col);
            Control box;
            ComboBoxCellType comboType = type as ComboBoxCellType;
            MaskCellType maskType = type as MaskCellType;
            if (comboType != null)
            {
                ComboBox combo = new ComboBox { DropDownStyle = comboType.Editable ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList };
                string[] items = comboType.Items ?? new string[0];
                combo.Items.AddRange(items);
                combo.SelectedIndex = Array.IndexOf(items, text);
                if (comboType.Editable) combo.Text = typed ?? text;
                else if (typed != null)
                {
                    int found = Array.FindIndex(items, s => s != null && s.StartsWith(typed, StringComparison.CurrentCultureIgnoreCase));
                    if (found >= 0) combo.SelectedIndex = found;
                }
                combo.SelectionChangeCommitted += (s, e) =>
                {
                    if (editor == combo) CommitEdit();
                };
                box = combo;
            }
            else if (maskType != null)
            {
                MaskedTextBox masked = new MaskedTextBox(maskType.Mask) { BorderStyle = BorderStyle.None, TextMaskFormat = MaskFormat.IncludeLiterals };
                if (maskType.MaskChar != '\0') masked.PromptChar = maskType.MaskChar;
                masked.Text = typed ?? text;
                box = masked;
            }
            else
            {
                TextCellType textType = type as TextCellType;
                TextBox textBox = new TextBox { BorderStyle = BorderStyle.None };
                if (textType != null)
                {
                    textBox.MaxLength = textType.MaxLength;
                    textBox.Multiline = textType.Multiline;
                    textBox.WordWrap = textType.WordWrap;
                }
                if (type is NumberCellType || type is CurrencyCellType) textBox.TextAlign = HorizontalAlignment.Right;
                textBox.Text = typed ?? text;
                textBox.MouseDown += (s, e) =>
                {
                    // A click beside the editor's text, or outside its own cell, is one on the cell under it: the edit ends and that cell is selected.
                    int width = TextRenderer.MeasureText(textBox.Text, textBox.Font).Width;
                    int left = textBox.TextAlign == HorizontalAlignment.Right ? textBox.Width - width : textBox.TextAlign == HorizontalAlignment.Center ? (textBox.Width - width) / 2 : 0;
                    System.Drawing.Rectangle own = CellBounds(Layout(editSheet), editRow, editColumn);
                    if (editor != textBox || (e.X >= left && e.X <= left + width && own.Contains(e.X + textBox.Left, e.Y + textBox.Top))) return;
                    textBox.Capture = false;
                    OnMouseDown(new MouseEventArgs(e.Button, e.Clicks, e.X + textBox.Left, e.Y + textBox.Top, e.Delta));
                };
                box = textBox;
            }
            box.Font = sheet.Find(row, col)?.Font ?? Font;
            editor = box;
            editSheet = sheet;
            editRow = row;
            editColumn = col;
            if (comboType == null || comboType.Editable)
                box.TextChanged += (s, e) => EditChange?.Invoke(this, new EditorNotifyEventArgs(sheet, row, col));
            box.TextChanged += (s, e) => PlaceEditor();
            box.KeyDown += (s, e) => OnKeyDown(e);
            box.KeyPress += (s, e) => OnKeyPress(e);
            box.Leave += (s, e) =>
            {
                if (editor == box && !ContainsFocus) CommitEdit();
            };
            Controls.Add(box);
            PlaceEditor();
            ComboBox list = box as ComboBox;
            if (list != null)
            {
                // The list is as wide as its longest item, however narrow the cell.
                foreach (object item in list.Items)
                    list.DropDownWidth = Math.Max(list.DropDownWidth, TextRenderer.MeasureText(item.ToString(), box.Font).Width + SystemInformation.VerticalScrollBarWidth);
            }
            box.Focus();
            TextBoxBase textBase = box as TextBoxBase;
            if (textBase != null)
            {
                MaskedTextBox masked = box as MaskedTextBox;
                if (typed == null && EditModeReplace) textBase.SelectAll();
                else if (masked != null && masked.MaskedTextProvider != null) masked.Select(masked.MaskedTextProvider.LastAssignedPosition + 1, 0);
                else textBase.Select(textBase.TextLength, 0);
            }
            else if (comboType != null && comboType.Editable)
                ((ComboBox)box).Select(typed != null ? box.Text.Length : 0, typed != null ? 0 : box.Text.Length);
            return true;
        }

        /// <summary>Puts the editor over its cell (and, as its text grows, the empty cells after it), hidden while the cell is scrolled out of view.</summary>
        private void PlaceEditor()
        {
            if (editor == null) return;
            if (editSheet != ActiveSheet)
            {
                CancelEdit();
                return;
            }
            ViewLayout view = Layout(editSheet);
            System.Drawing.Rectangle box = CellBounds(view, editRow, editColumn);
            editor.Visible = !box.IsEmpty;
            if (box.IsEmpty) return;
            // AllowEditOverflow: the editor runs on over the empty cells to the right of its cell as far as its text needs.
            int own = box.Width, need = TextRenderer.MeasureText(editor.Text, editor.Font).Width + (editor is ComboBox ? SystemInformation.VerticalScrollBarWidth : 0) + 8;
            for (int col = editColumn + 1; AllowEditOverflow && box.Width < need && col < editSheet.ColumnCount && string.IsNullOrEmpty(editSheet.Cells[editRow, col].Text); col++)
            {
                System.Drawing.Rectangle next = CellBounds(view, editRow, col);
                if (next.IsEmpty) break;
                box = System.Drawing.Rectangle.Union(box, next);
            }
            box.Width = Math.Max(own, Math.Min(box.Width, need));
            box.Inflate(-2, -2);
            editor.SetBounds(box.X, box.Y, Math.Max(8, box.Width), Math.Max(8, box.Height));
        }

        /// <summary>The keys that end the edit (or move out of it) rather than act in the editor.</summary>
        private bool EndsEdit(Keys keyData)
        {
            ComboBox combo = editor as ComboBox;
            TextBoxBase text = editor as TextBoxBase;
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Tab:
                    return true;
                case Keys.Escape:
                case Keys.Enter:
                case Keys.Up:
                case Keys.Down:
                    return combo == null || !combo.DroppedDown;
                case Keys.Left:
                    if (text != null) return text.SelectionLength == 0 && text.SelectionStart == 0;
                    return combo != null && (combo.DropDownStyle == ComboBoxStyle.DropDownList || (combo.SelectionLength == 0 && combo.SelectionStart == 0));
                case Keys.Right:
                    if (text != null) return text.SelectionLength == 0 && text.SelectionStart == text.TextLength;
                    return combo != null && (combo.DropDownStyle == ComboBoxStyle.DropDownList || (combo.SelectionLength == 0 && combo.SelectionStart == combo.Text.Length));
            }
            return false;
        }

        /// <summary>Ends the edit keeping what was typed: the cell's Text is set (in place of a formula), Change is raised when its value changed. A number the cell type refuses leaves the cell as it was.</summary>
        private void CommitEdit()
        {
            if (editor == null) return;
            SheetView sheet = editSheet;
            int row = editRow, col = editColumn;
            string text = EditorText();
            bool choice = editor is ComboBox && ((ComboBox)editor).DropDownStyle == ComboBoxStyle.DropDownList;
            CloseEditor();
            Cell cell = sheet.Cells[row, col];
            BaseCellType type = cell.CellType as BaseCellType;
            if (text == null || text == cell.Text || (type != null && !type.Accepts(text))) return;
            object before = cell.Value;
            cell.Formula = null;
            cell.Text = text;
            if (choice) EditChange?.Invoke(this, new EditorNotifyEventArgs(sheet, row, col));
            if (!Equals(before, cell.Value))
                Change?.Invoke(this, new ChangeEventArgs(sheet, row, col));
            Invalidate();
        }

        /// <summary>Rows or columns of the edited sheet were inserted or deleted at index: an edit of a cell there or after ends, left as it was.</summary>
        internal void Shifted(SheetView sheet, bool rows, int index)
        {
            if (editor != null && sheet == editSheet && (rows ? editRow : editColumn) >= index) CancelEdit();
        }

        /// <summary>Ends the edit leaving the cell as it was.</summary>
        private void CancelEdit()
        {
            if (editor != null) CloseEditor();
        }

        /// <summary>What the editor holds as the cell's new text (null: nothing chosen).</summary>
        private string EditorText()
        {
            ComboBox combo = editor as ComboBox;
            if (combo != null && combo.DropDownStyle == ComboBoxStyle.DropDownList)
                return combo.SelectedIndex >= 0 ? combo.SelectedItem.ToString() : null;
            MaskedTextBox masked = editor as MaskedTextBox;
            if (masked != null && masked.MaskedTextProvider != null && masked.MaskedTextProvider.AssignedEditPositionCount == 0)
                return string.Empty;
            return editor.Text;
        }

        private void CloseEditor()
        {
            Control box = editor;
            editor = null;
            editSheet = null;
            bool focused = box.ContainsFocus;
            Controls.Remove(box);
            box.Dispose();
            if (focused) Focus();
            Invalidate();
        }
    }
}
