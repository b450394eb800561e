using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;

namespace OBMETRO.Controls {
	[ToolboxBitmap(typeof(OBMETROProgressBar), "OBMETROProgressBar.bmp")]
	[Description("A more funky horizontal and vertical progress bar. Can have different colors.")]
	public class OBMETROProgressBar : Control {

		/// <summary>
		/// The default size is 150 by 15 pixels. Double buffering with full painting in WM_PAINT
		/// avoids flicker, and ResizeRedraw repaints the whole bar on resize.
		/// </summary>
		public OBMETROProgressBar() {
			this.Size = new Size(150, 15);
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
		/// <summary>
		/// True means hide the text at the minimum, which matches the HideTextIfMinimum property.
		/// </summary>
		private bool _textIfNotMin = true;
		private ProgressDisplay _displayType = ProgressDisplay.None;
		private Orientation _orientation = Orientation.Horizontal;
		private bool _drawAsBlocks = false;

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
			get { return _textIfNotMin; }
			set { _textIfNotMin = value; Invalidate(); }
		}

		[Description("The maximum value of the control (the full value)")]
		public int Maximum {
			get { return _maximum; }
			set {
				// Maximum is checked against the current Minimum, so when raising both limits set
				// Maximum first, and when lowering both set Minimum first, or a valid target range
				// can throw.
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
				// Out-of-range values are clamped rather than rejected. For example, with a range
				// of 0 to 100, setting 150 stores 100.
				this._value = value;
				if(_value < _minimum) _value = this.Minimum;
				if(_value > Maximum) _value = this.Maximum;
				Invalidate();
			}
		}

		#endregion

		#region Drawing

