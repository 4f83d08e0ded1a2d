/*
 * Builds a window that holds one EditPanel, fills it from the command line and shows it. A file
 * whose extension is .png, .jpg, .bmp or .gif is added as a picture with its file name as the
 * caption, and any other file is added as its text lines. With no arguments, three lines of help
 * text go in instead. The panel is then made editable. Item clicks are printed to the console, and
 * the panel's text is written out when the window closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MsgEditor.luserControls.EditPanel;

namespace EditPanelExample
{
    /// <summary>
    /// Hosts one EditPanel. Each file named on the command line is added: pictures as pictures
    /// with their file name below, any other file as its text lines.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Form _form = new Form() { Text = "EditPanel", Width = 640, Height = 480 };
            EditPanel _panel = new EditPanel() { Dock = DockStyle.Fill };
            _form.Controls.Add(_panel);

            foreach (string _path in args)
            {
                // The extension is compared in lower case, so "photo.PNG" takes the picture
                // branch; a path with no extension gives "" and falls to default.
                switch (Path.GetExtension(_path).ToLowerInvariant())
                {
                    case ".png":
                    case ".jpg":
                    case ".bmp":
                    case ".gif":
                        // The full path is the item's Tag, which the PanelEvent handler below
                        // prints when the item is clicked.
                        _panel.AddObject(Image.FromFile(_path), Path.GetFileName(_path), _path, EditPanel.EditPanelDescriptionAlignment.AfterItem);
                        break;
                    default:
                        // Text items get no caption and no tag, so a click on them prints an empty
                        // tag.
                        _panel.AddObject(File.ReadAllLines(_path), null, null, EditPanel.EditPanelDescriptionAlignment.Invisible);
                        break;
                }
            }
            if (args.Length == 0)
            {
                _panel.AddObject(new string[] { "Click into a line and type.", "Shift+arrows select, Ctrl+C, Ctrl+X and Ctrl+V use the clipboard.", "A right click opens the context menu." }, null, null, EditPanel.EditPanelDescriptionAlignment.Invisible);
            }
            _panel.ReadOnly = false;

            _panel.PanelEvent += (sender, e) => Console.WriteLine("ItemClick " + e.ItemIndex + " " + e.Tag);
            // Text joins only the text lines, each followed by a newline, so pictures add nothing
            // to this output (see ContentTests).
            _form.FormClosed += (sender, e) => Console.Write(_panel.Text);
            Application.Run(_form);
        }
    }
}
