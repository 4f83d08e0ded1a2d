/*
 * Checks the two context menus, one for text items and one for pictures. A right click opens the
 * menu belonging to the item under the pointer, and the menu's Tag holds that item's index. Copy,
 * Cut and Paste act on the current selection. Delete removes the item under the pointer, and the
 * panel afterwards shows and scrolls exactly like a new panel given only the remaining items. The
 * menus are private fields, reached through TestPanel.Menu.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static MsgEditor.luserControls.EditPanel.EditPanel;

namespace EditPanelTests
{
    public class ContextMenuTests
    {
        /// <summary>
        /// The 100 'm' characters are wider than the 400-pixel panel, so this item brings up the
        /// horizontal scroll bar.
        /// </summary>
        static readonly string Wide = "abc\ndef\n" + new string('m', 100);

        /// <summary>
        /// Three lines of text, the last one wider than the panel, a red picture 40x30, 100 lines
        /// "line 0".."line 99" and one line "end".
        /// </summary>
        static TestPanel Items()
        {
            TestPanel p = new TestPanel();
            p.AddObject(Wide, null, null, EditPanelDescriptionAlignment.Invisible);
            p.AddObject(TestPanel.Picture(40, 30, Color.Red), null, "pic", EditPanelDescriptionAlignment.Invisible);
            p.AddObject(TestPanel.HundredLines, null, null, EditPanelDescriptionAlignment.Invisible);
            p.AddObject("end", null, null, EditPanelDescriptionAlignment.Invisible);
            p.ReadOnly = false;
            return p;
        }

        /// <summary>
        /// Right-clicks at the point and clicks the named entry of the menu that opened.
        /// </summary>
        static void MenuEntry(TestPanel p, int x, int y, string menu, string entry)
        {
            // The right click both picks the item and opens its menu, so later entries act on the
            // item under this point.
            p.ClickAt(x, y, MouseButtons.Right);
            ContextMenuStrip m = p.Menu(menu);
            Assert.True(m.Visible);
            // Single throws if the menu has no entry with that text, or more than one.
            m.Items.Cast<ToolStripItem>().Single(i => i.Text == entry).PerformClick();
            // The menu is closed so the next right click opens it again from scratch.
            m.Close();
        }

        [Fact]
        public void TextMenuCopiesCutsAndPastesTheSelection()
        {
            using (TestPanel p = Items())
            {
                p.ClickAt(1, p.LineHeight + 2);
                p.Key(Keys.Right | Keys.Shift, Keys.Right | Keys.Shift);
                // The two Shift+Rights from the start of "def" select "de".
                MenuEntry(p, 1, p.LineHeight + 2, "MenuText", "Copy");
                Assert.Equal("de", Clipboard.GetText());
                Assert.Equal(0, p.Menu("MenuText").Tag);
                // Paste inserts "de" at the cursor, after the selection, making "dedef". Cutting
                // the first "d" then leaves "edef".
                MenuEntry(p, 1, p.LineHeight + 2, "MenuText", "Paste");
                p.Key(Keys.Home, Keys.Right | Keys.Shift);
                MenuEntry(p, 1, p.LineHeight + 2, "MenuText", "Cut");
                Assert.Equal("d", Clipboard.GetText());
                Assert.Equal("edef", p.TextDataByIndex(0)[1]);
            }
        }

        [Fact]
        public void DeleteRemovesTheItemUnderThePointerAndMovesTheRestUp()
        {
            using (TestPanel p = Items())
            {
                int line = p.LineHeight;
                MenuEntry(p, 10, line * 3 + 10, "MenuPicture", "Delete");
                AssertShownAsIfAddedAlone(p, Wide, TestPanel.HundredLines, "end");

                // The cursor and the selection go with the item they were in.
                p.ClickAt(1, line + 2);
                p.Key(Keys.Right | Keys.Shift);
                MenuEntry(p, 1, 2, "MenuText", "Delete");
                // With the wide line gone, nothing is wider than the panel, so the horizontal bar
                // hides.
                Assert.False(p.Controls.OfType<HScrollBar>().Single().Visible);
                AssertShownAsIfAddedAlone(p, TestPanel.HundredLines, "end");

                MenuEntry(p, 1, 2, "MenuText", "Delete");
                // Only "end" is left, which fits in the panel, so the vertical bar hides too.
                Assert.False(p.Controls.OfType<VScrollBar>().Single().Visible);
                AssertShownAsIfAddedAlone(p, "end");
            }
        }

        /// <summary>
        /// The panel holds these items and paints, at the top and scrolled, as a new panel that
        /// was given only them.
        /// </summary>
        static void AssertShownAsIfAddedAlone(TestPanel p, params object[] items)
        {
            using (TestPanel alone = new TestPanel())
            {
                // Items are added in the order given, so the reference panel matches only if the
                // remaining items kept their order.
                foreach (object o in items) alone.AddObject(o, null, null, EditPanelDescriptionAlignment.Invisible);
                Assert.Equal(alone.TextData, p.TextData);
                // Each pass compares every pixel, then scrolls both panels one notch (120 pixels)
                // down, so the top and the scrolled view are both checked.
                for (int scroll = 0; scroll < 2; scroll++)
                {
                    Bitmap expected = alone.PaintPanel(), actual = p.PaintPanel();
                    for (int y = 0; y < expected.Height; y++)
                        for (int x = 0; x < expected.Width; x++)
                            Assert.Equal(expected.GetPixel(x, y), actual.GetPixel(x, y));
                    alone.Wheel(-120);
                    p.Wheel(-120);
                }
                // Two notches of -120 were taken, and +240 returns the panel to the top before the
                // next delete.
                p.Wheel(240);
            }
        }

        [Fact]
        public void PictureMenuCopiesThePicture()
        {
            using (TestPanel p = Items())
            {
                // Text goes on the clipboard first, so ContainsImage passes only if Copy replaced
                // it with the picture.
                Clipboard.SetText("text");
                MenuEntry(p, 10, p.LineHeight * 3 + 10, "MenuPicture", "Copy");
                Assert.True(Clipboard.ContainsImage());
                // Tag 1 is the picture's item index, so the menu knows which item its entries act
                // on.
                Assert.Equal(1, p.Menu("MenuPicture").Tag);
            }
        }

        [Fact]
        public void ARightClickOpensTheMenuOfTheItemUnderThePointer()
        {
            using (TestPanel p = Items())
            {
                p.ClickAt(10, p.LineHeight * 3 + 10);
                p.ClickAt(1, 2, MouseButtons.Right);
                Assert.True(p.Menu("MenuText").Visible);
                Assert.False(p.Menu("MenuPicture").Visible);
                Assert.Equal(0, p.Menu("MenuText").Tag);
                p.Menu("MenuText").Close();
            }
        }
    }
}
