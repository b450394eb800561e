using System.ComponentModel;
using System.Drawing;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// Base for printer plugins. Every printer member here is abstract, and Caption, Information
	/// and Version stay abstract from ClientPluginBase, so a concrete printer plugin implements all
	/// of them. It inherits the plugin defaults: Timeout of 5, no menu items, and CleanUp and
	/// UpdateSettings that do nothing. This class keeps no state, so print-job state belongs to the
	/// subclass: the start/end document and page calls, LastError, the reader names collected by
	/// AddReaderName, and IsConnected. LastError returns the number that ErrorMessage turns into
	/// display text, so the two must use the same numbering.
	/// </summary>
	[Description("Abstract class to sub class from for a Printer Data Plugin. Use this class if you are going to be personalizing and printing cards.")]
	public abstract class ClientPrinterBase : ClientPluginBase, IClientPrinterBase
	{
		/// <summary>
		/// Aborts a print job that has been sent to a printer.
		/// </summary>
		/// <returns>True if the job was aborted, false otherwise.</returns>
		public abstract bool AbortDoc();

		/// <summary>
		/// Ends a print job.
		/// </summary>
		/// <returns>True if the document was ended, false otherwise</returns>
		public abstract bool EndDoc();

		/// <summary>
		/// Ends a page of a print job
		/// </summary>
		/// <returns>True if the page was ended successfully, false otherwise.</returns>
		public abstract bool EndPage();

		/// <summary>
		/// Determines if a reader is a printer.
		/// </summary>
		/// <param name="readerName">The name of the reader.</param>
		/// <returns>True if the reader is the printer, false otherwise.</returns>
		public abstract bool IsReaderPrinter( string readerName );

		/// <summary>
		/// Prints a job to the given Printer.
		/// </summary>
		/// <param name="frontData">The information to print onto the front of the card.</param>
		/// <param name="backData">The information to print onto the back of the card.</param>
		public abstract void Print( CardPrintData frontData, CardPrintData backData );

		/// <summary>
		/// Resets the printer.
		/// </summary>
		public abstract void ResetPrinter();

		/// <summary>
		/// Sets the topcoat on the entire surface
		/// </summary>
		/// <param name="toFront">True if to set the topcoat on the front of the card</param>
		/// <param name="toBack">True if to set the topcoat on the back of the card</param>
		public abstract void SetTopCoat( bool toFront, bool toBack );

		/// <summary>
		/// Executes the StartSmartcard function.
		/// </summary>
		/// <param name="okay">True if the operation returned was okay, false otherwise.</param>
		/// <returns>True if the operation was successful, false otherwise</returns>
		public abstract bool SmartcardContinue( bool okay );

		/// <summary>
		/// Starts a print job.
		/// </summary>
		/// <param name="printFront">True to print the front of the card, false otherwise.</param>
		/// <param name="printBack">True to print the back of the card, false otherwise</param>
		/// <returns>True if document was started, false otherwise</returns>
		public abstract bool StartDoc( bool printFront, bool printBack );

		/// <summary>
		/// Starts the page for printing.
		/// </summary>
		/// <returns>True if the page started, false otherwise.</returns>
		public abstract bool StartPage();

		/// <summary>
		/// Tests a printer to see if it is ready to use
		/// </summary>
		/// <returns>True if printer is ready, false otherwise.</returns>
		public abstract bool Test();




		/// <summary>
		/// Returns the error message as a string.
		/// </summary>
		/// <param name="errorNum">The error returned from LastError</param>
		/// <returns>The string to display</returns>
		public abstract string ErrorMessage( int errorNum );

		/// <summary>
		/// Adds a name to the internal list if the given name contains the printer name.
		/// </summary>
		/// <param name="readerName">The name of the reader.</param>
		/// <remarks>
		/// This creates a list of reader names that have the printer name within it. e.g
		/// ReadName  Printer Name   Match
		/// AAA BBB   AAA            Yes
		/// AAA BBB   BBB            Yes
		/// AAA BBB   CCC            No
		/// </remarks>
		public abstract void AddReaderName( string readerName );

		/// <summary>
		/// Indicates if the printer can print two-sided cards
		/// </summary>
		public abstract bool CanPrintDoubleSided { get; }

		/// <summary>
		/// Indicates if the printer can write to smartcards
		/// </summary>
		public abstract bool CanWriteSmartcard { get; }

		/// <summary>
		/// Returns the last error received by the printer.
		/// </summary>
		/// <returns>The error number.</returns>
		public abstract int LastError { get; }

		/// <summary>
		/// The Printer Image as a Bitmap
		/// </summary>
		public abstract Bitmap PrinterImage { get; }

		/// <summary>
		/// The name of the printer.
		/// </summary>
		public abstract string PrinterName { get; }

		/// <summary>
		/// Indicates if the printer is connected to the plugin.
		/// </summary>
		public abstract bool IsConnected { get; }
	}
}
