/*
 * Holds the editing state, selection and block data of an edit panel. EditPanelEditData reads and
 * writes the line being edited inside an EditPanelTextBlock and turns a character index into a
 * pixel offset through a per-line list of positions. EditPanelSelectionArea holds either a text
 * range or a picture rectangle inside one object and, for any line asked about, gives the
 * horizontal pixel span to highlight. EditPanelGraphBlock scales a picture from its own resolution
 * to the screen DPI and adds room for an optional description beside, above or below it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using static MsgEditor.luserControls.EditPanel.EditPanel;

namespace MsgEditor.luserControls.EditPanel
{

   /// <summary>
   /// Points at one text block and a line and character within it; CurrentLine needs EditBlock set
   /// before it is read or written.
   /// </summary>
   public class EditPanelEditData
   {

      public EditPanelTextBlock EditBlock = null;

      public int CurrentBlockIndex = 0;

      public int EditLineNumber = 0;

      public Point EditLineScreenPosition = new Point();

      /// <summary>
      /// One float pixel position per character index of the edited line; CurrentCharPos looks up
      /// entry EditLineCharPos here.
      /// </summary>
      public List<float> EditLineGeometry = new List<float>();

      public int EditLineCharPos = 0;

      /// <summary>
      /// An out-of-range line returns an empty string and a write to it is dropped; with three
      /// lines, EditLineNumber 3 reads "" and a set does nothing.
      /// </summary>
      public string CurrentLine
      {
         get
         {
            if (EditLineNumber < EditBlock.LineCount)
            {
               return EditBlock.TextDataLines[EditLineNumber];
            }
            else return string.Empty;
         }

         set
         {
            if (EditLineNumber < EditBlock.LineCount)
            {
               EditBlock.TextDataLines[EditLineNumber] = value;
            }
         }
      }

      /// <summary>
      /// The float position is truncated, so with geometry [0, 7.6, 15.2] and EditLineCharPos 1 the
      /// result is 7; an index of 3 or more returns 0.
      /// </summary>
      public int CurrentCharPos
      {
         get
         {
            if (EditLineGeometry.Count > EditLineCharPos)
            {
               return (int)EditLineGeometry[EditLineCharPos];
            }
            else return 0;
         }
      }
   }

   /// <summary>
   /// A selection lives in the object ObjectIndex and is either a text range or, when ObjectIsGraph
   /// is set, the rectangle PicBlockSelection; the highlight methods expect the start line to be no
   /// later than the end line, otherwise no line falls in range.
   /// </summary>
   public class EditPanelSelectionArea
   {

      public bool IsSelected = false;

      public int ObjectIndex = 0;

      public bool ObjectIsGraph = false;

      public int TxtBlockStartLineNumber = 0;

      public int TxtBlockStartCharPos = 0;

      public int TxtBlockStartCharPixelPos = 0;

      public int TxtBlockEndLineNumber = 0;

      public int TxtBlockEndCharPos = 0;

      public int TxtBlockEndCharPixelPos = 0;

      public Rectangle PicBlockSelection = new Rectangle();


      /// <summary>
      /// Returns false with both spans zero when nothing is selected or the line belongs to another
      /// object; only the selected object's lines reach the quick check.
      /// </summary>
      public bool TxtBlockHighLightLine(int objIndex, int yourLineNumber, out int startX, out int endX)
      {
         startX = 0;
         endX = 0;

         if (!IsSelected) return false;


         if (objIndex == ObjectIndex)
         {
            return TxtBlockHighLightLineQuick(yourLineNumber, out startX, out endX);
         }

         return false;
      }

      public bool TxtBlockHighLightLineQuick(int yourLineNumber, out int startX, out int endX)
      {
         startX = 0;
         endX = 0;

         {
            if ((yourLineNumber >= TxtBlockStartLineNumber) && (yourLineNumber <= TxtBlockEndLineNumber))
            {
               if (yourLineNumber == TxtBlockStartLineNumber)
               {
                  // A selection on one line with equal start and end char positions is empty.
                  if (TxtBlockStartLineNumber == TxtBlockEndLineNumber && TxtBlockEndCharPos == TxtBlockStartCharPos) return false;

                  // A start at character 0 begins at pixel 0 whatever pixel position was stored.
                  if (TxtBlockStartCharPos > 0)
                  {
                     startX = TxtBlockStartCharPixelPos;
                  }
                  else startX = 0;

                  // On a multi-line selection the first line's span reaches int.MaxValue, past any
                  // line end.
                  if (TxtBlockStartLineNumber == TxtBlockEndLineNumber)
                  {
                     endX = TxtBlockEndCharPixelPos;
                  }
                  else endX = int.MaxValue;

               }
               else
               {
                  if (yourLineNumber == TxtBlockEndLineNumber)
                  {
                     startX = 0;
                     // An end at character 0 gives the last line an empty 0..0 span, but the
                     // method still returns true.
                     if (TxtBlockEndCharPos > 0)
                     {
                        endX = TxtBlockEndCharPixelPos;
                     }
                     else endX = 0;
                  }
                  else
                  {
                     startX = 0;
                     endX = int.MaxValue;
                  }
               }

               return true;

            }
            else return false;

         }
      }


      /// <summary>
      /// Builds a one-line summary of the selection, in its text or picture form.
      /// </summary>
      public override string ToString()
      {
         StringBuilder sb = new StringBuilder();
         if (IsSelected)
         {
            sb.Append("ObjID: " + ObjectIndex.ToString());
            if (ObjectIsGraph)
            {
               sb.Append(" Graph, area: " + PicBlockSelection.ToString());
            }
            else
               sb.Append(" Text [StartLine/Char/PPos]: " + TxtBlockStartLineNumber.ToString() + "/" + TxtBlockStartCharPos.ToString() + "/" + TxtBlockStartCharPixelPos.ToString() + " [EndLine/Char/PPos]: " + TxtBlockEndLineNumber.ToString() + "/" + TxtBlockEndCharPos.ToString() + "/" + TxtBlockEndCharPixelPos.ToString());
         }
         else
         {
            sb.Append("No selection");
         }
         return sb.ToString();
      }


   }

   /// <summary>
   /// Keeps the caller's list itself, not a copy, so edits through TextDataLines and by the caller
   /// affect the same lines.
   /// </summary>
   public class EditPanelTextBlock
   {
      #region Properties

      /// <summary>
      /// The lines of this block; the editing code changes this list in place.
      /// </summary>
      public List<string> TextDataLines
      {
         get
         {
            return _lines;
         }
      }

      public int LineCount
      {
         get
         {
            return _lines.Count;
         }
      }

      /// <summary>
      /// Length in characters of the longest line given when the block was made.
      /// </summary>
      public int MaxLineSize
      {
         get
         {
            return _maxLineSize;
         }
      }

      public bool IsEmpty
      {
         get
         {
            return _lines.Count == 0;
         }
      }

      #endregion

      #region private defeinitions

      /// <summary>
      /// Set only by the constructor; LineCount and IsEmpty read it directly.
      /// </summary>
      private List<string> _lines = null;

      private int _maxLineSize;

      public object Tag = null;
      public List<string> Description = null;

      #endregion

      #region Constructor

      /// <summary>
      /// The alignment is taken in the same call shape as EditPanelGraphBlock; a text block draws
      /// no description.
      /// </summary>
      public EditPanelTextBlock(List<string> lines, int maxLineSize, List<string> description, object tag, EditPanelDescriptionAlignment AlignMe)
      {
         _lines = lines;
         _maxLineSize = maxLineSize;
         Description = description;
         Tag = tag;
      }

      #endregion

   }

   /// <summary>
   /// Width and Height give the picture's screen size plus its description area; PictureWidth and
   /// PictureHeight give the picture alone.
   /// </summary>
   public class EditPanelGraphBlock
   {
      #region Properties

      public Size DescriptionAreaSize
      {
         get
         {
            return DescriptionArea;
         }
      }

      /// <summary>
      /// True only when the picture has a nonzero width and height.
      /// </summary>
      public bool HasData
      {
         get
         {
            if (_thePicture.Width > 0 && _thePicture.Height > 0) return true;
            return false;
         }
      }



      public int Width
      {
         get
         {
            return _width;
         }
      }

      public int Height
      {
         get
         {
            return _height;
         }
      }

      /// <summary>
      /// Recomputed on each read as pixels divided by the image resolution times the screen DPI; a
      /// 300 pixel wide image at 150 dpi on a 96 dpi screen gives 192.
      /// </summary>
      public int PictureWidth
      {
         get
         {
            float hRes = _thePicture.HorizontalResolution;
            float pWidth = _thePicture.Width / hRes * ScreenDpiX;
            return (int)pWidth;
         }
      }

      public int PictureHeight
      {
         get
         {
            float vRes = _thePicture.VerticalResolution;
            float pHeight = _thePicture.Height / vRes * ScreenDpiY;
            return (int)pHeight;
         }
      }

      /// <summary>
      /// Das zugrundeliegende Bildobjekt durchreichen.
      /// </summary>
      public System.Drawing.Image Picture
      {
         get
         {
            return _thePicture;
         }
      }

      #endregion

      #region private defeinitions

      private Image _thePicture = null;

      private int _width;

      private int _height;

      public object Tag = null;
      public List<string> Description = null;
      public EditPanelDescriptionAlignment DescAlignment = EditPanelDescriptionAlignment.Invisible;
      /// <summary>
      /// Stays an empty size when there is no description, so nothing is added to the block size.
      /// </summary>
      private Size DescriptionArea = new Size();
      private float ScreenDpiX = 0;
      private float ScreenDpiY = 0;

      #endregion

      #region Constructor

      public EditPanelGraphBlock(Image yourPicture, List<string> description, object tag, EditPanelDescriptionAlignment AlignMe, Size descriptionArea, float screenDpiX, float screenDpiY)
      {
         _thePicture = yourPicture;
         _width = 0;
         _height = 0;
         Description = description;
         ScreenDpiX = screenDpiX;
         ScreenDpiY = screenDpiY;

         // Without description lines the block is Invisible with a zero area, whatever alignment
         // and area were passed.
         if (description == null || description.Count == 0)
         {
            DescAlignment = EditPanelDescriptionAlignment.Invisible;
            DescriptionArea = new Size();
         }
         else
         {
            DescAlignment = AlignMe;
            DescriptionArea = descriptionArea;            
         }

         Tag = tag;

         // With no picture, Width and Height stay 0 and the description area is never added.
         if (_thePicture != null)
         {
            float hRes = _thePicture.HorizontalResolution;
            float vRes = _thePicture.VerticalResolution;
            float pWidth = _thePicture.Width / hRes * ScreenDpiX;
            float pHeight = _thePicture.Height / vRes * ScreenDpiY;
            _width = (int)pWidth;
            _height = (int)pHeight;

            // A 200x100 picture with a 250x40 description becomes 250x140 for BeforeItem or
            // AfterItem, and 450x100 for LeftOfItem or RightOfItem; Invisible leaves 200x100.
            switch (DescAlignment)
            {

               case EditPanelDescriptionAlignment.BeforeItem:
               case EditPanelDescriptionAlignment.AfterItem:
                  _height += DescriptionArea.Height;
                  if (_width < DescriptionArea.Width) _width = DescriptionArea.Width;
                  break;

               case EditPanelDescriptionAlignment.RightOfItem:
               case EditPanelDescriptionAlignment.LeftOfItem:
                  _width += DescriptionArea.Width;
                  if (_height < DescriptionArea.Height) _height = DescriptionArea.Height;
                  break;
            }

         }

      }

      #endregion


   }


   /// <summary>
   /// A plain holder for a mouse point, a flag kept beside it, and a rectangle, with no logic of
   /// its own.
   /// </summary>
   public class EditPanelMouseSelectionData
   {
      public bool MousePointSet = false;

      public Point MousePoint = new Point(0,0);

      public Rectangle MouseSelectionRect = new Rectangle();

   }



}
