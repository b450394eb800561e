/*
 * Extends the text box with line queries that send edit-control messages to the default window
 * procedure, so counts and positions follow the control's own word wrapping rather than line
 * breaks in Text. Reading Handle creates the window if it does not exist yet.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

namespace OBMETRO.SmartCard.Client.Controls
{
	[Description("A text box with the ability to return the number of lines and their content - not based upon crlf as the standard one is.")]
	public class OBMETROTextBox : TextBox
	{
      const int EM_GETLINECOUNT = 0xba;
			const int EM_LINEINDEX = 187;
			const int EM_LINELENGTH = 193;
		
			public OBMETROTextBox()
			{
				// Wrapped lines only exist in a multiline edit control.
				this.Multiline = true;
			}
			
			[Description("The number of lines contained by the control.")]
			public int LineCount
			{
				get
					{ 
						// Prepare the Message struct
						Message msg = Message.Create(this.Handle, EM_GETLINECOUNT, IntPtr.Zero, IntPtr.Zero);
						// The native edit control handles the message and puts its answer in
						// msg.Result.
						DefWndProc(ref msg);
						return msg.Result.ToInt32(); 
					}
			}
			
			[Description("The character index of a line in the control. The character index is the number of characters from the beginning of the edit control to the specified line.")]
			public int LineIndex(int Index)
			{
						Message msg = Message.Create(this.Handle, EM_LINEINDEX, new IntPtr(Index), IntPtr.Zero);
						DefWndProc(ref msg);
				
				return msg.Result.ToInt32();
					
			}
			
			[Description("The length of a line, in characters.")]
			public int LineLength(int Index)
			{
						// This message takes a character index, not a line number, so the length
						// of line n is LineLength(LineIndex(n)).
						Message msg = Message.Create(this.Handle, EM_LINELENGTH, new IntPtr(Index), IntPtr.Zero);
						DefWndProc(ref msg);
				
				return msg.Result.ToInt32();
			}
	}
}
