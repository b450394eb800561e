using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Resources;
using System.Globalization;

[assembly: CLSCompliant(true)]
/*
Product: Line Count enabled Text Box Control
Description:
This Class overrides the OnKeyDown event and adds:
Ctrl+A - To select all text
Sets Multi-lined to true as default.
Exposes formated text line count and their character index
*/


namespace OBMETRO.Controls
{
    /// <summary>
    /// A text box that contains a Lines property returning a String[] and a LineCount that returns the number 
    /// of lines. Doesn't use \r\n to delimit the string [based on source from MSDN]
    /// </summary>
    [Description("A text box with the ability to return the number of lines and their content - not based upon crlf as the standard one is.")]
    [ToolboxBitmap(typeof(OBMETROTextBox), "OBMETROTextBox.bmp")]
    public class OBMETROTextBox : TextBox
    {
        const Int32 EM_GETLINECOUNT = 0xBA;
        const Int32 EM_LINEINDEX = 0xBB;
        const Int32 EM_LINELENGTH = 0xC1;

        /// <summary>
        /// Constructor. Sets MultiLine=True;
        /// </summary>
        public OBMETROTextBox()
        {
            // Accept one or more lines of text - do this at design-time too
            this.Multiline = true;
        }

        /// <summary>
        /// Intercept "Ctrl+A" key combination to do
        /// a 'select all'
        /// </summary>
        /// <param name="e">The generated event.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.A)
            {
                SelectAll();
                // Suppressing the key press stops the control from inserting a character or
                // beeping after the select-all.
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
            else
                base.OnKeyDown(e);
        }
        [Description("The number of lines contained by the control.")]
        public int LineCount
        {
            get
            {
                // This sends the message straight to the native edit control, so the count
                // reflects word-wrapped visual lines, not line breaks. Reading Handle creates the
                // window if it does not exist yet.
                Message msg = Message.Create(this.Handle, EM_GETLINECOUNT, IntPtr.Zero, IntPtr.Zero);
                base.DefWndProc(ref msg);
                return msg.Result.ToInt32();
            }
        }

        [Description("The character index of a line in the control. The character index is the number of characters from the beginning of the edit control to the specified line.")]
        public Int32 LineIndex(int Index)
        {
            // This returns the character offset of the given zero-based line, or -1 if the line
            // index is out of range.
            Message msg = Message.Create(this.Handle, EM_LINEINDEX, (IntPtr)Index, IntPtr.Zero);
            base.DefWndProc(ref msg);
            return msg.Result.ToInt32();
        }


        [Description("The length of a line, in characters.")]
        public Int32 LineLength(int Index)
        {
            // Unlike LineIndex, this message takes a character index, not a line number, and
            // returns the length of the line that contains that character.
            Message msg = Message.Create(this.Handle, EM_LINELENGTH, (IntPtr)Index, IntPtr.Zero);
            base.DefWndProc(ref msg);
            return msg.Result.ToInt32();
        }



    }
    public class Helpers
    {
        /// <summary>
        /// This returns the first manifest resource whose name contains the search text, ignoring
        /// case, so a short name can match an unrelated resource. It returns null when nothing
        /// matches.
        /// </summary>
        private static string FindResource(Assembly assembly, string lookingFor)
        {
            string[] resourceNames = assembly.GetManifestResourceNames();
            foreach (string resourceName in resourceNames)
            {
                if (resourceName.ToLower().Contains(lookingFor.ToLower()))
                {
                    return resourceName;
                }
            }
            return null;
        }

        [Description("Loads an Icon from a named resource.")]
        public static Icon IconFromResource(Assembly assembly, string resourceName)
        {
            string sFound = FindResource(assembly, resourceName);
            if (!string.IsNullOrEmpty(sFound))
            {
                Stream stream = assembly.GetManifestResourceStream(sFound);
                if (stream != null)
                    return new Icon(stream);
            }
            return null;
        }

