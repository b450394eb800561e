using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using OBMETRO;
using Microsoft.Win32;

namespace OBMETRO.Controls
{
	[Serializable]
	public class OBMETROGrid : Control
	{
		private Grid.OBMETROGridColumns _cols;
		private Grid.OBMETROGridRows _rows;
		private List<Grid.OBMETROGridCell> _cells = new List<Grid.OBMETROGridCell>();
		private int _colCount = 5;
		private int _rowCount = 5;
		private int _rowHeader = 0; //the row indicator column
		private int _colHeader = 0; //the column indicator row
		private Color _cellColor = SystemColors.Window;
		private Color _cellTextColor = SystemColors.ControlText;
		private Color _headerColor = SystemColors.ButtonFace;
		private Color _headerTextColor = SystemColors.ControlText;
		private Color _lineColor = SystemColors.WindowText;
		private Color _selectedColor = SystemColors.Highlight;
		private Color _selectedTextColor = SystemColors.HighlightText;
		private bool _showGridLines = true;
		private bool _3dHeaders = true;
		private int _hoverCol = -1;
		private int _hoverRow = -1;
		private Point _mouseStart = new Point(-1,-1);
		private Point _mouseEnd = new Point(-1,-1);
		private Point _cellStart = new Point(-1,-1);
		private Cursor _cursorStart = Cursors.Default;
		private Point _selectionStart = new Point(-1,-1);
		private Point _selectionEnd = new Point(-1,-1);

		public int DefaultColumnWidth = 50;
		public int DefaultRowHeight = 20;
		public int MinimumColumnWidth = 10;
		public int MinimumRowHeight = 10;
		public bool AllowResizeRow = true;
		public bool AllowResizeColumn = true;

		public OBMETROGrid()
		{
			InitializeComponent();
			
			this._rows = new Grid.OBMETROGridRows(this);
			this._cols = new Grid.OBMETROGridColumns(this);

			AdjustColWidths();
			AdjustRowHeights();

		} 

		public OBMETROGrid(System.ComponentModel.IContainer container) : this()
		{			
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			container.Add(this);
		}

		#region " Public "

		/*******************************************************************/
		/* Public Functions and Properties                                 */
		/*******************************************************************/

		public int ColumnCount
		{			
			get { return _colCount; }
			set 
			{ 
				// Zero or negative counts throw before anything changes. The repaint only happens
				// after a valid count.
				if (value > 0)
					SetColCount(value); 
				else
					throw new OBMETROException("OBMETROGrid cannot have less than 1 column.");

				this.Invalidate(); 
			}
		}

		public int RowCount
		{			
			get { return _rowCount; }
			set 
			{ 
				if (value > 0) 
					SetRowCount(value); 
				else
					throw new OBMETROException("OBMETROGrid cannot have less than 1 row.");

				this.Invalidate(); 
			}
		}

		public Grid.OBMETROGridColumns Columns
		{
			get { return _cols; }
			set { _cols = value; this.Invalidate(); }
		}

		public Grid.OBMETROGridRows Rows
		{
			get { return _rows; }
			set { _rows = value; this.Invalidate(); }
		}

		public Color CellColor 
		{			
			get { return _cellColor; }
			set { _cellColor = value; this.Invalidate(); }
		}
    
		public Color CellTextColor 
		{			
			get { return _cellTextColor; }
			set { _cellTextColor = value; this.Invalidate(); }
		}

		public Color HeaderColor 
		{			
			get { return _headerColor; }
			set { _headerColor = value; this.Invalidate(); }
		}
    
		public Color HeaderTextColor 
		{			
			get { return _headerTextColor; }
			set { _headerTextColor = value; this.Invalidate(); }
		}

		public Color GridLineColor 
		{			
			get { return _lineColor; }
			set { _lineColor = value; this.Invalidate(); }
		}

		public Color SelectedColor 
		{			
			get { return _selectedColor; }
			set { _selectedColor = value; this.Invalidate(); }
		}

		public Color SelectedTextColor 
		{			
			get { return _selectedTextColor; }
			set { _selectedTextColor = value; this.Invalidate(); }
		}

