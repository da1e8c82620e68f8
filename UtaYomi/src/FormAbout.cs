/*
 * Modal version dialog with a label and one OK button that acts as both accept and cancel, so
 * Enter and Esc each close it with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UtaYomi
{
	/// <summary>
	/// ヘルプメニューの「バージョン情報」ダイアログ。
	/// </summary>
	public class FormAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label LabelVersion;
		private System.Windows.Forms.Button ButtonOK;

		public FormAbout()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.LabelVersion = new System.Windows.Forms.Label();
			this.ButtonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LabelVersion
			// 
			this.LabelVersion.Location = new System.Drawing.Point( 16, 16 );
			this.LabelVersion.Name = "LabelVersion";
			this.LabelVersion.Size = new System.Drawing.Size( 288, 48 );
			this.LabelVersion.Text = "唄詠 " + "Ver 7.62" + "\nUTAU 音源で話すテキストスピーチ音声";
			// 
			// ButtonOK
			// 
			this.ButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ButtonOK.Location = new System.Drawing.Point( 208, 72 );
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.Size = new System.Drawing.Size( 96, 28 );
			this.ButtonOK.Text = "OK";
			// 
			// FormAbout
			// 
			this.AcceptButton = this.ButtonOK;
			this.CancelButton = this.ButtonOK;
			this.ClientSize = new System.Drawing.Size( 320, 116 );
			this.Controls.Add( this.ButtonOK );
			this.Controls.Add( this.LabelVersion );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormAbout";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "バージョン情報";
			this.ResumeLayout( false );
		}
	}
}
