using System;

namespace OBMETRO.Controls.Grid {
	/// <summary>
	/// A column dragged to a new width: its index and its widths before and after.
	/// </summary>
	public class OBMETROGridColumnWidthChange : EventArgs {
		private int _column, _previous, _new;

		public OBMETROGridColumnWidthChange(int columnNumber, int previousWidth, int newWidth) {
			_column = columnNumber;
			_previous = previousWidth;
			_new = newWidth;
		}

		public int ColumnNumber { get { return _column; } }

		public int PreviousWidth { get { return _previous; } }

		public int NewWidth { get { return _new; } }
	}
}
