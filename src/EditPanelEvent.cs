using System;
using static MsgEditor.luserControls.EditPanel.EditPanel;

namespace MsgEditor.luserControls.EditPanel
{
   /// <summary>
   /// What EditPanel hands its host through PanelEvent.
   /// </summary>
   public class EditPanelEvent
   {
      public delegate void EditPanelEventDelegate(object sender, EditPanelEventArgs e);

      public class EditPanelEventArgs : EventArgs
      {
         public EditPanelEvents Event { get; private set; }

         /// <summary>
         /// Index of the panel item the event is about.
         /// </summary>
         public int ItemIndex { get; private set; }

         /// <summary>
         /// The Tag given to AddObject for that item.
         /// </summary>
         public object Tag { get; private set; }

         public EditPanelEventArgs(EditPanelEvents panelEvent, int itemIndex, object tag)
         {
            Event = panelEvent;
            ItemIndex = itemIndex;
            Tag = tag;
         }
      }
   }
}
