/*
 * Owner-drawn list that paints the rows in the parent StockDetailForm's detailItems into an
 * off-screen bitmap, then copies that bitmap to the screen in OnPaint. The code casts Parent to
 * StockDetailForm throughout, so the control must sit directly on that form. SelectedIndex -1
 * means focus is on the title above the list. MoveUp and MoveDown cross that boundary and report
 * it through ReachedTitle. UpdateVs must run before painting, because it sizes the scroll bar and
 * creates offScreen, which OnPaint draws into.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing.Imaging;

namespace ticker_app {
	internal class DetailListView : OwnerDrawnList {	

		private const int dlvTitleHeight = 24;
		/// <summary>
		/// Graphics over offScreen, created at the start of each OnPaint and disposed at its end,
		/// so DrawItem can only use it during a paint.
		/// </summary>
		private Graphics gOffScreen;
		
		private Bitmap bmp_glass_dark;
		private Bitmap bmp_glass_light;
		
		private Font font_b;
		private Font font_r;

		/// <summary>
		/// Y position of the next row to draw; OnPaint resets it to 0 and each DrawItem call
		/// advances it by ItemHeight.
		/// </summary>
		private int itemTop;

		private ImageAttributes ia;

		/// <summary>
		/// Font size and row height depend on client width in three bands: 320 and up, 240 to 319,
		/// and below 240. For example, width 240 gives 7pt fonts and 29px rows; narrower screens
		/// get smaller text but taller rows.
		/// </summary>
		public DetailListView() {
			
			//Control check for font sizes
			if (myClientSize.Width >= 320) {
				font_b = new Font("Segoe Condensed" , 9.0f , FontStyle.Bold);
				font_r = new Font("Segoe Condensed" , 9.0f , FontStyle.Regular);
				ItemHeight = 27;
			} else if (myClientSize.Width >= 240) {
				font_b = new Font("Segoe Condensed" , 7.0f , FontStyle.Bold);
				font_r = new Font("Segoe Condensed" , 7.0f , FontStyle.Regular);	
				ItemHeight = 29;
			} else {
				font_b = new Font("Segoe Condensed" , 5.0f , FontStyle.Bold);
				font_r = new Font("Segoe Condensed" , 5.0f , FontStyle.Regular);
				ItemHeight = 31;
			}

			//Resource Reader
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			AssemblyName myAssemblyName = myAssembly.GetName();						
			
			// Resource names are the assembly name, a dot, and the file name.
			bmp_glass_dark = new Bitmap(
				Assembly.GetExecutingAssembly().GetManifestResourceStream(myAssemblyName.Name + "." + "glass_dark" + ".gif")
				);

			bmp_glass_light = new Bitmap(
				Assembly.GetExecutingAssembly().GetManifestResourceStream(myAssemblyName.Name + "." + "glass_light" + ".png")
				);
			initialItemCount = 15;
			//Set PNG Transparency Color.
			
			ia = new ImageAttributes();
			// Low and high keys are both white, so only pure white pixels of the glass bitmaps
			// become transparent.
			ia.SetColorKey(Color.White, Color.White);

			//Control Event Handlers
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DlvKeyDownHandler);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DlvKeyUpHandler);
			this.VScrollBar.ValueChanged += new System.EventHandler(this.ScrollValueChanged);
		}

		protected void ScrollValueChanged(object o, System.EventArgs e) {
			//Refresh the view.
			this.Refresh();
		}
		
		/// <summary>
		/// From the title (-1), the first press selects row 0 without scrolling and tells the
		/// parent the title lost focus. Otherwise the selection steps down and stops at
		/// VScrollBar.Maximum, which UpdateVs sets to the last item index.
		/// </summary>
		public void MoveDown() {
			if (SelectedIndex == -1) { //Check if item is topName
				SelectedIndex += 1;
				((StockDetailForm)this.Parent).ReachedTitle(false);

				this.Refresh();
				return;
			}

			//Standard Move Down
			if (SelectedIndex < VScrollBar.Maximum) {
				// The assignment's value is the new index, so EnsureVisible scrolls to the row
				// just selected.
				EnsureVisible(SelectedIndex += 1);
				this.Refresh();
			}
		}

		/// <summary>
		/// From row 0, the next press moves focus to the title (-1) and tells the parent; no row is
		/// highlighted afterwards.
		/// </summary>
		public void MoveUp() {
			if (SelectedIndex == 0) { //Check if item is first element
				SelectedIndex -= 1;
				((StockDetailForm)this.Parent).ReachedTitle(true);
				
				this.Refresh();
				return;
			}
			
			//Standard Move Up
			if (SelectedIndex > VScrollBar.Minimum) {
				EnsureVisible(SelectedIndex -= 1);
				this.Refresh();
			}
		}

		protected void DlvKeyDownHandler (object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == System.Windows.Forms.Keys.Down) {
				this.MoveDown();
			} else if (e.KeyCode == System.Windows.Forms.Keys.Up) {
				this.MoveUp();
			} else if (e.KeyCode == System.Windows.Forms.Keys.Return) {
				((StockDetailForm)this.Parent).UpdateDetailQuote();
			}
		}

		protected void DlvKeyUpHandler (object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == System.Windows.Forms.Keys.Left) {
				((StockDetailForm)this.Parent).ShowChart();
			} else if (e.KeyCode == System.Windows.Forms.Keys.Right) {
				((StockDetailForm)this.Parent).ShowNews();
			}
		}

		/// <summary>
		/// On reposition, it selects and reveals row 0 so the view scrolls to the top, then sets -1
		/// so the title has focus and no row is highlighted.
		/// </summary>
		public void InitializeView(bool reposition) {
			if (reposition) { //Reset view.
				SelectedIndex = 0;
				EnsureVisible(SelectedIndex);
				Refresh();
				SelectedIndex = -1;
				Refresh();
			} else {
				Refresh();
			}
		}

		/// <summary>
		/// Rows that fit the height; e.g. height 270 with 27px rows gives 10. With more items than
		/// that, the scroll bar is shown, pages by that count, and the off-screen bitmap leaves
		/// room for it.
		/// </summary>
		public void UpdateVs() {
			int drawCount = myClientSize.Height / ItemHeight;
			if (offScreen != null) {
				offScreen.Dispose();
			}
			if (((StockDetailForm)(this.Parent)).detailItems.Count > drawCount) {
				this.VScrollBar.Visible = true;
				this.VScrollBar.LargeChange = drawCount;
			
				offScreen = new Bitmap(myClientSize.Width - scrollWidth, myClientSize.Height);
			} else {
				this.VScrollBar.Visible = false;
				this.VScrollBar.LargeChange = ((StockDetailForm)(this.Parent)).detailItems.Count;

				offScreen = new Bitmap(myClientSize.Width, myClientSize.Height);
			}
			// With no items this becomes -1.
			this.VScrollBar.Maximum = ((StockDetailForm)(this.Parent)).detailItems.Count - 1;
		}

		/// <summary>
		/// Text columns start 15px in; the second starts at a third of the width; the right edge
		/// stops 15px before the scroll bar. For example, width 240 without a scroll bar gives
		/// column one 15 to 80 and column two 80 to 225. A lone col1 string spans the whole row.
		/// Rows with bitmap columns get only the glass background here.
		/// </summary>
		public void DrawItem(itemInfo ii, bool highlighted) {
			//Declares.
			int col1p = 15;
			int col2p = myClientSize.Width / 3;
			int col3p = col2p;
			int colMaxp = myClientSize.Width - 15 - (VScrollBar.Visible? VScrollBar.Width : 0) ;
			Font tempFont;
			Rectangle dest = new Rectangle(0, itemTop, myClientSize.Width - (VScrollBar.Visible? VScrollBar.Width : 0), ItemHeight);
			Rectangle dest2;
			SolidBrush col1Brush = new SolidBrush(ii.col1Color);
			SolidBrush col2Brush = new SolidBrush(ii.col2Color);
			
			if (highlighted) { //Pick your mode.
				gOffScreen.DrawImage(bmp_glass_dark, dest, 0, 0, bmp_glass_dark.Width, bmp_glass_dark.Height, GraphicsUnit.Pixel, ia);
				tempFont = font_b;
				
			} else {
				gOffScreen.DrawImage(bmp_glass_light, dest, 0, 0, bmp_glass_light.Width, bmp_glass_light.Height, GraphicsUnit.Pixel, ia);
				tempFont = font_r;
			}												
		
			//Draw Altered Text.
			if (ii.col1IsBmp == false && ii.col1Str != null && ii.col2IsBmp == false && ii.col2Str == null) {
				dest2 = new Rectangle(col1p, itemTop + 3, colMaxp - col1p, ItemHeight);
				gOffScreen.DrawString(ii.col1Str, tempFont, col1Brush, dest2, ii.col1Align);
			} else if (ii.col1IsBmp == false && ii.col1Str != null && ii.col2IsBmp == false && ii.col2Str != null) {
				dest2 = new Rectangle(col1p, itemTop + 3, col2p - col1p, ItemHeight);
				gOffScreen.DrawString(ii.col1Str, tempFont, col1Brush, dest2, ii.col1Align);
				dest2 = new Rectangle(col3p, itemTop + 3, colMaxp - col3p, ItemHeight);
				gOffScreen.DrawString(ii.col2Str, tempFont, col2Brush, dest2, ii.col2Align);
			}
			col1Brush.Dispose();
			col2Brush.Dispose();
			itemTop += ItemHeight;
		}

		/// <summary>
		/// Draws DrawCount rows starting at the scroll position; the row equal to SelectedIndex
		/// gets the dark glass and bold font.
		/// </summary>
		protected override void OnPaint (PaintEventArgs e) {
			
			//offScreen Rest.
			gOffScreen = Graphics.FromImage (offScreen);			
			SolidBrush whiteBrush = new SolidBrush (Color.White);
			gOffScreen.FillRectangle (whiteBrush, 0, 0, myClientSize.Width - scrollWidth, myClientSize.Height);
			whiteBrush.Dispose();
			itemTop = 0;
			
			//Fill DrawCount
			for (int n = VScrollBar.Value; n < VScrollBar.Value + DrawCount; n++) {
				itemInfo drawItem = ((itemInfo)((StockDetailForm)(this.Parent)).detailItems[n]);				
				if (n == this.SelectedIndex) {
					DrawItem (drawItem, true);
				} else {
					DrawItem (drawItem, false);
				}	
			}
			
			//Copy.
			e.Graphics.DrawImage(offScreen, 0, 0);			
			gOffScreen.Dispose();
		}

		/// <summary>
		/// Skipping the erase keeps the screen from being cleared before the off-screen copy is
		/// drawn, which avoids flicker.
		/// </summary>
		protected override void OnPaintBackground (PaintEventArgs e) {
			//Ignores background paint event.
		}
		
		protected override void Dispose(bool disposing) {
			font_b.Dispose();
			font_r.Dispose();
			bmp_glass_dark.Dispose();
			bmp_glass_light.Dispose();
			ia.Dispose();
			if (offScreen != null) {
				offScreen.Dispose();
			}
			base.Dispose (disposing);
		}
	}

	/// <summary>
	/// One row of the detail list: two columns, each a string or a bitmap with its alignment and
	/// colour. A value type: ParseAfterHours reads, edits and stores rows back.
	/// </summary>
	public struct itemInfo {
		public string col1Str;
		/// <summary>
		/// DrawItem draws text only when both IsBmp flags are false.
		/// </summary>
		public bool col1IsBmp;
		public Bitmap col1Bmp;
		public StringFormat col1Align;
		public Color col1Color;
		public string col2Str;
		public bool col2IsBmp;
		public Bitmap col2Bmp;
		public StringFormat col2Align;
		public Color col2Color;
	}
}
