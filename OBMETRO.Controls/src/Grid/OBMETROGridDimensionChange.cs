using System;

namespace OBMETRO.Controls.Grid {
	/// <summary>
	/// The grid's column and row counts after a change of either.
	/// </summary>
	public class OBMETROGridDimensionChange : EventArgs {
		private int _columns, _rows;

		public OBMETROGridDimensionChange(int columnCount, int rowCount) {
			_columns = columnCount;
			_rows = rowCount;
		}

		public int ColumnCount { get { return _columns; } }

		public int RowCount { get { return _rows; } }
	}
}
