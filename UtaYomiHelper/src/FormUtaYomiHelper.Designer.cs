namespace UtaYomiHelper
{
    partial class FormUtaYomiHelper
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormUtaYomiHelper
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(426, 221);
            this.Name = "FormUtaYomiHelper";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormUtaYomiHelper_FormClosed);
            this.Load += new System.EventHandler(this.FormUtaYomiHelper_Load);
            this.Shown += new System.EventHandler(this.FormUtaYomiHelper_Shown);
            this.Click += new System.EventHandler(this.FormUtaYomiHelper_Click);
            this.ResumeLayout(false);
        }
    }
}