        [Description("Loads an Image from a named resource.")]
        public static Bitmap ImageFromResource(Assembly assembly, string resourceName)
        {
            Bitmap bmp = null;
            string sFound = FindResource(assembly, resourceName);
            if (!string.IsNullOrEmpty(sFound))
            {
                Stream stream = assembly.GetManifestResourceStream(sFound);
                if (stream != null)
                    bmp = new Bitmap(stream);
            }
            return bmp;
        }
        [Description("Loads a Text File as a string from a named resource.")]
        public static string TextFileFromResource(Assembly assembly, string resourceName)
        {
            string sFound = FindResource(assembly, resourceName);
            if (!string.IsNullOrEmpty(sFound))
            {
                using (Stream stream = assembly.GetManifestResourceStream(sFound))
                if (stream != null)
                {
                    StringBuilder sb = new StringBuilder();
                    byte[] buffer = new byte[4096];
                    char[] chars = new char[4096];
                    Decoder decoder = new UTF8Encoding().GetDecoder();
                    int n = stream.Read(buffer, 0, 4096);

                    // An empty resource yields an empty string, and so does a name that is not
                    // found.
                    if (n > 0) // abort if zero
                    {
                        while (n > 0) // stop when 0
                        {
                            // One decoder for all chunks keeps a UTF-8 character that is split
                            // across two chunks whole.
                            sb.Append(chars, 0, decoder.GetChars(buffer, 0, n, chars, 0));
                            // A short read is taken as the end of the stream.
                            if (n < 4096) { break; } // got all the remainder
                            n = stream.Read(buffer, 0, 4096);
                        }
                    }
                    return sb.ToString();
                }
            }
            return string.Empty;
        }
        public static string GetResourceString(Assembly assembly,string name)
        {
            // The resource base name is fixed, so this only works for assemblies that contain that
            // resources file.
            ResourceManager man = new ResourceManager("DataAffiliate.Properties.Resources", assembly);
            return man.GetString(name);
        }
        /// <summary>
        /// Decodes an interval E.g. 5s = 5,000ms[number times x 1000] 120n = 120
        /// Types:-
        /// Number of milliseconds (n)
        /// seconds (s)
        /// minutes (m)
        /// hours (h)
        /// number of days (d)
        /// number of weeks (w)
        /// </summary>
        /// <param name="interval">the interval to be decoded</param>
        /// <returns>the number of milliseconds</returns>
        public static long DecodeInterval(string interval)
        {
            // The last character is the unit and the rest is the number. For example, "2h" gives 2
            // * 60 * 60 * 1000 = 7,200,000 ms. An empty string throws here, and a bad number
            // throws in Parse.
            string sType = interval.Substring(interval.Length - 1, 1);
            string sInterval = interval.Substring(0, interval.Length - 1);

            if (sType.Equals("n", StringComparison.InvariantCultureIgnoreCase))
            {
                return Int64.Parse(sInterval);
            }
            else if (sType.Equals("s", StringComparison.InvariantCultureIgnoreCase))
            {
                return Int64.Parse(sInterval) * 1000;
            }
            else if (sType.Equals("m", StringComparison.InvariantCultureIgnoreCase))
            {
                return Int64.Parse(sInterval) * 60 * 1000;
            }
            else if (sType.Equals("h", StringComparison.InvariantCultureIgnoreCase))
            {
                return Int64.Parse(sInterval) * 60 * 60 * 1000;
            }
            else if (sType.Equals("d", StringComparison.InvariantCultureIgnoreCase))
            {
                return Int64.Parse(sInterval) * 24 * 60 * 60 * 1000;
            }
            else if (sType.Equals("w", StringComparison.InvariantCultureIgnoreCase))
            {
                // Values beyond about 15 million weeks overflow long without an error, because the
                // code is not in a checked context.
                return Int64.Parse(sInterval) * 7 * 24 * 60 * 60 * 1000;
            }
            else throw new OBMETROException(string.Format("Invalid interval type [{0}]. Must be n, s, m, h, d or w.",sType));
        }
        /// <summary>
        /// This returns defaultValue for null, empty, an unknown unit or an unparsable number.
        /// </summary>
        public static long DecodeInterval(string interval,long defaultValue)
        {
            if (string.IsNullOrEmpty(interval))
                return defaultValue;
            else
                try
                {
                    return DecodeInterval(interval);
                }
                catch (Exception)
                { return defaultValue; }
        }
        /// <summary>
        /// Returns a byte[] from a string - whatever that is
        /// </summary>
        /// <param name="str">the string</param>
        /// <returns>the calulated byte[]</returns>
        [Description("Encodes an ASCII string into a byte array")]
        public static byte[] StringToByteArray(string str)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }
        /// <summary>
        /// Returns a byte[] from pairs of hex characters
        /// </summary>
        /// <param name="HexPairs">the hex pairs, optionally separated by dashes</param>
        /// <returns>the corresponding byte[]</returns>
        public static byte[] HexPairsToByteArray(string HexPairs)
        {
            // remove any dashes - cosmetic
            if (HexPairs.IndexOf("-") >- 1) { HexPairs = HexPairs.Replace("-", ""); }

            // An odd-length string drops its final character. Any non-hex pair throws a
            // FormatException.
            int NumberChars = HexPairs.Length / 2;
            byte[] bytes = new byte[NumberChars];
            for (int i = 0; i < NumberChars; i++)
                bytes[i] = byte.Parse(HexPairs.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            return bytes;
        }
        /// <summary>
        /// Converts a byte[] to a Hex string without dashes
        /// </summary>
        /// <param name="a1">the byte[]</param>
        /// <returns>the converted string</returns>
        public static string ByteArrayToHexString(byte[] a1)
        {
            return ByteArrayToHexString(a1, false);
        }
        /// <summary>
        /// Converts a byte[] to a Hex string
        /// </summary>
        /// <param name="a1">The input [byte]</param>
        /// <param name="dashes">whether to include dashes</param>
        /// <returns>The converted string</returns>
        public static string ByteArrayToHexString(byte[] a1, bool dashes)
        {
            StringBuilder sb = new StringBuilder();
            if (a1 != null && a1.Length > 0)
            {
                foreach (byte b in a1)
                {
                    sb.Append(b.ToString("X2"));
                    if (dashes) { sb.Append("-"); }
                }
                // remove the trailing '-'
                if (dashes && sb[sb.Length - 1] == '-') { return sb.ToString(0, sb.Length - 1); }
            }
            return sb.ToString();
        }
    }
    /// <summary>
    /// A timeout base MessageBox class. Allows a default button to be set for use with the timout.
    /// Supports simple glass buttons.
    /// </summary>
    public class OBMETROTimeoutForm
    {
        [Flags()]
        public enum Buttons
        {
            None = 0x00000,
            Okay = 0x000001,
            Cancel = 0x000002,
            Ignore = 0x000004,
            Retry = 0x000008,
            Abort = 0x000010,
            Yes = 0x000020,
            No = 0x000040,
            /// <summary>
            /// The combined values are sums of distinct single bits, so + gives the same result as
            /// | here.
            /// </summary>
            OkayCancel = Okay + Cancel,
            RetryAbort = Retry + Abort,
            RetryAbortIgnore = RetryAbort + Ignore,
            YesNo = Yes + No,
            YesNoCanel = YesNo + Cancel
        }

