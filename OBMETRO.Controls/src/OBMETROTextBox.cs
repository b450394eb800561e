using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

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
}
