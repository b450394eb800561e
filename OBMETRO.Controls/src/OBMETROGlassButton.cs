/*
 * Paints a button by hand: a fill in BackColor, a translucent white gradient over the upper half,
 * and a one-pixel border drawn in the glow color while focused and in darkened BackColor
 * otherwise. Then comes the text, drawn as nine faint copies offset by up to one pixel each way,
 * with one solid copy in ForeColor on top.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace OBMETRO.Controls {
	[Description("A button drawn as glass in its BackColor, with its text glowing in GlowColor.")]
	public class OBMETROGlassButton : Button {
		private Color _glow = Color.White;

		[Description("The glow color.")]
		public Color GlowColor {
			get { return _glow; }
			set { _glow = value; this.Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e) {
			Graphics g = e.Graphics;
			// One pixel less wide and high, because DrawRectangle paints the right and bottom
			// edges at x+Width and y+Height, which would otherwise fall just outside the control.
			Rectangle rect = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
			Rectangle top = new Rectangle(0, 0, this.Width, this.Height / 2);
			g.SmoothingMode = SmoothingMode.HighQuality;
			g.FillRectangle(new SolidBrush(this.BackColor), rect);
			// The upper half shines as glass does.
			using(LinearGradientBrush shine = new LinearGradientBrush(top,
				Color.FromArgb(160, Color.White), Color.FromArgb(40, Color.White), LinearGradientMode.Vertical))
				g.FillRectangle(shine, top);
			g.DrawRectangle(new Pen(this.Focused ? _glow : ControlPaint.Dark(this.BackColor)), rect);

			// The glow is built from faint offset copies of the text, as OBMETROGlowLabel draws it.
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
			Brush glow = new SolidBrush(Color.FromArgb(60, _glow));
			// i and j each run from -1 to 1, giving nine copies including the centred one; each
			// copy adds alpha 60 where strokes overlap, so the glow is strongest close to the
			// letters.
			for(int i = -1; i <= 1; i++)
				for(int j = -1; j <= 1; j++)
					g.DrawString(this.Text, this.Font, glow, new RectangleF(i, j, this.Width, this.Height), format);
			g.DrawString(this.Text, this.Font, new SolidBrush(this.ForeColor), new RectangleF(0, 0, this.Width, this.Height), format);
		}
	}
}