        /// <summary>
        /// All state is static, so only one of these forms can be in use at a time; a second Show
        /// while one is open would overwrite _form, _timer and _button.
        /// </summary>
        private static DialogResult _result = DialogResult.OK;
        private static string _defText = String.Empty;

        private static Form _form;
        private static Button _button;
        private static Timer _timer;

        private static int MIN_WIDTH = 200;
        private static int DEFAULT_TIME = 30;

        private static int LABEL_BORDER_TOP = 10;
        private static int LABEL_BORDER_BOTTOM = 10;
        private static int LABEL_BORDER_LEFT = 5;
        private static int LABEL_BORDER_RIGHT = 5;
        private static int BUTTON_HEIGHT = 25;

        private static int _sec;

        public static DialogResult Show(string text)
        {
            return Show(text, false);
        }

        public static DialogResult Show(string text, bool glassButtons)
        {
            return Show(text, DEFAULT_TIME, glassButtons);
        }

        public static DialogResult Show(string text, int timeoutSecs)
        {
            return Show(text, timeoutSecs, false);
        }

        public static DialogResult Show(string text, int timeoutSecs, bool glassButtons)
        {
            Form obmetroForm = null;
            foreach (Form form in Application.OpenForms)
                if (form is OBMETROMainForm)
                {
                    obmetroForm = form;
                    break;
                }

            return Show(text, obmetroForm == null ? string.Empty : obmetroForm.Text, timeoutSecs, glassButtons);
        }
        public static DialogResult Show(string text, string title)
        {
            return Show(text, title, false);
        }

        public static DialogResult Show(string text, string title, bool glassButtons)
        {
            return Show(text, title, DEFAULT_TIME, glassButtons);
        }

        public static DialogResult Show(string text, string title, int timeoutSecs)
        {
            return Show(text, title, timeoutSecs, false);
        }

