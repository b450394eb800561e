using System;
using System.ComponentModel;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// An event that needs to update the progress display.
	/// </summary>
	[Description("An event that needs to update the progress display.")]
	public class DataPluginProgressEventArgs : EventArgs
	{
		int _stage;
		int _step;
		string _text;
		/// <summary>
		/// This defaults to false, so the three-argument constructor always reports progress that
		/// is not an error.
		/// </summary>
		bool _isError = false;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="text">The text to display</param>
		/// <param name="stage">The stage within the number of steps</param>
		/// <param name="step">The number of steps out of the number of stages</param>
		public DataPluginProgressEventArgs( string text, int stage, int step )
		{
			// Stage and step are stored with no range check. Values that are negative or greater
			// than the announced maximums are passed through unchanged.
			_stage = stage;
			_step = step;
			_text = text;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="text">The text to display</param>
		/// <param name="stage">The stage within the number of steps</param>
		/// <param name="step">The number of steps out of the number of stages</param>
		/// <param name="isError">Indicates that the text is an error message</param>
		public DataPluginProgressEventArgs( string text, int stage, int step, bool isError )
		{
			// Same as the constructor above, but it also sets the error flag.
			_stage = stage;
			_step = step;
			_text = text;
			_isError = isError;
		}

		/// <summary>
		/// The stage that we are at.
		/// </summary>
		[Description("The stage that we are at.")]
		public int Stage
		{
			get
			{
				return _stage;
			}
		}

		/// <summary>
		/// The step within that stage that we are at.
		/// </summary>
		[Description("The step within that stage that we are at.")]
		public int Step
		{
			get
			{
				return _step;
			}
		}

		/// <summary>
		/// The text to display in the progress.
		/// </summary>
		[Description("The text to display in the progress.")]
		public string Text
		{
			get
			{
				return _text;
			}
		}

		/// <summary>
		/// Indicates that the progress has errored.
		/// </summary>
		[Description("Indicates that the progress has errored.")]
		public bool IsError
		{
			get
			{
				return _isError;
			}
		}

	} // class
}
