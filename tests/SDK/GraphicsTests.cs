using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OBMETRO.SmartCard.Client;
using OBMETRO.SmartCard.Client.Plugins;
using OBMETRO.SmartCard.Client.Plugins.Forms;
using OBMETRO.SmartCard.Client.Plugins.Json;
using Xunit;
using GraphicsHelpers = OBMETRO.SmartCard.Client.Graphics.Helpers;

namespace OBMETRO.Tests.SDK {
    [Collection("WinForms")]   // Mono's Windows Forms runs one message loop at a time
    public class GraphicsTests {
        static Bitmap Filled(int width, int height, Color colour) {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp)) g.Clear(colour);
            return bmp;
        }

        static bool Same(Color expected, Color actual) {
            return Math.Abs(expected.R - actual.R) < 8 && Math.Abs(expected.G - actual.G) < 8 && Math.Abs(expected.B - actual.B) < 8;
        }

        [Fact]
        public void ACardLayoutIsDrawnOntoABitmap() {
            Bitmap card = Filled(500, 320, Color.White);
            using (Graphics g = Graphics.FromImage(card)) {
                GraphicsHelpers.DrawLineToImage(g, 10, 10, 200, 10, Color.Red, 3);
                GraphicsHelpers.DrawRectToImage(g, 10, 30, 80, 40, Color.Black, Color.Yellow, 2);
                GraphicsHelpers.DrawCircleToImage(g, 150, 50, 20, 15, Color.Black, Color.Blue, 1);
                GraphicsHelpers.DrawTriangleToImage(g, 200, 80, 260, 80, 230, 30, Color.Black, Color.Green, 1);
                GraphicsHelpers.DrawImageToImage(g, Filled(4, 4, Color.Magenta), 0, 0, 4, 4, 300, 20, 40, 40, true);
                GraphicsHelpers.DrawTextToImageShrinkWrap(g, "OBMETRO", "Arial", 20, Brushes.Black, 10, 100, 200, 60, "Left", "Top");
                GraphicsHelpers.DrawQRCodeToImage(g, 300, 100, 200, 200, "card 0102030405060708", null);
            }
            Assert.True(Same(Color.Red, card.GetPixel(100, 10)));
            Assert.True(Same(Color.Yellow, card.GetPixel(50, 50)));
            Assert.True(Same(Color.Blue, card.GetPixel(150, 50)));
            Assert.True(Same(Color.Green, card.GetPixel(230, 65)));
            Assert.True(Same(Color.Magenta, card.GetPixel(320, 40)));
            Assert.Contains(Enumerable.Range(10, 200).SelectMany(x => Enumerable.Range(100, 60).Select(y => card.GetPixel(x, y))), c => c.R < 80 && c.G < 80);
            ZXing.Result read = new ZXing.BarcodeReader().Decode(GraphicsHelpers.CopyBitmap(card, new Rectangle(290, 90, 210, 220)));
            Assert.Equal("card 0102030405060708", read.Text);
        }

        [Fact]
        public void ImageHelpersScaleRecolourAndJoin() {
            Bitmap grey = Filled(40, 20, Color.FromArgb(200, 100, 50));
            Assert.Equal(new Size(20, 10), GraphicsHelpers.ScaleBitmap(grey, 0.5, 0.5).Size);
            Assert.Equal(new Size(7, 9), GraphicsHelpers.ResizeBitmap(grey, 7, 9).Size);
            Color g = GraphicsHelpers.ConvertToGrayscale(grey).GetPixel(5, 5);
            Assert.True(g.R == g.G && g.G == g.B);
            Assert.InRange(GraphicsHelpers.AdjustBrightness(Filled(10, 10, Color.FromArgb(100, 100, 100)), 51).GetPixel(1, 1).R, 148, 153);
            Bitmap contrast = Filled(10, 10, Color.FromArgb(200, 200, 200));
            Assert.True(GraphicsHelpers.Contrast(contrast, 50));
            Assert.True(contrast.GetPixel(1, 1).R > 200);
            Assert.False(GraphicsHelpers.Contrast(contrast, 101));
            Bitmap marked = Filled(200, 100, Color.White);
            GraphicsHelpers.ApplyWatermark(marked, "COPY", 30);
            Assert.Contains(Enumerable.Range(0, 200).SelectMany(x => Enumerable.Range(0, 100).Select(y => marked.GetPixel(x, y))), c => c.R < 250);
            Bitmap bar = Filled(40, 10, Color.White);
            using (Graphics paint = Graphics.FromImage(bar)) paint.FillRectangle(Brushes.Red, 0, 0, 40, 4);
            bar.SetResolution(96, 96);   // as an image read from a file has
            Bitmap rotated = GraphicsHelpers.RotateImage(bar, 180);
            Assert.True(Same(Color.White, rotated.GetPixel(20, 1)));
            Assert.True(Same(Color.Red, rotated.GetPixel(20, 8)));
            Assert.Equal(new Size(80, 20), GraphicsHelpers.JoinImages(grey, grey, FlowDirection.LeftToRight).Size);
            Assert.Equal(new Size(40, 40), GraphicsHelpers.JoinImages(grey, grey, FlowDirection.TopDown).Size);
        }

        [Fact]
        public void TheStatusIconTakesItsColoursFromColourConfig() {
            // Test config: offline red, online blue, retrying yellow, disabled grey, started,
            // stopped, loaded, initialising, then the alpha.
            Assert.Equal("FFFF0000#FF0000FF#FFFFFF00#FF808080#FF00FF00#FF800080#FF008080#FF000080#FF", GraphicsHelpers.Colours);
            Icon icon = Icon.FromHandle(Filled(32, 32, Color.White).GetHicon());
            Bitmap drawn = GraphicsHelpers.DrawStatiiOnIcon(icon, ServiceStatus.Running, OnlineStatus.Online).ToBitmap();
            Assert.True(Same(Color.Blue, drawn.GetPixel(5, 27)));
            Assert.True(Same(Color.Blue, drawn.GetPixel(20, 27)));
            drawn = GraphicsHelpers.DrawStatiiOnIcon(icon, ServiceStatus.Stopped, OnlineStatus.Offline).ToBitmap();
            Assert.True(Same(Color.FromArgb(0x80, 0, 0x80), drawn.GetPixel(5, 27)));
            Assert.True(Same(Color.Red, drawn.GetPixel(20, 27)));
            drawn = GraphicsHelpers.DrawStatiiOnIcon(icon, ServiceStatus.None, OnlineStatus.ProxyWait).ToBitmap();
            Assert.True(Same(Color.White, drawn.GetPixel(5, 27)));
            Assert.True(Same(Color.Yellow, drawn.GetPixel(20, 27)));
        }

        [Fact]
        public void TheSdkProgressBarFillsItsShareOfTheRange() {
            var bar = new OBMETRO.SmartCard.Client.Controls.OBMETROProgressBar { Size = new Size(11, 100), BackColor = Color.White, BarColor = Color.Green, FlatColors = true, Orientation = Orientation.Vertical, Maximum = 150, Minimum = 50, Value = 200 };
            Assert.Equal(150, bar.Value);
            bar.Value = 100;   // half the range: filled from the bottom up to the middle
            Bitmap drawn = new Bitmap(11, 100);
            bar.DrawToBitmap(drawn, new Rectangle(0, 0, 11, 100));
            Assert.True(Same(Color.Green, drawn.GetPixel(5, 75)));
            Assert.True(Same(Color.White, drawn.GetPixel(5, 25)));
            Assert.Throws<Exception>(() => bar.Minimum = 151);
            bar.Value = 150;   // full, to the top
            bar.DrawToBitmap(drawn, new Rectangle(0, 0, 11, 100));
            Assert.True(Same(Color.Green, drawn.GetPixel(5, 25)));
            bar.Maximum = 120;
            Assert.Equal(120, bar.Value);
            bar.Minimum = bar.Maximum = 130;
            Assert.Equal(130, bar.Value);
        }

        [Fact]
        public void LogonFormReturnsWhatWasTyped() {
            using (LogonForm form = new LogonForm()) {
                form.Shown += (s, e) => {
                    TextBox[] boxes = form.Controls.OfType<TextBox>().OrderBy(t => t.Top).ToArray();
                    boxes[0].Text = "operator";
                    boxes[1].Text = "card-secret";
                    form.AcceptButton.PerformClick();
                };
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Equal("operator", form.UserName);
                Assert.Equal("card-secret", form.Password);
            }
        }

        [Fact]
        public void TheWrapperKeepsItsReadersAndMakesUpUnknownOnes() {
            JsonSyncWrapper sync = new JsonSyncWrapper();
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            sync.RegisterReaders(new[] { first, second }, new[] { "Reader A", "Reader B" });
            sync.RegisterReader(first, "Renamed");
            sync.RegisterReader(new CardReader { ReaderID = Guid.Empty, Description = "Reader C" });
            Assert.Equal(new[] { "Reader A", "Reader B", "Reader C" }, sync.CardReaders.Select(r => r.Description).OrderBy(d => d));
            sync.CardReaders.Clear();
            Assert.Equal(3, sync.CardReaders.Count);
            Assert.Equal("Reader B", sync.FindReader(second).Description);
            Guid unknown = Guid.NewGuid();
            Assert.Equal("Made Up " + unknown, sync.FindReader(unknown).Description);
            Assert.Equal(3, sync.CardReaders.Count);
            Assert.Null(sync.GetResponse("", "/General/Ping", "{}"));
            Assert.Equal("Root Url Not Set", sync.LastError);
        }
    }
}
