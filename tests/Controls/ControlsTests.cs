/*
 * Checks the controls library with xUnit, mostly by painting a control into a bitmap and counting
 * or sampling its pixels. Paint, Count and Has are the shared pixel helpers. The timeout-dialog
 * test drives a dialog from a Windows Forms timer, which copies the open dialog's title and button
 * types into static fields for the asserts that follow. The last test covers resource loading and
 * the interval and hex conversions of Helpers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OBMETRO.Controls;
using Xunit;

namespace OBMETRO.Tests.Controls {
    [Collection("WinForms")]   // Mono's Windows Forms runs one message loop at a time
    public class ControlsTests {
        /// <summary>
        /// A control with zero width or height makes the Bitmap constructor throw, so each painted
        /// control is given a size first.
        /// </summary>
        internal static Bitmap Paint(Control control) {
            Bitmap bmp = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bmp, new Rectangle(0, 0, control.Width, control.Height));
            return bmp;
        }

        /// <summary>
        /// Counts the pixels the test accepts, such as c.B &gt; c.R + 5 for the bluish glow pixels.
        /// </summary>
        internal static int Count(Bitmap bmp, Func<Color, bool> test) {
            int count = 0;
            for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                    if (test(bmp.GetPixel(x, y))) count++;
            return count;
        }

        internal static bool Has(Bitmap bmp, Func<Color, bool> test) {
            return Count(bmp, test) > 0;
        }

        [Fact]
        public void GlowLabelDrawsItsGlowAroundTheText() {
            OBMETROGlowLabel label = new OBMETROGlowLabel { Text = "GLOW", Size = new Size(80, 30), BackColor = Color.White, ForeColor = Color.Black, GlowColor = Color.Blue, Blur = 0 };
            // The baseline is taken with no blur and no animation; the loop below counts the label
            // as glowing only once more than 20 bluish pixels have been added to it.
            int still = Count(Paint(label), c => c.B > c.R + 5);
            label.Animated = true;
            label.Blur = 6;
            bool glowing = false;
            for (int i = 0; i < 50 && !glowing; i++) {   // the throb timer widens the glow
                System.Threading.Thread.Sleep(100);
                // DoEvents pumps pending messages so the label's timer can tick between paints; 50
                // tries of 100 ms give the glow about 5 seconds.
                Application.DoEvents();
                glowing = Count(Paint(label), c => c.B > c.R + 5) > still + 20;
            }
            Assert.True(glowing);
        }

        [Fact]
        public void ProgressBarFillsToItsValueInBlocksAndClamps() {
            OBMETROProgressBar bar = new OBMETROProgressBar { Size = new Size(100, 11), BackColor = Color.White, BarColor = Color.Green, FlatColors = true, Value = 150 };
            Assert.Equal(100, bar.Value);
            // Assert.Throws matches the exact type, so the bar must throw Exception itself, not a
            // subclass, when Minimum would pass Maximum.
            Assert.Throws<Exception>(() => bar.Minimum = 200);
            OBMETROProgressBar tall = new OBMETROProgressBar { Size = new Size(11, 100), BackColor = Color.White, BarColor = Color.Green, FlatColors = true, Orientation = Orientation.Vertical, Value = 100 };
            Assert.Equal(Color.Green.ToArgb(), Paint(tall).GetPixel(5, 5).ToArgb());   // full to the top
            tall.Maximum = 60;
            Assert.Equal(60, tall.Value);
            OBMETROProgressBar thin = new OBMETROProgressBar { Size = new Size(100, 1), FlatColors = true, DrawAsBlocks = true };
            thin.Value = 50;
            Paint(thin);   // its blocks are a pixel wide at least, so the painting ends
            bar.Value = 32;
            Bitmap plain = Paint(bar);
            // A 100-pixel bar over 0 to 100 gives one pixel per unit, so value 32 fills x 0 to 31:
            // pixel 31 is green and pixel 34 is white.
            Assert.Equal(Color.Green.ToArgb(), plain.GetPixel(31, 5).ToArgb());
            Assert.Equal(Color.White.ToArgb(), plain.GetPixel(34, 5).ToArgb());
            bar.DrawAsBlocks = true;   // blocks of 10: 32 rounds down to 30, 36 up to 40
            Assert.Equal(Color.White.ToArgb(), Paint(bar).GetPixel(31, 5).ToArgb());
            bar.Value = 36;
            Assert.Equal(Color.Green.ToArgb(), Paint(bar).GetPixel(38, 5).ToArgb());
            bar.DrawAsBlocks = false;
            bar.TextDisplay = OBMETROProgressBar.ProgressDisplay.Percent;
            bar.ForeColor = Color.Red;
            Assert.True(Has(Paint(bar), c => c.R > 200 && c.G < 80));   // "36%" drawn in red

            OBMETROProgressBar from50 = new OBMETROProgressBar { Size = bar.Size, BackColor = Color.White, BarColor = Color.Green, FlatColors = true, ForeColor = Color.Red, TextDisplay = bar.TextDisplay, Maximum = 150, Minimum = 50 };
            foreach (int value in new[] { 0, 50 }) {   // 50..150 draws as 0..100 does
                bar.Value = value;
                from50.Value = value + 50;
                Bitmap expected = Paint(bar), got = Paint(from50);
                Assert.True(Enumerable.Range(0, got.Width * got.Height).All(i => got.GetPixel(i % got.Width, i / got.Width) == expected.GetPixel(i % got.Width, i / got.Width)));
            }
        }

        class TypedTextBox : OBMETROTextBox {
            /// <summary>
            /// OnKeyDown is protected, so this subclass exposes it to feed Ctrl+A without a focused
            /// window or real key input.
            /// </summary>
            public void Press(Keys keys) { OnKeyDown(new KeyEventArgs(keys)); }
        }

        [Fact]
        public void TextBoxSelectsAllOnCtrlA() {
            TypedTextBox box = new TypedTextBox { Text = "card holder" };
            Assert.True(box.Multiline);
            box.Press(Keys.Control | Keys.A);
            Assert.Equal(box.Text.Length, box.SelectionLength);
        }

        static string TimeoutTitle;
        static Type[] TimeoutButtons;

        /// <summary>
        /// The timer must start before show, which returns only once the dialog has closed, since
        /// it returns the dialog's result. Each tick takes the last open form that is not the main
        /// form, presses the button captioned click if one is given, and saves the title and panel
        /// control types; with no dialog yet it waits for the next tick.
        /// </summary>
        static DialogResult ShowWatched(Func<DialogResult> show, string click = null) {
            Timer watch = new Timer { Interval = 1500 };   // after the box's first tick
            watch.Tick += (s, e) => {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => !(f is OBMETROMainForm));
                if (dialog == null) return;
                if (click != null) dialog.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).First(b => b.Text == click).PerformClick();
                TimeoutTitle = dialog.Text;
                TimeoutButtons = dialog.Controls.OfType<Panel>().SelectMany(p => p.Controls.Cast<Control>()).Select(c => c.GetType()).ToArray();
                watch.Stop();
            };
            watch.Start();
            return show();
        }

        [Fact]
        public void TimeoutFormClosesWithItsDefaultButtonAndTakesTheMainFormsTitle() {
            OBMETROMainForm main = new OBMETROMainForm { Text = "Card station", ShowInTaskbar = false };
            // The main form is shown so that a dialog with no title of its own can take the main
            // form's title, "Card station".
            main.Show();
            try {
                // With no button list and a 2-second timeout, the box shows one plain Button and
                // closes with OK.
                Assert.Equal(DialogResult.OK, ShowWatched(() => OBMETROTimeoutForm.Show("Insert a card", 2)));
                Assert.Equal("Card station", TimeoutTitle);
                Assert.Equal(new[] { typeof(Button) }, TimeoutButtons);
                Assert.Equal(DialogResult.No, ShowWatched(() => OBMETROTimeoutForm.Show("Print it?", "Printer", OBMETROTimeoutForm.Buttons.YesNo, OBMETROTimeoutForm.Buttons.No, 2, true)));
                Assert.Equal("Printer", TimeoutTitle);
                Assert.Equal(new[] { typeof(OBMETROGlassButton), typeof(OBMETROGlassButton) }, TimeoutButtons);
                // No single default button: the count runs unseen, a click gives its own result and a timeout OK
                Assert.Equal(DialogResult.Yes, ShowWatched(() => OBMETROTimeoutForm.Show("Print it?", "Printer", OBMETROTimeoutForm.Buttons.Okay | OBMETROTimeoutForm.Buttons.Yes | OBMETROTimeoutForm.Buttons.No), "&Yes"));
                // Unwatched: Okay is not among the Yes and No buttons, yet the box still returns
                // OK once its 2 seconds run out.
                Assert.Equal(DialogResult.OK, OBMETROTimeoutForm.Show("Print it?", "Printer", OBMETROTimeoutForm.Buttons.YesNo, OBMETROTimeoutForm.Buttons.Okay, 2));
                Assert.Equal(DialogResult.Cancel, ShowWatched(() => OBMETROTimeoutForm.Show("Print it?", "Printer", OBMETROTimeoutForm.Buttons.OkayCancel, OBMETROTimeoutForm.Buttons.Okay, 5), "&Cancel"));
            } finally {
                main.Close();
            }
        }

        [Fact]
        public void HelpersLoadResourcesAndConvert() {
            Assembly me = typeof(ControlsTests).Assembly;
            Assert.Equal(16, Helpers.IconFromResource(me, "CARD.ICO").Width);
            Assert.Equal(Color.Blue.ToArgb(), Helpers.ImageFromResource(me, "logo").GetPixel(3, 1).ToArgb());
            Assert.Equal("Card notes \u00e9\n", Helpers.TextFileFromResource(me, "notes"));
            Assert.Null(Helpers.ImageFromResource(me, "missing"));
            Assert.Equal(string.Empty, Helpers.TextFileFromResource(me, "missing"));

            // The suffix sets the unit: n keeps the number as milliseconds, s (upper case too)
            // multiplies by 1000, m by 60000, h by 3600000, d by 86400000 and w by 604800000.
            Assert.Equal(120, Helpers.DecodeInterval("120n"));
            Assert.Equal(5000, Helpers.DecodeInterval("5S"));
            Assert.Equal(180000, Helpers.DecodeInterval("3m"));
            Assert.Equal(7200000, Helpers.DecodeInterval("2h"));
            Assert.Equal(86400000, Helpers.DecodeInterval("1d"));
            Assert.Equal(604800000, Helpers.DecodeInterval("1w"));
            // An unknown suffix throws unless a fallback is passed; null also gives the fallback,
            // and a valid interval ignores it.
            Assert.Throws<OBMETROException>(() => Helpers.DecodeInterval("5y"));
            Assert.Equal(99, Helpers.DecodeInterval("5y", 99));
            Assert.Equal(99, Helpers.DecodeInterval(null, 99));
            Assert.Equal(2000, Helpers.DecodeInterval("2s", 99));

            // Lower-case digits and dash separators are accepted on input; output is upper case,
            // with dashes only when the second argument is true, and null gives an empty string.
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x10 }, Helpers.HexPairsToByteArray("0A-ff-10"));
            Assert.Equal("0AFF10", Helpers.ByteArrayToHexString(new byte[] { 0x0A, 0xFF, 0x10 }));
            Assert.Equal("0A-FF-10", Helpers.ByteArrayToHexString(new byte[] { 0x0A, 0xFF, 0x10 }, true));
            Assert.Equal(string.Empty, Helpers.ByteArrayToHexString(null, true));
            Assert.Equal(new byte[] { 0x41, 0x42 }, Helpers.StringToByteArray("AB"));
        }
    }
}
