/*
 * Draws a label's text over a square of faint, offset copies of itself in the glow color, which
 * gives a halo. The halo size comes from _blur, and only the timer changes it. With Animated on,
 * each 100 ms tick steps _blur up toward Blur and back down, then invalidates so OnPaint redraws
 * at the new size. With Animated off, _blur keeps its last value, starting at 0, and that still
 * draws one faint copy under the text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Text;

namespace OBMETRO.Controls {
	[Description("A label control that can throb or glow.")]
	[ToolboxBitmap(typeof(OBMETROGlowLabel), "OBMETROGlowLabel.bmp")]
	public class OBMETROGlowLabel: Label {
		private Color _glow;
		/// <summary>
		/// _blur is the current halo size read by OnPaint; _maxBlur is the limit set through Blur.
		/// </summary>
		private int _blur;
		private int _maxBlur;
		private bool _animated = false;
		private Timer _timer = new Timer();
		/// <summary>
		/// Step added to _blur on each tick: +1 while growing and -1 while shrinking.
		/// </summary>
		private int _dir = 1;

		private TextRenderingHint _renderHint = TextRenderingHint.SystemDefault;

		public OBMETROGlowLabel() {
			_timer.Interval = 100;
			_timer.Tick += new EventHandler(_timer_Tick);
			this._blur = 0;
		}

		/// <summary>
		/// The bounds are checked after stepping, so _blur overshoots by one each way: with Blur 4
		/// it runs 0 to 5, then down to -1, then climbs again.
		/// </summary>
		void _timer_Tick(object sender, EventArgs e) {
			_blur += _dir;
			if(_blur > _maxBlur) _dir = -1;
			if(_blur < 0) _dir = 1;

			this.Invalidate();
		}

		[Description("The glow color.")]
		public Color GlowColor {
			get {
				return _glow;
			}
			set {
				_glow = value; this.Invalidate();
			}
		}

		[Description("How big the glow should be at its maximum.")]
		public int Blur {
			get {
				return _maxBlur;
			}
			set {
				_maxBlur = value; this.Invalidate();
			}
		}

		[Description("Enables the throbing effect.")]
		public bool Animated {
			get {
				return _animated;
			}
			set {
				_animated = value;
				// Turning the timer off freezes _blur at its current value rather than resetting
				// it.
				_timer.Enabled = _animated;
				this.Invalidate();
			}
		}

		[Description("How the text should be rendered.")]
		public TextRenderingHint RenderHint {
			get {
				return _renderHint;
			}
			set {
				this._renderHint = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			Graphics g = e.Graphics;

			// Alpha 15 out of 255 keeps each copy faint, so overlapping copies build denser color
			// close to the text.
			Brush glow = new SolidBrush(Color.FromArgb(15, _glow));

			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
			g.TextRenderingHint = _renderHint;

			// The text position is worked out here from TextAlign because base.OnPaint is not
			// called. With Height 30 and a measured text height of 14, a middle alignment gives
			// top = (30 - 14) / 2 = 8.
			SizeF size = g.MeasureString(this.Text, this.Font);
			int left = 0, top = 0;
			if(this.TextAlign == ContentAlignment.TopCenter ||
				this.TextAlign == ContentAlignment.TopLeft ||
				this.TextAlign == ContentAlignment.TopRight) top = 0;
			if(this.TextAlign == ContentAlignment.MiddleCenter ||
				this.TextAlign == ContentAlignment.MiddleLeft ||
				this.TextAlign == ContentAlignment.MiddleRight) top = (int)(this.Height - size.Height) / 2;
			if(this.TextAlign == ContentAlignment.BottomCenter ||
				this.TextAlign == ContentAlignment.BottomLeft ||
				this.TextAlign == ContentAlignment.BottomRight) top = this.Height - (int)size.Height;

			if(this.TextAlign == ContentAlignment.BottomLeft ||
				this.TextAlign == ContentAlignment.MiddleLeft ||
				this.TextAlign == ContentAlignment.TopLeft) left = 0;
			if(this.TextAlign == ContentAlignment.BottomCenter ||
				this.TextAlign == ContentAlignment.MiddleCenter ||
				this.TextAlign == ContentAlignment.TopCenter) left = (int)(this.Width - size.Width) / 2;
			if(this.TextAlign == ContentAlignment.BottomRight ||
				this.TextAlign == ContentAlignment.MiddleRight ||
				this.TextAlign == ContentAlignment.TopRight) left = this.Width - (int)size.Width;

			// Integer division truncates toward zero, so _blur 4 gives offsets -2 to 2 (25
			// copies), while _blur -1 or 1 gives only offset 0.
			for(int i = -_blur / 2; i <= _blur / 2; i++) {
				for(int j = -_blur / 2; j <= _blur / 2; j++) {
					g.DrawString(this.Text, this.Font, glow, new Point(left + i, top + j));
				}
			}
			glow.Dispose();
			// Drawn last so the ForeColor text sits on top of the halo.
			using(Brush fore = new SolidBrush(this.ForeColor)) g.DrawString(this.Text, this.Font, fore, new Point(left, top));
		}

		protected override void Dispose(bool disposing) {
			// The timer would otherwise tick on, and keep the label alive, after it is disposed.
			if(disposing) _timer.Dispose();
			base.Dispose(disposing);
		}

	}
}
