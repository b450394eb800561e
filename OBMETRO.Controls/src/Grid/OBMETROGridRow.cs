/*
 * Holds a grid row's height and header text. Both setters invalidate the owning grid, and the
 * constructor goes through Height, so creating a row invalidates the grid too.
 */
namespace OBMETRO.Controls.Grid {
	public class OBMETROGridRow {
		private OBMETROGrid _grid;
		private int _height;
		private string _text;

		public int Height {
			get { return _height; }
			set { _height = value; _grid.Invalidate(); }    // Force redraw as well
		}

		public string HeaderText {
			get { return _text; }
			set { _text = value; _grid.Invalidate(); }    // Force redraw as well
		}

		public OBMETROGridRow(OBMETROGrid grid, int height) {
			_grid = grid;
			this.Height = height;
		}
	}
}
