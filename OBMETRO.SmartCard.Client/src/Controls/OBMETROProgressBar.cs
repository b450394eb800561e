using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace OBMETRO.SmartCard.Client.Controls
{
	[ToolboxBitmap(typeof(OBMETROProgressBar), "OBMETROProgressBar.bmp")]
	[Description("A more funky horizontal and vertical progress bar. Can have different colors.")]
	public class OBMETROProgressBar : System.Windows.Forms.Control
	{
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
  /// OBMETROProgressBar control constructor.
  /// </summary>
  public OBMETROProgressBar()
		{
			this.Size = new System.Drawing.Size(150, 15);
			
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

  /// <summary>
  /// The main color of the filled in part of the control.
  /// The color of the progress being represented. The color intensity is adjustable.
  /// </summary>
  [Description("The main color of the filled in part of the control")]
  public Color BarColor
		{ 
			get       { return _barColor; }
			set
			{
				_barColor = value;
				Invalidate();
			}
		}

  /// <summary>
  /// The color of the border of the control.
  /// </summary>
  [Description("The color of the border of the control")]
  public Color BorderColor
		{
			get { return _borderColor; }
			set
			{
				_borderColor = value;
				Invalidate();
			}
		}

  /// <summary>
  /// Determines whether to draw the left or bottom of the control darked than the middle.
  /// </summary>
  [Description("Draw the left or bottom of the control darked than the middle")]
  public bool DarkBottom
		{
			get { return _darkBottom; }
			set
			{
				_darkBottom = value;
				Invalidate();
			}
		}

  /// <summary>
  /// Draws the bar as a series of whole blocks.
  /// </summary>
  [Description("Draws the bar as a series of whole blocks")]
  public bool DrawAsBlocks
		{
			get { return _drawAsBlocks; }
			set
			{
				_drawAsBlocks = value;
				Invalidate();
			}
		}
  /// <summary>
  /// Draw the control in a flat style.
  /// </summary>
  [Description("Draw the control in a flat style")]
  public bool FlatColors
		{
			get	{ return _flatColor; }
			set
			{
				_flatColor = value;
				Invalidate();
			}
		}

  /// <summary>
  /// Do not display the text if the count is the minimum.
  /// </summary>
  [Description("Do not display the text if the value is the minimum")]
  public bool HideTextIfMinimum
		{
			get { return _hideTextIfMinimum; }
			set
			{
				_hideTextIfMinimum = value;
				Invalidate();
			}
		}

  /// <summary>
  /// The maximum value of the control (the full value).
  /// </summary>
  [Description("The maximum value of the control (the full value)")]
  public int Maximum
		{
			get { return _maximum; }
			set
			{
				// Equal bounds are allowed. OnPaint and DrawText then treat the bar as empty.
				if(value < Minimum)
					throw( new Exception("Maximum must be more than Minimum"));

				_maximum = value;
				// The value stays in the range.
				if(_value > _maximum) _value = _maximum;
				Invalidate();
			}
		}

  /// <summary>
  /// The minimum value of the control (the empty value).
  /// </summary>
  [Description("The minimum value of the control (the empty value)")]
  public int Minimum
		{
			get { return _minimum; }
			set
			{
				if(value > Maximum)
					throw( new Exception("Minimum must be less than Maximum"));

				_minimum = value;
				if(_value < _minimum) _value = _minimum;
				Invalidate();
			} 
		}

  /// <summary>
  /// Specified if the progress bar is vertical or horizontal.
  /// </summary>
  [Description("Specified if the progress bar is vertical or horizontal")]
  public Orientation Orientation
		{ 
			get       { return _orientation; }
			set
			{
				_orientation = value;
				Invalidate();
			} 
		}

  /// <summary>
  /// Draw text of the value/precentage on the control.
  /// </summary>
  [Description("Draw text of the value/precentage on the control")]
  public ProgressDisplay TextDisplay
		{ 
			get       { return _displayType; }
			set
			{
				_displayType = value;	
				Invalidate();
			} 
		}

  /// <summary>
  /// The value of the progress in the control.
  /// </summary>
  [Description("The value of the progress in the control")]
  public int Value
		{ 
			get       { return _value; }
			set
			{
				_value = value;
				// Values are clamped into Minimum..Maximum rather than rejected.
				if(_value < _minimum) _value = Minimum;
				if(_value > Maximum)  _value = Maximum;
				
				Invalidate();
			} 
		}

  /// <summary>
  /// Display type enumerator.
  /// </summary>
  public enum ProgressDisplay
  {
				None,
				/// <summary>Displays as 'n%'</summary>
				Percent,
				/// <summary>Displays as 'n/N'</summary>
				Value
		}

  /// <summary>
  /// Override of the OnPaint event.
  /// </summary>
  protected override void OnPaint (System.Windows.Forms.PaintEventArgs e)
		{
			SolidBrush backReset = new SolidBrush(this.BackColor);
			e.Graphics.FillRectangle( backReset,	new Rectangle(0,0,ClientRectangle.Width-1,ClientRectangle.Height-1));
			backReset.Dispose();

			int barVal;

			// so if it is minimum, just draw the title plain and simple
			if(_maximum == _minimum || _value == _minimum)
			{
				this.DrawBorder(e.Graphics);
				DrawText(e.Graphics);
			}
			else
			{
				// Pixel length of the fill along the bar's axis, scaled by the value's share of
				// the range. With Width 150, range 0..100 and Value 50 this gives 150 * 50 / 100 =
				// 75. The earlier checks keep the divisor non-zero.
				barVal = ((_orientation == Orientation.Horizontal) ? this.Width : this.Height ) * (_value - _minimum) / (_maximum - _minimum);

				// draw as blocks
				if(_drawAsBlocks)
				{
					int max = ((_orientation == Orientation.Horizontal) ? this.Width : this.Height );
					// Blocks are square, one pixel shorter than the cross-axis size, so a 150x15
					// horizontal bar gets 14-pixel blocks.
					// At least one pixel, so that a bar one pixel thick or less still ends its loops.
					int blockWidth = Math.Max(1, ((_orientation == Orientation.Horizontal) ? this.Height : this.Width ) - 1);
					int tries = blockWidth;

					while(tries < barVal)
						tries += blockWidth;

					// Steps back to the last block edge at or below barVal.
					tries -= blockWidth;
					int mid = tries + blockWidth/2;

					// The last block may be cut short by the control's end, so its midpoint is
					// taken from what is left.
					if(tries + blockWidth > max)
						mid = tries + (max - tries)/2;

					// Rounds to the nearest whole block. With blockWidth 14 and barVal 75, tries
					// is 70 and mid is 77, so barVal becomes 70.
					if(mid < barVal)
						barVal = tries + blockWidth;
					else
						barVal = tries;
				}

				// Vertical bars fill from the bottom, so barVal becomes the top edge of the fill
				// from here on.
				if( _orientation == Orientation.Vertical)
					barVal = this.Height - barVal;

				// if the value is 0, ie too small to draw, we must show at least the border names; a
				// vertical fill of 0 has its top edge at the bottom
				if(barVal == ((_orientation == Orientation.Vertical) ? this.Height : 0))
				{
					this.DrawBorder(e.Graphics);
					DrawText(e.Graphics);
				}
				else
				{

					// the next bit draws the control
					if( _flatColor)
					{
						if(_orientation == Orientation.Horizontal)
						{
							// draw the complete bar (flat colored)
							using (Brush bar = new SolidBrush(this.BarColor)) e.Graphics.FillRectangle( bar,
																				new Rectangle(0, 0, barVal, Height));

							// draw the edge bar
							using (Pen edge = new Pen(this.BorderColor)) e.Graphics.DrawLine(	edge,
																		new Point(barVal,0),
																		new Point(barVal, Height));
						}
						else
						{
							// draw the complete bar (flat colored)
							using (Brush bar = new SolidBrush(this.BarColor)) e.Graphics.FillRectangle( bar,
																				new Rectangle(0, barVal, Width, Height));
 
							// draw the edge bar
							using (Pen edge = new Pen(this.BorderColor)) e.Graphics.DrawLine(	edge,
																		new Point(0, barVal),
																		new Point( Width, barVal));
						}
					}
					else
					{
						if(_orientation == Orientation.Horizontal)
						{			
							// the three parts of the fill
							// top
							Rectangle outerFillRect = new Rectangle(1, 1, barVal, Height / 2);
							// The horizontal fill is drawn as a band from BackColor down to
							// BarColor, then a solid middle band, then a band from BarColor to the
							// finish colour, built from integer thirds and halves of Height.
							Rectangle middleFillRect = new Rectangle(1, Height / 2, barVal, Height / 3);
							Rectangle finalFillRect = new Rectangle(1, Height / 3 * 2 + 1 , barVal, Height / 3 - 1);

							// the final blocking colors
							Color outerColor = this.BackColor;
							// Without DarkBottom, the bottom band fades back to BackColor, so top
							// and bottom match.
							Color outerFinishColor = this.BackColor;

							// default values
							if(this._darkBottom)
								outerFinishColor = ControlPaint.Dark(this.BarColor);
							

							// top
							LinearGradientBrush outerFill = new LinearGradientBrush( new Point(1, 1),
								new Point(1,  Height / 2),	 outerColor,
								_barColor);

							e.Graphics.FillRectangle(outerFill, outerFillRect);
							outerFill.Dispose();

							// center
							using (Brush middle = new SolidBrush(this._barColor)) e.Graphics.FillRectangle(middle, middleFillRect);

							// bottom
							outerFill = new LinearGradientBrush( new Point(1, Height / 3 * 2),
								new Point(1,  Height - 1),	_barColor,
								outerFinishColor);

							e.Graphics.FillRectangle(outerFill, finalFillRect);
							outerFill.Dispose();
						}
						else
						{
							// the 3 places
							Rectangle outerFillRect = new Rectangle(1, barVal, Width / 2, Height);
							// The vertical fill mirrors the horizontal bands across Width, from
							// the left edge to the right, starting at barVal.
							Rectangle middleFillRect = new Rectangle(Width / 2, barVal, Width / 3, Height);
							Rectangle finalFillRect = new Rectangle(Width / 3 * 2 + 1 , barVal, Width / 3 - 1, Height);

							// the final blocking colors
							Color outerColor = this.BackColor;
							Color outerFinishColor = this.BackColor;

							// defaults
							if(this._darkBottom)
								outerFinishColor = ControlPaint.Dark(this.BarColor);

							LinearGradientBrush outerFill = new LinearGradientBrush( new Point(1, 1),
								new Point(Width / 2,1),	 outerColor,
								_barColor);

							
							e.Graphics.FillRectangle(outerFill, outerFillRect);
							outerFill.Dispose();

							using (Brush middle = new SolidBrush(this._barColor)) e.Graphics.FillRectangle(middle, middleFillRect);

							outerFill = new LinearGradientBrush( new Point(Width / 3 * 2, 1),
								new Point( Width - 1,1),	_barColor,
								outerFinishColor);

							e.Graphics.FillRectangle(outerFill, finalFillRect);
							outerFill.Dispose();

						}
					}

					// finally, if blocked, we must draw block spaces by drawing backse colored lines down the bar
					if(_drawAsBlocks)
					{
						if(_orientation == Orientation.Horizontal)
						{
							// Gaps sit at every block-width step, matching the rounding above so
							// that lines fall on block edges.
							int width = Math.Max(1, this.Height - 1);
							int final = width;

							// draw block lines using background color
							while(final < barVal) 
							{
								using (Pen gap = new Pen(BackColor)) e.Graphics.DrawLine(gap, final, 1, final, this.Height - 1);
								final += width;
							}
						}
						else
						{
							int width = Math.Max(1, this.Width - 1);
							// Vertical gaps are stepped upward from the bottom, down to the top of
							// the fill.
							int final = this.Height - width;

							// draw block lines using background color
							while(final > barVal) 
							{
								using (Pen gap = new Pen(BackColor)) e.Graphics.DrawLine(gap, 1, final, this.Width - 1, final);
								final -= width;
							}
						}
					}

					// must always draw border and text at last
					this.DrawBorder(e.Graphics);
					DrawText(e.Graphics);
					}
			}
		}

  /// <summary>
  /// Draw the border that encloses the control.
  /// </summary>
  protected void DrawBorder(System.Drawing.Graphics g)
		{
			Rectangle borderShape = new Rectangle(0,0,ClientRectangle.Width - 1,ClientRectangle.Height - 1);
			using (Pen border = new Pen(this.BorderColor, 1.0f)) g.DrawRectangle(border, borderShape);
		}

  /// <summary>
  /// Draws the control's text.
  /// </summary>
  protected void DrawText(System.Drawing.Graphics g)
		{
			if(this._displayType == ProgressDisplay.None) return;
			// Returns early on an empty range, which also guards the division in the percent text.
			if(this.Maximum - this.Minimum == 0) return;

			if( _value == _minimum && _hideTextIfMinimum) return;

			string text = string.Empty;

			switch(this._displayType)
			{
				case ProgressDisplay.Percent:
					// Integer percent, truncated. With range 0..200 and Value 199 it shows 99%.
					text = string.Format("{0}%", 100*(this.Value-Minimum)/(Maximum-Minimum));
					break;
				case ProgressDisplay.Value:
					text = string.Format("{0}/{1}", this.Value, this.Maximum);
					break;
				default:
					text = string.Empty;
					break;
			}

			SizeF sz = g.MeasureString(text, this.Font);
			// Centres the text. A negative offset results if the text is larger than the control.
			int y = (int)(this.Height - sz.Height)/2;
			int x = (int)(this.Width - sz.Width)/2;

			using (Brush fore = new SolidBrush(this.ForeColor)) g.DrawString(text, this.Font,  fore, new Point(x,y));
		}
	}
}
