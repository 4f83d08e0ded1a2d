/*
 * Checks what AddObject accepts and how content is read back. It covers the index each added item
 * gets, the text types taken and the inputs refused with -1. It also covers where a picture and
 * its caption are painted for each alignment value, and the per-item accessors for type,
 * description, tag, text and images. Finally it checks replacing everything through Text, emptying
 * the panel with ClearPanel, and how ReadOnly affects keys and typing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using MsgEditor.luserControls.EditPanel;
using Xunit;
using static MsgEditor.luserControls.EditPanel.EditPanel;

namespace EditPanelTests
{
    public class ContentTests
    {
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void AddObjectTakesTheFourTextTypesAndPicturesInOrder()
        {
            using (TestPanel p = new TestPanel())
            {
                // The return value is the new item's index. A string item is split at its line
                // breaks, so "a\r\nb" gives two lines.
                Assert.Equal(0, p.AddObject("a\r\nb", null, null, EditPanelDescriptionAlignment.Invisible));
                Assert.Equal(1, p.AddObject(new StringBuilder("c"), null, null, EditPanelDescriptionAlignment.Invisible));
                // A null entry in a string array is read back as an empty line, the "" after "d"
                // below.
                Assert.Equal(2, p.AddObject(new string[] { "d", null }, null, null, EditPanelDescriptionAlignment.Invisible));
                Assert.Equal(3, p.AddObject(new List<string> { "e" }, null, null, EditPanelDescriptionAlignment.Invisible));
                Assert.Equal(4, p.AddObject(TestPanel.Picture(10, 10, Color.Red), "pic", 7, EditPanelDescriptionAlignment.AfterItem));
                // Five items yield six lines: the picture adds none, and "a\r\nb" adds two.
                Assert.Equal(new[] { "a", "b", "c", "d", "", "e" }, p.TextData);
                Assert.Equal(5, p.ObjectCount);
            }
        }

        [Fact]
        public void AddObjectRefusesNullUnknownTypesAndNoLines()
        {
            using (TestPanel p = new TestPanel())
            {
                // A null, an int and an empty list each give -1, and none of them is counted as an
                // item.
                Assert.Equal(-1, p.AddObject(null, null, null, EditPanelDescriptionAlignment.Invisible));
                Assert.Equal(-1, p.AddObject(42, null, null, EditPanelDescriptionAlignment.Invisible));
                Assert.Equal(-1, p.AddObject(new List<string>(), null, null, EditPanelDescriptionAlignment.Invisible));
                Assert.Equal(0, p.ObjectCount);
            }
        }

        [Fact]
        public void PicturesArePaintedBelowTheTextWithTheirCaptionWhereTheAlignmentSays()
        {
            Dictionary<EditPanelDescriptionAlignment, Rectangle> at = new Dictionary<EditPanelDescriptionAlignment, Rectangle>();
            int line = 0;
            // Each alignment value gets a fresh panel with one text line and a 40x30 red picture
            // captioned "caption". The bounding box of the red pixels is recorded for each value.
            foreach (EditPanelDescriptionAlignment a in Enum.GetValues(typeof(EditPanelDescriptionAlignment)))
            {
                using (TestPanel p = new TestPanel())
                {
                    line = p.LineHeight;
                    p.AddObject("text", null, null, EditPanelDescriptionAlignment.Invisible);
                    p.AddObject(TestPanel.Picture(40, 30, Color.Red), "caption", null, a);
                    at[a] = RedArea(p.PaintPanel());
                }
            }
            // With AfterItem the picture sits at x 0 right under the single text line. RightOfItem
            // and Invisible put it in the same spot, so neither puts the caption above or to the
            // left of the picture.
            Assert.Equal(new Rectangle(0, line, 40, 30), at[EditPanelDescriptionAlignment.AfterItem]);
            Assert.Equal(at[EditPanelDescriptionAlignment.AfterItem], at[EditPanelDescriptionAlignment.RightOfItem]);
            Assert.Equal(at[EditPanelDescriptionAlignment.AfterItem], at[EditPanelDescriptionAlignment.Invisible]);
            // With BeforeItem the caption takes a line of its own, so the picture starts two lines
            // down.
            Assert.Equal(new Rectangle(0, line * 2, 40, 30), at[EditPanelDescriptionAlignment.BeforeItem]);
            // With LeftOfItem the picture stays in the first row under the text but is pushed
            // right past the caption.
            Assert.Equal(line, at[EditPanelDescriptionAlignment.LeftOfItem].Y);
            Assert.True(at[EditPanelDescriptionAlignment.LeftOfItem].X > 0);
        }

        /// <summary>
        /// Returns the smallest rectangle holding every pure red pixel. With no red pixel, X and Y
        /// stay int.MaxValue, so any expected rectangle fails to match.
        /// </summary>
        static Rectangle RedArea(Bitmap bmp)
        {
            int x0 = int.MaxValue, y0 = int.MaxValue, x1 = -1, y1 = -1;
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                {
                    Color c = bmp.GetPixel(x, y);
                    // Only exact 255,0,0 counts, so the white background and any blended caption
                    // pixels are skipped.
                    if (c.R == 255 && c.G == 0 && c.B == 0)
                    {
                        x0 = Math.Min(x0, x); y0 = Math.Min(y0, y);
                        x1 = Math.Max(x1, x); y1 = Math.Max(y1, y);
                    }
                }
            // Both ends are inclusive, so pixels 0 to 39 give a width of 39 - 0 + 1 = 40.
            return new Rectangle(x0, y0, x1 - x0 + 1, y1 - y0 + 1);
        }

        [Fact]
        public void ContentIsReadBackWholeAndByItem()
        {
            using (TestPanel p = new TestPanel())
            {
                Bitmap pic = TestPanel.Picture(10, 10, Color.Red);
                p.AddObject("a\nb", null, null, EditPanelDescriptionAlignment.Invisible);
                p.AddObject(pic, null, null, EditPanelDescriptionAlignment.Invisible);
                p.AddObject("c", null, null, EditPanelDescriptionAlignment.Invisible);

                // Every line is followed by a newline, including the last, and the picture
                // contributes nothing to Text.
                Assert.Equal("a" + NL + "b" + NL + "c" + NL, p.Text);
                Assert.Equal(p.Text, p.TextDataString);
                Assert.Equal(p.Text, p.TextDataSB.ToString());
                Assert.Equal(new[] { "a", "b", "c" }, p.TextData);
                // Index -1 means all items. The picture at 1 and the unused index 3 both give an
                // empty result.
                Assert.Equal(new[] { "a", "b", "c" }, p.TextDataByIndex(-1));
                Assert.Equal(new[] { "c" }, p.TextDataByIndex(2));
                Assert.Empty(p.TextDataByIndex(1));
                Assert.Empty(p.TextDataByIndex(3));
                // Assert.Same checks that the very Bitmap passed to AddObject comes back, not an
                // equal copy.
                Assert.Same(pic, Assert.Single(p.ImageDataByIndex(-1)));
                Assert.Same(pic, Assert.Single(p.ImageDataByIndex(1)));
                Assert.Empty(p.ImageDataByIndex(0));
            }
        }

        [Fact]
        public void ItemsReportTheirTypeDescriptionAndTag()
        {
            using (TestPanel p = new TestPanel())
            {
                p.AddObject("a", new[] { "d1", "d2" }, "textTag", EditPanelDescriptionAlignment.Invisible);
                p.AddObject(TestPanel.Picture(10, 10, Color.Red), "cap", 5, EditPanelDescriptionAlignment.AfterItem);
                p.AddObject("b", null, null, EditPanelDescriptionAlignment.Invisible);

                // The text item reports string, the Bitmap reports Image, and index 3, past the
                // last item, reports null.
                Assert.Equal(typeof(string), p.ObjectType(0));
                Assert.Equal(typeof(Image), p.ObjectType(1));
                Assert.Null(p.ObjectType(3));
                // An array description comes back as given, and a single string caption comes back
                // as a one-element array. A null description gives null, and so does index -1.
                Assert.Equal(new[] { "d1", "d2" }, p.GetObjectDescription(0));
                Assert.Equal(new[] { "cap" }, p.GetObjectDescription(1));
                Assert.Null(p.GetObjectDescription(2));
                Assert.Null(p.GetObjectDescription(-1));
                Assert.Equal("textTag", p.GetObjectTag(0));
                Assert.Equal(5, p.GetObjectTag(1));
                Assert.Null(p.GetObjectTag(3));
            }
        }

        [Fact]
        public void SettingTextReplacesEverythingAndClearPanelEmptiesIt()
        {
            using (TestPanel p = new TestPanel())
            {
                p.AddObject("old", null, null, EditPanelDescriptionAlignment.Invisible);
                p.AddObject(TestPanel.Picture(10, 10, Color.Red), null, null, EditPanelDescriptionAlignment.Invisible);
                // Setting Text removes both items, the picture included, and leaves one text item
                // holding the new lines.
                p.Text = "new\nlines";
                Assert.Equal(1, p.ObjectCount);
                Assert.Equal(new[] { "new", "lines" }, p.TextData);

                p.ClearPanel();
                Assert.Equal(0, p.ObjectCount);
                // With no lines left, Text is "" with no trailing newline.
                Assert.Equal("", p.Text);
            }
        }

        [Fact]
        public void EditingOnAnEmptyPanelGivesOneLineWithTheCursorInIt()
        {
            using (TestPanel p = new TestPanel())
            {
                p.ReadOnly = false;
                // Making an empty panel editable creates item 0 with one empty line, so typing has
                // somewhere to go.
                Assert.Equal(new[] { "" }, p.TextDataByIndex(0));
                p.Type("hi");
                Assert.Equal("hi" + NL, p.Text);
            }
        }

        [Fact]
        public void ReadOnlyMovesTheCursorButKeepsTheText()
        {
            using (TestPanel p = new TestPanel())
            {
                p.Text = "abc";
                p.ClickAt(1, 2);
                p.Key(Keys.End);
                p.Type("x");
                // Read-only: typing, Back, Enter and Delete change nothing, but the click and End
                // still move the cursor.
                p.Key(Keys.Back, Keys.Enter, Keys.Delete);
                Assert.Equal(new[] { "abc" }, p.TextData);

                p.ReadOnly = false;
                p.Type("x");
                // "x" lands after "abc", so the cursor moved by End while the panel was read-only
                // is kept.
                Assert.Equal(new[] { "abcx" }, p.TextData);
            }
        }
    }
}
