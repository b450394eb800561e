using System;
using System.Drawing;
using System.Windows.Forms;
using OBMETRO.Controls;

namespace OBMETRO.Examples.Controls {
    /// <summary>
    /// Puts each control of the kit on one form.
    /// </summary>
    static class Program {
        [STAThread]
        static void Main() {
            OBMETROMainForm form = new OBMETROMainForm { Text = "OBMETRO controls", ClientSize = new Size(640, 420) };

            OBMETROScrollGrid grid = new OBMETROScrollGrid { Name = "example", Location = new Point(10, 10), Size = new Size(300, 130), ColumnCount = 4, RowCount = 5 };
            grid.RestoreColumnsFromRegistry(@"Software\OBMETRO\Examples");
            grid.ColumnWidthChanged += (s, e) => grid.StoreColumnToRegistry(@"Software\OBMETRO\Examples", e);
            for (int col = 1; col < 4; col++) grid.SetCell(col, 0, "Col " + col);
            for (int row = 1; row < 5; row++) {
                grid.SetCell(0, row, "Row " + row);
                for (int col = 1; col < 4; col++) grid.SetCell(col, row, (row * col).ToString(), row == col ? Color.Red : Color.Black);
            }
            form.Controls.Add(grid);

            form.Controls.Add(new OBMETROGlowLabel { Text = "Glowing label", Location = new Point(330, 10), Size = new Size(200, 40), Font = new Font(FontFamily.GenericSansSerif, 14), GlowColor = Color.DeepSkyBlue, Blur = 6, Animated = true });
            form.Controls.Add(new OBMETROProgressBar { Location = new Point(330, 60), Size = new Size(280, 20), Value = 65, TextDisplay = OBMETROProgressBar.ProgressDisplay.Percent });
            form.Controls.Add(new OBMETROProgressBar { Location = new Point(330, 90), Size = new Size(280, 20), Value = 40, DrawAsBlocks = true, BarColor = Color.SteelBlue, TextDisplay = OBMETROProgressBar.ProgressDisplay.Value });
            form.Controls.Add(new OBMETROTextBox { Location = new Point(10, 150), Size = new Size(300, 80), Text = "A text box: Ctrl+A selects all of it." });
            form.Controls.Add(new OBMETROGlassButton { Text = "Glass button", Location = new Point(330, 120), Size = new Size(120, 30), BackColor = Color.Green, GlowColor = Color.LimeGreen, ForeColor = Color.White });

            Button timeout = new Button { Text = "Timeout box", Location = new Point(460, 120), Size = new Size(120, 30) };
            timeout.Click += (s, e) => timeout.Text = OBMETROTimeoutForm.Show("Closes by itself in 5 seconds", "", OBMETROTimeoutForm.Buttons.YesNo, OBMETROTimeoutForm.Buttons.No, 5, true).ToString();
            form.Controls.Add(timeout);

            Application.Run(form);
        }
    }
}
