/*
 * Holds one grid column's width and header text; setting either, including the width set by the
 * constructor, repaints the owning grid through Invalidate.
 */
namespace OBMETRO.Controls.Grid {
	public class OBMETROGridColumn {
		private OBMETROGrid _grid;
		private int _width;
		private string _text;

		public int Width {
			get { return _width; }
			set { _width = value; _grid.Invalidate(); }    // Force redraw as well
		}

		public string HeaderText {
			get { return _text; }
			set { _text = value; _grid.Invalidate(); }    // Force redraw as well
		}

		public OBMETROGridColumn(OBMETROGrid grid, int width) {
			_grid = grid;
			this.Width = width;
		}
	}
}
