/*
 * Drives an FpSpread through the protected handlers that a user's keys and clicks reach, and
 * checks three things: a committed edit raises Change and recalculates, a cancelled LeaveCell
 * keeps the active cell, and a click on the next cell of a row ends an edit whose text runs on
 * into that cell. KeyedSpread exposes those handlers, and NumberForm builds a sheet of two
 * unlocked number cells with their sum below them.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Xunit;

namespace HTKK.Tests
{
    [CloseForms]
    public class FarPointScreenTests
    {
        /// <summary>Gives the test the keys a user presses on the spread (or on its editor).</summary>
        private class KeyedSpread : FpSpread
        {
            /// <summary>
            /// Calls the key handler directly, so the spread needs no window or focus to get the
            /// key.
            /// </summary>
            public void Press(Keys key)
            {
                OnKeyDown(new KeyEventArgs(key));
            }

            /// <summary>
            /// ProcessCmdKey is the route by which a key typed in the open editor reaches the
            /// spread; the tests expect true, meaning the spread handled the key.
            /// </summary>
            public bool PressInEditor(Keys key)
            {
                Message msg = default(Message);
                return ProcessCmdKey(ref msg, key);
            }

            /// <summary>
            /// A single left-button press at p, given in the spread's client coordinates.
            /// </summary>
            public void Click(Point p)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
            }
        }

        /// <summary>
        /// B2 and B3 (rows 1 and 2 of column 1) hold 100 each, with '.' for grouping and ',' for
        /// decimals, and B4 sums them to 200; the active cell starts at B2.
        /// </summary>
        private static KeyedSpread NumberForm()
        {
            var spread = new KeyedSpread();
            spread.Sheets.Count = 1;
            SheetView sheet = spread.Sheets[0];
            for (int r = 1; r <= 2; r++)
            {
                sheet.Cells[r, 1].CellType = new NumberCellType { DecimalPlaces = 0, Separator = ".", DecimalSeparator = ",", ShowSeparator = true };
                sheet.Cells[r, 1].Locked = false;
                sheet.Cells[r, 1].Value = 100.0;
            }
            sheet.Cells[3, 1].Formula = "SUM(B2:B3)";
            sheet.SetActiveCell(1, 1);
            return spread;
        }

        [Fact]
        public void EditCommittedWithEnterRaisesChangeAndKeepsTypedNumber()
        {
            KeyedSpread spread = NumberForm();
            SheetView sheet = spread.ActiveSheet;
            ChangeEventArgs change = null;
            spread.Change += (s, e) => change = e;

            // F2 opens a TextBox editor on B3; "2.500" is read with '.' as the group separator, so
            // it is 2500, and the sum becomes 2500 + 100 = 2600.
            sheet.SetActiveCell(2, 1);
            spread.Press(Keys.F2);
            TextBox editor = spread.Controls.OfType<TextBox>().Single();
            editor.Text = "2.500";
            Assert.True(spread.PressInEditor(Keys.Enter));

            Assert.NotNull(change);
            Assert.Equal(2, change.Row);
            Assert.Equal(1, change.Column);
            Assert.Equal(2500.0, sheet.Cells[2, 1].Value);
            Assert.Equal(2600.0, sheet.Cells[3, 1].Value);
            // Enter commits the value, closes the editor and moves the active cell down from row 2
            // to row 3.
            Assert.Empty(spread.Controls.OfType<TextBox>());
            Assert.Equal(3, sheet.ActiveRowIndex);
        }

        [Fact]
        public void LeaveCellCancelledKeepsActiveCell()
        {
            KeyedSpread spread = NumberForm();
            SheetView sheet = spread.ActiveSheet;
            LeaveCellEventArgs leave = null;
            // Cancelling LeaveCell stops the move: the event still reports the target row 2, but
            // the active cell stays at B2.
            spread.LeaveCell += (s, e) => { leave = e; e.Cancel = true; };

            spread.Press(Keys.Down);

            Assert.Equal(2, leave.NewRow);
            Assert.Equal(1, sheet.ActiveRowIndex);
            Assert.Equal(1, sheet.ActiveColumnIndex);
        }

        [Fact]
        public void ClickOnNextCellOfRowEndsEditAndTypingGoesThere()
        {
            // With EditModePermanent, an editor opens again on the cell that a click moves to, and
            // the lines below find it as the single TextBox.
            var spread = new KeyedSpread { Size = new Size(600, 200), AllowEditOverflow = true, EditModePermanent = true, EditModeReplace = true };
            spread.Sheets.Count = 1;
            SheetView sheet = spread.ActiveSheet;
            sheet.Cells[1, 1].Locked = sheet.Cells[1, 2].Locked = sheet.Cells[2, 1].Locked = sheet.Cells[2, 2].Locked = false;
            sheet.SetActiveCell(1, 1);
            spread.Press(Keys.F2);
            TextBox editor = spread.Controls.OfType<TextBox>().Single();
            // The middle of the row's next cell: covered only while the text runs on into it.
            Point next = new Point(36 + 2 * 60 + 30, 20 + 20 + 10);
            editor.Text = "0301234562 - Công ty B";
            // The long text widens the editor over the next cell, so the point hits the editor;
            // with the short text the editor stays inside its own cell and nothing covers the
            // point.
            Assert.Same(editor, spread.GetChildAtPoint(next));
            editor.Text = "0301";
            Assert.Null(spread.GetChildAtPoint(next));

            // The click lands on the next cell itself, which ends B2's edit with "0301" and opens
            // an editor there.
            spread.Click(next);
            spread.Controls.OfType<TextBox>().Single().Text = "B01";
            Assert.True(spread.PressInEditor(Keys.Enter));
            Assert.Equal(new[] { "0301", "B01" }, new[] { sheet.Cells[1, 1].Text, sheet.Cells[1, 2].Text });

            // On the next row, a click on the long text where it covers the next cell goes to that cell too.
            spread.Click(new Point(36 + 60 + 30, 20 + 40 + 10));
            editor = spread.Controls.OfType<TextBox>().Single();
            editor.Text = "0301234562 - Công ty B";
            // The press goes to the editor, at the point one row below next, converted to editor
            // coordinates; the spread must treat it as a click on the covered cell and commit the
            // long text first.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(editor, new object[] { new MouseEventArgs(MouseButtons.Left, 1, next.X - editor.Left, next.Y + 20 - editor.Top, 0) });
            spread.Controls.OfType<TextBox>().Single().Text = "B02";
            Assert.True(spread.PressInEditor(Keys.Enter));
            Assert.Equal(new[] { "0301234562 - Công ty B", "B02" }, new[] { sheet.Cells[2, 1].Text, sheet.Cells[2, 2].Text });
        }
    }
}
