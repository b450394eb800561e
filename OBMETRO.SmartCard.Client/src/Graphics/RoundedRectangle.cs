using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace OBMETRO.SmartCard.Client.Graphics
{
	/// <summary>
	/// Class to provide Rounded Rectangles.
	/// </summary>
	[Description("Class to provide Rounded Rectangles.")]
	public abstract class RoundedRectangle
	{
		#region Rectangle Corner Flags
		/// <summary>
		/// The corners of a Rounded Rectangle.
		/// </summary>
		[Description("The corners of a Rounded Rectangle.")]
		public enum RectangleCorners
		{
			/// <summary>No Corners.</summary>
			None = 0,
			/// <summary>Top Left.</summary>
			TopLeft = 1,
			/// <summary>Top Right.</summary>
			TopRight = 2,
			/// <summary>Bottom Left.</summary>
			BottomLeft = 4,
			/// <summary>Bottom Right.</summary>
			BottomRight = 8,
			/// <summary>All Corners.</summary>
			All = TopLeft | TopRight | BottomLeft | BottomRight,
			/// <summary>Top Corners.</summary>
			Top = TopLeft | TopRight,
			/// <summary>Bottom Corners.</summary>
			Bottom = BottomLeft | BottomRight,
			/// <summary>Left Corners.</summary>
			Left = TopLeft | BottomLeft,
			/// <summary>Right Corners.</summary>
			Right = TopRight | BottomRight,
		}
		#endregion

		#region Create Methods
		/// <summary>
		/// Return the Rounded Rectangle as a Graphics Path.
		/// </summary>
		[Description("Return the Rounded Rectangle as a Graphics Path.")]
		public static GraphicsPath Create(int x, int y, int width, int height, int radius, RectangleCorners corners)
		{
			// Modified to allow for GDI height and width offset.
			height--;
			// GDI draws a rectangle outline one pixel wider and taller than its size, so shrinking
			// by one keeps the path inside the bounds; a 100x40 call yields edges at x..x+99 and
			// y..y+39.
			width--;
			// End of modification.
			GraphicsPath gp = new GraphicsPath();
			// Each corner is either an arc whose bounding square is radius by radius, or two
			// straight lines meeting at the square corner, so the path is continuous whichever
			// flags are set.
			gp.StartFigure();
			// Flags are tested with a bitwise AND, so combined values such as Top or All enable
			// several corners at once.
			if((RectangleCorners.TopLeft & corners) == RectangleCorners.TopLeft)
				gp.AddArc(x, y, radius, radius, 180, 90);
			else
			{
				// A square corner runs up the left edge and then along the top, ending where the
				// arc would have ended.
				gp.AddLine(x, y + radius, x, y);
				gp.AddLine(x, y, x + radius, y);
			}
			// The top edge runs between the two corner squares; when width is less than twice the
			// radius these points cross and the edge runs backwards.
			gp.AddLine(x + radius, y, x + (width - radius), y);
			// Angles are in degrees clockwise from the positive x axis, so 270 with a sweep of 90
			// covers the top right quarter.
			if((RectangleCorners.TopRight & corners) == RectangleCorners.TopRight)
				gp.AddArc(x + (width - radius), y, radius, radius, 270, 90);
			else
			{
				gp.AddLine(x + (width - radius), y, x + width, y);
				gp.AddLine(x + width, y, x + width, y + radius);
			}
			// The right edge spans from below the top right corner square to above the bottom
			// right one.
			gp.AddLine(x + width, y + radius, x + width, y + (height - radius));
			if((RectangleCorners.BottomRight & corners) == RectangleCorners.BottomRight)
				gp.AddArc(x + (width - radius), y + (height - radius), radius, radius, 0, 90);
			else
			{
				gp.AddLine(x + width, y + (height - radius), x + width, y + height);
				gp.AddLine(x + width, y + height, x + (width - radius), y + height);
			}
			// The bottom edge is drawn right to left, keeping the outline in clockwise order.
			gp.AddLine(x + (width - radius), y + height, x + radius, y + height);
			if((RectangleCorners.BottomLeft & corners) == RectangleCorners.BottomLeft)
				gp.AddArc(x, y + (height - radius), radius, radius, 90, 90);
			else
			{
				gp.AddLine(x + radius, y + height, x, y + height);
				gp.AddLine(x, y + height, x, y + (height - radius));
			}
			// Closing the figure joins the last point back to the start, so no explicit left edge
			// line is added.
			gp.CloseFigure();
			return gp;
		}

		/// <summary>
		/// Return the Rounded Rectangle as a Graphics Path.
		/// </summary>
		[Description("Return the Rounded Rectangle as a Graphics Path.")]
		public static GraphicsPath Create(Rectangle rect, int radius, RectangleCorners c)
		{
			// Forwards to the coordinate overload, which applies the one pixel size reduction.
			return Create(rect.X, rect.Y, rect.Width, rect.Height, radius, c);
		}

		/// <summary>
		/// Return the Rounded Rectangle as a Graphics Path.
		/// </summary>
		[Description("Return the Rounded Rectangle as a Graphics Path.")]
		public static GraphicsPath Create(int x, int y, int width, int height, int radius)
		{
			// Without corner flags every corner is rounded.
			return Create(x, y, width, height, radius, RectangleCorners.All);
		}

		/// <summary>
		/// Return the Rounded Rectangle as a Graphics Path.
		/// </summary>
		[Description("Return the Rounded Rectangle as a Graphics Path.")]
		public static GraphicsPath Create(Rectangle rect, int radius)
		{
			return Create(rect.X, rect.Y, rect.Width, rect.Height, radius);
		}

		/// <summary>
		/// Return the Rounded Rectangle as a Graphics Path.
		/// </summary>
		[Description("Return the Rounded Rectangle as a Graphics Path.")]
		public static GraphicsPath Create(int x, int y, int width, int height)
		{
			// Without a radius, a radius of 5 with all corners rounded is used.
			return Create(x, y, width, height, 5);
		}

		/// <summary>
		/// Return the Rounded Rectangle as a Graphics Path.
		/// </summary>
		[Description("Return the Rounded Rectangle as a Graphics Path.")]
		public static GraphicsPath Create(Rectangle rect)
		{
			return Create(rect.X, rect.Y, rect.Width, rect.Height);
		}
		#endregion
	}
}
