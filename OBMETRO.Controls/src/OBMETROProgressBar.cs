/*
 * Paints a bar whose fill grows from the left, or up from the bottom when vertical, in proportion
 * to Value within Minimum to Maximum. OnPaint clears to BackColor and works out the fill in
 * pixels. It can snap that fill to whole blocks, then paints it flat or as three gradient bands
 * and cuts block dividers. It ends by calling DrawBorder and DrawText, so the border and text lie
 * over the fill. The Minimum, Maximum and Value setters keep Value inside the range, and every
 * setter invalidates so the bar repaints.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;

namespace OBMETRO.Controls {
	[ToolboxBitmap(typeof(OBMETROProgressBar), "OBMETROProgressBar.bmp")]
	[Description("A more funky horizontal and vertical progress bar. Can have different colors.")]
	public class OBMETROProgressBar : Control {

		public OBMETROProgressBar() {
			this.Size = new Size(150, 15);
			// ResizeRedraw repaints the whole bar on resize, since the fill length depends on the
			// size; painting only in WM_PAINT with double buffering cuts flicker.
			this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		#region Setting

		private int _minimum = 0;
		private int _maximum = 100;
		private int _value = 50;
		private Color _barColor = Color.Green;
		private Color _borderColor = Color.Black;
		private bool _darkBottom = true;
		private bool _flatColor = false;
		private bool _hideTextIfMinimum = true;
		private ProgressDisplay _displayType = ProgressDisplay.None;
		private Orientation _orientation = Orientation.Horizontal;
		private bool _drawAsBlocks = false;

		/// <summary>
		/// None draws no text, Percent draws the share of the range, and Value draws Value/Maximum.
		/// </summary>
		public enum ProgressDisplay {
			None,Percent,Value
		}

		#endregion

		#region Properties

		[Description("The main color of the filled in part of the control")]
		public Color BarColor {
			get { return _barColor; }
			set { _barColor = value; Invalidate(); }
		}

		[Description("The color of the border of the control")]
		public Color BorderColor {
			get { return _borderColor; }
			set { _borderColor = value; Invalidate(); }
		}

		[Description("Draw the left or bottom of the control darked than the middle")]
		public bool DarkBottom {
			get { return _darkBottom; }
			set { _darkBottom = value; Invalidate(); }
		}

		[Description("Draws the bar as a series of whole blocks")]
		public bool DrawAsBlocks {
			get { return _drawAsBlocks; }
			set { _drawAsBlocks = value; Invalidate(); }
		}

		[Description("Draw the control in a flat style")]
		public bool FlatColors {
			get { return _flatColor; }
			set { _flatColor = value; Invalidate(); }
		}

		[Description("Do not display the text if the value is the minimum")]
		public bool HideTextIfMinimum {
			get { return _hideTextIfMinimum; }
			set { _hideTextIfMinimum = value; Invalidate(); }
		}

		[Description("The maximum value of the control (the full value)")]
		public int Maximum {
			get { return _maximum; }
			set {
				// Maximum may equal Minimum but not go below it, so change the bounds in an order
				// that never crosses: to move from 0..100 to 200..300, set Maximum first.
				if(value < this.Minimum) throw new Exception("Maximum must be more than Minimum");
				_maximum = value;
				if(_value > _maximum) _value = _maximum;   // the value stays in the range
				this.Invalidate();
			}
		}

		[Description("The minimum value of the control (the empty value)")]
		public int Minimum {
			get { return _minimum; }
			set {
				if(value > this.Maximum) throw new Exception("Minimum must be less than Maximum");
				_minimum = value;
				// Raising Minimum pulls Value up with it, just as lowering Maximum pulls it down.
				if(_value < _minimum) _value = _minimum;
				Invalidate();
			}
		}

		[Description("Specified if the progress bar is vertical or horizontal")]
		public Orientation Orientation {
			get { return _orientation; }
			set { _orientation = value; Invalidate(); }
		}

		[Description("Draw text of the value/precentage on the control")]
		public ProgressDisplay TextDisplay {
			get { return _displayType; }
			set { _displayType = value; Invalidate(); }
		}

		[Description("The value of the progress in the control")]
		public int Value {
			get { return _value; }
			set {
				this._value = value;
				// Out-of-range values are clamped, not rejected: with a range of 0 to 100, 150
				// becomes 100 and -5 becomes 0.
				if(_value < _minimum) _value = this.Minimum;
				if(_value > Maximum) _value = this.Maximum;
				Invalidate();
			}
		}

		#endregion

		#region Drawing

		protected override void OnPaint(PaintEventArgs e) {

			SolidBrush brush = new SolidBrush(this.BackColor);
			// Width - 1 and Height - 1 leave the last column and row for the border.
			e.Graphics.FillRectangle(brush, new Rectangle(0, 0, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1));
			brush.Dispose();

			// An empty range would divide by zero below, and a value at Minimum has no fill, so
			// only the border and text are drawn.
			if(_maximum == _minimum || _value == _minimum) {
				DrawBorder(e.Graphics);
				DrawText(e.Graphics);
				return;
			}

			// Fill length in pixels along the bar. With Width 150, Value 50 and a range of 0 to
			// 100, this gives 150*50/100 = 75.
			int barVal = ((_orientation == Orientation.Horizontal) ? Width : Height) * (_value - _minimum) / (_maximum - _minimum);
			if(_drawAsBlocks) {
				int max = (_orientation == Orientation.Horizontal) ? Width : Height;
				// At least one pixel, so that a bar one pixel thick or less still ends its loops.
				int blockWidth = Math.Max(1, ((_orientation == Orientation.Horizontal) ? Height : Width) - 1);

				// Snaps barVal to the nearest block edge. With Height 15 a block is 14 pixels. For
				// barVal 75, tries climbs 14, 28, ..., 84 and steps back to 70. mid is 77, which
				// is not below 75, so barVal becomes 70. A barVal of 78 would become 84.
				int tries = blockWidth;
				while(tries < barVal) tries += blockWidth;
				tries -= blockWidth;
				int mid = tries + blockWidth / 2;
				// A last block cut short by the end of the bar takes its midpoint from the space
				// actually left.
				if(tries + blockWidth > max) mid = tries + (max - tries) / 2;
				if(mid < barVal) barVal = tries + blockWidth; else barVal = tries;
			}
			// Vertical bars fill from the bottom, so from here on barVal is the top edge of the fill,
			// not its length.
			if(_orientation == Orientation.Vertical) barVal = Height - barVal;


			// An empty fill: a vertical one has its top edge at the bottom.
			if(barVal == ((_orientation == Orientation.Vertical) ? Height : 0)) {
				DrawBorder(e.Graphics);
				DrawText(e.Graphics);
				return;
			}

			// Flat style: one solid rectangle, plus a line in the border color at the edge of the
			// fill.
			if(_flatColor) {
				if(_orientation == Orientation.Horizontal) {
					using(Brush bar = new SolidBrush(this.BarColor)) e.Graphics.FillRectangle(bar, new Rectangle(0, 0, barVal, Height));
					using(Pen pen = new Pen(this.BorderColor)) e.Graphics.DrawLine(pen, new Point(barVal, 0), new Point(barVal, this.Height));
				}
				else {
					using(Brush bar = new SolidBrush(this.BarColor)) e.Graphics.FillRectangle(bar, new Rectangle(0, barVal, Width, Height));
					using(Pen pen = new Pen(this.BorderColor)) e.Graphics.DrawLine(pen, new Point(0, barVal), new Point(this.Width, barVal));
				}
			} else {
				if(_orientation == Orientation.Horizontal) {
					// Three bands across the thickness. With Height 15 they are: a
					// BackColor-to-BarColor gradient at y 1 with height 7, solid BarColor at y 7
					// with height 5, and a BarColor-to-finish gradient at y 11 with height 4.
					Rectangle outerFillRect = new Rectangle(1, 1, barVal, Height / 2), middleFillRect = new Rectangle(1, Height / 2, barVal, Height / 3), finalFillRect = new Rectangle(1, (Height / 3) * 2 + 1, barVal, Height / 3 - 1);
					Color outerColor = this.BackColor, outerFinishColor = outerColor;
					// With DarkBottom the last band fades to a darker BarColor; otherwise it fades
					// back to BackColor.
					if(_darkBottom) outerFinishColor = ControlPaint.Dark(this.BarColor);
					LinearGradientBrush outerFill = new LinearGradientBrush(new Point(1, 1), new Point(1, Height / 2), outerColor, _barColor);
					e.Graphics.FillRectangle(outerFill, outerFillRect);
					outerFill.Dispose();
					using(Brush bar = new SolidBrush(_barColor)) e.Graphics.FillRectangle(bar, middleFillRect);
					outerFill = new LinearGradientBrush(new Point(1, (Height / 3) * 2), new Point(1, Height - 1), this.BarColor, outerFinishColor);
					e.Graphics.FillRectangle(outerFill, finalFillRect);
					outerFill.Dispose();
				} else {
					// The same three bands are laid along the width here, so DarkBottom darkens
					// the right side of a vertical bar.
					Rectangle outerFillRect = new Rectangle(1, barVal, Width / 2, this.Height), middleFillRect = new Rectangle(Width / 2, barVal, Width / 3, this.Height), finalFillRect = new Rectangle((Width / 3) * 2 + 1, barVal, Width / 3 - 1, this.Height);
					Color outerColor = this.BackColor, outerFinishColor = outerColor;
					if(_darkBottom) outerFinishColor = ControlPaint.Dark(this.BarColor);
					LinearGradientBrush outerFill = new LinearGradientBrush(new Point(1, 1), new Point(Width / 2, 1), outerColor, _barColor);
					e.Graphics.FillRectangle(outerFill, outerFillRect);
					outerFill.Dispose();
					using(Brush bar = new SolidBrush(_barColor)) e.Graphics.FillRectangle(bar, middleFillRect);
					outerFill = new LinearGradientBrush(new Point((Width / 3) * 2, 1), new Point(Width - 1, 1), this.BarColor, outerFinishColor);
					e.Graphics.FillRectangle(outerFill, finalFillRect);
					outerFill.Dispose();
				}
			}
			// Lines in BackColor every block width cut the fill into blocks, using the same block
			// size as the snapping above.
			if(_drawAsBlocks) {
				if(_orientation == Orientation.Horizontal) {
					int width = Math.Max(1, this.Height - 1);
					int final = width;
					while(final < barVal) {
						using(Pen pen = new Pen(this.BackColor)) e.Graphics.DrawLine(pen, final, 1, final, this.Height - 1);
						final += width;
					}
				} else {
					int width = Math.Max(1, this.Width - 1);
					// Vertical blocks are counted up from the bottom and stop at barVal, the top
					// edge of the fill.
					int final = Height - width;
					while(final > barVal) {
						using(Pen pen = new Pen(this.BackColor)) e.Graphics.DrawLine(pen, 1, final, this.Width - 1, final);
						final -= width;
					}
				}
			}
			DrawBorder(e.Graphics);
			DrawText(e.Graphics);
		}

		protected void DrawBorder(Graphics g) {
			// One pixel less than the client size, because DrawRectangle with a one-pixel pen
			// covers width + 1 by height + 1 pixels.
			Rectangle rect = new Rectangle(0, 0, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1);
			using(Pen pen = new Pen(this.BorderColor, 1)) g.DrawRectangle(pen, rect);
		}

		protected void DrawText(Graphics g) {
			// No text for None, for an empty range (which would divide by zero in the percentage),
			// or at Minimum when HideTextIfMinimum is set.
			if(_displayType == ProgressDisplay.None) return;
			if(Maximum - Minimum == 0) return;
			if(_value == _minimum && _hideTextIfMinimum) return;
			string text = string.Empty;
			switch(_displayType) {
				case ProgressDisplay.Percent:
					// With a range of 0 to 200 and Value 50, this shows 25%.
					text = string.Format("{0}%", (100 * (Value - Minimum) / (Maximum - Minimum)));
					break;
				case ProgressDisplay.Value:
					// Shows the raw Value, not its offset from Minimum: Value 50 and Maximum 100
					// give 50/100.
					text = string.Format("{0}/{1}", Value, Maximum);
					break;
				default:
					text = string.Empty;
					break;
			}

			SizeF size = g.MeasureString(text, this.Font);

			// The text is centered in the control whatever the orientation.
			int y = (int)(this.Height - size.Height) / 2;
			int x = (int)(this.Width - size.Width) / 2;

			using(Brush fore = new SolidBrush(this.ForeColor)) g.DrawString(text, this.Font, fore, new Point(x, y));
		}

		#endregion
	}
}