        public static DialogResult Show(string text, string title, int timeoutSecs, bool glassButtons)
        {
            Form obmetroForm = null;
            foreach (Form form in Application.OpenForms)
                if (form is OBMETROMainForm)
                {
                    obmetroForm = form;
                    break;
                }
            Icon icon = obmetroForm == null ? null : obmetroForm.Icon;
            if (string.IsNullOrEmpty(title)) title = obmetroForm == null ? string.Empty : obmetroForm.Text;
            SetupForm(text, timeoutSecs, obmetroForm, title, icon, Buttons.Okay, Buttons.Okay, glassButtons);
            // ShowDialog blocks until the form closes. The static fields are cleared afterwards,
            // so the event handlers must not run after this point.
            _form.ShowDialog();
            DialogResult result = _form.DialogResult;
            _timer.Enabled = false;
            _timer = null;
            _button = null;
            _form.Dispose();
            _form = null;
            return result;
        }

        public static DialogResult Show(string text, string title, Buttons buttons)
        {
            return Show(text, title, buttons, false);
        }

        public static DialogResult Show(string text, string title, Buttons buttons, bool glassButtons)
        {
            Buttons btnNone = Buttons.None;
            // For button sets that include a negative choice, the default (and so the timeout
            // result shown on screen) is that choice. Any other set uses the whole set as the
            // default, which matches no single button, so _button stays null.
            switch (buttons)
            {
                // the minimalistic ones, all form's will have OK/Cancel
                case Buttons.RetryAbort:
                    btnNone = Buttons.Abort;
                    break;
                case Buttons.OkayCancel:
                    btnNone = Buttons.Cancel;
                    break;
                case Buttons.RetryAbortIgnore:
                    btnNone = Buttons.Ignore;
                    break;
                case Buttons.YesNoCanel:
                    btnNone = Buttons.Cancel;
                    break;
                case Buttons.YesNo:
                    btnNone = Buttons.No;
                    break;
                // This combination of flags is matched before the default case, but it gives the
                // same result as the default case.
                case Buttons.Okay | Buttons.Yes | Buttons.No:
                    btnNone = buttons;
                    break;
                default:
                    btnNone = buttons;
                    break;
            }
            return Show(text, title, buttons, btnNone, DEFAULT_TIME, glassButtons);
        }

        public static DialogResult Show(string text, string title, Buttons buttons, Buttons defaultBtn)
        {
            return Show(text, title, buttons, defaultBtn, false);
        }
        public static DialogResult Show(string text, string title, Buttons buttons, Buttons defaultBtn, bool glassButtons)
        {
            return Show(text, title, buttons, defaultBtn, DEFAULT_TIME, glassButtons);
        }

        public static DialogResult Show(string text, string title, Buttons buttons, Buttons defaultBtn, int timeoutSecs)
        {
            return Show(text, title, buttons, defaultBtn, timeoutSecs, false);
        }
        public static DialogResult Show(string text, string title, Buttons buttons, Buttons defaultBtn, int timeoutSecs, bool glassButtons)
        {
            Form obmetroForm = null;
            foreach (Form form in Application.OpenForms)
                if (form.GetType().ToString().Contains("MainForm"))
                {
                    obmetroForm = form;
                    break;
                }
            Icon icon = obmetroForm == null ? null : obmetroForm.Icon;
            if (string.IsNullOrEmpty(title)) title = obmetroForm == null ? string.Empty : obmetroForm.Text;

            SetupForm(text, timeoutSecs, obmetroForm, title, icon, buttons, defaultBtn, glassButtons);
            _form.ShowDialog();
            DialogResult result = _form.DialogResult;
            _timer.Enabled = false;
            _timer = null;
            _button = null;
            _form.Dispose();
            _form = null;
            return result;
        }