		//Hide some base properties
		new private Image BackgroundImage
		{
			get { return base.BackgroundImage; }
			set { base.BackgroundImage = value; }
		}
		new private ImageLayout BackgroundImageLayout
		{
			get { return base.BackgroundImageLayout; }
			set { base.BackgroundImageLayout = value; }
		}
		new private Color ForeColor
		{
			get { return base.ForeColor; }
			set { base.ForeColor = value; }
		}
		new private Size MaximumSize
		{
			get { return base.MaximumSize; }
			set { base.MaximumSize = value; }
		}
		new private Size MinimumSize
		{
			get { return base.MinimumSize; }
			set { base.MinimumSize = value; }
		}
		new private string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}


		public Grid.OBMETROGridCell GetCell(int col, int row)
		{
			// Cells are stored sparsely: only cells that were set exist, and the lookup is a
			// linear search. A null result means an empty cell.
			foreach (Grid.OBMETROGridCell item in this._cells)
				if (item.Column == col && item.Row == row)
					return item;

			return null;
		}

		public void SetCell(int col, int row, object data)
		{
			// Cells set without a colour get the grid's text colour at the time of the call. A
			// later change to CellTextColor does not recolour them.
			this.SetCell(col, row, data, this._cellTextColor);
		}

		public void SetCell(int col, int row, object data, Color textColor)
		{
			Grid.OBMETROGridCell cell = this.GetCell(col, row);

			// At most one cell object exists per column and row. Setting an existing cell replaces
			// its data and colour in place.
			if (cell == null)
			{
				cell = new Grid.OBMETROGridCell(this, col, row, data);

				// default specified color
				cell.TextColor = textColor;

				this._cells.Add(cell);
			}
			else
			{
				cell.Data = data;

				// default specified color
				cell.TextColor = textColor;
			}

			this.Invalidate();
		}
	
		public int HeaderColumn
		{
			get { return _colHeader; }
			set { _colHeader = value; this.Invalidate(); }
		}

		public int HeaderRow
		{
			get { return _rowHeader; }
			set { _rowHeader = value; this.Invalidate(); }
		}

		public bool ShowGridLines
		{
			get { return _showGridLines; }
			set { _showGridLines = value; this.Invalidate(); }
		}

		public bool Header3d
		{
			get { return _3dHeaders; }
			set { _3dHeaders = value; this.Invalidate(); }
		}

		private EventHandler<Grid.OBMETROGridDimensionChange> dimensionsChanged;
		public event EventHandler<Grid.OBMETROGridDimensionChange> DimensionsChanged
		{
			add { this.dimensionsChanged += value; }
			remove { this.dimensionsChanged -= value; }
		}

		private EventHandler<Grid.OBMETROGridColumnWidthChange> columnWidthChanged;
		public event EventHandler<Grid.OBMETROGridColumnWidthChange> ColumnWidthChanged
		{
			add { this.columnWidthChanged += value; }
			remove { this.columnWidthChanged -= value; }
		}

		private EventHandler<Grid.OBMETROGridRowHeightChange> rowHeightChanged;
		public event EventHandler<Grid.OBMETROGridRowHeightChange> RowHeightChanged
		{
			add { this.rowHeightChanged += value; }
			remove { this.rowHeightChanged -= value; }
		}

		public void StoreColumnToRegistry(
			string keyName, Grid.OBMETROGridColumnWidthChange e, string name)
		{
			//make sure key name ends with a backslash for appending.
			if (!keyName.EndsWith("\\"))
				keyName += '\\';

			try
			{
				RegistryKey key = Registry.CurrentUser;
				// The key is opened for writing and created if missing. The path is
				// HKEY_CURRENT_USER\keyName\Grids\name. Each column is stored as a value named
				// "Column" plus its index, holding the new width.
				RegistryKey tab = key.OpenSubKey(keyName + "Grids\\" + name, true);

				//if it doesn't exist, create it.
				if (tab == null)
					tab = key.CreateSubKey(keyName + "Grids\\" + name);

				//store the value.
				if (tab != null)
				{
					tab.SetValue("Column" + e.ColumnNumber.ToString(), e.NewWidth);
					tab.Close();
				}
			}
			catch
			{
				//fail silently.
			}
		}

