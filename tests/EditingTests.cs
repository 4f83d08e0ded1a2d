/*
 * Drives editing through TestPanel's keys, typing, clicks, wheel and resizes, then reads back
 * lines, scroll bar values or painted pixels. The checks cover the ItemClick event, line editing
 * keys, paging, and scroll bars that follow content, the wheel and the panel size. They also check
 * where the cursor lands after clicks, line ends, scrolling and deleted lines, and that the
 * selection is highlighted where its characters are drawn. Pixel positions use
 * TestPanel.LineHeight, so each expected line number is worked out from it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MsgEditor.luserControls.EditPanel;
using Xunit;
using static MsgEditor.luserControls.EditPanel.EditPanel;

namespace EditPanelTests
{
    public class EditingTests
    {
        const Keys ShiftRight = Keys.Right | Keys.Shift;

        [Fact]
        public void AClickOnAPictureRaisesItemClickWithItsIndexAndTag()
        {
            using (TestPanel p = new TestPanel())
            {
                p.AddObject("text", null, null, EditPanelDescriptionAlignment.Invisible);
                p.AddObject(TestPanel.Picture(40, 30, Color.Red), null, "pictureTag", EditPanelDescriptionAlignment.Invisible);
                List<EditPanelEvent.EditPanelEventArgs> seen = new List<EditPanelEvent.EditPanelEventArgs>();
                // Every PanelEvent raised is collected, so Assert.Single below fails if the click
                // raised none or several.
                p.PanelEvent += (sender, e) => seen.Add(e);

                // The text takes one line, so a y of LineHeight + 10 is inside the 40x30 picture.
                p.ClickAt(10, p.LineHeight + 10);

                EditPanelEvent.EditPanelEventArgs args = Assert.Single(seen);
                Assert.Equal(EditPanelEvents.ItemClick, args.Event);
                Assert.Equal(1, args.ItemIndex);
                Assert.Equal("pictureTag", args.Tag);
            }
        }

        [Fact]
        public void KeysEditTheLineAtTheCursor()
        {
            using (TestPanel p = TestPanel.Editable("ab\ncd"))
            {
                // The two control characters add nothing, and "x" gives "xab". End then "y" gives
                // "xaby". Home and Delete give "aby", and Right then Back give "by". Tab gives
                // "\tby". End then Right moves to the start of "cd", and "z" gives "zcd". Two
                // Lefts wrap to the end of "\tby", and "w" gives "\tbyw". Left then Enter splits
                // off "w", and "n" gives "nw". Up, Down, Down keep column 1, and "d" gives "zdcd".
                p.Type("\u0002\u001ax");
                p.Key(Keys.End);
                p.Type("y");
                p.Key(Keys.Home, Keys.Delete, Keys.Right, Keys.Back, Keys.Tab);
                p.Key(Keys.End, Keys.Right);
                p.Type("z");
                p.Key(Keys.Left, Keys.Left);
                p.Type("w");
                p.Key(Keys.Left, Keys.Enter);
                p.Type("n");
                p.Key(Keys.Up, Keys.Down, Keys.Down);
                p.Type("d");
                Assert.Equal(new[] { "\tby", "nw", "zdcd" }, p.TextData);
            }
        }

        [Fact]
        public void PageDownAndPageUpMoveAPageAndScroll()
        {
            using (TestPanel p = TestPanel.Editable(string.Join("\n", TestPanel.HundredLines)))
            {
                VScrollBar bar = p.Controls.OfType<VScrollBar>().Single();
                // A page is the number of whole lines in Height - 10. With Height 300 and
                // LineHeight 16 that is 290 / 16 = 18 lines.
                int page = (p.Height - 10) / p.LineHeight;
                p.Key(Keys.PageDown, Keys.PageDown);
                p.Type("D");
                // Two pages down scroll the bar by 2 * page lines in pixels, 2 * 18 * 16 = 576 in
                // that example.
                Assert.Equal(page * 2 * p.LineHeight, bar.Value);
                p.Key(Keys.PageUp, Keys.Home);
                p.Type("U");
                Assert.Equal(page * p.LineHeight, bar.Value);
                Assert.Equal("Dline " + page * 2, p.TextData[page * 2]);
                Assert.Equal("Uline " + page, p.TextData[page]);
            }
        }

        [Fact]
        public void ScrollBarsFollowTheContentTheWheelAndResizing()
        {
            using (TestPanel p = TestPanel.Editable(string.Join("\n", TestPanel.HundredLines)))
            {
                VScrollBar vbar = p.Controls.OfType<VScrollBar>().Single();
                HScrollBar hbar = p.Controls.OfType<HScrollBar>().Single();
                Assert.True(vbar.Visible);
                Assert.False(hbar.Visible);
                p.Wheel(-120);
                // One notch of -120 scrolls 120 pixels. The +240 that follows would go above the
                // top, and the bar stops at 0.
                Assert.Equal(120, vbar.Value);
                p.Wheel(240);
                Assert.Equal(0, vbar.Value);

                // Room for 120 lines holds all 100, so the vertical bar hides.
                p.Height = p.LineHeight * 120;
                Assert.False(vbar.Visible);
                // The 300 'm' characters are wider than the panel, which brings up the horizontal
                // bar.
                p.AddObject(new string('m', 300), null, null, EditPanelDescriptionAlignment.Invisible);
                Assert.True(hbar.Visible);
            }
            // Enter at the bottom of a short text brings the bar, with the maximum a panel given
            // the same text has, and scrolls the new line into view.
            using (TestPanel p = TestPanel.Editable("a\nb"))
            using (TestPanel q = new TestPanel())
            {
                VScrollBar vbar = p.Controls.OfType<VScrollBar>().Single();
                // Forty Enters at the start of "a" push it down, leaving 42 lines. Panel q gets
                // the same lines all at once for comparison.
                for (int i = 0; i < 40; i++) p.Key(Keys.Enter);
                q.AddObject(p.TextData, null, null, EditPanelDescriptionAlignment.Invisible);
                Assert.True(vbar.Visible);
                Assert.Equal(q.Controls.OfType<VScrollBar>().Single().Maximum, vbar.Maximum);
                int value = vbar.Value;
                Assert.True(value > 0);
                p.Wheel(120);
                // One notch up lowers the bar by 120, which shows it was not already at the top.
                Assert.Equal(value - 120, vbar.Value);
            }
        }

        [Fact]
        public void TheCursorLandsWhereItIsPutAndTypingGoesThere()
        {
            // Keys after Text in an editable panel.
            using (TestPanel p = TestPanel.Editable("abc\ndef"))
            {
                p.Key(Keys.Right, Keys.Right);
                p.Type("X");
                Assert.Equal("abXc", p.TextData[0]);
            }
            // Right at the end of an empty line goes to the start of the next.
            using (TestPanel p = TestPanel.Editable("\nabc"))
            {
                p.Key(Keys.Right);
                p.Type("X");
                Assert.Equal(new[] { "", "Xabc" }, p.TextData);
            }
            // Right at the end of the last line does nothing.
            using (TestPanel p = TestPanel.Editable("abc\ndef"))
            {
                p.ClickAt(300, p.LineHeight + 2);
                p.Key(Keys.Right);
                p.Type("X");
                Assert.Equal(new[] { "abc", "defX" }, p.TextData);
            }
            // A second click on the line being edited, past its end.
            using (TestPanel p = TestPanel.Editable("abc\ndef"))
            {
                p.ClickAt(1, 2);
                // The second click is past the end of "abc" and puts the cursor after its last
                // character.
                p.ClickAt(300, 2);
                p.Type("X");
                Assert.Equal("abcX", p.TextData[0]);
            }
            // A click on a line of the last item, scrolled past that item's start.
            using (TestPanel p = new TestPanel())
            {
                p.Text = "a\nb";
                p.AddObject(TestPanel.HundredLines, null, null, EditPanelDescriptionAlignment.Invisible);
                p.ReadOnly = false;
                p.Wheel(-120); p.Wheel(-120); p.Wheel(-120);
                // Three notches scroll 360 pixels, and item 0 takes two lines. The top line shown
                // is line (360 - 2L) / L of item 1; with L = 16 that is 328 / 16 = 20.
                int top = (360 - 2 * p.LineHeight) / p.LineHeight;
                p.ClickAt(1, 2);
                p.Type("Z");
                Assert.Equal("Zline " + top, p.TextDataByIndex(1)[top]);
            }
            // A click on the lowest line drawn, whose bottom is the control's bottom.
            using (TestPanel p = TestPanel.Editable(string.Join("\n", TestPanel.HundredLines)))
            {
                p.Height = 20 * p.LineHeight;
                p.ClickAt(1, p.Height - 2);
                p.Type("P");
                Assert.Equal("Pline 19", p.TextData[19]);
            }
            // Delete of an empty last line, then typing.
            using (TestPanel p = TestPanel.Editable("ab\n"))
            {
                p.ClickAt(1, p.LineHeight + 2);
                // Delete on the empty last line merges it into "ab", and typing then goes after
                // "ab".
                p.Key(Keys.Delete);
                p.Type("xy");
                Assert.Equal(new[] { "abxy" }, p.TextData);
                // Four Backs empty the line. The two Deletes then find nothing to remove, and one
                // empty line stays for "z".
                p.Key(Keys.Back, Keys.Back, Keys.Back, Keys.Back, Keys.Delete, Keys.Delete);
                p.Type("z");
                Assert.Equal(new[] { "z" }, p.TextData);
            }
            // Delete of an empty line moves the items below up: a click after scrolling hits the
            // line shown.
            using (TestPanel p = TestPanel.Editable("a\n"))
            {
                p.AddObject(TestPanel.HundredLines, null, null, EditPanelDescriptionAlignment.Invisible);
                p.ClickAt(1, p.LineHeight + 2);
                p.Key(Keys.Delete);
                p.Wheel(-120);
                p.PaintPanel();
                // After the Delete, item 0 is one line tall, so this is the same arithmetic as in
                // ClipboardTests: (120 - L) / L.
                int top = (120 - p.LineHeight) / p.LineHeight;
                p.ClickAt(1, 2);
                p.Type("Z");
                Assert.Equal("Zline " + top, p.TextDataByIndex(1)[top]);
            }
        }

        [Fact]
        public void TheSelectionIsHighlightedWhereItsCharactersAreShown()
        {
            using (TestPanel p = TestPanel.Editable(new string('m', 200)))
            {
                // Setting the horizontal bar to 100 scrolls the text left. The click at x 50 then
                // starts the selection at the character drawn there.
                p.Controls.OfType<HScrollBar>().Single().Value = 100;
                p.ClickAt(50, 2);
                p.Key(ShiftRight, ShiftRight, ShiftRight);
                Bitmap shot = p.PaintPanel();
                List<int> blue = Enumerable.Range(0, shot.Width).Where(x => shot.GetPixel(x, 1).ToArgb() == Color.LightBlue.ToArgb()).ToList();
                Assert.NotEmpty(blue);
                // The light blue run in pixel row 1 must include x 50, so the highlight is drawn
                // at the scrolled position of the selected characters, not their unscrolled one.
                Assert.True(blue.Min() <= 50 && blue.Max() >= 50, "highlight from " + blue.Min() + " to " + blue.Max());
            }
            // Two lines down from a line start: the start line is highlighted with the one below.
            using (TestPanel p = TestPanel.Editable("abc\ndef\nghi"))
            {
                p.Key(Keys.Down | Keys.Shift, Keys.Down | Keys.Shift);
                Bitmap shot = p.PaintPanel();
                Assert.Equal(Color.LightBlue.ToArgb(), shot.GetPixel(1, 1).ToArgb());
                Assert.Equal(Color.LightBlue.ToArgb(), shot.GetPixel(1, p.LineHeight + 1).ToArgb());
            }
        }
    }
}