        private static void SetupForm(string text, int timeout, Form parent,
            string title, Icon icon, Buttons buttons, Buttons defaultButton, bool glassButtons)
        {
            _sec = timeout;
            _form = new Form();
            Label label = new Label();
            Panel panel = new Panel();
            // This button is used only for its default size and height and as the AcceptButton; it
            // is never added to the panel. Passing None as the default keeps it from becoming
            // _button.
            Button okButton = NewButton(Buttons.Ignore, Buttons.None, glassButtons);

            _timer = new Timer();

            if (parent != null)
            {
                _form.Icon = parent.Icon;
                _form.Text = parent.Text;
            }
            if (icon != null) _form.Icon = icon;
            if (!string.IsNullOrEmpty(title)) _form.Text = title;

            _form.FormBorderStyle = FormBorderStyle.FixedDialog;
            _form.BackColor = SystemColors.Window;
            _form.TopMost = true;
            _form.MaximizeBox = false;
            _form.MinimizeBox = false;
            _form.ShowInTaskbar = true;
            _form.ShowIcon = _form.Icon != null;
            _form.StartPosition = FormStartPosition.CenterScreen;
            _form.FormClosing += new FormClosingEventHandler(_form_FormClosing);

            // These are the frame sizes (the window size minus the client size). They are measured
            // before any resizing and used to turn client sizes back into window sizes.
            int borderWidth = _form.Width - _form.ClientRectangle.Width;
            int captionHeight = _form.Height - _form.ClientRectangle.Height;

            label.Text = text;
            _form.Controls.Add(label);
            label.Location = new Point(LABEL_BORDER_LEFT, LABEL_BORDER_TOP);
            label.AutoSize = true;

            // set form width to fit label and some borders
            _form.Width = label.Width + LABEL_BORDER_LEFT + LABEL_BORDER_RIGHT + borderWidth;

            // but not smaller than the minimum
            if (_form.Width < MIN_WIDTH) _form.Width = MIN_WIDTH;

            panel.BackColor = SystemColors.ControlLight;

            // make sure all three buttons have same button size by default
            int btnWidth = okButton.Width;

            // add the configured button to the form
            if ((buttons & Buttons.Abort) != 0)
                panel.Controls.Add(NewButton(Buttons.Abort, defaultButton, glassButtons));

            if ((buttons & Buttons.Cancel) != 0)
                panel.Controls.Add(NewButton(Buttons.Cancel, defaultButton, glassButtons));

            if ((buttons & Buttons.Ignore) != 0)
                panel.Controls.Add(NewButton(Buttons.Ignore, defaultButton, glassButtons));

            if ((buttons & Buttons.No) != 0)
                panel.Controls.Add(NewButton(Buttons.No, defaultButton, glassButtons));

            if ((buttons & Buttons.Okay) != 0)
                panel.Controls.Add(NewButton(Buttons.Okay, defaultButton, glassButtons));

            if ((buttons & Buttons.Retry) != 0)
                panel.Controls.Add(NewButton(Buttons.Retry, defaultButton, glassButtons));

            if ((buttons & Buttons.Yes) != 0)
                panel.Controls.Add(NewButton(Buttons.Yes, defaultButton, glassButtons));

            int BtnCount = panel.Controls.Count;
            // Each button counts its own width plus a 5 pixel gap, so with 3 buttons of 75 the
            // width needed is 3 * 80 + 5 = 245.
            int TotalBtnWidth = BtnCount * (btnWidth + 5);
            int panelBorders = 5;
            int neededWidth = TotalBtnWidth + panelBorders;

            if (_form.ClientRectangle.Width < neededWidth)
                _form.Width = neededWidth + borderWidth;

            // The buttons are centred in the client area: n buttons of btnWidth with 5 pixel gaps,
            // plus a 5 pixel margin. For example, with 2 buttons of 75 in a 200 wide client area,
            // (200 - (150 + 5 + 5)) / 2 = 20.
            int buttonX = (_form.ClientRectangle.Width
                - (BtnCount * btnWidth + (BtnCount - 1) * 5 + 5)) / 2;

            foreach (Button btn in panel.Controls)
            {
                btn.Location = new Point(buttonX,5);
                buttonX += btnWidth + 5;

                // A button whose Tag matches the default becomes _button again here. NewButton has
                // already set it, so this is only a repeat for the buttons added to the panel.
                if ((Buttons)btn.Tag == defaultButton) _button = btn;
            }
            panel.Height = okButton.Height + 10;
            panel.Width = _form.ClientRectangle.Width;
            panel.Dock = DockStyle.Bottom;
            _form.Controls.Add(panel);

            // Enter chooses the default button.
            _form.AcceptButton = _button;
            // The form height is the caption, the label with its top and bottom margins, and the
            // button panel.
            _form.Height = (captionHeight + LABEL_BORDER_TOP + label.Height + LABEL_BORDER_BOTTOM + panel.Height);
            _timer.Interval = 1000;
            _timer.Tick += new EventHandler(_timer_Tick);
            _form.Shown += new EventHandler(_form_Shown);
        }

        static void _form_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window with the title bar close box gives Cancel, so the result becomes
            // the default button's result instead, unless the box has a Cancel button: then
            // Cancel is a choice of its own. With no single default it stays.
            if (_button != null)
                foreach (Control button in _button.Parent.Controls)
                    if (((Button)button).DialogResult == DialogResult.Cancel) return;
            if (_form.DialogResult == DialogResult.Cancel && _button != null) _form.DialogResult = _button.DialogResult;
        }