		public void StoreColumnToRegistry(
			string keyName, Grid.OBMETROGridColumnWidthChange e, string name, string suffix)
		{
			//make sure key name ends with a backslash for appending.
			if (!keyName.EndsWith("\\"))
				keyName += '\\';

			try
			{
				RegistryKey key = Registry.CurrentUser;
				// Same as the other overload, but the suffix is appended directly to the name with
				// no separator. This lets one grid keep several width sets.
				RegistryKey tab = key.OpenSubKey(keyName + "Grids\\" + name + suffix, true);

				//if it doesn't exist, create it.
				if (tab == null)
					tab = key.CreateSubKey(keyName + "Grids\\" + name + suffix);

				//store the value.
				if (tab != null)
				{
					tab.SetValue("Column" + e.ColumnNumber.ToString(), e.NewWidth);
					tab.Close();
				}
			}
			catch
			{
				//fail silently.
			}
		}

		public void RestoreColumnsFromRegistry(
			string keyName, string name)
		{
			//make sure key name ends with a backslash for appending.
			if (!keyName.EndsWith("\\"))
				keyName += '\\';

			try
			{
				RegistryKey key = Registry.CurrentUser;
				RegistryKey tab = key.OpenSubKey(keyName + "Grids\\" + name, false);

				//restore the value.
				if (tab != null)
				{
					// Only indexes below the current ColumnCount are read, so stored widths for
					// extra columns are ignored. A missing value, or one that does not cast to
					// int, skips just that column.
					for (int i = 0; i < this.ColumnCount; i++)
					{
						try
						{
							this.Columns.GetColumn(i).Width = 
								(int)tab.GetValue("Column" + i.ToString());
						}
						catch
						{
							//carry on regardless.
						}
					}
					tab.Close();
				}
			}
			catch
			{
				//fail silently.
			}
		}

		public void RestoreColumnsFromRegistry(
			string keyName, string name, string suffix)
		{
			//make sure key name ends with a backslash for appending.
			if (!keyName.EndsWith("\\"))
				keyName += '\\';

			try
			{
				RegistryKey key = Registry.CurrentUser;
				// The key is opened read-only and must use the same name plus suffix that was used
				// when storing.
				RegistryKey tab = key.OpenSubKey(keyName + "Grids\\" + name + suffix, false);

				//restore the value.
				if (tab != null)
				{
					for (int i = 0; i < this.ColumnCount; i++)
					{
						try
						{
							this.Columns.GetColumn(i).Width = 
								(int)tab.GetValue("Column" + i.ToString());
						}
						catch
						{
							//carry on regardless.
						}
					}
					tab.Close();
				}
			}
			catch
			{
				//fail silently.
			}
		}

		public Rectangle SelectedCells
		{
			get
			{
				// Width and Height are in cells, not pixels, measured from the press cell to the
				// release cell. They are negative when the drag goes up or left, and -1
				// coordinates appear when a point is outside the grid.
				return new Rectangle(this._selectionStart.X, this._selectionStart.Y,
					this._selectionEnd.X - this._selectionStart.X,
					this._selectionEnd.Y - this._selectionStart.Y);
			}
		}
		#endregion
		#region " Column Count Work and column width management "

		internal void AdjustColWidths()
		{
			// Columns are created on demand here, so this works even when the constructor did not
			// create them.
			if (this._cols == null) 
				this._cols = new Grid.OBMETROGridColumns(this);

			// The control sizes itself to fit its columns: Width is forced to the sum of all
			// column widths. Because DrawCell calls this on every paint, a width set from outside
			// is replaced on the next paint. Example: five columns at the default 50 give Width
			// 250.
			if (_cols.Count != _colCount || this.Width != CountWidths(_cols.Count))
			{										
				//add some new columns if there are too few.
				while (_cols.Count < _colCount)
					this._cols.AddColumn(new Grid.OBMETROGridColumn(this, this.DefaultColumnWidth));
				
				//remove some columns if there are too many.
				while (_cols.Count > _colCount)
					this._cols.RemoveLast();

				//resize so that all columns are visible.
				if (this.Width != CountWidths(_cols.Count))
				{
					this.Width = CountWidths(_cols.Count);
				}
				
				//update for changes.
				Invalidate();
			}
		}

