/*
 * Tests the grid control and its scrolling wrapper. The first test changes the counts, sets cells
 * and paints the grid to a bitmap through the ControlsTests helpers. It then raises drags on the
 * headers to check resizing and the events it fires. The second test checks that the scroll grid
 * forwards dimension changes and saves and restores column widths under a per-user registry key.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using OBMETRO.Controls;
using OBMETRO.Controls.Grid;
using Xunit;

namespace OBMETRO.Tests.Controls {
    /// <summary>
    /// Classes that share a collection name are run by xUnit one after another, never in parallel.
    /// </summary>
    [Collection("WinForms")]   // Mono's Windows Forms runs one message loop at a time
    public class GridTests {
        /// <summary>Raises the mouse events a user's drag would raise.</summary>
        class DraggedGrid : OBMETROGrid {
            /// <summary>
            /// The order matches a real drag: a hover at the start point, the left-button press
            /// there, a move with the button held to the end point, then the release at the end
            /// point.
            /// </summary>
            public void Drag(int x1, int y1, int x2, int y2) {
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x1, y1, 0));
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x2, y2, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x2, y2, 0));
            }
        }

        [Fact]
        public void CellsAndHeadersArePaintedAndDraggingEdgesResizes() {
            // The colours are picked so pixels can be told apart later: Gray is 128 in each
            // channel and White is 255, so only the blue header text passes the R < 80 test below.
            DraggedGrid grid = new DraggedGrid { ColumnCount = 3, RowCount = 3, CellColor = Color.White, HeaderColor = Color.Gray, HeaderTextColor = Color.Blue };
            OBMETROGridDimensionChange dimensions = null;
            OBMETROGridColumnWidthChange width = null;
            OBMETROGridRowHeightChange height = null;
            // Each handler keeps only the latest event arguments, so every assertion sees the most
            // recent change.
            grid.DimensionsChanged += (s, e) => dimensions = e;
            grid.ColumnWidthChanged += (s, e) => width = e;
            grid.RowHeightChanged += (s, e) => height = e;
            // Going from 3 to 4 columns raises DimensionsChanged carrying both counts, and the row
            // count stays at 3.
            grid.ColumnCount = 4;
            Assert.Equal(4, dimensions.ColumnCount);
            Assert.Equal(3, dimensions.RowCount);
            grid.SetCell(1, 1, "A1", Color.Red);
            Assert.Equal("A1", grid.GetCell(1, 1).Data);
            // A cell that was never set reads as null, not as an empty cell.
            Assert.Null(grid.GetCell(2, 2));
            // Cells are addressed column first, then row, counting from zero. With three columns
            // the last one is column 2, so this cell in column 3 is dropped when the count falls
            // back to 3.
            grid.SetCell(3, 1, "lost", Color.Red);
            grid.SetCell(1, 2, "lost", Color.Red);
            grid.ColumnCount = 3;
            grid.RowCount = 2;
            // Growing back adds fresh, empty columns and rows, which is how the null checks below
            // show the cells were removed rather than hidden.
            grid.ColumnCount = 4;
            grid.RowCount = 3;
            Assert.Null(grid.GetCell(3, 1));   // cells in lost columns and rows go with them
            Assert.Null(grid.GetCell(1, 2));
            Assert.Equal("A1", grid.GetCell(1, 1).Data);
            Assert.Throws<OBMETROException>(() => grid.RowCount = 0);

            grid.Columns.GetColumn(2).HeaderText = "Name";
            grid.Rows.GetRow(2).HeaderText = "Two";
            Bitmap bmp = ControlsTests.Paint(grid);
            // Crops the given rectangle from the bitmap and reports whether any pixel in it is
            // strongly blue.
            Func<Rectangle, bool> hasText = cell => ControlsTests.Has(bmp.Clone(cell, bmp.PixelFormat), c => c.B > 200 && c.R < 80);
            // Column 0 and row 0 are the headers. Columns are 50 pixels wide and rows 20 high, so
            // column 2 spans x 100 to 150 and row 2 spans y 40 to 60.
            Assert.True(hasText(new Rectangle(100, 0, 50, 20)));   // above column 2
            Assert.True(hasText(new Rectangle(0, 40, 50, 20)));    // beside row 2
            // Column 1 has no header text, so nothing blue appears above it.
            Assert.False(hasText(new Rectangle(50, 0, 50, 20)));
            // Four columns of the default 50 pixels make 200. The drags below start from that
            // width.
            Assert.Equal(200, grid.Width);
            Assert.Equal(Color.Gray.ToArgb(), bmp.GetPixel(25, 30).ToArgb());   // header column
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(120, 50).ToArgb()); // plain cell

            grid.Drag(60, 5, 90, 5);      // header row: column 1 grows by 30
            Assert.Equal(1, width.ColumnNumber);
            // The pointer moves from x 60 to x 90, so 50 + 30 gives 80.
            Assert.Equal(80, width.NewWidth);
            Assert.Equal(80, grid.Columns.GetColumn(1).Width);
            grid.Drag(10, 45, 10, 55);    // header column: row 2 grows by 10
            Assert.Equal(2, height.RowNumber);
            // The drag moves from y 45 to y 55, so the 20-pixel row becomes 30.
            Assert.Equal(30, grid.Rows.GetRow(2).Height);
            // Clearing this lets the null check below prove that neither of the next two drags
            // raised ColumnWidthChanged.
            width = null;
            grid.Drag(140, 5, 95, 5);     // column 2 would reach 5, under the minimum: ignored
            grid.Drag(140, 45, 180, 45);  // a plain cell is no edge: nothing resizes
            Assert.Null(width);
            Assert.Equal(50, grid.Columns.GetColumn(2).Width);
        }

        [Fact]
        public void ScrollGridForwardsEventsAndStoresWidthsInTheRegistry() {
            // A new GUID in the key keeps each run's values apart. The whole key tree is deleted
            // at the end.
            string key = @"Software\OBMETROTests" + Guid.NewGuid().ToString("N");
            // The grid's Name becomes the subkey under Grids that the values are written to, as
            // the registry read below shows.
            OBMETROScrollGrid scroll = new OBMETROScrollGrid { Name = "cards" };
            OBMETROGridDimensionChange dimensions = null;
            scroll.DimensionChanged += (s, e) => dimensions = e;
            scroll.ColumnCount = 3;
            Assert.Equal(3, dimensions.ColumnCount);
            // Only the new width, 75, is stored, under the value name Column2.
            scroll.StoreColumnToRegistry(key, new OBMETROGridColumnWidthChange(2, 50, 75));
            // The suffix keeps a separate set of widths, so this 65 does not overwrite the plain
            // set.
            scroll.StoreColumnToRegistry(key, new OBMETROGridColumnWidthChange(1, 50, 65), "-wide");
            Assert.Equal(75, Registry.CurrentUser.OpenSubKey(key + @"\Grids\cards").GetValue("Column2"));

            OBMETROScrollGrid restored = new OBMETROScrollGrid { Name = "cards" };   // the designer's 5 columns
            restored.RestoreColumnsFromRegistry(key);
            Assert.Equal(75, restored.Columns.GetColumn(2).Width);
            // Column 1 keeps its 50 here because its stored width went only under the "-wide"
            // suffix.
            Assert.Equal(50, restored.Columns.GetColumn(1).Width);
            restored.RestoreColumnsFromRegistry(key, "-wide");
            Assert.Equal(65, restored.Columns.GetColumn(1).Width);
            Registry.CurrentUser.DeleteSubKeyTree(key);
        }
    }
}
