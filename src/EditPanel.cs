/*
 * Shows a vertical stack of text blocks and pictures with its own scroll bars, and lets one text
 * line at a time be edited with a keyboard cursor. AddObject turns strings, string lists or
 * arrays, StringBuilders and bitmaps into blocks, appending each to _PanelContent and its top Y to
 * the index-aligned _PanelObjectStartYpositions; DoScrollCalculations then sizes the bars. OnPaint
 * and LocateLineItem walk the same layout from FirstVisibleItem, so drawn lines and clicked lines
 * agree. A left click makes a text line the edit target in _editObject, or raises PanelEvent for a
 * picture. Keys pass through ProcessCmdKey into DoEditModeKeys and the Do* helpers, and typed
 * characters through OnKeyPress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Text;


namespace MsgEditor.luserControls.EditPanel
{
    public partial class EditPanel : UserControl
    {

        #region Enums

        /// <summary>
        /// Placements of the item description
        /// 
        /// BeforeItem: description text is placed before the referenced image object
        /// AfterItem: description text is placed after the referenced image object
        /// RightOfItem: description text is placed to the right of the referenced image object
        /// LeftOfItem: description text is placed to the left of the referenced image object
        /// Invisible: description text is not visible at the left of the
        /// text lines. Use this one ony for text that will not be read.
        /// </summary>
        public enum EditPanelDescriptionAlignment
        {
            /// <summary>
            /// OnPaint draws the description lines downward from the picture block's top-left
            /// corner, one typical line height apart, and then draws the picture from that same
            /// corner.
            /// </summary>
            BeforeItem,
            /// <summary>
            /// OnPaint starts the description lines at the picture's bottom edge, PictureHeight
            /// below the block's top, so they run below the picture.
            /// </summary>
            AfterItem,
            /// <summary>
            /// OnPaint draws the description lines starting PictureWidth to the right of the
            /// block's left edge, level with the picture's top.
            /// </summary>
            RightOfItem,
            /// <summary>
            /// OnPaint draws the description at the block's left edge, then moves the picture right
            /// by DescriptionAreaSize.Width so that the two sit side by side.
            /// </summary>
            LeftOfItem,
            /// <summary>
            /// The paint switch has no case for this value, so a picture's description is not
            /// drawn. The Text setter adds its single block with this alignment.
            /// </summary>
            Invisible
        }

        /// <summary>
        /// Events
        /// 
        /// ItemClick will occur when the user clicks on an object inside the
        /// EditPanel that was added to the object as a picture.
        /// </summary>
        public enum EditPanelEvents
        {
            /// <summary>
            /// OnMouseDown raises this when a left click lands on a picture block; the event
            /// arguments carry the item's index in the panel and the Tag passed to AddObject.
            /// </summary>
            ItemClick
        }

        #endregion

        #region Delegates/Events

        /// <summary>
        /// Raised from OnMouseDown for picture clicks; OnMouseDown checks for null first, so a
        /// panel with no subscribers simply ignores picture clicks.
        /// </summary>
        public event  EditPanelEvent.EditPanelEventDelegate PanelEvent;

        #endregion
        
        #region Local variables

        /// <summary>
        /// Ctrl pressed on its own arrives as ControlKey with the Control modifier; ProcessCmdKey
        /// swallows it so it never reaches the edit handling.
        /// </summary>
        private const Keys FiltCtl = Keys.ControlKey | Keys.Control;
        /// <summary>
        /// Shift pressed on its own, with the matching modifier; ProcessCmdKey swallows it like
        /// FiltCtl, so it never reaches the edit handling.
        /// </summary>
        private const Keys FiltShft = Keys.ShiftKey | Keys.Shift;
        /// <summary>
        /// Each Sel* value is an arrow key combined with Keys.Shift; DoEditModeKeys maps them back
        /// to the plain arrow and marks the move as a selection.
        /// </summary>
        private const Keys SelUP = Keys.Up | Keys.Shift;
        /// <summary>
        /// DoEditModeKeys matches these values in its first switch and treats each as the plain
        /// arrow, with the selection flag set.
        /// </summary>
        private const Keys SelDown = Keys.Down | Keys.Shift;
        private const Keys SelRight = Keys.Right | Keys.Shift;
        private const Keys SelLeft = Keys.Left | Keys.Shift;
        /// <summary>
        /// Ctrl+X, Ctrl+C and Ctrl+V are handled in DoEditModeKeys only while a cursor is active.
        /// The context menus pass these same values to DoEditModeKeys, so menu Cut, Copy and Paste
        /// behave exactly like the keys.
        /// </summary>
        private const Keys SelCtlX = Keys.X | Keys.Control;                         // Cut
        private const Keys SelCtlC = Keys.C | Keys.Control;                         // Copy
        private const Keys SelCtlV = Keys.V | Keys.Control;                         // Paste

        /// <summary>
        /// Shown on a right click over a text block; its Tag holds that block's index, which the
        /// Delete item reads in MenuItem_Click.
        /// </summary>
        private ContextMenuStrip MenuText;
        /// <summary>
        /// Shown on a right click over a picture; its Tag holds the picture's index, used by the
        /// Delete and Copy items in MenuItem_Click.
        /// </summary>
        private ContextMenuStrip MenuPicture;

        /// <summary>
        /// Stays 0 until GetTypicalFontSizing runs, which happens when the first item goes into an
        /// empty panel or in ReCalculateInnerPanelSize. Every text line in layout, painting, hit
        /// testing and cursor moves is this many pixels tall.
        /// </summary>
        private int _typicalLineHeight = 0;         // Height for a normal line in this font
        /// <summary>
        /// An average character width, used only to estimate block and description widths for the
        /// scroll bars and as the mouse drag threshold; cursor positions come from the
        /// per-character geometry measured in GetLineGeometry.
        /// </summary>
        private int _typicalCharWidth = 0;          // Width for a normal character in this font
        /// <summary>
        /// The sum of all block heights. AddObject grows it, UpdatePanelStarts moves it by the
        /// height an edit adds or removes, and ReCalculateInnerPanelSize rebuilds it from scratch.
        /// </summary>
        private int _ttlInternalHeight = 0;         // Total height inside the panel, use to know scrollbar conditions
        /// <summary>
        /// The widest block's estimated width; it only grows in UpdateInnerPanelSize and is rebuilt
        /// in ReCalculateInnerPanelSize.
        /// </summary>
        private int _ttlInternalWidth = 0;          // Total width inside the panel, use to know scrollbar conditions
        /// <summary>
        /// Both DPI values are read in GetTypicalFontSizing and handed to each EditPanelGraphBlock
        /// constructor.
        /// </summary>
        private float ScreenDpiX = 0;               // Static value, copy of the screens current x dpi setting
        private float ScreenDpiY = 0;               // Static value, copy of the screens current y dpi setting
        /// <summary>
        /// Mirrors the vertical bar's visibility and is set together with it in
        /// DoScrollCalculations; VscrollPos reads the bar's value only while this is true.
        /// </summary>
        private Boolean _vscroll = false;           // True if there is scroll down
        private Boolean _hscroll = false;           // True is there is scroll right
        /// <summary>
        /// Holds EditPanelTextBlock and EditPanelGraphBlock objects in display order. Every type
        /// test compares the exact runtime type, so anything that is not a picture block is treated
        /// as a text block.
        /// </summary>
        private List<object> _PanelContent = new List<object>();        
        /// <summary>
        /// Index-aligned with _PanelContent: entry i is the content Y where item i begins.
        /// AddObject appends the running total height before adding the item's height, so blocks
        /// 300 and 150 pixels tall give [0, 300] with a total of 450.
        /// </summary>
        private List<int> _PanelObjectStartYpositions = new List<int>();

        /// <summary>
        /// Starts true: in this mode a click still places a cursor and the navigation and copy keys
        /// work, but text cannot change.
        /// </summary>
        private Boolean _ReadOnly = true;
        /// <summary>
        /// True once a text line holds the cursor. Painting the cursor, the mouse band test and all
        /// key handling depend on it.
        /// </summary>
        private Boolean _EditMode = false;

        /// <summary>
        /// Holds the latest left mouse-down point. MousePointSet marks it as pending; scrolling,
        /// resizing, adding items and non-left clicks clear that mark.
        /// </summary>
        private EditPanelMouseSelectionData _currentSelection = new EditPanelMouseSelectionData();
        private EditPanelMouseSelectionData _previousSelection = new EditPanelMouseSelectionData();

        /// <summary>
        /// The cursor: the edited block and its index, the line number, the character index, the
        /// pixel geometry of the line and the cursor's screen position.
        /// </summary>
        private EditPanelEditData _editObject = new EditPanelEditData();
        /// <summary>
        /// The keyboard selection, always inside one text block: start and end line, character
        /// index and pixel position. Any key other than a shift+arrow clears it in DoEditModeKeys.
        /// </summary>
        private EditPanelSelectionArea _selectArea = new EditPanelSelectionArea();

        /// <summary>
        /// Created once and kept for the control's lifetime; OnPaint fills selected spans with it
        /// before drawing the text over them.
        /// </summary>
        private Brush selectBrush = new SolidBrush(Color.LightBlue);

        #endregion

        #region Constructor & Constructor support

        /// <summary>
        /// InitializeComponent must run first because it creates the two scroll bars the handlers
        /// are attached to.
        /// </summary>
        public EditPanel()
        {
            InitializeComponent();
            // Selectable lets the control take focus, which OnMouseEnter relies on to receive the
            // wheel and the keys.
            this.SetStyle(ControlStyles.Selectable, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.DoubleBuffered = true;
            // Scrolling only triggers a repaint; OnPaint reads the bar values itself.
            VScrollBar.ValueChanged += new EventHandler(VScrollBar_ValueChanged);
            HScrollBar.ValueChanged += new EventHandler(HScrollBar_ValueChanged);
            CreateContextMenus();
        }

        /// <summary>
        /// Resets content, layout, cursor and selection. When the panel is already empty, nothing
        /// is reset.
        /// </summary>
        public void ClearPanel()
        {
            // Fresh objects replace the old ones, so the cursor and the selection no longer refer
            // to the removed blocks.
            if (_PanelContent.Count > 0)
            {
                _currentSelection = new EditPanelMouseSelectionData();
                _previousSelection = new EditPanelMouseSelectionData();
                _editObject = new EditPanelEditData();
                _selectArea = new EditPanelSelectionArea();
                _EditMode = false;

                // With both totals at zero, the following DoScrollCalculations hides any visible
                // scroll bar.
                _PanelContent = new List<object>();
                _PanelObjectStartYpositions = new List<int>();
                _ttlInternalHeight = 0;
                _ttlInternalWidth = 0;

                DoScrollCalculations();
                this.Invalidate();
            }
        }

        #endregion

        #region Public access properties

        /// <summary>
        /// When you change the background color property, the entire user control area will paint 
        /// that color except for the area with objects   
        /// </summary>
        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets the current readonly mode
        /// True  - view only mode
        /// False - edit mode
        /// </summary>
        public Boolean ReadOnly
        {
            get { return _ReadOnly; }
            set
            {
                // Setting the same value again does nothing, not even a repaint.
                if (value == _ReadOnly) return;
                _ReadOnly = value;
                // Making an empty panel editable sets Text to an empty string, which adds one
                // empty line; because _ReadOnly is already false, the Text setter also places the
                // cursor on it, so typing can start at once.
                if (!_ReadOnly && _PanelContent.Count == 0)
                {
                    Text = "";
                    return;
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets all the text inside the panel (note.. picture data is excluded from this return)
        /// Returns a stringbuilder
        /// </summary>
        public StringBuilder TextDataSB
        {
            get
            {
                // Walks the items in order and skips pictures and text blocks that report IsEmpty.
                StringBuilder _ret = new StringBuilder();
                for (int i = 0; i < _PanelContent.Count; i++)
                {
                    // Exact type test: only EditPanelTextBlock items add text.
                    if (_PanelContent[i].GetType() == typeof(EditPanelTextBlock))
                    {
                        EditPanelTextBlock _x = (EditPanelTextBlock)_PanelContent[i];
                        if (!_x.IsEmpty)
                        {
                            foreach (string _item in _x.TextDataLines)
                            {
                                // AppendLine ends every line, the last one included, with a
                                // newline.
                                _ret.AppendLine(_item);
                            }
                        }
                    }
                }
                return _ret;
            }
        }

        /// <summary>
        /// Gets all the text inside the panel (note.. picture data is excluded from this return)
        /// Returns a string
        /// </summary>
        public string TextDataString
        {
            get
            {
                // Builds the same text as TextDataSB and returns it as a string; the Text getter
                // returns this value. Setting Text to "a\nb" and reading it back gives "a",
                // newline, "b", newline, because each stored line gets its own line ending.
                StringBuilder _ret = new StringBuilder();
                for (int i = 0; i < _PanelContent.Count; i++)
                {
                    if (_PanelContent[i].GetType() == typeof(EditPanelTextBlock))
                    {
                        EditPanelTextBlock _x = (EditPanelTextBlock)_PanelContent[i];
                        if (!_x.IsEmpty)
                        {
                            foreach (string _item in _x.TextDataLines)
                            {
                                _ret.AppendLine(_item);
                            }
                        }
                    }
                }
                return _ret.ToString();
            }
        }

        /// <summary>
        /// Gets all the text inside the panel (note.. picture data is excluded from this return)
        /// Returns a String array
        /// </summary>
        public string[] TextData
        {
            get
            {
                // Collects the same lines as TextDataString into a list, then copies them into an
                // array of exactly that size.
                int i = 0;
                List<string> _str = new List<string>();
                for (i = 0; i < _PanelContent.Count; i++)
                {
                    if (_PanelContent[i].GetType() == typeof(EditPanelTextBlock))
                    {
                        EditPanelTextBlock _x = (EditPanelTextBlock)_PanelContent[i];
                        if (!_x.IsEmpty)
                        {
                            foreach (string _item in _x.TextDataLines)
                            {
                                _str.Add(_item);
                            }
                        }
                    }
                }
                // An empty panel gives an array of length 0, not null.
                string[] _ret = new string[_str.Count];
                i = 0;
                foreach (string _item in _str)
                {
                    _ret[i++] = _item;
                }
                return _ret;
            }
        }

        /// <summary>
        /// Gets all the text inside an item of the panel
        /// Element "ItemIndex" is an index into the specific ITEM of the array (panel contents) [not the lines]
        /// 
        /// Returns a collection of strings representing all the lines in the text item
        /// if you specify an index of -1, all the items text will be returned
        /// </summary>
        public List<string> TextDataByIndex(int ItemIndex)
        {
            // Returns the lines of one text block, or of all text blocks when ItemIndex is
            // negative. An index that is out of range or names a picture gives an empty list.
            int i = 0;
            List<string> _ret = new List<string>();
            for (i = 0; i < _PanelContent.Count; i++)
            {
                bool _take = true;
                // Any negative index keeps every item, not only -1.
                if (ItemIndex >= 0)
                {
                    if (i != ItemIndex) _take = false;
                }
                if (_take && _PanelContent[i].GetType() == typeof(EditPanelTextBlock))
                {
                    EditPanelTextBlock _x = (EditPanelTextBlock)_PanelContent[i];
                    if (!_x.IsEmpty)
                    {
                        foreach (string _item in _x.TextDataLines)
                        {
                            _ret.Add(_item);
                        }
                    }
                }
            }
            return _ret;
        }

        /// <summary>
        /// Gets all the GRAPH items indexed in an object
        /// If you specify index "-1" for "ItemIndex" all the grapics within the panel will be returned as images.
        /// </summary>
        public List<Image> ImageDataByIndex(int ItemIndex)
        {
            // Works like TextDataByIndex but collects the Picture of picture blocks; text blocks
            // and out-of-range indexes contribute nothing, and a negative index gathers every
            // picture.
            int i = 0;
            List<Image> _ret = new List<Image>();
            for (i = 0; i < _PanelContent.Count; i++)
            {
                bool _take = true;
                if (ItemIndex >= 0)
                {
                    if (i != ItemIndex) _take = false;
                }
                if (_take && _PanelContent[i].GetType() == typeof(EditPanelGraphBlock))
                {
                    EditPanelGraphBlock _x = (EditPanelGraphBlock)_PanelContent[i];
                    _ret.Add(_x.Picture);
                }
            }
            return _ret;
        }

        /// <summary>
        /// Sets the VIEWABLE TEXT LINES for this edit control.. 
        /// 
        /// IF the control is in READONLY mode, the calling program doesn't have to be
        /// concerned with the text.
        /// 
        /// IF however the control is in EDIT MODE, the calling program should consider the text input
        /// to be the entire line collection that you want the control to display, and will be
        /// expected to be saved somewhere or updated somehow.
        /// 
        /// Note: if you want a string that is empty "" to be placed in the entire control,
        /// you must set the READONLY mode property = FALSE before setting this property to "";
        /// </summary>
        public override string Text
        {
            // Returns the text of all text blocks; pictures are left out.
            get { return TextDataString; }
            set
            {
                // Setting Text always replaces all content, pictures included, with exactly one
                // text block.
                ClearPanel();
                // Null or empty text still yields a block holding one empty line, so the panel
                // keeps a line to edit.
                if (string.IsNullOrEmpty(value))
                {
                    List<string> _emt = new List<string>();
                    _emt.Add(string.Empty);
                    AddObject(_emt, null, null, EditPanelDescriptionAlignment.Invisible);
                }
                else
                {
                    AddObject(value, null, null, EditPanelDescriptionAlignment.Invisible);
                }
                // In editable mode the cursor goes to the first line of item 0, the block just
                // added.
                if (!_ReadOnly)
                {
                    SelectTextItem(0);
                }
            }
        }

        /// <summary>
        /// Allows you to add an object into this Edit Panel (add an item into this edit panel)
        /// 
        /// <paramref name="NewObject"/> can be an image, a string, or list of strings, or an array of strings
        /// 
        /// <paramref name="Description"/> identifies some set of text to add to this ITEM, this could be used for mouse over help text
        /// or to put a title in front of the item.
        /// 
        /// <paramref name="Tag"/> is an object that can be attached as a handler just for the programer to use and associate the item, like a database
        /// key value or whatever the programer wants. This tag is any object.
        /// 
        /// <paramref name="Tag"/> is an optional item, pass NULL
        /// 
        /// <paramref name="DescAlignment"/> identifies how you want the description to align with the given object item being added.
        /// 
        /// Returns the index into the panel where the specified and now added ITEM exsists.
        /// </summary>
        public int AddObject(object NewObject, object Description, object Tag, EditPanelDescriptionAlignment DescAlignment)
        {
            // Returns -1 when NewObject is null, when a picture has zero width or height, or when
            // the object is of a type the text conversion does not handle, such as an int, or an
            // empty list.
            int _newIndex = -1;
            List<string> _description = null;
            Size _descriptionSize = new Size();

            // A null object changes nothing, not even the pending mouse point.
            if (NewObject == null) return -1;
            // A pending mouse-down point would refer to the layout before this item was added.
            _currentSelection.MousePointSet = false;
            // The first item measures the font, so a font change made while the panel was empty is
            // used for all sizes from here on.
            if (_PanelContent.Count == 0)
            {
                _ttlInternalHeight = 0;
                _ttlInternalWidth = 0;
                GetTypicalFontSizing();
            }

            // The description goes through the same conversion chain as text content:
            // StringBuilder to string, string to an array split at line feeds, array or list to a
            // list of strings. Null entries become empty lines, and any other type leaves the list
            // empty.
            if (Description != null)
            {
                _description = new List<string>();
                Type _t = Description.GetType();
                string[] _ary = null;
                // Each conversion rewrites Description and _t so that the next test in the chain
                // picks it up.
                if (_t == typeof(StringBuilder))
                {
                    Description = ((StringBuilder)Description).ToString();
                    _t = typeof(string);
                }
                if (_t == typeof(string))
                {
                    string _x = (string)Description;
                    _x = _x.Replace("\r", "");
                    // Carriage returns are removed before splitting, so "\r\n" and "\n" both end a
                    // line; "a\r\nb" becomes ["a", "b"].
                    _ary = _x.Split('\n');
                    Description = _ary;
                    _t = typeof(string[]);
                }
                if (_t == typeof(string[]))
                {
                    string[] _x = (string[])Description;
                    foreach (string _str in _x)
                    {
                        // Null entries become empty strings so that later length measurements
                        // never see null.
                        if (_str == null)
                        {
                            _description.Add(string.Empty);
                        }
                        else
                        {
                            _description.Add(_str);
                        }
                    }
                }
                else
                {
                    if (_t == typeof(List<string>))
                    {
                        foreach (string _str in (List<string>)Description)
                        {
                            if (_str == null)
                            {
                                _description.Add(string.Empty);
                            }
                            else
                            {
                                _description.Add(_str);
                            }
                        }
                    }
                }
                // An empty description is stored as null, so blocks never carry a description with
                // zero lines.
                if (_description.Count == 0) _description = null;

                if (_description != null)
                {
                    // The description area is estimated from typical sizes, not measured: 2 lines
                    // with the longest 10 characters, at a line height of 16 and a character width
                    // of 8, give 80 by 32 pixels.
                    _descriptionSize.Height = _description.Count * _typicalLineHeight;
                    int _mx = 0;
                    foreach (string _str in _description)
                    {
                        int _l = _str.Length * _typicalCharWidth;
                        if (_l > _mx)
                        {
                            _mx = _l;
                        }
                    }
                    _descriptionSize.Width = _mx;
                }

            }

            // Only objects whose exact runtime type is Image or Bitmap take the picture path;
            // every other object goes to the text conversion.
            if (NewObject.GetType() == typeof(Image) || NewObject.GetType() == typeof(Bitmap) )
            {
                Image _img = (Image)NewObject;
                // A picture with no area is refused before anything is added.
                if (_img.Height == 0 || _img.Width == 0)
                    return -1;

                EditPanelGraphBlock _g = new EditPanelGraphBlock(_img, _description, Tag, DescAlignment, _descriptionSize, ScreenDpiX, ScreenDpiY);
                _newIndex = _PanelContent.Count;
                _PanelContent.Add(_g);
                // The start Y is recorded before UpdateInnerPanelSize grows the total, so it is
                // this item's top.
                _PanelObjectStartYpositions.Add(_ttlInternalHeight);
                UpdateInnerPanelSize(_g.Width, _g.Height);
            }
            else
            {
                // _maxLineLen counts characters, not pixels; the width estimate below multiplies
                // it by the typical character width.
                List<string> _txt = new List<string>();
                int _maxLineLen = 0;
                Type _t = NewObject.GetType();
                string[] _ary = null;
                if (_t == typeof(StringBuilder))
                {
                    NewObject = ((StringBuilder)NewObject).ToString();
                    _t = typeof(string);
                }
                // Same conversion chain as the description, so a string "x\ny" becomes a block of
                // two lines.
                if (_t == typeof(string))
                {
                    string _x = (string)NewObject;
                    _x = _x.Replace("\r", "");
                    _ary = _x.Split('\n');
                    NewObject = _ary;
                    _t = typeof(string[]);
                }
                if (_t == typeof(string[]))
                {
                    string[] _x = (string[])NewObject;
                    foreach (string _str in _x)
                    {
                        if (_str == null)
                        {
                            _txt.Add(string.Empty);
                        }
                        else
                        {
                            _txt.Add(_str);
                            if (_str.Length > _maxLineLen) _maxLineLen = _str.Length;
                        }
                    }
                }
                else
                {
                    if (_t == typeof(List<string>))
                    {
                        foreach (string _str in (List<string>)NewObject)
                        {
                            if (_str == null)
                            {
                                _txt.Add(string.Empty);
                            }
                            else
                            {
                                _txt.Add(_str);
                                if (_str.Length > _maxLineLen) _maxLineLen = _str.Length;
                            }
                        }
                    }
                }
                // An empty list or an unsupported type ends here and nothing is added.
                if (_txt.Count == 0) _txt = null;

                if (_txt == null) return -1;

                EditPanelTextBlock _txtBlock = new EditPanelTextBlock(_txt, _maxLineLen, _description, Tag,DescAlignment);
                _newIndex = _PanelContent.Count;
                _PanelContent.Add(_txtBlock);
                _PanelObjectStartYpositions.Add(_ttlInternalHeight);
                // Estimated size: 3 lines whose longest has 40 characters, at 8 pixels per
                // character and 16 per line, count as 320 wide and 48 high.
                UpdateInnerPanelSize(_txtBlock.MaxLineSize * _typicalCharWidth, _txtBlock.LineCount * _typicalLineHeight);
            }
            // Every path that reaches this point has added an item, so the bars are recalculated
            // and the panel repainted.
            if (_newIndex >= 0)
            {
                DoScrollCalculations();
                this.Invalidate();
            }
            return _newIndex;
        }

        /// <summary>
        /// Gets the number of objects in this edit panel object
        /// an edit panel object can contain multiple ARRAYS or LIST of strings and multiple images
        /// </summary>
        public int ObjectCount
        {
            get { return _PanelContent.Count;  }
        }

        /// <summary>
        /// Gets the type of an object referenced in this edit panel object.
        /// If Type = image then you can cast the retrieved object to image,
        /// otherwise, for text just cast the object to List#(Of String), which is an array of
        /// text lines for the item.
        /// 
        /// Function returns NULL if the ItemIndex is out of range
        /// </summary>
        public Type ObjectType(int ItemIndex)
        {
            // Returns null for an index out of range; any item that is not a picture block reports
            // typeof(string).
            if (ItemIndex >= 0 && ItemIndex < _PanelContent.Count)
            {
                Type _ret = null;
                object _x = _PanelContent[ItemIndex];
                if (_x.GetType() == typeof(EditPanelGraphBlock))
                {
                    _ret = typeof(Image); 
                }
                else
                {
                    _ret = typeof(string);
                }
                return _ret;
            }
            else return null;
        }

        /// <summary>
        /// Returns the assigned description for a given panel object
        /// values may be null if there are none.
        /// </summary>
        public List<string>GetObjectDescription(int ItemIndex)
        {
            // Returns null for an index out of range, otherwise whatever the block holds as its
            // description, which AddObject sets to null when there were no lines.
            if (ItemIndex >= 0 && ItemIndex < _PanelContent.Count)
            {
                object _x = _PanelContent[ItemIndex];
                List<string> _ret = null;
                if (_x.GetType() == typeof(EditPanelGraphBlock))
                {
                    EditPanelGraphBlock _g = (EditPanelGraphBlock)_x;
                    _ret = _g.Description;
                }
                else
                {
                    EditPanelTextBlock _t = (EditPanelTextBlock)_x;
                    _ret = _t.Description;
                }
                return _ret;
            }
            else return null;
        }

        /// <summary>
        /// Returns the assigned TAG object for a given panel object
        /// values may be null if there are none.
        /// </summary>
        public object GetObjectTag(int ItemIndex)
        {
            // Returns null both for an index out of range and for an item added without a Tag.
            if (ItemIndex >= 0 && ItemIndex < _PanelContent.Count)
            {
                object _x = _PanelContent[ItemIndex];
                object _ret = null;
                if (_x.GetType() == typeof(EditPanelGraphBlock))
                {
                    EditPanelGraphBlock _g = (EditPanelGraphBlock)_x;
                    _ret = _g.Tag;
                }
                else
                {
                    EditPanelTextBlock _t = (EditPanelTextBlock)_x;
                    _ret = _t.Tag;
                }
                return _ret;
            }
            else return null;
        }

        #endregion

        protected override void OnMouseEnter(EventArgs e)
        {
            // Taking focus on hover lets the wheel and the keys reach the panel without a click
            // first.
            this.Focus();
            base.OnMouseEnter(e);
        }


        /// <summary>
        /// Intercepts the handling of scroll wheel movements
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The wheel only scrolls while the vertical bar is shown; otherwise the event passes
            // straight on to the base class.
            if (e.Delta != 0)
            {
                if (_vscroll)
                {
                    int _x = VScrollBar.Value;
                    int _tx = _x;
                    // The wheel delta is used directly as a pixel count, inverted so that rolling
                    // forward scrolls up: one standard notch of 120 moves the view 120 pixels.
                    _x += e.Delta * -1;
                    if (_x < 0) _x = 0;
                    // The new value is clamped to between 0 and the bar's Maximum.
                    if (_x > VScrollBar.Maximum) _x = VScrollBar.Maximum;

                    // Setting Value raises ValueChanged, whose handler clears the pending mouse
                    // point and repaints.
                    if (_x != _tx)
                    {
                        VScrollBar.Value = _x;
                    }
                }
            }
            base.OnMouseWheel(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Acts only while a left mouse-down point is pending.
            if (_currentSelection.MousePointSet)
            {
                switch (e.Button)
                {
                    // With the left button still held, the drag is not finished yet and nothing
                    // changes.
                    case MouseButtons.Left:
                        break;
                    // After the button is released, the rectangle runs from the press point to the
                    // pointer. A pointer that has not moved cancels the pending point.
                    case MouseButtons.None:
                        int _x = e.X - _currentSelection.MousePoint.X;
                        int _y = e.Y - _currentSelection.MousePoint.Y;
                        if (_x == 0 && _y == 0)
                        {
                            _currentSelection.MousePointSet = false;
                            return;
                        }
                        Point _pt = new Point(_currentSelection.MousePoint.X, _currentSelection.MousePoint.Y);
                        // Negative deltas are made positive and the corner moved back, so the
                        // rectangle's origin is always its top-left. A press at (100, 50) and a
                        // pointer at (80, 70) give the rectangle (80, 50, 20, 20).
                        if (_x < 0 || _y < 0)
                        {
                            if (_y < 0)
                            {
                                _y *= -1;
                                _pt.Y -= _y;
                            }
                            if (_x < 0)
                            {
                                _x *= -1;
                                _pt.X -= _x;
                            }

                        }
                        // A movement smaller than one character width and one line height both
                        // ways counts as a plain click and is dropped.
                        if (_x < _typicalCharWidth && _y < _typicalLineHeight)
                        {
                            _currentSelection.MousePointSet = false;
                            return;
                        }
                        _currentSelection.MouseSelectionRect.X = _pt.X;
                        _currentSelection.MouseSelectionRect.Y = _pt.Y;
                        _currentSelection.MouseSelectionRect.Width = _x;
                        _currentSelection.MouseSelectionRect.Height = _y;

                        // The finished rectangle is written to debug output and the pending mark
                        // cleared, so it is recorded only once.
                        System.Diagnostics.Debug.WriteLine("Select ended: " + _currentSelection.MouseSelectionRect.ToString());
                        _currentSelection.MousePointSet = false;

                        break;
                    default:
                        _currentSelection.MousePointSet = false;
                        break;
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A left click either moves the cursor within the line it is on or picks a new target
            // through LocateLineItem.
            if (e.Button == MouseButtons.Left)
            {
                // The previous selection receives the current selection object before its press
                // point is overwritten.
                _previousSelection = _currentSelection;
                _currentSelection.MousePoint.X = e.X;
                _currentSelection.MousePoint.Y = e.Y;
                _currentSelection.MousePointSet = true;
                bool _inline = true;
                // While a cursor is active, a click on its own line only moves the cursor along
                // that line.
                if(_EditMode)
                {
                    // OnPaint writes the cursor line's screen Y, or puts it two lines above the
                    // view when that line was not drawn, so this band test only matches a visible
                    // cursor line.
                    int _top = _editObject.EditLineScreenPosition.Y;
                    int _bot = _top + _typicalLineHeight;
                    // The band includes both edges: a line at Y 32 with a line height of 16
                    // matches clicks from 32 to 48.
                    if (_currentSelection.MousePoint.Y >= _top && _currentSelection.MousePoint.Y <= _bot)
                    {
                        // The cursor is placed the same way as by the click that started editing
                        // the line.
                        GetLineGeometry(_editObject.CurrentLine, true);
                        _inline = false;
                        this.Invalidate();
                    }
                }
                if (_inline)
                {
                    object _item;
                    int _objIndex = 0;
                    int _posIndex = 0;
                    Point _pos;
                    // Hit tests the click against the same layout that OnPaint draws, returning
                    // the item, its index, the line index and the line's top-left corner on
                    // screen.
                    if (LocateLineItem(_currentSelection.MousePoint, out _item, out _objIndex, out _posIndex, out _pos))
                    {
                        if (_item.GetType() == typeof(EditPanelTextBlock))
                        {
                            // A text hit makes that line the edit target, even in read-only mode,
                            // where only moves and copying are then allowed.
                            _editObject.CurrentBlockIndex = _objIndex;
                            _editObject.EditBlock = (EditPanelTextBlock)_item;
                            _editObject.EditLineCharPos = 0;
                            _editObject.EditLineGeometry = new List<float>();
                            _editObject.EditLineNumber = _posIndex;
                            _editObject.EditLineScreenPosition = _pos;
                            _EditMode = true;
                            // Uses the click's X, stored in _currentSelection, to pick the
                            // character position and the cursor's screen X.
                            GetLineGeometry(_editObject.CurrentLine, true);
                        }
                        else
                        {
                            // Picture clicks do not change the cursor; they are only reported to
                            // subscribers, with the item's index and Tag.
                            if (PanelEvent != null)
                            {
                                EditPanelGraphBlock _bl = (EditPanelGraphBlock)_PanelContent[_objIndex];
                                EditPanelEvent.EditPanelEventArgs _x = new EditPanelEvent.EditPanelEventArgs(EditPanelEvents.ItemClick, _objIndex, _bl.Tag);
                                PanelEvent(this, _x);
                            }
                        }
                    }
                    this.Invalidate();
                }
            }
            else
            {
                // A right click shows the menu that fits the item under the pointer; a right click
                // on empty space shows nothing.
                if (e.Button == MouseButtons.Right)
                {
                    object _item;
                    int _objIndex = 0;
                    int _posIndex = 0;
                    Point _pos;
                    // The menu Tag records which item under the pointer the menu was opened on.
                    if (LocateLineItem(e.Location, out _item, out _objIndex, out _posIndex, out _pos))
                    {
                        if (_item.GetType() == typeof(EditPanelTextBlock))
                        {
                            MenuText.Tag = _objIndex;
                            MenuText.Show(this, e.Location);
                        }
                        else
                        {
                            MenuPicture.Tag = _objIndex;
                            MenuPicture.Show(this, e.Location);
                        }
                    }
                }
                // Any non-left click drops a pending left-click point, so OnMouseMove does not
                // finish a selection rectangle from it.
                _currentSelection.MousePointSet = false;
            }
            base.OnMouseDown(e);
        }

        void HScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // After a horizontal scroll, the stored press point no longer lines up with the same
            // content.
            _currentSelection.MousePointSet = false;
            this.Invalidate();
        }

        void VScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // Same as the horizontal handler: the press point is dropped and the panel repainted
            // at the new offset.
            _currentSelection.MousePointSet = false;
            this.Invalidate();
        }

        void MenuItem_Click(object sender, EventArgs e)
        {
            // Each menu item's Tag is an int pair set in CreateContextMenus: the menu (0 for text,
            // 1 for picture) and the action within it.
            if (sender.GetType() == typeof(ToolStripMenuItem))
            {
                ToolStripMenuItem o = (ToolStripMenuItem)sender;
                if (o.Tag != null && o.Tag.GetType() == typeof(int[]))
                {
                    int[] _itm = (int[])o.Tag;
                    bool _scrolled;
                    int _vset;
                    // Other senders, or items without an int array Tag, do nothing.
                    switch (_itm[0])
                    {
                        case 0:
                            switch (_itm[1])
                            {
                                case 0:
                                    // Delete removes the whole item the menu was opened on, not
                                    // just a line of it.
                                    RemoveObject((int)MenuText.Tag);
                                    break;
                                case 1:
                                    // Copy, Cut and Paste act as the matching keys on the current
                                    // cursor and keyboard selection, not on the item the menu was
                                    // opened on, and do nothing without an active cursor. The
                                    // scroll results are not used.
                                    DoEditModeKeys(SelCtlC, out _scrolled, out _vset);
                                    break;
                                case 2:
                                    DoEditModeKeys(SelCtlX, out _scrolled, out _vset);
                                    break;
                                case 3:
                                    DoEditModeKeys(SelCtlV, out _scrolled, out _vset);
                                    break;
                            }
                            break;
                        case 1:
                            switch (_itm[1])
                            {
                                case 0:
                                    RemoveObject((int)MenuPicture.Tag);
                                    break;
                                case 1:
                                    // Puts the picture of the item the menu was opened on onto the
                                    // clipboard as an image.
                                    Clipboard.SetImage(((EditPanelGraphBlock)_PanelContent[(int)MenuPicture.Tag]).Picture);
                                    break;
                                case 2:
                                    DoEditModeKeys(SelCtlV, out _scrolled, out _vset);
                                    break;
                            }
                            break;
                    }
                    // Repaints after any recognised action, including after Delete, which already
                    // repaints.
                    this.Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // With no items, only the background drawn by the base class remains.
            if (_PanelContent.Count <= 0) return;
            Graphics g = e.Graphics;
            g.TextRenderingHint = TextRenderingHint.AntiAlias;

            // Drawing stops at PageSize, which is the height minus 10 pixels and minus the
            // horizontal bar when it is shown.
            Rectangle _displayArea = new Rectangle(0, 0, this.Width, this.PageSize);
            if(_vscroll)
            {
                _displayArea.Width -= VScrollBar.Width;
            }

            // Both offsets are 0 while their bar is hidden, whatever value the bar still holds.
            int _vpos = (int)VscrollPos;
            int _hpos = (int)HscrollPos;
            int _vAdjust;
            // The first item drawn and how many pixels of it lie above the view; LocateLineItem
            // uses the same call so hits match what is drawn.
            int _firstItem = FirstVisibleItem(_vpos, out _vAdjust);

            TextFormatFlags _f = TextFormatFlags.ExpandTabs | TextFormatFlags.NoPadding;
            Boolean _cursorDrawn = false;
            // X starts at minus the horizontal scroll, so the content slides left as the bar moves
            // right.
            PointF _cp = new PointF(_hpos * -1, 0);
            Brush _fb = new SolidBrush(this.ForeColor);
            Boolean _breakOut = false;

            for (int i = _firstItem; i < _PanelContent.Count; i++)
            {
                if (_PanelContent[i].GetType() == typeof(EditPanelGraphBlock))
                {
                    EditPanelGraphBlock _itemx = (EditPanelGraphBlock)_PanelContent[i];
                    // Only a picture that is the first item is pulled up by the offset, so its top
                    // can be cut off by the panel's edge.
                    if (i == _firstItem)
                    {
                        _cp.Y = _vAdjust * -1;
                    }

                    Point _spt = new Point( (int)_cp.X, (int)_cp.Y);
                    if (_itemx.Description != null)
                    {
                        switch (_itemx.DescAlignment)
                        {
                            case EditPanelDescriptionAlignment.BeforeItem:
                                foreach (string _des in _itemx.Description)
                                {
                                    TextRenderer.DrawText(g, _des, this.Font, _spt, this.ForeColor, _f);
                                    _spt.Y += _typicalLineHeight;
                                }
                                break;
                            case EditPanelDescriptionAlignment.AfterItem:
                                Point _dpt = new Point(_spt.X, _spt.Y + _itemx.PictureHeight);
                                foreach (string _des in _itemx.Description)
                                {
                                    TextRenderer.DrawText(g, _des, this.Font, _dpt, this.ForeColor, _f);
                                    _dpt.Y += _typicalLineHeight;
                                }
                                break;
                            case EditPanelDescriptionAlignment.LeftOfItem:
                                Point _ept = new Point(_spt.X, _spt.Y);
                                foreach (string _des in _itemx.Description)
                                {
                                    TextRenderer.DrawText(g, _des, this.Font, _ept, this.ForeColor, _f);
                                    _ept.Y += _typicalLineHeight;
                                }
                                _spt.X = _spt.X + _itemx.DescriptionAreaSize.Width;
                                break;
                            case EditPanelDescriptionAlignment.RightOfItem:
                                Point _fpt = new Point(_spt.X + _itemx.PictureWidth, _spt.Y);
                                foreach (string _des in _itemx.Description)
                                {
                                    TextRenderer.DrawText(g, _des, this.Font, _fpt, this.ForeColor, _f);
                                    _fpt.Y += _typicalLineHeight;
                                }
                                break;
                        }
                    }
                    g.DrawImageUnscaled(_itemx.Picture, _spt);
                    // The next item starts right below the picture, one block height further down.
                    _cp.Y += _itemx.Height;
                    // A picture that reaches the bottom of the view ends the walk after it has
                    // been drawn.
                    if (_cp.Y >= _displayArea.Height)
                    {
                        _breakOut = true;
                    }
                }
                else
                {
                    Boolean _sa = false;
                    int _hStart = 0;
                    int _hEnd = 0;
                    // Highlighting applies only to the block that holds the keyboard selection.
                    if (_selectArea.IsSelected)
                    {
                        if (_selectArea.ObjectIndex == i) {
                            _sa = true;
                        }
                    }
                    EditPanelTextBlock _txtBlock = (EditPanelTextBlock)_PanelContent[i];
                    int _firstDispLine = 0;
                    if (i == _firstItem)
                    {
                        if (_vAdjust > 0)
                        {
                            _firstDispLine = _vAdjust / _typicalLineHeight;
                        }
                    }

                    for (int _l = _firstDispLine; _l < _txtBlock.LineCount; _l++)
                    {
                        if (_sa)
                        {
                            // Selected lines get a background fill over their start and end pixel
                            // offsets, moved by the horizontal scroll, before the text is drawn
                            // over it.
                            if (_selectArea.TxtBlockHighLightLineQuick(_l, out _hStart, out _hEnd))
                            {
                                // An end of Int32.MaxValue is replaced by the measured pixel width
                                // of the whole line, so the fill runs to the end of its text.
                                if (_hEnd == Int32.MaxValue)
                                {
                                    Size _tsz = new Size(_ttlInternalWidth, _typicalLineHeight);
                                    Size _esz = TextRenderer.MeasureText(g, _txtBlock.TextDataLines[_l], this.Font, _tsz, _f);
                                    _hEnd = _esz.Width;
                                }
                                g.FillRectangle(selectBrush, (int)_cp.X + _hStart, (int)_cp.Y, _hEnd - _hStart, _typicalLineHeight);
                            }
                        }
                        // TextRenderer with the same flags as GetLineGeometry, so the measured
                        // character edges match the drawn glyphs.
                        TextRenderer.DrawText(g, _txtBlock.TextDataLines[_l], this.Font, new Point((int)_cp.X, (int)_cp.Y), this.ForeColor, _f);
                        if (_EditMode)
                        {
                            if (i == _editObject.CurrentBlockIndex)
                            {
                                if (_l == _editObject.EditLineNumber)
                                {
                                    // Records the cursor line's Y on screen; OnMouseDown's band
                                    // test and the cursor bar drawn below both read it.
                                    _editObject.EditLineScreenPosition.Y = (int)_cp.Y;
                                    _cursorDrawn = true;
                                }

                            }
                        }
                        _cp.Y += _typicalLineHeight;
                        // The first line that reaches the view's bottom ends both the line loop
                        // and the item loop.
                        if (_cp.Y >= _displayArea.Height)
                        {
                            _breakOut = true;
                            break;
                        }

                    }
                }
                if (_breakOut) break;
            }
            if (_EditMode && _cursorDrawn)
            {
                // The cursor is a bar 1 pixel wide and one line tall, in ForeColor, at the screen
                // position kept in _editObject.
                Rectangle _rc = new Rectangle(_editObject.EditLineScreenPosition, new Size(1, _typicalLineHeight));
                g.FillRectangle(_fb, _rc);
            }
            // A cursor line that was not drawn lies outside the view; its screen Y is moved above
            // the top so that a click in the view is not taken as a click in that line.
            else if (_EditMode) _editObject.EditLineScreenPosition.Y = -2 * _typicalLineHeight;
            _fb.Dispose();
        }

        /// <summary>
        /// Intercepts events of the container changing which may upset the viewable area
        /// and scroll calculations.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            // The base handler runs first and a pending press point is dropped, because the layout
            // under it may change.
            base.OnResize(e);
            // Clearing comes before the empty check, so even an empty panel forgets the press.
            _currentSelection.MousePointSet = false;
            if (_PanelContent.Count == 0) return;
            DoScrollCalculations();
            this.Invalidate();
        }

        /// <summary>
        /// Makes the text block at index the edit target, with the cursor on its first line and
        /// first character. Items that are not text blocks are ignored.
        /// </summary>
        private void SelectTextItem(int index)
        {
            if (index >= 0 && index <= _PanelContent.Count)
            {
                if (_PanelContent[index].GetType() == typeof(EditPanelTextBlock))
                {
                    EditPanelTextBlock _t = (EditPanelTextBlock)_PanelContent[index];
                    _EditMode = true;
                    _editObject.EditBlock = _t;
                    _editObject.CurrentBlockIndex = index;
                    _editObject.EditLineCharPos = 0;
                    _editObject.EditLineNumber = 0;
                    _editObject.EditLineScreenPosition = new Point();
                    // Measures line 0 and leaves the cursor at its start.
                    GetLineGeometry(_editObject.CurrentLine, false);
                    this.Invalidate();
                }
            }
        }

        #region Context menu support
        /// <summary>
        /// Create the context menus for the edit panel item when you right mouse click on the text line
        /// and also another one for an image.
        /// </summary>
        private void CreateContextMenus()
        {
            MenuText = new ContextMenuStrip();
            // Tag pairs {menu, action} are what MenuItem_Click switches on, so an item's Tag must
            // match the case that handles it.
            ToolStripMenuItem _mnitDel = new ToolStripMenuItem("Delete") { Tag = new int[] { 0, 0 } };
            _mnitDel.Click += new EventHandler(MenuItem_Click);
            ToolStripMenuItem _mnitCpy = new ToolStripMenuItem("Copy") { Tag = new int[] { 0, 1 } };
            ToolStripMenuItem _mnitCut = new ToolStripMenuItem("Cut") { Tag = new int[] { 0, 2 } };
            ToolStripMenuItem _mnitPst = new ToolStripMenuItem("Paste") { Tag = new int[] { 0, 3 } };
            _mnitCpy.Click += new EventHandler(MenuItem_Click);
            _mnitCut.Click += new EventHandler(MenuItem_Click);
            _mnitPst.Click += new EventHandler(MenuItem_Click);
            MenuText.Items.Add(_mnitDel);
            MenuText.Items.Add(_mnitCpy);
            MenuText.Items.Add(_mnitCut);
            MenuText.Items.Add(_mnitPst);

            MenuPicture = new ContextMenuStrip();
            // Picture menu actions: 0 removes the item, 1 copies its picture and 2 pastes text at
            // the cursor.
            ToolStripMenuItem _pnitDel = new ToolStripMenuItem("Delete") { Tag = new int[] { 1, 0} };
            ToolStripMenuItem _pnitCpy = new ToolStripMenuItem("Copy") { Tag = new int[] { 1, 1} };
            ToolStripMenuItem _pnitPst = new ToolStripMenuItem("Paste") { Tag = new int[] { 1, 2} };
            _pnitDel.Click += new EventHandler(MenuItem_Click);
            _pnitCpy.Click += new EventHandler(MenuItem_Click);
            _pnitPst.Click += new EventHandler(MenuItem_Click);
            MenuPicture.Items.Add(_pnitDel);
            MenuPicture.Items.Add(_pnitCpy);
            MenuPicture.Items.Add(_pnitPst);

        }
        #endregion

        #region Support methods

        private void GetStringDisplaySize(string data, out float TextWidth, out float TextHeight)
        {
            TextWidth = 0;
            TextHeight = 0;
            // Null or empty text measures as 0 by 0 without creating a Graphics.
            if (string.IsNullOrEmpty(data)) return;
            // The largest proposed size keeps the text on one line.
            Size _sz = new Size(int.MaxValue, int.MaxValue);
            TextFormatFlags _f = TextFormatFlags.ExpandTabs | TextFormatFlags.NoPadding;
            // A new Graphics is created and disposed on each call; the AntiAlias hint and flags
            // match OnPaint.
            Graphics g = this.CreateGraphics();
            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            Size _s = TextRenderer.MeasureText(g, data, this.Font, _sz, _f);
            g.Dispose();
            TextWidth = _s.Width;
            TextHeight = _s.Height;
        }

        private void GetLineGeometry(string line, Boolean determineCurCharAndCursorPos)
        {
            // The click's X in content coordinates: the press point's X plus the horizontal
            // scroll.
            float _sp = HscrollPos + _currentSelection.MousePoint.X;
            _editObject.EditLineGeometry = new List<float>();
            // Stays -1 unless some character's right edge reaches the click position.
            int _f = -1;
            if (line.Length > 0)
            {
                Size _sz = new Size(int.MaxValue, int.MaxValue);
                TextFormatFlags _f1 = TextFormatFlags.ExpandTabs | TextFormatFlags.NoPadding;
                Graphics g = this.CreateGraphics();
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
                Size _s = TextRenderer.MeasureText(g, line, this.Font, _sz, _f1);
                float _x = 0f;
                // Each character is measured alone and the widths summed, so entry i is the left
                // edge of character i. "abc" at 7 pixels each gives [0, 7, 14] here and the total
                // 21 after the loop.
                for (int i = 0; i < line.Length; i++)
                {
                    Size _fz = TextRenderer.MeasureText(g, line.Substring(i, 1), this.Font, _sz, _f1);
                    _editObject.EditLineGeometry.Add(_x);
                    _x += _fz.Width;
                    // The first character whose right edge reaches the click gets the cursor
                    // before it: with those widths, a click at 10 passes 7 after 'a' and reaches
                    // 14 after 'b', so the cursor goes to index 1.
                    if (_f == -1 && _x >= _sp)
                    {
                        _f = i;
                    }
                }
                g.Dispose();
                // One extra entry holds the total width, so the geometry has length plus one
                // entries and the cursor can sit after the last character.
                _editObject.EditLineGeometry.Add(_x);
            }
            else _editObject.EditLineGeometry.Add(0);
            // With false, only the geometry is rebuilt; callers then set the character index
            // themselves and call SetCurCursorPos.
            if (determineCurCharAndCursorPos)
            {
                // A click to the right of all the text puts the cursor after the last character.
                if (_f == -1)
                {
                    _editObject.EditLineCharPos = line.Length;
                    _editObject.EditLineScreenPosition.X = (int)(_editObject.EditLineGeometry[line.Length] - HscrollPos);
                }
                else
                {
                    _editObject.EditLineCharPos = _f;
                    _editObject.EditLineScreenPosition.X = (int)
                        (_editObject.EditLineGeometry[_editObject.EditLineCharPos] - HscrollPos);
                }
            }
        }

        void SetCurCursorPos()
        {
            // Clamps the index to between 0 and the line's length, since geometry holds length
            // plus one entries. After a move down from index 12 onto a 5-character line, the index
            // becomes 5.
            if (_editObject.EditLineCharPos < 0) _editObject.EditLineCharPos = 0;
            else if (_editObject.EditLineCharPos >= _editObject.EditLineGeometry.Count)
                _editObject.EditLineCharPos = _editObject.EditLineGeometry.Count - 1;
            // The screen X is the character's left edge minus the horizontal scroll.
            _editObject.EditLineScreenPosition.X = (int)
               (_editObject.EditLineGeometry[_editObject.EditLineCharPos] - HscrollPos);
        }

        /// <summary>
        /// The item that is drawn first at the scroll value vpos, as paint and clicks see it.
        /// </summary>
        private int FirstVisibleItem(int vpos, out int vAdjust)
        {
            int _firstItem = 0;
            vAdjust = vpos;
            // Finds the first item that is visible at the current scroll value. vAdjust is then
            // how far into that item the view starts. For example, starts [0,300,450] with vpos
            // 320 give item 1 and an offset of 20.
            if (vpos > 0 && _PanelObjectStartYpositions.Count > 1)
            {
                bool _found = false;
                for (int _i = 0; _i < _PanelObjectStartYpositions.Count - 1; _i++)
                {
                    int _ey = _PanelObjectStartYpositions[_i];
                    int _cy = _PanelObjectStartYpositions[_i + 1];
                    if (vpos >= _ey && vpos < _cy)
                    {
                        vAdjust = vpos - _ey;
                        _firstItem = _i;
                        _found = true;
                        break;
                    }
                }
                if (!_found)
                {
                    // A scroll value at or past the last start picks the last item: starts [0,
                    // 300, 450] and vpos 500 give item 2 with an offset of 50.
                    _firstItem = _PanelObjectStartYpositions.Count - 1;
                    vAdjust = vpos - _PanelObjectStartYpositions[_firstItem];
                }
            }
            return _firstItem;
        }

        private Boolean LocateLineItem(Point location, out object item, out int itemObjIndex, out int LineIndex, out Point LinePosition)
        {
            item = null;
            itemObjIndex = 0;
            LineIndex = 0;
            LinePosition = new Point();
            // An empty panel reports no hit and leaves all the outputs at their defaults.
            if (_PanelContent.Count == 0) return false;
            // Reads the bar values only while they are shown, the same rule as VscrollPos and
            // HscrollPos.
            int _vpos = 0;
            if (_vscroll)
            {
                _vpos = VScrollBar.Value;
            }
            int _hpos = 0;
            if (_hscroll)
            {
                _hpos = HScrollBar.Value;
            }
            int _vAdjust;
            // Same first item and offset as OnPaint, so the line found here is the one drawn under
            // the pointer.
            int _firstItem = FirstVisibleItem(_vpos, out _vAdjust);
            Boolean _found = false;
            PointF _cp = new PointF(_hpos * -1, 0);
            Boolean _breakOut = false;
            for (int i = _firstItem; i < _PanelContent.Count; i++)
            {
                if (_PanelContent[i].GetType() == typeof(EditPanelGraphBlock))
                {
                    EditPanelGraphBlock _itemx = (EditPanelGraphBlock)_PanelContent[i];
                    if (i == _firstItem)
                    {
                        _cp.Y = _vAdjust * -1;
                    }
                    // For a picture, LinePosition is the block's top-left corner and LineIndex
                    // stays 0.
                    LinePosition = new Point((int)_cp.X, (int)_cp.Y);
                    _cp.Y += _itemx.Height;
                    if (_cp.Y >= this.Height)
                    {
                        _breakOut = true;
                    }
                    // A hit is the first item or line whose bottom lies below the click's Y.
                    if (_cp.Y > location.Y)
                    {
                        itemObjIndex = i;
                        item = _itemx;
                        _found = true;
                        _breakOut = true;
                        break;
                    }
                }
                else
                {
                    EditPanelTextBlock _txtBlock = (EditPanelTextBlock)_PanelContent[i];
                    int _firstDispLine = 0;
                    // The same line skipping as OnPaint: the first block starts at line offset
                    // divided by line height, drawn from Y 0.
                    if (i == _firstItem)
                    {
                        if (_vAdjust > 0)
                        {
                            _firstDispLine = _vAdjust / _typicalLineHeight;
                        }
                    }
                    for (int _l = _firstDispLine; _l < _txtBlock.LineCount; _l++)
                    {
                        LinePosition = new Point((int)_cp.X, (int)_cp.Y);
                        _cp.Y += _typicalLineHeight;
                        if (_cp.Y > location.Y)
                        {
                            itemObjIndex = i;
                            LineIndex = _l;
                            _breakOut = true;
                            _found = true;
                            item = _txtBlock;
                            break;
                        }
                        // The walk stops at the control's full height, so a click below the last
                        // drawn line reports no hit.
                        if (_cp.Y >= this.Height)
                        {
                            _breakOut = true;
                            break;
                        }

                    }
                }
                if (_breakOut) break;
            }
            return _found;
        }

        /// <summary>
        /// Removes one item; the items below move up by its height. Edit mode and the selection
        /// are left when they point into the removed item or the items after it.
        /// </summary>
        private void RemoveObject(int index)
        {
            object _o = _PanelContent[index];
            if (_o.GetType() == typeof(EditPanelTextBlock))
            {
                // Later starts move up by this item's height before the entries are removed, so
                // the loop in UpdatePanelStarts still covers exactly the items after it.
                UpdatePanelStarts(-((EditPanelTextBlock)_o).LineCount * _typicalLineHeight, index);
            }
            else UpdatePanelStarts(-((EditPanelGraphBlock)_o).Height, index);
            // Both lists drop the same index, which keeps them aligned.
            _PanelContent.RemoveAt(index);
            _PanelObjectStartYpositions.RemoveAt(index);
            // A cursor in this item or any later one is dropped, because the later items' indexes
            // shift down by one.
            if (_editObject.CurrentBlockIndex >= index) _EditMode = false;
            // Likewise for a selection in this item or any later one.
            if (_selectArea.ObjectIndex >= index) _selectArea.IsSelected = false;
            // Totals are rebuilt from the remaining items; this also shrinks the width when the
            // widest item was removed.
            ReCalculateInnerPanelSize();
            DoScrollCalculations();
            this.Invalidate();
        }

        /// <summary>
        /// Call this method when adding an item and just recalculate the stats for the inner edit panel
        /// </summary>
        private void UpdateInnerPanelSize(int ItemWidth, int ItemHeight)
        {
            // The width is the widest item's and the height the sum of the items', matching a
            // vertical stack.
            if (ItemWidth > _ttlInternalWidth) _ttlInternalWidth = ItemWidth;
            _ttlInternalHeight += ItemHeight;
        }

        /// <summary>
        /// Call this method to recalculate INNER PANEL SIZE.. width and height of inner panel
        /// </summary>
        private void ReCalculateInnerPanelSize()
        {
            // Starts from zero and re-measures the font, so a font change is reflected in every
            // size.
            _ttlInternalHeight = 0;
            _ttlInternalWidth = 0;
            if (_PanelContent != null && _PanelContent.Count > 0)
            {
                // The line height and character width are refreshed before they are multiplied
                // below.
                GetTypicalFontSizing();
                foreach (object o in _PanelContent)
                {
                    if (o.GetType() == typeof(EditPanelTextBlock))
                    {
                        EditPanelTextBlock _x = (EditPanelTextBlock)o;
                        _ttlInternalHeight += _x.LineCount * _typicalLineHeight;
                        // A text block's width is estimated as its longest line's length times the
                        // typical character width.
                        int _wd = _x.MaxLineSize * _typicalCharWidth;
                        if (_wd > _ttlInternalWidth) _ttlInternalWidth = _wd;
                    }
                    else
                    {
                        EditPanelGraphBlock _x = (EditPanelGraphBlock)o;
                        _ttlInternalHeight += _x.Height;
                        if (_x.Width > _ttlInternalWidth)
                        {
                            _ttlInternalWidth = _x.Width;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the height in pixels that is available for printing lines in this control
        /// </summary>
        private int PageSize
        {
            get
            {
                // Keeps a 10-pixel margin at the bottom and excludes the horizontal bar while it
                // is shown.
                int _ps = this.Height - 10;
                if (_hscroll) _ps -= HScrollBar.Height;
                return _ps;
            }
        }

        private void DoScrollCalculations()
        {
            int _c;
            // Vertical goes first, because the horizontal calculation subtracts the vertical bar's
            // width when it is shown.
            if (_ttlInternalHeight > this.Height)
            {
                _c = this.Height - 30;
                if (_hscroll) _c -= HScrollBar.Height;
                // The range covers the content minus a view of the height less 30 pixels: a total
                // of 1000 with a height of 400 and no horizontal bar gives a Maximum of 1000 - 370
                // = 630.
                VScrollBar.Maximum = _ttlInternalHeight - _c;
                // The value resets to 0 only when the bar becomes visible; a bar that stays
                // visible keeps its position.
                if (!VScrollBar.Visible)
                {
                    VScrollBar.Value = 0;
                    VScrollBar.Visible = true;
                    _vscroll = true;
                }
            }
            else
            {
                // A hidden bar keeps its value, but VscrollPos then returns 0, so the content is
                // drawn from the top.
                if (VScrollBar.Visible)
                {
                    VScrollBar.Visible = false;
                    _vscroll = false;
                }
            }
            // Same rule for width, using the vertical bar state just set above.
            if (_ttlInternalWidth > this.Width)
            {
                _c = this.Width - 30;
                if (_vscroll) _c -= VScrollBar.Width;
                // A total width of 900 on a 500-pixel-wide control with the vertical bar shown at
                // 15 pixels gives a Maximum of 900 - 455 = 445.
                HScrollBar.Maximum = _ttlInternalWidth - _c;
                if (!HScrollBar.Visible)
                {
                    HScrollBar.Value = 0;
                    HScrollBar.Visible = true;
                    _hscroll = true;
                }
            }
            else
            {
                if (HScrollBar.Visible)
                {
                    HScrollBar.Visible = false;
                    _hscroll = false;
                }
            }
        }


        void GetTypicalFontSizing()
        {
            // The sample string is measured as one piece and its width divided by its three
            // characters.
            string _str = "Wyi";
            float _h = 0f;
            float _w = 0f;
            GetStringDisplaySize(_str, out _w, out _h);
            // The line height is the measured height plus 1, truncated: a height of 15 gives 16.
            _typicalLineHeight = (int)(_h + 1);
            // A measured width of 26 gives 26 / 3 + 1 = 9.67, truncated to 9 pixels per character.
            _typicalCharWidth = (int)((_w / 3f) + 1);
            Graphics g = this.CreateGraphics();
            // The DPI is read here because AddObject hands it to every new picture block.
            ScreenDpiX = g.DpiX;
            ScreenDpiY = g.DpiY;
            g.Dispose();
        }

        private float HscrollPos
        {
            get
            {
                // Gives 0 while the bar is hidden, even when the hidden bar still holds an old
                // value.
                float _v = 0;
                if (_hscroll)
                {
                    _v = HScrollBar.Value;
                }
                return _v;
            }
        }

        private float VscrollPos
        {
            get
            {
                float _v = 0;
                if (_vscroll)
                {
                    _v = VScrollBar.Value;
                }
                return _v;
            }
        }

        /// <summary>
        /// Gets the text that is selected, or returns NULL if there is no selection
        /// </summary>
        private string GetSelectedText()
        {
            // Only a text selection produces text; a picture selection or an empty result gives
            // null.
            if (_selectArea.IsSelected && !_selectArea.ObjectIsGraph)
            {
                StringBuilder _x = new StringBuilder();
                EditPanelTextBlock _b = (EditPanelTextBlock)_PanelContent[_selectArea.ObjectIndex];
                // Walks from the start line to the end line, both included.
                for (int i = _selectArea.TxtBlockStartLineNumber; i <= _selectArea.TxtBlockEndLineNumber; i++)
                {
                    // A selection within one line is the characters between the two indexes: start
                    // 1 and end 4 on "hello" give "ell".
                    if (i == _selectArea.TxtBlockStartLineNumber && i == _selectArea.TxtBlockEndLineNumber)
                    {
                        _x.Append(_b.TextDataLines[i].Substring(_selectArea.TxtBlockStartCharPos, (_selectArea.TxtBlockEndCharPos - _selectArea.TxtBlockStartCharPos)));
                    }
                    else
                    {
                        if (i == _selectArea.TxtBlockStartLineNumber)
                        {
                            // The first of several lines contributes from the start index to its
                            // end, followed by a newline: lines ["hello", "world"] with start (0,
                            // 2) and end (1, 3) give "llo", newline, "wor".
                            _x.AppendLine(_b.TextDataLines[i].Substring(_selectArea.TxtBlockStartCharPos));
                        }
                        else
                        {
                            if (i == _selectArea.TxtBlockEndLineNumber)
                            {
                                // The last line contributes up to the end index without a line
                                // ending; lines in between are copied whole with AppendLine.
                                _x.Append(_b.TextDataLines[i].Substring(0, _selectArea.TxtBlockEndCharPos));
                            }
                            else
                            {
                                _x.AppendLine(_b.TextDataLines[i]);
                            }
                        }
                    }
                }
                if (_x.Length > 0)
                {
                    return _x.ToString();
                }
            }
            return null;
        }

        private void PasteText(string newText)
        {
            // Null or empty clipboard text changes nothing.
            if (!string.IsNullOrEmpty(newText))
            {
                // Pasting needs an active cursor and an editable panel; otherwise nothing happens.
                if (_EditMode && !_ReadOnly)
                {
                    // A selection is not replaced by the paste; it is only cleared, and the text
                    // is inserted at the cursor.
                    _selectArea.IsSelected = false;
                    newText = newText.Replace("\r", "");
                    // Carriage returns are removed first, so Windows line endings split into one
                    // line each.
                    string[] _stringAr = newText.Split('\n');
                    int _startingLines = _editObject.EditBlock.LineCount;

                    if (_stringAr != null && _stringAr.Length > 0)
                    {
                        int _line = _editObject.EditLineNumber;
                        string _txt = _editObject.CurrentLine;
                        // The current line is split at the cursor into the part before it and the
                        // part after it.
                        string _firstPart = _txt.Substring(0, _editObject.EditLineCharPos);
                        string _remainingText = _txt.Substring(_editObject.EditLineCharPos);
                        // A single-line paste keeps the text after the cursor on the same line. For
                        // multi-line pastes that text is appended to the last pasted line instead.
                        if (_stringAr.Length == 1)
                        {
                            _editObject.EditBlock.TextDataLines[_line] = _firstPart + _stringAr[0] + _remainingText;
                        }
                        else
                        {
                            _editObject.EditBlock.TextDataLines[_line] = _firstPart + _stringAr[0];
                        }
                        // Moves to the slot after the edited line, where further pasted lines are
                        // inserted.
                        _line++;

                        // Pasting "1\n2" into "abXY" with the cursor at 2 gives "ab1" and a new
                        // line "2XY". The cursor keeps its line and character index, so it stays
                        // before the '1'.
                        for (int i = 1; i < _stringAr.Length; i++)
                        {
                            if (i == _stringAr.Length - 1 && !string.IsNullOrEmpty(_remainingText))
                            {
                                _stringAr[i] += _remainingText;
                            }
                            _editObject.EditBlock.TextDataLines.Insert(_line, _stringAr[i]);
                            _line++;
                        }
                        int _endinglines = _editObject.EditBlock.LineCount;
                        // The change in line count times the line height moves the later items; a
                        // single-line paste gives 0, which UpdatePanelStarts ignores.
                        int _diffpixels = (_endinglines - _startingLines) * _typicalLineHeight;
                        UpdatePanelStarts(_diffpixels, _editObject.CurrentBlockIndex);
                        // The geometry is rebuilt for the changed line, and SetCurCursorPos clamps
                        // the unchanged index into it.
                        GetLineGeometry(_editObject.CurrentLine, false);
                        SetCurCursorPos();

                    }
                }
            }
        }

        /// <summary>
        /// Removes the selected text: the start line keeps its text before the start and takes the
        /// end line's text after the end, and the lines in between go. The cursor goes where the
        /// selection started.
        /// </summary>
        private void RemoveSelectedText()
        {
            EditPanelTextBlock _b = (EditPanelTextBlock)_PanelContent[_selectArea.ObjectIndex];
            int _startLine = _selectArea.TxtBlockStartLineNumber;
            int _removedLines = _selectArea.TxtBlockEndLineNumber - _startLine;
            // The start line keeps its text before the start index and takes the end line's text
            // after the end index.
            _b.TextDataLines[_startLine] = _b.TextDataLines[_startLine].Substring(0, _selectArea.TxtBlockStartCharPos)
                + _b.TextDataLines[_selectArea.TxtBlockEndLineNumber].Substring(_selectArea.TxtBlockEndCharPos);
            _b.TextDataLines.RemoveRange(_startLine + 1, _removedLines);
            UpdatePanelStarts(-_removedLines * _typicalLineHeight, _selectArea.ObjectIndex);
            _editObject.EditBlock = _b;
            _editObject.CurrentBlockIndex = _selectArea.ObjectIndex;
            // The cursor's screen Y moves up by the number of lines the cursor line lay below the
            // start line.
            _editObject.EditLineScreenPosition.Y -= (_editObject.EditLineNumber - _startLine) * _typicalLineHeight;
            _editObject.EditLineNumber = _startLine;
            // Clearing the selection is left to DoEditModeKeys, which clears it for every key
            // other than a shift+arrow.
            _editObject.EditLineCharPos = _selectArea.TxtBlockStartCharPos;
            GetLineGeometry(_editObject.CurrentLine, false);
            SetCurCursorPos();
        }

        void UpdatePanelStarts(int AddedPixelsYToPanel, int PanelIndex)
        {
            // Items after PanelIndex move by the given pixels and the total height grows to match;
            // the scroll bars then show or hide for the new height. The item at PanelIndex keeps
            // its own start.
            if (AddedPixelsYToPanel == 0) return;
            for (int i = PanelIndex + 1; i < _PanelObjectStartYpositions.Count; i++)
            {
                _PanelObjectStartYpositions[i] += AddedPixelsYToPanel;
            }
            _ttlInternalHeight += AddedPixelsYToPanel;
            DoScrollCalculations();
        }

        #endregion

        #region Keyboard Interface support

        /// <summary>
        /// This method intercepts system keys, allows for controling of the controls behavior
        /// when in edit mode (letting it do something special with keys), by not letting the
        /// system do stupid things.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool _ret = false;
            int _vset = 0;              // Used when Vscroll is moved
            bool _exitOut = false;
            // Shift or Ctrl on its own, Caps Lock and Escape are reported as handled and go
            // nowhere else.
            switch (keyData)
            {
                case FiltShft:
                case Keys.Capital:
                case Keys.Escape:
                case FiltCtl:
                    _exitOut = true;
                    break;
            }
            // Returning true here keeps the base class from processing these keys.
            if (_exitOut) return true;

            bool _scrolledScreen;       // True when Vscrolling has been caused or the cursor had to scroll because of the keystroke
            // The edit handlers run first; a key they report as handled never reaches the base
            // processing.
            _ret = DoEditModeKeys(keyData, out _scrolledScreen, out _vset);
            // Keys the edit handling leaves, such as letters in editable mode, go to the base
            // processing; typed characters then arrive through OnKeyPress.
            if (!_ret)
            {
                _ret = base.ProcessCmdKey(ref msg, keyData);
            }
            else
            {
                // A scroll is done by setting the bar's value, whose ValueChanged handler
                // repaints; other handled keys repaint directly.
                if (_scrolledScreen)
                {
                    // Page Up can compute a negative value and line moves can pass the bar's
                    // range, so the value is clamped to between 0 and Maximum.
                    if (_vset < 0) _vset = 0;
                    if (_vset > VScrollBar.Maximum) _vset = VScrollBar.Maximum;
                    VScrollBar.Value = _vset;
                }
                else this.Invalidate();
            }

            return _ret;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Inserts the typed character at the cursor. Control characters other than the tab
            // that DoTab types are left out.
            if (_EditMode && !_ReadOnly && (e.KeyChar == '\t' || !char.IsControl(e.KeyChar)))
            {
                string _curChar = e.KeyChar.ToString();
                string _line = _editObject.CurrentLine;
                // A non-empty line gets the character inserted at the cursor: typing 'x' into
                // "abc" with the cursor at 1 gives "axbc".
                if (!string.IsNullOrEmpty(_line))
                {
                    StringBuilder _nline = new StringBuilder();
                    // A cursor index at or past the end appends the character.
                    if (_editObject.EditLineCharPos >= _line.Length)
                    {
                        _nline.Append(_line);
                        _nline.Append(_curChar);
                    }
                    else
                    {
                        _nline.Append(_line.Substring(0, _editObject.EditLineCharPos));
                        _nline.Append(_curChar);
                        _nline.Append(_line.Substring(_editObject.EditLineCharPos));
                    }
                    _editObject.CurrentLine = _nline.ToString();
                }
                else
                {
                    _editObject.EditLineCharPos = 0;
                    _editObject.CurrentLine = _curChar;
                }
                // The cursor moves past the inserted character, then the geometry is rebuilt and
                // the screen X set: in the example above the index goes from 1 to 2.
                _editObject.EditLineCharPos++;
                GetLineGeometry(_editObject.CurrentLine, false);
                SetCurCursorPos();
                this.Invalidate();                
            }
            else base.OnKeyPress(e);
        }

        /// <summary>
        /// Handles the special keys for editing text
        /// Returns FALSE if we are not in EDIT MODE and the key is left to the system.
        /// Returns TRUE if we are in EDIT MODE (which processes some special key strokes).
        /// 
        /// ScrollChange returns TRUE when the VSCROLL had to be changed
        /// VscrollSetting returns the number of the new VScroll value since the scroll had to be adjusted
        /// </summary>
        private bool DoEditModeKeys(Keys KeyData, out bool scrollChange, out int VscrollSetting)
        {
            scrollChange = false;
            VscrollSetting = 0;
            Boolean _ret = false;
            Boolean _isSelect = false;          // Means user is entering shift key
            // The first switch applies in read-only mode too, so shift+arrows select and Ctrl+C
            // copies there.
            if (_EditMode)
            {
                switch (KeyData)
                {
                    // Each shift+arrow is turned into the plain arrow and flagged, so the arrow
                    // handlers below extend the selection.
                    case SelUP:
                        _isSelect = true;
                        KeyData = Keys.Up;
                        break;
                    case SelDown:
                        _isSelect = true;
                        KeyData = Keys.Down;
                        break;
                    case SelLeft:
                        _isSelect = true;
                        KeyData = Keys.Left;
                        break;
                    case SelRight:
                        _isSelect = true;
                        KeyData = Keys.Right;
                        break;
                    case SelCtlC:
                        // Copies only when GetSelectedText returns text; the selection stays.
                        string _copystring = GetSelectedText();
                        if (_copystring != null) Clipboard.SetText(_copystring);
                        return true;
                    case SelCtlV:
                        // Paste is attempted in any edit mode; PasteText itself refuses in
                        // read-only mode.
                        if (Clipboard.ContainsText())
                        {
                            PasteText(Clipboard.GetText());
                        }
                        return true;
                    // Cut copies the selection in read-only mode as well and removes it only in
                    // editable mode.
                    case SelCtlX:
                        string _x = GetSelectedText();
                        if (_x != null)
                        {
                            Clipboard.SetText(_x);
                            // Cut removes the selection only where the text may change.
                            if (!_ReadOnly) RemoveSelectedText();
                        }
                        // The selection is cleared whether or not anything was cut.
                        _selectArea.IsSelected = false;
                        return true;
                }
            }
            // Editable mode handles the editing keys and the navigation keys; the remaining keys
            // return false and go to the base processing.
            if (_EditMode && !_ReadOnly)
            {
                switch (KeyData)
                {
                    case Keys.Tab:
                        _ret = DoTab();
                        break;
                    case Keys.Enter:
                        _ret = DoEnter(out scrollChange, out VscrollSetting);
                        break;
                    case Keys.Back:
                        _ret = DoBackSpace();
                        break;
                    case Keys.Delete:
                        _ret = DoDelete();
                        break;

                    case Keys.End:
                        _ret = DoEnd();
                        break;
                    case Keys.Home:
                        _ret = DoHome();
                        break;
                    case Keys.Left:
                        _ret = DoLeft(_isSelect, out scrollChange, out VscrollSetting);
                        break;
                    case Keys.Right:
                        _ret = DoRight(_isSelect, out scrollChange, out VscrollSetting);
                        break;
                    case Keys.Up:
                        _ret = DoUp(_isSelect, out scrollChange, out VscrollSetting);
                        break;
                    case Keys.Down:
                        _ret = DoDown(_isSelect, out scrollChange, out VscrollSetting);
                        break;

                    case Keys.PageDown:
                        _ret = DoPageDown(out scrollChange, out VscrollSetting);
                        break;
                    case Keys.PageUp:
                        _ret = DoPageUp(out scrollChange, out VscrollSetting);
                        break;

                    // These keys leave the result false, so the base processing gets them.
                    case Keys.Select:
                        break;
                    case Keys.Print:
                        break;
                    case Keys.Execute:
                        break;
                    case Keys.Snapshot:
                        break;
                    case Keys.Insert:
                        break;
                }
            }
            else
            {
                // Read-only edit mode allows only navigation.
                if (_EditMode)
                {
                    switch (KeyData)
                    {
                        case Keys.End:
                            _ret = DoEnd();
                            break;
                        case Keys.Home:
                            _ret = DoHome();
                            break;
                        case Keys.Left:
                            _ret = DoLeft(_isSelect, out scrollChange, out VscrollSetting);
                            break;
                        case Keys.Right:
                            _ret = DoRight(_isSelect, out scrollChange, out VscrollSetting);
                            break;
                        case Keys.Up:
                            _ret = DoUp(_isSelect, out scrollChange, out VscrollSetting);
                            break;
                        case Keys.Down:
                            _ret = DoDown(_isSelect, out scrollChange, out VscrollSetting);
                            break;
                        case Keys.PageDown:
                            _ret = DoPageDown(out scrollChange, out VscrollSetting);
                            break;
                        case Keys.PageUp:
                            _ret = DoPageUp(out scrollChange, out VscrollSetting);
                            break;
                        // Every other key counts as handled in read-only edit mode, so
                        // ProcessCmdKey returns true and the base processing does not see it.
                        default:
                            _ret = true;
                            break;
                    }
                }
            }
            // Any key that is not a shift+arrow clears the selection, including Home, End and the
            // editing keys.
            if (_isSelect)
            {
                System.Diagnostics.Debug.WriteLine(_selectArea.ToString());
            }
            else _selectArea.IsSelected = false;
            return _ret;

        }

        #region Selection support

        /// <summary>
        /// Starts a selection at the cursor before it moves, when a shift+arrow is pressed and no
        /// text selection exists; an existing text selection is kept so the move extends it.
        /// </summary>
        private void InitSelection(bool IsSelectAction, int CurCharXPos)
        {
            if (IsSelectAction)
            {
                // Start and end are both the current cursor position, so the selection begins with
                // zero width.
                if (!_selectArea.IsSelected || _selectArea.ObjectIsGraph)
                {
                    _selectArea.TxtBlockStartLineNumber = _editObject.EditLineNumber;
                    _selectArea.TxtBlockStartCharPos = _editObject.EditLineCharPos;
                    _selectArea.TxtBlockStartCharPixelPos = CurCharXPos;
                    _selectArea.TxtBlockEndLineNumber = _editObject.EditLineNumber;
                    _selectArea.TxtBlockEndCharPos = _editObject.EditLineCharPos;
                    _selectArea.TxtBlockEndCharPixelPos = CurCharXPos;
                    _selectArea.ObjectIndex = _editObject.CurrentBlockIndex;
                    _selectArea.ObjectIsGraph = false;
                    _selectArea.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Adjusts the selection after the cursor moved right or down to (EndLine, EndPos), with
        /// endX as that point's pixel X.
        /// </summary>
        private void SetNewSelectionForward(int EndLine, int EndPos,int endX)
        {
            if (_selectArea.IsSelected)
            {
                // A cursor at or below the start line grows the end, or shrinks the start when the
                // cursor is still before the end.
                if (EndLine >= _selectArea.TxtBlockStartLineNumber)
                {
                    // A cursor line before the end line moves the start line, shrinking a
                    // selection made upward from below.
                    if (EndLine < _selectArea.TxtBlockEndLineNumber)
                    {
                        _selectArea.TxtBlockStartLineNumber = EndLine;
                    }
                    else
                    {
                        _selectArea.TxtBlockEndLineNumber= EndLine;
                    }
                    // On the start line the character index decides: from (2, 3)-(2, 3), moving
                    // right to index 4 gives (2, 3)-(2, 4); from (2, 1)-(2, 3), moving right to
                    // index 2 gives (2, 2)-(2, 3).
                    if (EndLine == _selectArea.TxtBlockStartLineNumber)
                    {
                        if (EndPos >= _selectArea.TxtBlockStartCharPos)
                        {
                            if (EndPos < _selectArea.TxtBlockEndCharPos)
                            {
                                _selectArea.TxtBlockStartCharPos = EndPos;
                                _selectArea.TxtBlockStartCharPixelPos = endX;
                            }
                            else
                            {
                                _selectArea.TxtBlockEndCharPos = EndPos;
                                _selectArea.TxtBlockEndCharPixelPos = endX;
                            }
                        }
                        else
                        {
                            _selectArea.TxtBlockStartCharPos = EndPos;
                            _selectArea.TxtBlockStartCharPixelPos = endX;
                        }
                    }
                    else
                    {
                        _selectArea.TxtBlockEndCharPos = EndPos;
                        _selectArea.TxtBlockEndCharPixelPos = endX;
                    }
                }
                else
                {
                    // A cursor above the start line swaps the ends: the cursor becomes the start
                    // and the old start becomes the end.
                    int _oldStartCharPos = _selectArea.TxtBlockStartCharPos;
                    int _oldStartCharPixelPos = _selectArea.TxtBlockStartCharPixelPos;
                    int _oldStartLine = _selectArea.TxtBlockStartLineNumber;
                    _selectArea.TxtBlockStartLineNumber = EndLine;
                    _selectArea.TxtBlockStartCharPos = EndPos;
                    _selectArea.TxtBlockStartCharPixelPos = endX;
                    _selectArea.TxtBlockEndLineNumber = _oldStartLine;
                    _selectArea.TxtBlockEndCharPos = _oldStartCharPos;
                    _selectArea.TxtBlockEndCharPixelPos = _oldStartCharPixelPos;
                }
            }
        }

        /// <summary>
        /// Adjusts the selection after the cursor moved left or up to (EndLine, EndPos), with endX
        /// as that point's pixel X.
        /// </summary>
        private void SetNewSelectionBackward(int EndLine, int EndPos, int endX )
        {
            if (_selectArea.IsSelected)
            {
                // A cursor at or below the start line ends the selection on the cursor's line.
                if (EndLine >= _selectArea.TxtBlockStartLineNumber)
                {
                    // Shrinking a multi-line selection: from (1, 0)-(3, 2), moving up to (2, 2)
                    // gives (1, 0)-(2, 2).
                    _selectArea.TxtBlockEndLineNumber = EndLine;
                    if (EndLine == _selectArea.TxtBlockStartLineNumber)
                    {
                        if (EndPos >= _selectArea.TxtBlockStartCharPos)
                        {
                            if (EndPos < _selectArea.TxtBlockEndCharPos)
                            {
                                _selectArea.TxtBlockEndCharPos = EndPos;
                                _selectArea.TxtBlockEndCharPixelPos = endX;
                            }
                            else
                            {
                                _selectArea.TxtBlockStartCharPos = EndPos;
                                _selectArea.TxtBlockStartCharPixelPos = endX;
                            }
                        }
                        else
                        {
                            _selectArea.TxtBlockStartCharPos = EndPos;
                            _selectArea.TxtBlockStartCharPixelPos = endX;
                        }
                    }
                    else
                    {
                        _selectArea.TxtBlockEndCharPos = EndPos;
                        _selectArea.TxtBlockEndCharPixelPos = endX;
                    }
                }
                else
                {
                    // A cursor above the start line moves the start to it; the end stays.
                    _selectArea.TxtBlockStartLineNumber = EndLine;
                    _selectArea.TxtBlockStartCharPos = EndPos;
                    _selectArea.TxtBlockStartCharPixelPos = endX;
                }
            }
        }

        #endregion


        /// <summary>
        /// Moves the cursor one character right, or to the start of the next line at the end of a
        /// line. At the last line's end nothing moves.
        /// </summary>
        private Boolean DoRight(bool IsSelectAction, out bool scrollChange, out int VscrollSetting)
        {
            scrollChange = false;
            VscrollSetting = 0;
            // The selection anchor is taken before the cursor moves.
            InitSelection(IsSelectAction, _editObject.CurrentCharPos);
            if (_editObject.EditLineCharPos < _editObject.CurrentLine.Length)
            {
                _editObject.EditLineCharPos++;
                SetCurCursorPos();
                // With "abc" and the cursor at 1, the index becomes 2 and the selection end takes
                // the left edge of 'c' in pixels.
                SetNewSelectionForward(_editObject.EditLineNumber, _editObject.EditLineCharPos, (int)_editObject.EditLineGeometry[_editObject.EditLineCharPos] );
            }
            else
            {
                // At the end of a line, Right moves to the start of the next line through DoDown,
                // without extending the selection. DoDown keeps a cursor at the end of a line at
                // the end of the next, so the start is set after it.
                if (_editObject.EditLineNumber < _editObject.EditBlock.LineCount - 1)
                {
                    DoDown(false, out scrollChange, out VscrollSetting);
                    _editObject.EditLineCharPos = 0;
                    SetCurCursorPos();
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the cursor one character left, or to the end of the line above at the start of a
        /// line; at the block's first character nothing moves.
        /// </summary>
        private Boolean DoLeft(bool IsSelectAction, out bool scrollChange, out int VscrollSetting)
        {
            scrollChange = false;
            VscrollSetting = 0;
            InitSelection(IsSelectAction, _editObject.CurrentCharPos);
            if (_editObject.EditLineCharPos > 0)
            {
                _editObject.EditLineCharPos--;
                SetCurCursorPos();
                SetNewSelectionBackward(_editObject.EditLineNumber, _editObject.EditLineCharPos, (int)_editObject.EditLineGeometry[_editObject.EditLineCharPos]);
            }
            else
            {
                // Crossing to the line above does not extend the selection, since false is passed
                // to DoUp.
                if (_editObject.EditLineNumber > 0)
                {
                    // The index is set to the length of the line above before DoUp. Either DoUp
                    // sees it at or past the current line's end and moves to the end, or
                    // SetCurCursorPos clamps it there; both give the end of the line above.
                    _editObject.EditLineCharPos = _editObject.EditBlock.TextDataLines[_editObject.EditLineNumber - 1].Length;
                    DoUp(false, out scrollChange, out VscrollSetting);
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the cursor after the last character of the line; DoEditModeKeys then clears any
        /// selection.
        /// </summary>
        private Boolean DoEnd()
        {
            _editObject.EditLineCharPos = _editObject.CurrentLine.Length;
            SetCurCursorPos();
            return true;
        }

        /// <summary>
        /// Moves the cursor before the first character of the line.
        /// </summary>
        private Boolean DoHome()
        {
            _editObject.EditLineCharPos = 0;
            SetCurCursorPos();
            return true;
        }

        /// <summary>
        /// Moves the cursor down one page within the current block and asks ProcessCmdKey to scroll
        /// by the same amount.
        /// </summary>
        private Boolean DoPageDown(out bool scrollChange, out int VscrollSetting)
        {
            scrollChange = false;
            VscrollSetting = 0;

            int _ps = this.PageSize;
            // A page of 400 pixels at a line height of 16 is 25 lines.
            int _ln = _ps / _typicalLineHeight;                
            // When a full page fits, the line number moves 25 and the scroll 25 × 16 = 400 pixels,
            // capped at Maximum; the character index is kept and clamped to the new line.
            if ( _editObject.EditLineNumber + _ln < _editObject.EditBlock.LineCount)
            {
                _editObject.EditLineNumber += _ln;
                // The cursor's screen Y is not changed here; OnPaint sets it again when the line
                // is drawn.
                VscrollSetting = VScrollBar.Value + (_ln * _typicalLineHeight);
                if (VscrollSetting > VScrollBar.Maximum)
                {
                    VscrollSetting = VScrollBar.Maximum;
                }
                GetLineGeometry(_editObject.CurrentLine, false);
                SetCurCursorPos();
                scrollChange = true;
            }
            else
            {
                // Less than a page left: jump to the start of the last line and scroll to the end.
                // On the last line already, nothing changes.
                if (_editObject.EditLineNumber < _editObject.EditBlock.LineCount - 1)
                {
                    _editObject.EditLineCharPos = 0;
                    _editObject.EditLineNumber = _editObject.EditBlock.LineCount - 1;
                    VscrollSetting = VScrollBar.Maximum;
                    GetLineGeometry(_editObject.CurrentLine, false);
                    SetCurCursorPos();
                    scrollChange = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the cursor up one page within the current block, the mirror of DoPageDown.
        /// </summary>
        private Boolean DoPageUp(out bool scrollChange, out int VscrollSetting)
        {
            scrollChange = false;
            VscrollSetting = 0;

            int _ps = this.PageSize;
            int _ln = _ps / _typicalLineHeight;
            if (_editObject.EditLineNumber - _ln >= 0)
            {
                _editObject.EditLineNumber -= _ln;
                // This can fall below 0; ProcessCmdKey clamps it before setting the bar.
                VscrollSetting = VScrollBar.Value - _ln * _typicalLineHeight;
                GetLineGeometry(_editObject.CurrentLine, false);
                SetCurCursorPos();
                scrollChange = true;
            }
            else
            {
                if (_editObject.EditLineNumber > 0)
                {
                    _editObject.EditLineNumber = 0;
                    VscrollSetting = 0;
                    GetLineGeometry(_editObject.CurrentLine, false);
                    SetCurCursorPos();
                    scrollChange = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Moves the cursor to the next line of the same block; at its last line nothing moves.
        /// </summary>
        private Boolean DoDown(bool IsSelectAction, out bool scrollChange, out int VscrollSetting)
        {
            scrollChange = false;
            VscrollSetting = 0;
            InitSelection(IsSelectAction, _editObject.CurrentCharPos);
            if (_editObject.EditLineNumber < _editObject.EditBlock.TextDataLines.Count - 1)
            {
                bool _goEOL = false;
                // A cursor at the end of a line stays at the end of the next line; otherwise the
                // index is kept and clamped.
                if (_editObject.EditLineCharPos >= _editObject.CurrentLine.Length) _goEOL = true;
                _editObject.EditLineNumber++;
                // The screen Y follows the move so the scroll test below can check it before the
                // next paint.
                _editObject.EditLineScreenPosition.Y += _typicalLineHeight;
                GetLineGeometry(_editObject.CurrentLine, false);
                if (_goEOL) _editObject.EditLineCharPos = _editObject.CurrentLine.Length;
                SetCurCursorPos();
                // When the line's bottom would pass PageSize, the view scrolls one line and the
                // cursor keeps its screen row: with a PageSize of 400 and lines of 16, a cursor
                // moving to Y 400 scrolls.
                if ((_editObject.EditLineScreenPosition.Y + _typicalLineHeight) > this.PageSize)
                {
                    _editObject.EditLineScreenPosition.Y -= _typicalLineHeight;
                    VscrollSetting = VScrollBar.Value + _typicalLineHeight;
                    scrollChange = true;
                }
                // The selection is updated with the new line, index and pixel X.
                SetNewSelectionForward(_editObject.EditLineNumber, _editObject.EditLineCharPos, (int)_editObject.EditLineGeometry[_editObject.EditLineCharPos]);        
            }
            return true;
        }

        /// <summary>
        /// Moves the cursor to the previous line of the same block, keeping the end-of-line rule
        /// used by DoDown.
        /// </summary>
        private Boolean DoUp(bool IsSelectAction, out bool scrollChange, out int VscrollSetting)
        {
            scrollChange = false;
            VscrollSetting = 0;
            InitSelection(IsSelectAction, _editObject.CurrentCharPos);
            if (_editObject.EditLineNumber > 0)
            {
                bool _goEOL = false;
                if (_editObject.EditLineCharPos >= _editObject.CurrentLine.Length) _goEOL = true;
                _editObject.EditLineNumber--;
                _editObject.EditLineScreenPosition.Y -= _typicalLineHeight;
                GetLineGeometry(_editObject.CurrentLine, false);
                if (_goEOL) _editObject.EditLineCharPos = _editObject.CurrentLine.Length;
                SetCurCursorPos();
                // A cursor moving above the view scrolls up one line and stays on the top row.
                if (_editObject.EditLineScreenPosition.Y < 0)
                {
                    VscrollSetting = VScrollBar.Value - _typicalLineHeight;
                    _editObject.EditLineScreenPosition.Y = 0;
                    scrollChange = true;
                }
                SetNewSelectionBackward(_editObject.EditLineNumber, _editObject.EditLineCharPos, (int)_editObject.EditLineGeometry[_editObject.EditLineCharPos]);
            }
            return true;
        }

        /// <summary>
        /// Deletes the character after the cursor; the cursor keeps its index.
        /// </summary>
        private Boolean DoDelete()
        {
            string _curString = _editObject.CurrentLine;
            // "abc" with the cursor at 1 becomes "ac", the cursor still at 1.
            if (_editObject.EditLineCharPos < _curString.Length)
            {
                StringBuilder _sb = new StringBuilder();
                _sb.Append(_curString.Substring(0, _editObject.EditLineCharPos));
                // Deleting the last character needs no tail, so only the part before the cursor is
                // kept.
                if (_editObject.EditLineCharPos + 1 < _curString.Length)
                {
                    _sb.Append(_curString.Substring(_editObject.EditLineCharPos + 1));
                }
                _editObject.CurrentLine = _sb.ToString();
                GetLineGeometry(_editObject.CurrentLine, false);
                SetCurCursorPos();
            }
            else
            {
                // Delete at the end of a line removes the line only when it is empty and not the
                // block's only line. It never joins the next line onto this one. When the last
                // line goes, the cursor moves to the end of the line above.
                if (_curString.Length == 0 && _editObject.EditBlock.LineCount > 1)
                {
                    _editObject.EditBlock.TextDataLines.RemoveAt(_editObject.EditLineNumber);
                    UpdatePanelStarts(-_typicalLineHeight, _editObject.CurrentBlockIndex);
                    if (_editObject.EditLineNumber == _editObject.EditBlock.LineCount)
                    {
                        _editObject.EditLineNumber--;
                        _editObject.EditLineScreenPosition.Y -= _typicalLineHeight;
                        _editObject.EditLineCharPos = _editObject.CurrentLine.Length;
                    }
                    GetLineGeometry(_editObject.CurrentLine, false);
                    SetCurCursorPos();
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the character before the cursor; at the start of a line nothing changes, so
        /// lines are never joined.
        /// </summary>
        private Boolean DoBackSpace()
        {
            string _curString = _editObject.CurrentLine;
            // "abc" with the cursor at 2 becomes "ac", and the cursor moves to 1.
            if (_editObject.EditLineCharPos > 0)
            {
                StringBuilder _sb = new StringBuilder();
                _sb.Append(_curString.Substring(0, _editObject.EditLineCharPos - 1));
                if (_editObject.EditLineCharPos < _curString.Length)
                {
                    _sb.Append(_curString.Substring(_editObject.EditLineCharPos));
                }
                _editObject.CurrentLine = _sb.ToString();
                _editObject.EditLineCharPos -= 1;
                GetLineGeometry(_editObject.CurrentLine, false);
                SetCurCursorPos();
            }
            return true;
        }

        /// <summary>
        /// Splits the current line at the cursor and puts the cursor at the start of the new line
        /// below.
        /// </summary>
        private Boolean DoEnter(out bool scrollChange, out int VscrollSetting)
        {
            scrollChange = false;
            VscrollSetting = 0;
            int _ps = this.PageSize;
            string _curString = _editObject.CurrentLine;
            string _riteString = string.Empty;
            // "hello" with the cursor at 2 leaves "he" and inserts "llo" below; at the end of a
            // line an empty line is inserted.
            if (_editObject.EditLineCharPos < _curString.Length)
            {
                string _lfs = _curString.Substring(0, _editObject.EditLineCharPos);
                _riteString = _curString.Substring(_editObject.EditLineCharPos);
                _editObject.CurrentLine = _lfs;
            }
            // The line number moves first, so the new text is inserted directly after the line
            // that was split.
            _editObject.EditLineNumber++;
            _editObject.EditBlock.TextDataLines.Insert(_editObject.EditLineNumber, _riteString);
            _editObject.EditLineScreenPosition.Y += _typicalLineHeight;
            _editObject.EditLineCharPos = 0;
            // The block grew by one line, so every later item moves down by one line height.
            UpdatePanelStarts(_typicalLineHeight, _editObject.CurrentBlockIndex);
            // Asks for a one-line scroll when the new line would pass the bottom of the page.
            if ((_editObject.EditLineScreenPosition.Y + _typicalLineHeight) > _ps)
            {
                VscrollSetting = VScrollBar.Value + _typicalLineHeight;
                scrollChange = true;
            }
            GetLineGeometry(_editObject.CurrentLine, false);
            SetCurCursorPos();
            return true;
        }

        /// <summary>
        /// Tab inserts a tab character through the typing path, and returning true keeps the key
        /// from reaching the base processing.
        /// </summary>
        private Boolean DoTab()
        {
            OnKeyPress(new KeyPressEventArgs('\t'));
            return true; 
        }

        #endregion

    }
}
