/*
 * Wraps an OBMETROGrid in a panel that fills this control and scrolls when the grid is larger than
 * it. The non-grid background color and the background image members go to the panel, not the
 * grid. The grid's DimensionsChanged, ColumnWidthChanged and RowHeightChanged events are raised
 * again from this control with itself as sender. The registry methods add this control's Name to
 * each call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OBMETRO.Controls.Grid;

namespace OBMETRO.Controls {
	[ToolboxBitmap(typeof(OBMETROScrollGrid), "OBMETROScrollGrid.bmp")]
	public partial class OBMETROScrollGrid : UserControl {
		/// <summary>
		/// Hosts a OBMETROGrid inside an auto-scrolling panel, so a grid larger than this control
		/// can be scrolled; most members below only forward to the inner grid.
		/// </summary>
		public OBMETROScrollGrid() {
			// Creates the panel and grid and wires the grid's events to the handlers below; every
			// wrapper member dereferences grid or panel, so none may be used before this runs.
			InitializeComponent();
		}

		#region Events

		/// <summary>
		/// Raised by grid_DimensionsChanged; its name differs from the grid's DimensionsChanged
		/// event.
		/// </summary>
		public event EventHandler<OBMETROGridDimensionChange> DimensionChanged;
		public event EventHandler<OBMETROGridColumnWidthChange> ColumnWidthChanged;
		public event EventHandler<OBMETROGridRowHeightChange> RowHeightChanged;

		#endregion

		#region Event handling

		private void OBMETROScrollGrid_SizeChanged(object sender, EventArgs e) {
			// Keeps the panel matching this control's size whenever this control is resized.
			panel.Size = this.Size;
		}

		#endregion

		#region Wrapping OBMETROGrid

		#region Methods

		/// <summary>
		/// Sizes the inner grid, not this control; when the grid is larger than the panel, the
		/// panel's AutoScroll shows scroll bars.
		/// </summary>
		public Size GridSize {
			get { return grid.Size; }
			set { grid.Size = value; }
		}

		public int GridHeight {
			get { return grid.Height; }
			set { grid.Height = value; }
		}

		public int GridWidth {
			get { return grid.Width; }
			set { grid.Width = value; }
		}

		public int RowCount {
			get { return grid.RowCount; }
			set { grid.RowCount = value; }
		}

		public int ColumnCount {
			get { return grid.ColumnCount; }
			set { grid.ColumnCount = value; }
		}

		/// <summary>
		/// Takes the column first, then the row, like the grid call it forwards to.
		/// </summary>
		public OBMETROGridCell GetCell(int column, int row) {
			return grid.GetCell(column, row);
		}

		public void SetCell(int column, int row, object data) {
			grid.SetCell(column, row, data);
		}

		public void SetCell(int column, int row, object data, Color textColor) {
			grid.SetCell(column, row, data, textColor);
		}

		public OBMETROGridColumns Columns {
			get { return grid.Columns; }
		}

		private void grid_DimensionsChanged(object sender, OBMETROGridDimensionChange e) {
			// Raised only when something is subscribed; the sender becomes this control, while the
			// event data object is passed through unchanged.
			if(DimensionChanged != null) DimensionChanged(this, e);
		}

		#endregion

		#region Properties

		public int HeaderColumn {
			get { return grid.HeaderColumn; }
			set { grid.HeaderColumn = value; }
		}

		public int HeaderRow {
			get { return grid.HeaderRow; }
			set { grid.HeaderRow = value; }
		}

		public bool AllowResizeColumn {
			get { return grid.AllowResizeColumn; }
			set { grid.AllowResizeColumn = value; }
		}

		public bool AllowResizeRow {
			get { return grid.AllowResizeRow; }
			set { grid.AllowResizeRow = value; }
		}

		public int DefaultColumnWidth {
			get { return grid.DefaultColumnWidth; }
			set { grid.DefaultColumnWidth = value; }
		}

		public int DefaultRowHeight {
			get { return grid.DefaultRowHeight; }
			set { grid.DefaultRowHeight = value; }
		}

		public Color HeaderBackgroundColor {
			get { return grid.HeaderColor; }
			set { grid.HeaderColor = value; }
		}

		public Color HeaderTextColor {
			get { return grid.HeaderTextColor; }
			set { grid.HeaderTextColor = value; }
		}

		public Color CellBackgroundColor {
			get { return grid.CellColor; }
			set { grid.CellColor = value; }
		}

		public Color CellTextColor {
			get { return grid.CellTextColor; }
			set { grid.CellTextColor = value; }
		}

		/// <summary>
		/// Applied to the panel, whose color shows wherever the grid does not cover it.
		/// </summary>
		public Color NonGridBackgroundColor {
			get { return panel.BackColor; }
			set { panel.BackColor = value; }
		}

		public Color GridLineColor {
			get { return grid.GridLineColor; }
			set { grid.GridLineColor = value; }
		}

		public bool ShowGridLines {
			get { return grid.ShowGridLines; }
			set { grid.ShowGridLines = value; }
		}

		public bool Header3d {
			get { return grid.Header3d; }
			set { grid.Header3d = value; }
		}

		/// <summary>
		/// Applied to the panel, not to this control or the grid.
		/// </summary>
		public Image BackgroundImage {
			get { return panel.BackgroundImage; }
			set { panel.BackgroundImage = value; }
		}

		public ImageLayout BackgroundImageLayout {
			get { return panel.BackgroundImageLayout; }
			set { panel.BackgroundImageLayout = value; }
		}

		private void grid_ColumnWidthChanged(object sender, OBMETROGridColumnWidthChange e) {
			// Same pattern as grid_DimensionsChanged: raised only when subscribed, with this
			// control as sender.
			if(ColumnWidthChanged != null) ColumnWidthChanged(this, e);
		}

		private void grid_RowHeightChanged(object sender, OBMETROGridRowHeightChange e) {
			// Same pattern as grid_DimensionsChanged, for row height changes.
			if(RowHeightChanged != null) RowHeightChanged(this, e);
		}

		#endregion

		#region Registry Methods

		public void RestoreColumnsFromRegistry(string keyName) {
			// Passes this control's Name along with keyName, so scroll grids with different Names
			// hand the grid different arguments for the same key.
			grid.RestoreColumnsFromRegistry(keyName, this.Name);
		}

		public void RestoreColumnsFromRegistry(string keyName, string suffix) {
			grid.RestoreColumnsFromRegistry(keyName, this.Name, suffix);
		}

		public void StoreColumnToRegistry(string keyName, OBMETROGridColumnWidthChange e) {
			grid.StoreColumnToRegistry(keyName, e, this.Name);
		}

		/// <summary>
		/// The suffix overloads pass the suffix on after Name.
		/// </summary>
		public void StoreColumnToRegistry(string keyName, OBMETROGridColumnWidthChange e, string suffix) {
			grid.StoreColumnToRegistry(keyName, e, this.Name, suffix);
		}

		#endregion

		#endregion
	}
}
