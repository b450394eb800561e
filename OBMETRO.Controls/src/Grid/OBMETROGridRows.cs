/*
 * Keeps a grid's rows in the order they were added and invalidates the grid after each add or
 * removal so it redraws.
 */
using System.Collections.Generic;

namespace OBMETRO.Controls.Grid {
	public class OBMETROGridRows {
		private OBMETROGrid _grid;
		private List<OBMETROGridRow> _rows;

		public OBMETROGridRows(OBMETROGrid grid) {
			this._grid = grid;
			_rows = new List<OBMETROGridRow>();
		}

		public void AddRow(OBMETROGridRow row) {
			_rows.Add(row);
			_grid.Invalidate();
		}

		public OBMETROGridRow GetRow(int index) {
			return _rows[index];
		}

		public int Count { get { return _rows.Count; } }

		/// <summary>
		/// Removes only the row at index; later rows shift down one place.
		/// </summary>
		public void RemoveFrom(int index) {
			_rows.RemoveAt(index);
			_grid.Invalidate();
		}

		/// <summary>
		/// On an empty list the index is -1, so RemoveAt throws ArgumentOutOfRangeException.
		/// </summary>
		public void RemoveLast() {
			RemoveFrom(_rows.Count - 1);
		}
	}
}
