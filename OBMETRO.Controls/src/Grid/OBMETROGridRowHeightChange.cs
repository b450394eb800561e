using System;

namespace OBMETRO.Controls.Grid {
	/// <summary>
	/// A row dragged to a new height: its index and its heights before and after.
	/// </summary>
	public class OBMETROGridRowHeightChange : EventArgs {
		private int _row, _previous, _new;

		public OBMETROGridRowHeightChange(int rowNumber, int previousHeight, int newHeight) {
			_row = rowNumber;
			_previous = previousHeight;
			_new = newHeight;
		}

		public int RowNumber { get { return _row; } }

		public int PreviousHeight { get { return _previous; } }

		public int NewHeight { get { return _new; } }
	}
}
