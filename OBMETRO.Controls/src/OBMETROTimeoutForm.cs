/*
 * Shows a modal message box with a chosen set of buttons that closes itself after a countdown and
 * returns the default button's result. The many Show overloads fill in the missing title, timeout,
 * buttons and default button. The full overloads then look up an open main form for the icon and
 * fallback title and call SetupForm, which builds the dialog into the static fields. They run
 * ShowDialog, stop the timer, clear the fields and dispose the form. Once the form is shown, a
 * one-second timer counts _sec down on the default button's caption and, at zero, closes the form
 * with that button's result, while FormClosing turns a close-box exit into that same result.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace OBMETRO.Controls
{
    /// <summary>
    /// A timeout base MessageBox class. Allows a default button to be set for use with the timout.
    /// Supports simple glass buttons.
    /// </summary>
    public class OBMETROTimeoutForm
    {
        /// <summary>
        /// Each single button is its own bit, so combinations built with + equal a bitwise OR, e.g.
        /// OkayCancel = 1 + 2 = 3; SetupForm tests each bit to decide which buttons appear.
        /// </summary>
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
            OkayCancel = Okay + Cancel,
            RetryAbort = Retry + Abort,
            RetryAbortIgnore = RetryAbort + Ignore,
            YesNo = Yes + No,
            YesNoCanel = YesNo + Cancel
        }

        /// <summary>
        /// Result given on timeout when no single button is the default (_button is null); nothing
        /// shown here changes it.
        /// </summary>
        private static DialogResult _result = DialogResult.OK;
        /// <summary>
        /// Caption of the default button without its countdown suffix, saved by NewButton so
        /// _timer_Tick can rebuild the text each second.
        /// </summary>
        private static string _defText = String.Empty;

        /// <summary>
        /// The dialog, its default button and its timer are held statically from SetupForm until
        /// the Show overload that called it clears them, and the event handlers read them from
        /// here.
        /// </summary>
        private static Form _form;
        private static Button _button;
        private static Timer _timer;

        private static int MIN_WIDTH = 200;
        /// <summary>
        /// Timeout in seconds for overloads that take no timeoutSecs.
        /// </summary>
        private static int DEFAULT_TIME = 30;

        /// <summary>
        /// Pixel margins around the message label; the top and bottom margins enter the form
        /// height, the left and right ones its width.
        /// </summary>
        private static int LABEL_BORDER_TOP = 10;
        private static int LABEL_BORDER_BOTTOM = 10;
        private static int LABEL_BORDER_LEFT = 5;
        private static int LABEL_BORDER_RIGHT = 5;
        private static int BUTTON_HEIGHT = 25;

        /// <summary>
        /// Seconds left in the countdown. A negative value means no countdown, because _form_Shown
        /// only enables the timer when _sec is above -1.
        /// </summary>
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

        /// <summary>
        /// Uses the caption of the first open OBMETROMainForm as the title, or an empty string when
        /// none is open, in which case the called overload searches again and leaves the title
        /// empty.
        /// </summary>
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

        /// <summary>
        /// Shows a single Okay button that is also the default, so a timeout returns OK and the
        /// countdown appears on that button.
        /// </summary>
        public static DialogResult Show(string text, string title, int timeoutSecs, bool glassButtons)
        {
            Form obmetroForm = null;
            foreach (Form form in Application.OpenForms)
                if (form is OBMETROMainForm)
                {
                    obmetroForm = form;
                    break;
                }
            // The main form's icon is used when one is found, and its caption replaces a null or
            // empty title.
            Icon icon = obmetroForm == null ? null : obmetroForm.Icon;
            if (string.IsNullOrEmpty(title)) title = obmetroForm == null ? string.Empty : obmetroForm.Text;
            SetupForm(text, timeoutSecs, obmetroForm, title, icon, Buttons.Okay, Buttons.Okay, glassButtons);
            // ShowDialog blocks until a button click, the close box or the timer closes the form;
            // the result is read before the form is disposed.
            _form.ShowDialog();
            DialogResult result = _form.DialogResult;
            // Stopping the timer and clearing the static fields lets the next call start from a
            // null _button, which SetupForm relies on when no button matches the default.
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
            // A default that equals one shown button makes the timeout return that button's
            // result; a default that matches none leaves _button null, so the timeout returns OK
            // with no visible countdown.
            Buttons defaultBtn = Buttons.None;
            switch (buttons)
            {
                // the minimalistic ones, all form's will have OK/Cancel
                case Buttons.RetryAbort:
                    defaultBtn = Buttons.Abort;
                    break;
                case Buttons.OkayCancel:
                    defaultBtn = Buttons.Cancel;
                    break;
                case Buttons.RetryAbortIgnore:
                    defaultBtn = Buttons.Ignore;
                    break;
                case Buttons.YesNoCanel:
                    defaultBtn = Buttons.Cancel;
                    break;
                case Buttons.YesNo:
                    defaultBtn = Buttons.No;
                    break;
                // Here and in the default branch the default is the buttons value itself. For a
                // single button that is the button; for a combination such as Okay|Yes (0x21) no
                // button's Tag equals it, so there is no single default.
                case Buttons.Okay | Buttons.Yes | Buttons.No:
                    defaultBtn = buttons;
                    break;
                default:
                    defaultBtn = buttons;
                    break;
            }
            return Show(text, title, buttons, defaultBtn, DEFAULT_TIME, glassButtons);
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
        /// <summary>
        /// Unlike the other overloads, this picks the first open form whose type's full name
        /// contains "MainForm" rather than testing for OBMETROMainForm.
        /// </summary>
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

            // Same sequence as the Okay-only overload, but with the caller's buttons and default.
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

        /// <summary>
        /// Builds the dialog: it sizes the form around the message, lays out the buttons centred in
        /// a bottom panel, records the default button and hooks the timer and events; nothing
        /// starts until Show calls ShowDialog.
        /// </summary>
        private static void SetupForm(string text, int timeout, Form parent,
            string title, Icon icon, Buttons buttons, Buttons defaultButton, bool glassButtons)
        {
            _sec = timeout;
            _form = new Form();
            Label label = new Label();
            Panel panel = new Panel();
            // This button is never added to the form; it only provides the width and height used
            // to space the real buttons and size the panel.
            Button okButton = NewButton(Buttons.Ignore, Buttons.None, glassButtons);

            _timer = new Timer();

            if (parent != null)
            {
                // The parent's icon and caption are applied first so that a non-null icon or
                // non-empty title passed in overrides them.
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

            // Measured on the fresh form before any resizing: the non-client width and height
            // (borders and caption) are added back later so the client area fits the label and the
            // buttons.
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

            // The panel holds only buttons, which FormClosing relies on when it casts every
            // control in _button.Parent.Controls to Button.
            panel.BackColor = SystemColors.ControlLight;

            // make sure all three buttons have same button size by default
            int btnWidth = okButton.Width;

            // add the configured button to the form
            if ((buttons & Buttons.Abort) != 0)
                panel.Controls.Add(NewButton(Buttons.Abort, defaultButton, glassButtons));

            // The order of these checks fixes the left-to-right order: Abort, Cancel, Ignore, No,
            // Okay, Retry, Yes, so YesNo shows No before Yes.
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

            // Each button takes its width plus a 5 pixel gap, plus 5 more for the panel edge;
            // three buttons of width 75 need 3 * 80 + 5 = 245 client pixels, and the form widens
            // to that plus borderWidth if narrower.
            int BtnCount = panel.Controls.Count;
            int TotalBtnWidth = BtnCount * (btnWidth + 5);
            int panelBorders = 5;
            int neededWidth = TotalBtnWidth + panelBorders;

            if (_form.ClientRectangle.Width < neededWidth)
                _form.Width = neededWidth + borderWidth;

            // Starts the first button so the row is centred: with a client width of 245, three
            // buttons of 75 and gaps of 5, (245 - (225 + 10 + 5)) / 2 = 2.
            int buttonX = (_form.ClientRectangle.Width
                - (BtnCount * btnWidth + (BtnCount - 1) * 5 + 5)) / 2;

            foreach (Button btn in panel.Controls)
            {
                btn.Location = new Point(buttonX,5);
                buttonX += btnWidth + 5;

                // Tag comparison finds the same button NewButton marked as default; when no Tag
                // matches, _button keeps the null left by the previous Show cleanup.
                if ((Buttons)btn.Tag == defaultButton) _button = btn;
            }
            // Button height plus 5 pixels above and below; docking to the bottom keeps the panel
            // under the label whatever width the form takes.
            panel.Height = okButton.Height + 10;
            panel.Width = _form.ClientRectangle.Width;
            panel.Dock = DockStyle.Bottom;
            _form.Controls.Add(panel);

            // Enter chooses the default button.
            _form.AcceptButton = _button;
            // Sums caption, top margin, label, bottom margin and button panel, so the label's
            // auto-sized height sets the dialog height.
            _form.Height = (captionHeight + LABEL_BORDER_TOP + label.Height + LABEL_BORDER_BOTTOM + panel.Height);
            // A 1000 ms interval makes each tick one second of _sec. The timer is only enabled
            // from the Shown event, so the countdown starts when the dialog is visible.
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
            // Button clicks and the timer set a non-Cancel result before closing, so they pass
            // through unchanged; only a Cancel result with a default button present is replaced.
            if (_form.DialogResult == DialogResult.Cancel && _button != null) _form.DialogResult = _button.DialogResult;
        }

        /// <summary>
        /// Creates one button for the given kind; when it is the default it also becomes _button
        /// and its caption is saved in _defText.
        /// </summary>
        private static Button NewButton(Buttons btn, Buttons def, bool glassButton)
        {
            if (glassButton)
            {
                OBMETROGlassButton gButton = new OBMETROGlassButton();
                gButton.Height = BUTTON_HEIGHT;
                // The leading "&" makes the first letter an Alt mnemonic, e.g. "&Okay" answers
                // Alt+O; the Tag keeps the enum value for SetupForm's default match.
                gButton.Text = "&" + btn.ToString();
                gButton.Tag = btn;

                if (btn == def) { _button = gButton; _defText = gButton.Text; }
                // Glass buttons get colours by kind: Abort, Cancel and No are red; Okay and Yes
                // are green; Ignore is orange; Retry is blue.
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
                Button button = new Button();
                button.Height = BUTTON_HEIGHT;
                button.Text = "&" + btn.ToString();
                button.Tag = btn;

                if (btn == def)
                {
                    _button = button;
                    _defText = button.Text;
                    // Plain buttons have no colour scheme, so the default is marked by blue text
                    // instead.
                    _button.ForeColor = Color.Blue;
                }
                // Setting DialogResult makes a click close the modal form with that result, with
                // no click handler needed.
                switch (btn)
                {
                    case Buttons.Abort:
                        button.DialogResult = DialogResult.Abort;
                        break;
                    case Buttons.Cancel:
                        button.DialogResult = DialogResult.Cancel;
                        break;
                    case Buttons.Ignore:
                        button.DialogResult = DialogResult.Ignore;
                        break;
                    case Buttons.No:
                        button.DialogResult = DialogResult.No;
                        break;
                    case Buttons.Okay:
                        button.DialogResult = DialogResult.OK;
                        break;
                    case Buttons.Retry:
                        button.DialogResult = DialogResult.Retry;
                        break;
                    case Buttons.Yes:
                        button.DialogResult = DialogResult.Yes;
                        break;
                }
                return button;
            }
        }

        /// <summary>
        /// With a 30 second timeout, ticks 1 to 29 show 29 down to 1 and tick 30 brings _sec to 0
        /// and closes the form; a 0 timeout closes on the first tick as _sec becomes -1.
        /// </summary>
        private static void _timer_Tick(object sender, EventArgs e)
        {
            // A value of -1 marks no countdown, so a stray tick does nothing.
            if (_sec == -1) return;
            _sec--;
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

        /// <summary>
        /// Starts the countdown once the form is on screen; any negative timeout leaves the timer
        /// off, so the dialog waits for the user.
        /// </summary>
        private static void _form_Shown(object sender, EventArgs e)
        {
            _timer.Enabled = _sec > -1;
        }
    }
}