		//make sure "col" in not an index of a column beyond the last
		//column in this grid.
		private void CheckColumnValid(int col)
		{
			// Equal to _colCount is accepted on purpose, because CountWidths(_colCount) sums every
			// column to get the full grid width. Only negative values or values above the count
			// throw.
			if (col < 0 || col > _colCount)
			{
				throw new OBMETROException("Column out of range. Range = 0-" + 
					_colCount.ToString() + ". Requested = " + 
					col.ToString() + ".");
			}
		}

		//Delete any cells that are in columns that are about to disapear
		private void CleanCellsCol(int maxCol)
		{
			// Removal happens in place: the index only advances when a cell is kept, so no cell is
			// skipped after a RemoveAt.
			int i = 0;
			while (i < this._cells.Count)
				if (this._cells[i].Column >= maxCol)
					this._cells.RemoveAt(i);
				else
					i++;
		}
    
		//Gets the total width of all the columns in pixels
		private int CountWidths(int upto)
		{
			//just a little error checking.
			CheckColumnValid(upto);

			int retVal = 0;

			//loop through the columns adding up their widths.
			for (int i = 0; i < upto; i++)
			{
				Grid.OBMETROGridColumn col = this._cols.GetColumn(i);

				if (col != null)
					retVal += col.Width;
			}

			return retVal;
		}

		//This is called when we need to adjust the number of columns in this grid
		private void SetColCount(int newValue)
		{			
			// An unchanged count returns early, so DimensionsChanged fires only on a real change.
			if (newValue == this._colCount)
				return;
			else if (newValue < this._colCount)
			{
				//clear the cells that fall in the lost columns
				CleanCellsCol(newValue);
			}

			// The count is stored before AdjustColWidths, which adds or removes column objects to
			// match it, so listeners see the final dimensions.
			this._colCount = newValue;
			this.AdjustColWidths();

			//notify anyone listening to the event.
			if (dimensionsChanged != null)
				dimensionsChanged(this, new Grid.OBMETROGridDimensionChange(
					this._colCount, this._rowCount));
		}
		#endregion
		#region " Row Count Work "

		//see AdjustColWidths
		protected void AdjustRowHeights()
		{
			if (_rows == null)
				_rows = new Grid.OBMETROGridRows(this);

			if (_rows.Count != _rowCount || 
				this.Height != CountHeights(_rows.Count))
			{
				//add some new rows if there are too few.
				while (_rows.Count < _rowCount)
					_rows.AddRow(new Grid.OBMETROGridRow(this, this.DefaultRowHeight));

				//remove some rows if there are too many.
				while (_rows.Count > _rowCount)
					_rows.RemoveLast();

				//resize so that all rows are visible.
				if (this.Height != CountHeights(_rows.Count))
					this.Height = this.CountHeights(this._rows.Count);

				Invalidate();
			}
		}

		//error check for rows as CheckColumnValid
		private void CheckRowValid(int row)
		{
			
			// As with columns, row == _rowCount is allowed so CountHeights can total every row.
			if (row < 0 || row > _rowCount)
			{
				throw new OBMETROException("Row out of range. Range = 0-" + 
					_rowCount.ToString() +
					". Requested = " + row.ToString() + ".");
			}
		}

		//Delete because the control is shrinking.
		private void CleanCellsRow(int maxRow)
		{
			//see CleanCellsCol
			int i = 0;
			while (i < this._cells.Count)
				if (this._cells[i].Row >= maxRow)
					this._cells.RemoveAt(i);
				else
					i++;
		}
    
		//see CountWidths
		private int CountHeights(int upto)
		{
			int retVal = 0;

			this.CheckRowValid(upto);

			for(int i = 0; i < upto; i++)
				{

				Grid.OBMETROGridRow row = this._rows.GetRow(i);
				if (row != null)
					retVal = retVal + row.Height;

				}
			return retVal;

		}

