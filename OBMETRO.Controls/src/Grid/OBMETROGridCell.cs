/*
 * Holds one grid cell's fixed column and row plus its data, header flag, margin and text color.
 * Each setter calls Invalidate on the owning grid so the change gets redrawn, which means the grid
 * passed to a constructor must not be null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OBMETRO.Controls.Grid {
	[Serializable]
	public class OBMETROGridCell {
		private OBMETROGrid _grid;
		private int _row, _col;
		private object _data;
		private bool _isHeader;
		private Padding _margin = new Padding(3, 3, 3, 3);
		private Color _textColor = SystemColors.ControlText;

		public OBMETROGridCell(OBMETROGrid grid, int column, int row, object data) {
			_grid = grid;
			_row = row;
			_col = column;
			// Data is set through its property after _grid is assigned, so constructing a cell
			// already invalidates the grid; setting it before _grid would dereference null.
			this.Data = data;
		}

		public OBMETROGridCell(OBMETROGrid grid, int column, int row, object data, bool isHeader) {
			_grid = grid;
			_row = row;
			_col = column;
			this.Data = data;
			this.IsHeader = isHeader;
		}

		public int Row { get { return _row; } }

		public int Column { get { return _col; } }

		public bool IsHeader {
			get { return _isHeader; }
			set {
				// Unlike the other setters, an unchanged value returns here without invalidating
				// the grid.
				if(this._isHeader == value) return;
				_isHeader = value;
				_grid.Invalidate();
			}
		}

		public object Data {
			get { return _data; }
			set { this._data = value; _grid.Invalidate(); }
		}

		public Padding Margin {
			get { return _margin; }
			set { _margin = value; _grid.Invalidate(); }
		}

		public Color TextColor {
			get { return _textColor; }
			set { _textColor = value; _grid.Invalidate(); }
		}

	}
}
