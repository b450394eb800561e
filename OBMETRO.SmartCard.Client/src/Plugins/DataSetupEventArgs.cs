using System;
using System.ComponentModel;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// An event that resets the number of steps within a stage.
	/// </summary>
	[Description("An event that resets the number of steps within a stage.")]
	public class DataPluginStepSetupEventArgs : EventArgs
	{
		/// <summary>
		/// Set only in the constructor. The event carries the new step count for the current stage.
		/// </summary>
		int _max;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="stepMax">The number of steps within this stage.</param>
		public DataPluginStepSetupEventArgs( int stepMax )
		{
			// No range check, so a value of zero or below reaches the handler unchanged.
			_max = stepMax;
		}

		/// <summary>
		/// The new number of steps.
		/// </summary>
		[Description("The new number of steps.")]
		public int StepMax
		{
			get
			{
				return _max;
			}
		}
	}

	/// <summary>
	/// An event that resets the number of stages within a conversation.
	/// </summary>
	[Description("An event that resets the number of stages within a conversation.")]
	public class DataPluginStageSetupEventArgs : EventArgs
	{
		/// <summary>
		/// Set only in the constructor. The event carries the new stage count for a conversation.
		/// </summary>
		int _max;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="stageMax">The number of stages.</param>
		public DataPluginStageSetupEventArgs( int stageMax )
		{
			// No range check, so a value of zero or below reaches the handler unchanged.
			_max = stageMax;
		}

		/// <summary>
		/// The new number of stages.
		/// </summary>
		[Description("The new number of stages.")]
		public int StageMax
		{
			get
			{
				return _max;
			}
		}
	}
}