		//see SetColCount
		private void SetRowCount(int newValue)
		{			
			if (newValue == _rowCount)
				return;
			
			//need to shrink grid because it's getting smaller
			if (newValue < this._rowCount)
				this.CleanCellsRow(newValue);

			this._rowCount = newValue;
			this.AdjustRowHeights();

			if (this.dimensionsChanged != null)
				this.dimensionsChanged(this, new Grid.OBMETROGridDimensionChange(
					this._colCount, this._rowCount));
		}

		#endregion
		#region " Draw Work "

		private void OBMETROGrid_Paint(object sender, PaintEventArgs e)
		{
			//just loop through all the rows and columns and draw the cells.
			for (int row = 0; row < this.RowCount; row++)
				for (int col = 0; col < this.ColumnCount; col++)
					this.DrawCell(e.Graphics, col, row);
		}

		private bool CellIsSelected(int col, int row)
		{
			return false;
		}

		private void DrawCell(Graphics g, int colNumber, int rowNumber)
		{
			Grid.OBMETROGridRow row;
			Grid.OBMETROGridColumn col;
			Rectangle rect;
			Grid.OBMETROGridCell cell;
			Color colorCell, colorText;
			Color colorLight, colorDark;
			String drawString;
			Padding padding;
			Rectangle rectString;
			StringFormat alignFormat;
		
			//just incase some of the column or rows have been increased.
			AdjustColWidths();
			AdjustRowHeights();
			
			//error checking
			this.CheckRowValid(rowNumber);
			this.CheckColumnValid(colNumber);
		
			//gets the physical position;
			row = this._rows.GetRow(rowNumber);
			col = this._cols.GetColumn(colNumber);

			//set the cells rectangle so it can be drawn.
			rect = new Rectangle(
				this.CountWidths(colNumber), this.CountHeights(rowNumber), 
				col.Width, row.Height);

			cell = this.GetCell(colNumber, rowNumber);

			//set color for cell fill
			colorCell = this._cellColor;
			colorText = this._cellTextColor;

			//set color is selected
			if (this.CellIsSelected(colNumber, rowNumber))
			{
				colorCell = this._selectedColor;
				colorText = this._selectedTextColor;
			}

			//set color for headers.
			if (colNumber <= this._colHeader || 
				rowNumber <= this._rowHeader || (cell != null && cell.IsHeader))
			{
				colorCell = this._headerColor;
				colorText = this._headerTextColor;
			}

			//draw the rect as a filled colorCell instead of just outline.
			using (Brush brush = new SolidBrush(colorCell)) g.FillRectangle(brush, rect);
			
			//draw a pen outline around the rectangle in colorLine
			if (this.ShowGridLines)
				using (Pen pen = new Pen(this.GridLineColor)) g.DrawRectangle(pen, rect);

			//add 3d effect to headers
			if (colorCell == HeaderColor && this._3dHeaders)	
				{
				colorLight=ControlPaint.LightLight(HeaderColor);
				colorDark=ControlPaint.Dark(HeaderColor);	

				if (HeaderColor.Equals(SystemColors.ButtonFace))
				{
					colorLight = SystemColors.ButtonHighlight;
					colorDark = SystemColors.ButtonShadow;
				}

				//top - left
				using (Pen pen = new Pen(colorLight)) g.DrawLine(pen, (rect.Left + 2), (rect.Bottom - 1), (rect.Left + 2), (rect.Top + 2));
				using (Pen pen = new Pen(colorLight)) g.DrawLine(pen, (rect.Left + 2), (rect.Top + 2), (rect.Right - 1), (rect.Top + 2));

				//right - bottom
				using (Pen pen = new Pen(colorDark)) g.DrawLine(pen, (rect.Right - 1), (rect.Top + 1), (rect.Right - 1), (rect.Bottom - 1));
				using (Pen pen = new Pen(colorDark)) g.DrawLine(pen, (rect.Left + 1), (rect.Bottom - 1), (rect.Right - 1), (rect.Bottom - 1));
				}

			//display header text if this is a header or the cell "data" object
			//can cast to a string
			drawString = string.Empty;
			// Text inset defaults to the control's Margin unless the cell supplies its own.
			padding = this.Margin;

			if (rowNumber <= this._rowHeader)
				drawString = col.HeaderText;

			// At a corner that is in both a header row and a header column, the row header text
			// wins over the column header text. Non-null cell Data, set below, wins over both.
			if (colNumber <= this._colHeader)
				drawString = row.HeaderText;

			/* work out what to draw */
			if (cell != null)
			{
				if (cell.Data != null)
					drawString = cell.Data.ToString();

				/* padding is the margin between out text and the inside of the cell */
				if (!(cell.Margin == null))
					{
					padding = cell.Margin;
					}

				/* text color is the color of the text */
				if (!(cell.TextColor == null))
					{
					colorText = cell.TextColor;
					}

				/* text alignment is now handled by StringFormat object */

			}

			/* padding work, remove the margin from the drawing rectangle. */
			rectString = new Rectangle((rect.Left + padding.Left),
				(rect.Top + padding.Top), 
				rect.Width - (padding.Left + padding.Right),
				rect.Height - (padding.Top + padding.Bottom));

			/* text work */
			alignFormat = new StringFormat();
			alignFormat.Alignment = StringAlignment.Near;
			alignFormat.FormatFlags = StringFormatFlags.NoFontFallback;
			alignFormat.LineAlignment = StringAlignment.Center;
			alignFormat.Trimming = StringTrimming.EllipsisCharacter;

			//draw the text
			if (!string.IsNullOrEmpty(drawString))
				using (Brush brush = new SolidBrush(colorText)) g.DrawString(drawString, this.Font, brush, rectString, alignFormat);
			alignFormat.Dispose();

		}

