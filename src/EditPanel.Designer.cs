using System.Windows.Forms;

namespace MsgEditor.luserControls.EditPanel
{
    public partial class EditPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.HScrollBar = new System.Windows.Forms.HScrollBar();
            this.VScrollBar = new System.Windows.Forms.VScrollBar();
            this.SuspendLayout();
            // 
            // HScrollBar
            // 
            this.HScrollBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.HScrollBar.Location = new System.Drawing.Point(0, 134);
            this.HScrollBar.Name = "HScrollBar";
            this.HScrollBar.Size = new System.Drawing.Size(150, 16);
            this.HScrollBar.TabIndex = 0;
            this.HScrollBar.Visible = false;
            // 
            // VScrollBar
            // 
            this.VScrollBar.Dock = System.Windows.Forms.DockStyle.Right;
            this.VScrollBar.Location = new System.Drawing.Point(135, 0);
            this.VScrollBar.Name = "VScrollBar";
            this.VScrollBar.Size = new System.Drawing.Size(15, 134);
            this.VScrollBar.TabIndex = 1;
            this.VScrollBar.Visible = false;
            // 
            // EditPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.VScrollBar);
            this.Controls.Add(this.HScrollBar);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "EditPanel";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.HScrollBar HScrollBar;
        private System.Windows.Forms.VScrollBar VScrollBar;
    }
}
