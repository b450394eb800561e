namespace OBMETRO.Controls {
	partial class OBMETROScrollGrid {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.panel = new System.Windows.Forms.Panel();
			this.grid = new OBMETRO.Controls.OBMETROGrid(this.components);
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel
			// 
			this.panel.AutoScroll = true;
			this.panel.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel.Controls.Add(this.grid);
			this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel.Location = new System.Drawing.Point(0, 0);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(150, 150);
			this.panel.TabIndex = 0;
			// 
			// grid
			// 
			this.grid.CellColor = System.Drawing.SystemColors.ControlLightLight;
			this.grid.CellTextColor = System.Drawing.SystemColors.ControlText;
			this.grid.ColumnCount = 5;
			this.grid.GridLineColor = System.Drawing.SystemColors.WindowFrame;
			this.grid.Header3d = true;
			this.grid.HeaderColor = System.Drawing.SystemColors.ButtonFace;
			this.grid.HeaderColumn = 0;
			this.grid.HeaderRow = 0;
			this.grid.HeaderTextColor = System.Drawing.SystemColors.ControlText;
			this.grid.Location = new System.Drawing.Point(0, 0);
			this.grid.Margin = new System.Windows.Forms.Padding(0);
			this.grid.Name = "grid";
			this.grid.RowCount = 5;
			this.grid.ShowGridLines = true;
			this.grid.Size = new System.Drawing.Size(250, 100);
			this.grid.TabIndex = 0;
			this.grid.ColumnWidthChanged += new System.EventHandler<OBMETRO.Controls.Grid.OBMETROGridColumnWidthChange>(this.grid_ColumnWidthChanged);
			this.grid.RowHeightChanged += new System.EventHandler<OBMETRO.Controls.Grid.OBMETROGridRowHeightChange>(this.grid_RowHeightChanged);
			this.grid.DimensionsChanged += new System.EventHandler<OBMETRO.Controls.Grid.OBMETROGridDimensionChange>(this.grid_DimensionsChanged);
			// 
			// OBMETROScrollGrid
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panel);
			this.Name = "OBMETROScrollGrid";
			this.SizeChanged += new System.EventHandler(this.OBMETROScrollGrid_SizeChanged);
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Panel panel;
		private OBMETROGrid grid;
	}
}