        private static Button NewButton(Buttons btn, Buttons def, bool glassButton)
        {
            if (glassButton)
            {
                OBMETROGlassButton gButton = new OBMETROGlassButton();
                gButton.Height = BUTTON_HEIGHT;
                gButton.Text = "&" + btn.ToString();
                gButton.Tag = btn;

                if (btn == def) { _button = gButton; _defText = gButton.Text; }
                switch (btn)
                {
                    case Buttons.Abort:
                        gButton.DialogResult = DialogResult.Abort;
                        gButton.BackColor = Color.Red;
                        gButton.GlowColor = Color.Pink;
                        break;
                    case Buttons.Cancel:
                        gButton.DialogResult = DialogResult.Cancel;
                        gButton.BackColor = Color.Red;
                        gButton.GlowColor = Color.Pink;
                        break;
                    case Buttons.Ignore:
                        gButton.DialogResult = DialogResult.Ignore;
                        gButton.BackColor = Color.Orange;
                        gButton.GlowColor = Color.PeachPuff;
                        break;
                    case Buttons.No:
                        gButton.DialogResult = DialogResult.No;
                        gButton.BackColor = Color.Red;
                        gButton.GlowColor = Color.Pink;
                        break;
                    case Buttons.Okay:
                        gButton.DialogResult = DialogResult.OK;
                        gButton.BackColor = Color.Green;
                        gButton.GlowColor = Color.LimeGreen;
                        break;
                    case Buttons.Retry:
                        gButton.DialogResult = DialogResult.Retry;
                        gButton.BackColor = Color.Blue;
                        gButton.GlowColor = Color.SkyBlue;
                        break;
                    case Buttons.Yes:
                        gButton.DialogResult = DialogResult.Yes;
                        gButton.BackColor = Color.Green;
                        gButton.GlowColor = Color.LimeGreen;
                        break;
                }
                return gButton;
            }
            else
            {
                Button bbutton = new Button();
                bbutton.Height = BUTTON_HEIGHT;
                bbutton.Text = "&" + btn.ToString();
                bbutton.Tag = btn;

                if (btn == def)
                {
                    _button = bbutton;
                    _defText = bbutton.Text;
                    _button.ForeColor = Color.Blue;
                }
                switch (btn)
                {
                    case Buttons.Abort:
                        bbutton.DialogResult = DialogResult.Abort;
                        break;
                    case Buttons.Cancel:
                        bbutton.DialogResult = DialogResult.Cancel;
                        break;
                    case Buttons.Ignore:
                        bbutton.DialogResult = DialogResult.Ignore;
                        break;
                    case Buttons.No:
                        bbutton.DialogResult = DialogResult.No;
                        break;
                    case Buttons.Okay:
                        bbutton.DialogResult = DialogResult.OK;
                        break;
                    case Buttons.Retry:
                        bbutton.DialogResult = DialogResult.Retry;
                        break;
                    case Buttons.Yes:
                        bbutton.DialogResult = DialogResult.Yes;
                        break;
                }
                return bbutton;
            }
        }

        private static void _timer_Tick(object sender, EventArgs e)
        {
            // A timeout of -1 means no countdown: the timer is never enabled in that case, and
            // this guard keeps the count from going further negative if a tick still arrives.
            if (_sec == -1) return;
            _sec--;
            // The form closes when the count reaches zero, so a timeout of 1 closes on the first
            // tick, about one second after the form is shown. A timeout of 0 or any negative value
            // other than -1 also closes on the first tick.
            if (_sec < 1)
            {
                _timer.Enabled = false;
                // The timed-out result is the default button's result, or OK (_result) when no
                // single button is the default.
                _form.DialogResult = _button == null ? _result : _button.DialogResult;
                _form.Close();
            }
            else
            {
                // Each tick shows the remaining seconds on the default button, e.g. "&Okay (29)"
                // after the first tick of a 30 second timeout. With no single default button the
                // count runs unseen.
                if (_button != null) _button.Text = _defText + " (" + _sec.ToString() + ")";
            }
        }

        private static void _form_Shown(object sender, EventArgs e)
        {
            // The countdown starts only once the form is on screen, so the time spent building the
            // form does not count against the timeout.
            _timer.Enabled = _sec > -1;
        }
    }
}
