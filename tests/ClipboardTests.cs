/*
 * Checks that Shift+arrow selections, Ctrl+C, Ctrl+X and Ctrl+V, sent through TestPanel.Key, put
 * the expected text on the system clipboard and leave the expected lines behind. The checks cover
 * single-line and multi-line copies, pastes at different points of a line, cuts that join lines
 * and move the items below up, and a cut while read-only. The clipboard is shared by the whole
 * process, and TestPanel.cs turns off parallel test runs for the assembly, so these tests cannot
 * overwrite each other's clipboard text.
 */
using System;
using System.Windows.Forms;
using Xunit;
using static MsgEditor.luserControls.EditPanel.EditPanel;

namespace EditPanelTests
{
    public class ClipboardTests
    {
        const Keys ShiftRight = Keys.Right | Keys.Shift;
        const Keys ShiftDown = Keys.Down | Keys.Shift;
        const Keys CtrlC = Keys.C | Keys.Control;
        const Keys CtrlX = Keys.X | Keys.Control;
        const Keys CtrlV = Keys.V | Keys.Control;
        /// <summary>
        /// Multi-line clipboard text has Environment.NewLine between its lines and none after the
        /// last.
        /// </summary>
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void CopyAndPasteKeepEveryLineInOrder()
        {
            using (TestPanel p = TestPanel.Editable("abcd\ndef\nghi"))
            {
                // One line copied, pasted at the start and at the end of a line.
                p.Key(Keys.Home, ShiftRight, ShiftRight, CtrlC);
                Assert.Equal("ab", Clipboard.GetText());
                // A y of LineHeight + 2 lands inside the second line, and x = 1 lands before its
                // first character.
                p.ClickAt(1, p.LineHeight + 2);
                p.Key(Keys.Home, CtrlV, Keys.End, CtrlV);
                Assert.Equal(new[] { "abcd", "abdefab", "ghi" }, p.TextData);
            }
            using (TestPanel p = TestPanel.Editable("abcd\ndef\nghi"))
            {
                // Two lines copied, pasted inside a line and at the end of the last line.
                p.Key(Keys.Right, Keys.Right, ShiftDown, CtrlC);
                // From offset 2 of "abcd", Shift+Down extends the selection to offset 2 of "def",
                // giving "cd", a newline and "de".
                Assert.Equal("cd" + NL + "de", Clipboard.GetText());
                p.Key(Keys.Home, Keys.Right, CtrlV);
                // The cursor is now on "def", and Home then Right puts it at offset 1. The paste
                // splits that line: "d" + "cd" becomes one line and "de" + "ef" the next.
                Assert.Equal(new[] { "abcd", "dcd", "deef", "ghi" }, p.TextData);
                // An x of 300 is past the end of "ghi", so the click puts the cursor after its
                // last character.
                p.ClickAt(300, p.LineHeight * 3 + 2);
                p.Key(CtrlV);
                // Pasting at the end of the last line appends "cd" to it and adds "de" as a new
                // last line.
                Assert.Equal(new[] { "abcd", "dcd", "deef", "ghicd", "de" }, p.TextData);
            }
        }

        [Fact]
        public void CutRemovesTheSelectionWhereTextMayChange()
        {
            using (TestPanel p = TestPanel.Editable("abcd\ndef\nghi"))
            {
                p.Key(Keys.Right, ShiftRight, ShiftRight, CtrlX);
                Assert.Equal("bc", Clipboard.GetText());
                p.Type("1");
                // The typed character goes where the cut selection was: "a" + "1" + "d".
                Assert.Equal(new[] { "a1d", "def", "ghi" }, p.TextData);
            }
            using (TestPanel p = TestPanel.Editable("abcd\ndef\nghi"))
            {
                p.AddObject(TestPanel.HundredLines, null, null, EditPanelDescriptionAlignment.Invisible);
                p.Key(Keys.Right, Keys.Right, ShiftDown, ShiftDown, Keys.Left | Keys.Shift, CtrlX);
                // Two Shift+Downs from offset 2 reach offset 2 of "ghi", and Shift+Left brings the
                // end back to offset 1.
                Assert.Equal("cd" + NL + "def" + NL + "g", Clipboard.GetText());
                p.Type("1");
                // The cut joins "ab" to "hi", so item 0 shrinks from three lines to one.
                Assert.Equal(new[] { "ab1hi" }, p.TextDataByIndex(0));
                // The items below moved up by the two lines that went.
                p.Wheel(-120);
                p.PaintPanel();
                int top = (120 - p.LineHeight) / p.LineHeight;
                p.ClickAt(1, 2);
                p.Type("Z");
                Assert.Equal("Zline " + top, p.TextDataByIndex(1)[top]);
            }
            using (TestPanel p = TestPanel.Editable("abcd\ndef\nghi"))
            {
                // While read-only, Ctrl+X still copies the selected "a" but leaves every line as
                // it was.
                p.ReadOnly = true;
                p.Key(ShiftRight, CtrlX);
                Assert.Equal("a", Clipboard.GetText());
                Assert.Equal(new[] { "abcd", "def", "ghi" }, p.TextData);
            }
        }
    }
}
