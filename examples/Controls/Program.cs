/*
 * Builds one demo window holding each control of the kit and then hands it to the Windows Forms
 * message loop. All setup happens in Main before Application.Run, so the handlers wired here fire
 * only once that loop runs. The grid writes column widths to the registry as they change, and the
 * plain buttons open dialogs and put what those dialogs return into their own captions. The card
 * picture and status icon are drawn into bitmaps beforehand and shown through picture boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OBMETRO.Controls;
using OBMETRO.SmartCard.Client;
using OBMETRO.SmartCard.Client.Plugins;
using OBMETRO.SmartCard.Client.Plugins.Forms;
using OBMETRO.SmartCard.Client.Plugins.Json;
using CardGraphics = OBMETRO.SmartCard.Client.Graphics.Helpers;

namespace OBMETRO.Examples.Controls {
    /// <summary>
    /// Puts each control of the kit on one form: the controls library's, then the SDK's progress
    /// bar, text box, dialogs, a card layout and the status icon.
    /// </summary>
    static class Program {
        [STAThread]
        static void Main() {
            OBMETROMainForm form = new OBMETROMainForm { Text = "OBMETRO controls", ClientSize = new Size(640, 420) };

            OBMETROScrollGrid grid = new OBMETROScrollGrid { Name = "example", Location = new Point(10, 10), Size = new Size(300, 130), ColumnCount = 4, RowCount = 5 };
            // The restore runs before the width handler below is attached, so whatever it sets is
            // not written straight back to the registry.
            grid.RestoreColumnsFromRegistry(@"Software\OBMETRO\Examples");
            grid.ColumnWidthChanged += (s, e) => grid.StoreColumnToRegistry(@"Software\OBMETRO\Examples", e);
            // Column 0 gets no header because it holds the row labels set in the loop below; only
            // columns 1 to 3 are named.
            for (int col = 1; col < 4; col++) grid.Columns.GetColumn(col).HeaderText = "Col " + col;
            for (int row = 1; row < 5; row++) {
                grid.SetCell(0, row, "Row " + row);
                // Each cell holds row times column, and the diagonal is red: row 2 gives "2" in
                // column 1, "4" in red in column 2, then "6" in black in column 3.
                for (int col = 1; col < 4; col++) grid.SetCell(col, row, (row * col).ToString(), row == col ? Color.Red : Color.Black);
            }
            form.Controls.Add(grid);

            form.Controls.Add(new OBMETROGlowLabel { Text = "Glowing label", Location = new Point(330, 10), Size = new Size(200, 40), Font = new Font(FontFamily.GenericSansSerif, 14), GlowColor = Color.DeepSkyBlue, Blur = 6, Animated = true });
            form.Controls.Add(new OBMETROProgressBar { Location = new Point(330, 60), Size = new Size(280, 20), Value = 65, TextDisplay = OBMETROProgressBar.ProgressDisplay.Percent });
            form.Controls.Add(new OBMETROProgressBar { Location = new Point(330, 90), Size = new Size(280, 20), Value = 40, DrawAsBlocks = true, BarColor = Color.SteelBlue, TextDisplay = OBMETROProgressBar.ProgressDisplay.Value });
            form.Controls.Add(new OBMETROTextBox { Location = new Point(10, 150), Size = new Size(300, 80), Text = "A text box: Ctrl+A selects all of it." });
            form.Controls.Add(new OBMETROGlassButton { Text = "Glass button", Location = new Point(330, 120), Size = new Size(120, 30), BackColor = Color.Green, GlowColor = Color.LimeGreen, ForeColor = Color.White });

            Button timeout = new Button { Text = "Timeout box", Location = new Point(460, 120), Size = new Size(120, 30) };
            // The dialog's DialogResult becomes the button's caption; left alone for 5 seconds it
            // ends on its default No button, so the caption reads "No".
            timeout.Click += (s, e) => timeout.Text = OBMETROTimeoutForm.Show("Closes by itself in 5 seconds", "", OBMETROTimeoutForm.Buttons.YesNo, OBMETROTimeoutForm.Buttons.No, 5, true).ToString();
            form.Controls.Add(timeout);

            // The full name is needed because the short name resolves to the controls library's
            // bar through its using directive; this one is the SDK's.
            form.Controls.Add(new OBMETRO.SmartCard.Client.Controls.OBMETROProgressBar { Location = new Point(330, 160), Size = new Size(280, 20), Value = 75, TextDisplay = OBMETRO.SmartCard.Client.Controls.OBMETROProgressBar.ProgressDisplay.Percent });
            form.Controls.Add(new OBMETRO.SmartCard.Client.Controls.OBMETROTextBox { Location = new Point(330, 190), Size = new Size(280, 40), Text = "The SDK's text box." });
            Button logon = new Button { Text = "Log on...", Location = new Point(10, 240), Size = new Size(100, 30) };
            logon.Click += (s, e) => { using (LogonForm f = new LogonForm()) if (f.ShowDialog() == DialogResult.OK) logon.Text = f.UserName; };
            form.Controls.Add(logon);
            Button proxy = new Button { Text = "Proxy...", Location = new Point(120, 240), Size = new Size(100, 30) };
            proxy.Click += (s, e) => { using (ProxyForm f = new ProxyForm()) f.ShowDialog(); };
            form.Controls.Add(proxy);

            // A card layout drawn with the SDK's graphics helpers, and the status icon.
            Bitmap card = new Bitmap(300, 140);
            using (Graphics g = Graphics.FromImage(card)) {
                g.Clear(Color.White);
                // The frame starts 2 pixels in and measures 295 by 135, leaving 3 pixels on the
                // right and bottom of the 300 by 140 bitmap.
                CardGraphics.DrawRectToImage(g, 2, 2, 295, 135, Color.Navy, Color.AliceBlue, 2);
                CardGraphics.DrawLineToImage(g, 10, 40, 180, 40, Color.Navy, 2);
                CardGraphics.DrawCircleToImage(g, 40, 90, 25, 25, Color.Navy, Color.Gold, 1);
                CardGraphics.DrawTriangleToImage(g, 80, 115, 130, 115, 105, 70, Color.Navy, Color.Tomato, 1);
                // The title box at 10,8, 180 by 30, sits above the rule at y 40, and the QR code
                // below spans x 190 to 290 and y 30 to 130, clear of both.
                CardGraphics.DrawTextToImageShrinkWrap(g, "OBMETRO card", "Arial", 16, Brushes.Navy, 10, 8, 180, 30, "Left", "Top");
                CardGraphics.DrawQRCodeToImage(g, 190, 30, 100, 100, "0102030405060708", null);
            }
            form.Controls.Add(new PictureBox { Image = card, Location = new Point(330, 240), Size = card.Size });
            Bitmap plain = new Bitmap(32, 32);
            using (Graphics g = Graphics.FromImage(plain)) g.Clear(Color.LightGray);
            // The plain gray 32 by 32 bitmap is the base icon that the running and online states
            // are drawn onto.
            Icon status = CardGraphics.DrawStatiiOnIcon(Icon.FromHandle(plain.GetHicon()), ServiceStatus.Running, OnlineStatus.Online);
            form.Controls.Add(new PictureBox { Image = status.ToBitmap(), Location = new Point(10, 290), Size = new Size(32, 32) });
            form.Icon = status;

            Application.Run(form);
        }
    }
}
