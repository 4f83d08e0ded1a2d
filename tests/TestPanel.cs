using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MsgEditor.luserControls.EditPanel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EditPanelTests
{
    /// <summary>
    /// An EditPanel 400x300 that takes clicks, keys and paints through the control's own
    /// protected handlers, the path a real click, key or paint takes.
    /// </summary>
    class TestPanel : EditPanel
    {
        public TestPanel()
        {
            Size = new Size(400, 300);
            CreateControl();
        }

        public void ClickAt(int x, int y, MouseButtons button = MouseButtons.Left)
        {
            OnMouseDown(new MouseEventArgs(button, 1, x, y, 0));
        }

        public void Wheel(int delta)
        {
            OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 10, 10, delta));
        }

        public void Key(params Keys[] keys)
        {
            foreach (Keys k in keys)
            {
                Message m = new Message();
                ProcessCmdKey(ref m, k);
            }
        }

        public void Type(string text)
        {
            foreach (char c in text) OnKeyPress(new KeyPressEventArgs(c));
        }

        public Bitmap PaintPanel()
        {
            Bitmap bmp = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                OnPaint(new PaintEventArgs(g, ClientRectangle));
            }
            return bmp;
        }

        /// <summary>
        /// The context menu the panel keeps under this field name (MenuText or MenuPicture).
        /// </summary>
        public ContextMenuStrip Menu(string name)
        {
            return (ContextMenuStrip)typeof(EditPanel).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this);
        }

        /// <summary>
        /// An editable panel that holds the text, with the cursor at the start of its first line.
        /// </summary>
        public static TestPanel Editable(string text)
        {
            TestPanel p = new TestPanel();
            p.ReadOnly = false;
            p.Text = text;
            return p;
        }

        /// <summary>
        /// "line 0".."line 99".
        /// </summary>
        public static readonly List<string> HundredLines = Enumerable.Range(0, 100).Select(i => "line " + i).ToList();

        public static Bitmap Picture(int width, int height, Color color)
        {
            Bitmap bmp = new Bitmap(width, height);
            bmp.SetResolution(96, 96);
            using (Graphics g = Graphics.FromImage(bmp)) g.Clear(color);
            return bmp;
        }

        /// <summary>
        /// Line height as the panel works it out: "Wyi" measured in its font, plus one.
        /// </summary>
        public int LineHeight
        {
            get
            {
                using (Graphics g = CreateGraphics())
                {
                    return TextRenderer.MeasureText(g, "Wyi", Font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.ExpandTabs | TextFormatFlags.NoPadding).Height + 1;
                }
            }
        }
    }
}