		private void OBMETROGrid_MouseMove(object sender, MouseEventArgs e)
		{
			this.SetCursor(e.X, e.Y);
		}

		private Point PointToCell(int x, int y)
		{
			int col = -1;
			int widths = 0;
			for (int i = 0; i < this._cols.Count; i++)
			{
				widths += this._cols.GetColumn(i).Width;
				// The strict > means a point on a boundary belongs to the next cell. Example: with
				// widths 50 and 50, x = 49 gives column 0 and x = 50 gives column 1. A point past
				// the last column or row leaves -1.
				if (widths > x)
				{
					col = i;
					break;
				}
			}

			int row = -1;
			widths = 0;
			for (int i = 0; i < this._rows.Count; i++)
			{
				widths += this._rows.GetRow(i).Height;
				if (widths > y)
				{
					row = i;
					break;
				}
			}

			return new Point(col, row);
		}
		
		/// <summary>
		/// Hover cell lookup is the same as PointToCell. The cursor it sets is read back on mouse
		/// down to decide what a drag resizes.
		/// </summary>
		private void SetCursor(int ctrlx, int ctrly)
		{
			this._hoverCol = -1;
			int widths = 0;
			for (int i = 0; i < this._cols.Count; i++)
			{
				widths += this._cols.GetColumn(i).Width;
				if (widths > ctrlx)
				{
					this._hoverCol = i;
					break;
				}
			}

			this._hoverRow = -1;
			widths = 0;
			for (int i = 0; i < this._rows.Count; i++)
			{
				widths += this._rows.GetRow(i).Height;
				if (widths > ctrly)
				{
					this._hoverRow = i;
					break;
				}
			}

			Grid.OBMETROGridCell cell = this.GetCell(this._hoverCol, this._hoverRow);

			// Cross means the pointer is in both a header column and a header row, so the drag
			// resizes both the column and the row. HSplit over a header column resizes the row.
			// VSplit over a header row resizes the column.
			if (this._hoverCol <= this._colHeader && this.AllowResizeRow &&
				this._hoverRow <= this._rowHeader && this.AllowResizeColumn)
			{
				this.Cursor = Cursors.Cross;
			}
			else
			if (this._hoverCol <= this._colHeader && this.AllowResizeRow)
			{
				this.Cursor = Cursors.HSplit;
			}
			else
			if (this._hoverRow <= this._rowHeader && this.AllowResizeColumn)
			{
				this.Cursor = Cursors.VSplit;
			}
			else
			if (cell != null && cell.IsHeader && 
				(this.AllowResizeColumn || this.AllowResizeRow))
			{
				this.Cursor = Cursors.Cross;
			}
			else
			{
				// Resets to the default cursor so the pointer does not keep the resize shape
				// from a previous header.
				this.Cursor = Cursors.Default;
			}
		}

