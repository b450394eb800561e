using System.Collections.Generic;

namespace OBMETRO.Controls.Grid {
	/// <summary>
	/// Keeps columns in display order, and each change repaints the owning grid.
	/// </summary>
	public class OBMETROGridColumns {
		private OBMETROGrid _grid;
		private List<OBMETROGridColumn> _cols;

		public OBMETROGridColumns(OBMETROGrid grid) {
			this._grid = grid;
			_cols = new List<OBMETROGridColumn>();
		}

		public void AddColumn(OBMETROGridColumn column) {
			_cols.Add(column);
			_grid.Invalidate();
		}

		public OBMETROGridColumn GetColumn(int index) {
			return _cols[index];
		}

		public int Count { get { return _cols.Count; } }

		public void RemoveLast() {
			_cols.RemoveAt(_cols.Count - 1);
			_grid.Invalidate();
		}
	}
}