		protected override void OnPaint(PaintEventArgs e) {

			SolidBrush brush = new SolidBrush(this.BackColor);
			e.Graphics.FillRectangle(brush, new Rectangle(0, 0, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1));
			brush.Dispose();

			// Returns early when the range is zero, which also keeps the division below from
			// dividing by zero.
			if(_maximum == _minimum || _value == _minimum) {
				DrawBorder(e.Graphics);
				DrawText(e.Graphics);
				return;
			}

			// Fill length in pixels along the bar. With Width 150, Value 50 and a range of 0 to
			// 100, this gives 150*50/100 = 75.
			int pf = (int)((_orientation == Orientation.Horizontal) ? Width : Height) * (_value - _minimum) / (_maximum - _minimum);
			if(_drawAsBlocks) {
				int w = (int)((_orientation == Orientation.Horizontal) ? Width : Height);
				// At least one pixel, so that a bar one pixel thick or less still ends its loops.
				int h = Math.Max(1, ((_orientation == Orientation.Horizontal) ? Height : Width) - 1);

				// Blocks are square, with a side equal to the thickness less one. The fill is
				// rounded to whole blocks: it goes up to the next boundary if it passes the
				// block's midpoint, and that midpoint is nearer when the last block is cut short
				// by the bar's end.
				int mm = h;
				while(mm < pf) mm += (h);
				mm -= h;
				int mm2 = mm + h / 2;
				if(mm + h > w) mm2 = mm + (w - mm) / 2;
				if(mm2 < pf) pf = mm + h; else pf = mm;
			}
			// Vertical bars fill from the bottom, so from here on pf is the top edge of the fill,
			// not its length.
			if(_orientation == Orientation.Vertical) pf = Height - pf;


			// An empty fill: a vertical one has its top edge at the bottom.
			if(pf == ((_orientation == Orientation.Vertical) ? Height : 0)) {
				DrawBorder(e.Graphics);
				DrawText(e.Graphics);
				return;
			}

			if(_flatColor) {
				if(_orientation == Orientation.Horizontal) {
					using(Brush bar = new SolidBrush(this.BarColor)) e.Graphics.FillRectangle(bar, new Rectangle(0, 0, pf, Height));
					using(Pen pen = new Pen(this.BorderColor)) e.Graphics.DrawLine(pen, new Point(pf, 0), new Point(pf, this.Height));
				}
				else {
					using(Brush bar = new SolidBrush(this.BarColor)) e.Graphics.FillRectangle(bar, new Rectangle(0, pf, Width, Height));
					using(Pen pen = new Pen(this.BorderColor)) e.Graphics.DrawLine(pen, new Point(0, pf), new Point(this.Width, pf));
				}
			} else {
				if(_orientation == Orientation.Horizontal) {
					// The fill is drawn as three bands: a gradient from the back colour in the top
					// half, solid colour in the next third, and a gradient to a darker shade in
					// the last third when DarkBottom is set.
					Rectangle r = new Rectangle(1, 1, pf, Height / 2), f = new Rectangle(1, Height / 2, pf, Height / 3), i = new Rectangle(1, (Height / 3) * 2 + 1, pf, Height / 3 - 1);
					Color n = this.BackColor, o = n;
					if(_darkBottom) o = ControlPaint.Dark(this.BarColor);
					LinearGradientBrush b = new LinearGradientBrush(new Point(1, 1), new Point(1, Height / 2), n, _barColor);
					e.Graphics.FillRectangle(b, r);
					b.Dispose();
					using(Brush bar = new SolidBrush(_barColor)) e.Graphics.FillRectangle(bar, f);
					b = new LinearGradientBrush(new Point(1, (Height / 3) * 2), new Point(1, Height - 1), this.BarColor, o);
					e.Graphics.FillRectangle(b, i);
					b.Dispose();
				} else {
					Rectangle r = new Rectangle(1, pf, Width / 2, this.Height), f = new Rectangle(Width / 2, pf, Width / 3, this.Height), i = new Rectangle((Width / 3) * 2 + 1, pf, Width / 3 - 1, this.Height);
					Color n = this.BackColor, o = n;
					if(_darkBottom) o = ControlPaint.Dark(this.BarColor);
					LinearGradientBrush b = new LinearGradientBrush(new Point(1, 1), new Point(Width / 2, 1), n, _barColor);
					e.Graphics.FillRectangle(b, r);
					b.Dispose();
					using(Brush bar = new SolidBrush(_barColor)) e.Graphics.FillRectangle(bar, f);
					b = new LinearGradientBrush(new Point((Width / 3) * 2, 1), new Point(Width - 1, 1), this.BarColor, o);
					e.Graphics.FillRectangle(b, i);
					b.Dispose();
				}
			}
			// Block gaps are lines drawn in the back colour over the filled area, at the same
			// spacing used for rounding above.
			if(_drawAsBlocks) {
				if(_orientation == Orientation.Horizontal) {
					int h = Math.Max(1, this.Height - 1);
					int mm = h;
					while(mm < pf) {
						using(Pen pen = new Pen(this.BackColor)) e.Graphics.DrawLine(pen, mm, 1, mm, this.Height - 1);
						mm += h;
					}
				} else {
					int h = Math.Max(1, this.Width - 1);
					int mm = Height - h;
					while(mm > pf) {
						using(Pen pen = new Pen(this.BackColor)) e.Graphics.DrawLine(pen, 1, mm, this.Width - 1, mm);
						mm -= h;
					}
				}
			}
			DrawBorder(e.Graphics);
			DrawText(e.Graphics);
		}

		protected void DrawBorder(Graphics g) {
			Rectangle rect = new Rectangle(0, 0, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1);
			using(Pen pen = new Pen(this.BorderColor, 1)) g.DrawRectangle(pen, rect);
		}

		protected void DrawText(Graphics g) {
			if(_displayType == ProgressDisplay.None) return;
			if(Maximum - Minimum == 0) return;
			if(_value == _minimum && _textIfNotMin) return;
			string str = string.Empty;
			switch(_displayType) {
				case ProgressDisplay.Percent:
					// With a range of 0 to 200 and Value 50, this shows 25%.
					str = string.Format("{0}%", (100 * (Value - Minimum) / (Maximum - Minimum)));
					break;
				case ProgressDisplay.Value:
					str = string.Format("{0}/{1}", Value, Maximum);
					break;
				default:
					str = string.Empty;
					break;
			}

			SizeF size = g.MeasureString(str, this.Font);

			// Centres the text in the control, whatever the fill length.
			int t = (int)(this.Height - size.Height) / 2;
			int l = (int)(this.Width - size.Width) / 2;

			using(Brush fore = new SolidBrush(this.ForeColor)) g.DrawString(str, this.Font, fore, new Point(l, t));
		}

		#endregion
	}
}