		private void SetSelectionStart(Point start)
		{
			if (this._selectionStart.X != start.X || this._selectionStart.Y != start.Y)
			{
				this._selectionStart = start;
				this.Invalidate();
			}
		}

		private void SetSelectionEnd(Point end)
		{
			if (this._selectionEnd.X != end.X || this._selectionEnd.Y != end.Y)
			{
				this._selectionEnd = end;
				this.Invalidate();
			}
		}

		private void OBMETROGrid_MouseDown(object sender, MouseEventArgs e)
		{			
			/* just keep a record of where we were when we went down */
			this._mouseStart = new Point(e.X, e.Y);
			this._cellStart = this.PointToCell(e.X, e.Y);
			// The cursor at press time, not at release, decides the resize in MouseUp, so moving
			// off the header while dragging still resizes.
			this._cursorStart = this.Cursor;

			this.SetSelectionStart(this._cellStart);
		}

		private void OBMETROGrid_MouseUp(object sender, MouseEventArgs e)
		{
			/* just keep a record of where we were when we came up */
			this._mouseEnd = new Point(e.X, e.Y);
			// The release cell is recorded as the selection end whether or not a resize happens.
			this.SetSelectionEnd(this.PointToCell(e.X, e.Y));

			/* resize columns if the mouse has moved over a column divider on mouse down */
			if ((this._cursorStart == Cursors.VSplit ||
				this._cursorStart == Cursors.Cross) && 
				this.AllowResizeColumn)
			{
				// The resized column is the one under the press point. The change is the
				// horizontal drag distance. Example: width 50 dragged 30 pixels right becomes 80.
				int colDelta = this._mouseEnd.X - this._mouseStart.X;

				Grid.OBMETROGridColumn col = this._cols.GetColumn(this._cellStart.X);
				int previousWidth = col.Width;
				int newWidth = col.Width + colDelta;

				// The new width must be strictly greater than the minimum, or the drag is ignored
				// and no event fires. Example: with minimum 10, width 50 dragged 40 pixels left
				// gives 10 and is rejected.
				if (newWidth > this.MinimumColumnWidth)
				{
					//resize it
					col.Width = newWidth;

					//fire the event.
					if (this.columnWidthChanged != null)
						this.columnWidthChanged(this, 
							new Grid.OBMETROGridColumnWidthChange(this._cellStart.X, 
							previousWidth, newWidth));
				}
			}

			/* resize rows if the mouse has moved over a row divider on mouse down */
			if ((this._cursorStart == Cursors.HSplit ||
				this._cursorStart == Cursors.Cross) && 
				this.AllowResizeRow)
			{
				int rowDelta = this._mouseEnd.Y - this._mouseStart.Y;
				
				Grid.OBMETROGridRow row = this._rows.GetRow(this._cellStart.Y);
				int previousHeight = row.Height;
				int newHeight = row.Height + rowDelta;

				// Same strict minimum rule as for columns, applied to the row under the press
				// point.
				if (newHeight > this.MinimumRowHeight)
				{
					//resize it
					row.Height = newHeight;

					//fire the event.
					if (this.rowHeightChanged != null)
						this.rowHeightChanged(this, 
							new Grid.OBMETROGridRowHeightChange(this._cellStart.Y, 
							previousHeight, newHeight));

				}
			}
		}

		private void OBMETROGrid_MouseDoubleClick(object sender, MouseEventArgs e)
		{
		}
		#endregion
		#region " Windows Form Designer generated code "

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// OBMETROGrid
			// 
			this.Paint += new PaintEventHandler(OBMETROGrid_Paint);
			this.MouseMove += new MouseEventHandler(OBMETROGrid_MouseMove);
			this.MouseDoubleClick += new MouseEventHandler(OBMETROGrid_MouseDoubleClick);
			this.MouseDown += new MouseEventHandler(OBMETROGrid_MouseDown);
			this.MouseUp += new MouseEventHandler(OBMETROGrid_MouseUp);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
