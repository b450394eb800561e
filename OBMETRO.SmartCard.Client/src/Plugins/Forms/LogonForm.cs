/*
 * A small login dialog that collects a username and a '#'-masked password. Okay and Cancel set the
 * dialog result, Enter and Escape press them, and the caller reads UserName and Password after it
 * closes.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace OBMETRO.SmartCard.Client.Plugins.Forms
{
	public class LogonForm : Form
	{
		private Button bOkay;
		private Button bCancel;
		private Label lUsername;
		private Label lPassword;
		private TextBox tbUsername;
		private TextBox tbPassword;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public LogonForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns the live box text even after Cancel, so check the dialog result first.
		/// </summary>
		public string UserName
		{
			get { return tbUsername.Text; }
		}

		/// <summary>
		/// The mask only affects display; this returns the typed text.
		/// </summary>
		public string Password
		{
			get { return tbPassword.Text; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			#region Dialog Box

			bOkay = new Button();
			bCancel = new Button();
			lUsername = new Label();
			lPassword = new Label();
			tbUsername = new TextBox();
			tbPassword = new TextBox();
			SuspendLayout();

			// 
			// bOkay
			// 
			bOkay.DialogResult = DialogResult.OK;
			bOkay.Location = new Point( 54, 64 );
			bOkay.Name = "bOkay";
			bOkay.Size = new Size( 75, 23 );
			bOkay.TabIndex = 0;
			bOkay.Text = "Okay";
			bOkay.UseVisualStyleBackColor = true;

			// 
			// bCancel
			// 
			bCancel.DialogResult = DialogResult.Cancel;
			bCancel.Location = new Point( 135, 64 );
			bCancel.Name = "bCancel";
			bCancel.Size = new Size( 75, 23 );
			bCancel.TabIndex = 1;
			bCancel.Text = "Cancel";
			bCancel.UseVisualStyleBackColor = true;

			// 
			// lUsername
			// 
			lUsername.AutoSize = true;
			lUsername.Location = new Point( 12, 16 );
			lUsername.Name = "lUsername";
			lUsername.Size = new Size( 58, 13 );
			lUsername.TabIndex = 2;
			lUsername.Text = "Username:";

			// 
			// lPassword
			// 
			lPassword.AutoSize = true;
			lPassword.Location = new Point( 12, 41 );
			lPassword.Name = "lPassword";
			lPassword.Size = new Size( 56, 13 );
			lPassword.TabIndex = 3;
			lPassword.Text = "Password:";

			// 
			// tbUsername
			// 
			tbUsername.Location = new Point( 76, 13 );
			tbUsername.Name = "tbUsername";
			tbUsername.Size = new Size( 134, 20 );
			tbUsername.TabIndex = 4;

			// 
			// tbPassword
			// 
			tbPassword.Location = new Point( 76, 38 );
			tbPassword.Name = "tbPassword";
			tbPassword.PasswordChar = '#';
			tbPassword.Size = new Size( 134, 20 );
			tbPassword.TabIndex = 5;

			// 
			// LogonForm
			// 
			AcceptButton = bOkay;
			AutoScaleDimensions = new SizeF( 6F, 13F );
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = bCancel;
			ClientSize = new Size( 225, 97 );
			ControlBox = false;
			Controls.Add( tbPassword );
			Controls.Add( tbUsername );
			Controls.Add( lPassword );
			Controls.Add( lUsername );
			Controls.Add( bCancel );
			Controls.Add( bOkay );
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			Name = "LogonForm";
			Text = "Personalisation Login";
			ResumeLayout( false );
			PerformLayout();

			#endregion
		}
		#endregion
	}
}
