/*
 * Defines a fixed-size dialog that collects proxy credentials for a read-only proxy address and
 * reports OK or Cancel through its two buttons, plus an enum of proxy authentication outcomes.
 */
namespace OBMETRO.SmartCard.Client.Plugins.Json
{
    public class ProxyForm : System.Windows.Forms.Form
    {
        #region Member Variables

        System.Windows.Forms.Button bOkay;
        System.Windows.Forms.Button bCancel;
        System.Windows.Forms.Label lDomain;
        System.Windows.Forms.Label lUserName;
        System.Windows.Forms.Label lPassword;
        System.Windows.Forms.Label Label1;
        System.Windows.Forms.Label label2;
        /// <summary>
        /// These fields are public so the caller can fill tbUrl and read the domain, user name,
        /// password and save choice after the dialog closes.
        /// </summary>
        public System.Windows.Forms.TextBox tbDomain;
        public System.Windows.Forms.TextBox tbUserName;
        public System.Windows.Forms.TextBox tbPassword;
        public System.Windows.Forms.CheckBox cbPersist;
        public System.Windows.Forms.TextBox tbUrl;
        System.Windows.Forms.ToolTip ttTips;
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Public Methods
        public ProxyForm()
        {
            InitializeComponent();
            return;
        }

        /// <summary>
        /// Disposes the container that owns the tooltip before the base form releases its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bOkay = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.tbDomain = new System.Windows.Forms.TextBox();
            this.tbUserName = new System.Windows.Forms.TextBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.lDomain = new System.Windows.Forms.Label();
            this.lUserName = new System.Windows.Forms.Label();
            this.lPassword = new System.Windows.Forms.Label();
            this.cbPersist = new System.Windows.Forms.CheckBox();
            this.tbUrl = new System.Windows.Forms.TextBox();
            this.Label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.ttTips = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // bOkay
            // 
            this.bOkay.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOkay.Location = new System.Drawing.Point(171, 179);
            this.bOkay.Name = "bOkay";
            this.bOkay.Size = new System.Drawing.Size(75, 23);
            this.bOkay.TabIndex = 0;
            this.bOkay.Text = "&Okay";
            this.ttTips.SetToolTip(this.bOkay, "Use these credentials");
            this.bOkay.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(252, 179);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 1;
            this.bCancel.Text = "&Cancel";
            this.ttTips.SetToolTip(this.bCancel, "Ignore and go offline");
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // tbDomain
            // 
            this.tbDomain.Location = new System.Drawing.Point(116, 144);
            this.tbDomain.Name = "tbDomain";
            this.tbDomain.Size = new System.Drawing.Size(158, 20);
            this.tbDomain.TabIndex = 6;
            this.ttTips.SetToolTip(this.tbDomain, "The optional domain name to authenticate with the proxy server");
            // 
            // tbUserName
            // 
            this.tbUserName.Location = new System.Drawing.Point(116, 92);
            this.tbUserName.Name = "tbUserName";
            this.tbUserName.Size = new System.Drawing.Size(158, 20);
            this.tbUserName.TabIndex = 7;
            this.ttTips.SetToolTip(this.tbUserName, "Username to authenticate with the proxy server");
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(116, 118);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(158, 20);
            this.tbPassword.TabIndex = 8;
            this.ttTips.SetToolTip(this.tbPassword, "The password to authenticate with the proxy server");
            this.tbPassword.UseSystemPasswordChar = true;
            // 
            // lDomain
            // 
            this.lDomain.AutoSize = true;
            this.lDomain.Location = new System.Drawing.Point(60, 147);
            this.lDomain.Name = "lDomain";
            this.lDomain.Size = new System.Drawing.Size(50, 26);
            this.lDomain.TabIndex = 10;
            this.lDomain.Text = "&Domain:\r\n(optional)";
            this.lDomain.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lUserName
            // 
            this.lUserName.AutoSize = true;
            this.lUserName.Location = new System.Drawing.Point(47, 95);
            this.lUserName.Name = "lUserName";
            this.lUserName.Size = new System.Drawing.Size(63, 13);
            this.lUserName.TabIndex = 11;
            this.lUserName.Text = "User Na&me:";
            // 
            // lPassword
            // 
            this.lPassword.AutoSize = true;
            this.lPassword.Location = new System.Drawing.Point(54, 121);
            this.lPassword.Name = "lPassword";
            this.lPassword.Size = new System.Drawing.Size(56, 13);
            this.lPassword.TabIndex = 12;
            this.lPassword.Text = "&Password:";
            // 
            // cbPersist
            // 
            this.cbPersist.AutoSize = true;
            this.cbPersist.Location = new System.Drawing.Point(15, 183);
            this.cbPersist.Name = "cbPersist";
            this.cbPersist.Size = new System.Drawing.Size(119, 17);
            this.cbPersist.TabIndex = 14;
            this.cbPersist.Text = "Sa&ve these settings";
            this.ttTips.SetToolTip(this.cbPersist, "Store these setting between sessions");
            this.cbPersist.UseVisualStyleBackColor = true;
            // 
            // tbUrl
            // 
            this.tbUrl.BackColor = System.Drawing.SystemColors.ControlLight;
            this.tbUrl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbUrl.Location = new System.Drawing.Point(15, 25);
            this.tbUrl.Name = "tbUrl";
            this.tbUrl.ReadOnly = true;
            this.tbUrl.Size = new System.Drawing.Size(312, 13);
            this.tbUrl.TabIndex = 15;
            this.tbUrl.TabStop = false;
            this.tbUrl.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ttTips.SetToolTip(this.tbUrl, "The Proxy Server Address and Port");
            this.tbUrl.WordWrap = false;
            // 
            // Label1
            // 
            this.Label1.Location = new System.Drawing.Point(9, 9);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(318, 15);
            this.Label1.TabIndex = 16;
            this.Label1.Text = "Trying to access the following URL requires proxy authentication.";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(315, 40);
            this.label2.TabIndex = 17;
            this.label2.Text = "This requires a user name and password to be entered.  \r\nYou may also enter an op" +
    "tional Domain name. \r\nPlease enter your details below:";
            // 
            // ttTips
            // 
            this.ttTips.IsBalloon = true;
            // 
            // ProxyForm
            // 
            this.AcceptButton = this.bOkay;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(341, 214);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.tbUrl);
            this.Controls.Add(this.cbPersist);
            this.Controls.Add(this.lPassword);
            this.Controls.Add(this.lUserName);
            this.Controls.Add(this.lDomain);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.tbUserName);
            this.Controls.Add(this.tbDomain);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOkay);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProxyForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ProxyForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
    #region Enums
    internal enum ProxyType
    {
        Failed,
        None,
        NoAuthentication,
        WindowsAuthentication,
        IntegratedAuthentication
    }
    #endregion
}
