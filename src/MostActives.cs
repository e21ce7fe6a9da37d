using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;


namespace ticker_app
{
	/// <summary>
	/// Lists the most active symbols and lets the user pick some of them.
	/// </summary>
	public class MostActives : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemAddSel;
		private System.Windows.Forms.MenuItem menuItemCancel;

		private System.Windows.Forms.Timer waitResponseTimer;

		// save parent form
		private Main parentForm;
		
		// list of tickers that were checked
		private string  symbols = null;
		
		private HttpRequestClass newReq;
		
		private ArrayList symbolItems;
		public struct foundMASymbol
		{
			public string symb;
			public string name;
		}
		
		private CheckBox[] symbBox;
		
		private OverrideClientSize myClientSize;
		

		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be
		/// disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent() {
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemAddSel = new System.Windows.Forms.MenuItem();
			this.menuItemCancel = new System.Windows.Forms.MenuItem();
			this.waitResponseTimer = new System.Windows.Forms.Timer();
			
			this.SuspendLayout();
			
			this.mainMenu1.MenuItems.Add(this.menuItemAddSel);
			this.mainMenu1.MenuItems.Add(this.menuItemCancel);
			
			this.menuItemAddSel.Enabled = false;
			this.menuItemAddSel.Text = "Add Selected";
			this.menuItemAddSel.Click += new System.EventHandler(this.MenuItemAddSelClick);
			
			this.menuItemCancel.Text = "Cancel";
			this.menuItemCancel.Click += new System.EventHandler(this.MenuItemCancelClick);
			
			this.waitResponseTimer.Interval = 1000;
			this.waitResponseTimer.Tick += new System.EventHandler(this.WaitResponseTimerTick);
			
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Beige;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Menu = this.mainMenu1;
			this.Name = "MostActives";
			this.Text = "STQ [Most Actives]";
			
			this.ResumeLayout(false);
		}
		
		/// <summary>
		/// Builds a space-separated list of the ticked symbols, with a trailing space, e.g. "IBM
		/// MSFT ". Returns null when nothing is ticked or no rows were built. Index i matches
		/// between symbolItems and symbBox because both are filled in the same order.
		/// </summary>
		public string GetResults () {
			string  tmpSymbols = null;
			
			for (int i=0; i<symbolItems.Count; i++) {
				if ((symbBox[i] != null) && (symbBox[i].Checked)) {
					tmpSymbols = tmpSymbols + ((foundMASymbol)symbolItems[i]).symb + " ";
					
				}
			}
			return tmpSymbols;
		}
		
		/// <summary>
		/// Starts the download right away. The timer then polls it once a second until it is done
		/// or has failed.
		/// </summary>
		public MostActives(Main inParentForm, string url, string title)
		{
			parentForm = inParentForm;
			symbols = null;
			
			InitializeComponent();
			myClientSize = new OverrideClientSize();
			Text = title;
			symbolItems = new ArrayList();
			
			newReq = new HttpRequestClass(WebReqType.MostActives, url);
			
			// Nothing is parsed here; the rows are built later by the timer tick.
			waitResponseTimer.Enabled = true;
		}
		
		// wait for symbol list (causing parse to be done)
		void WaitResponseTimerTick(object sender, EventArgs e)
		{
			Debug.WriteLine("+MostActives: WaitResponseTimerTick");
			
			// Any status other than Done or Failed leaves the timer running, so the request is
			// checked again on the next tick.
			WebReqStatus status = newReq.IsDone();
			
			if (status == WebReqStatus.Done) {
				Debug.WriteLine("MostActives: symbol list downloaded");
				// Fills symbols with the downloaded page before it is parsed.
				newReq.GetMostActives(ref symbols);
				waitResponseTimer.Enabled = false;
				ParseSymbols();	
			} else if (status == WebReqStatus.Failed) {
				Debug.WriteLine("MostActives: symbol list download failed");
				waitResponseTimer.Enabled = false;

				// Add Selected stays disabled here, since it is only enabled after at least one
				// row is parsed.
				Font font1 = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
				Label errMsg = new System.Windows.Forms.Label();
				errMsg.Font = font1;
				errMsg.Text = "Downloading failed!";
				errMsg.Location = new System.Drawing.Point(0, 0);
				errMsg.Size = new System.Drawing.Size(myClientSize.Width-1, 20);
				Controls.Add(errMsg);
			}

			Debug.WriteLine("-MostActives: WaitResponseTimerTick");
		}
		
		
		
		
		
		private void ParseSymbols () {
			// parse out symbols for the table 
			
			int startFromIdx;
			int ptrIdx;
			int ptrIdx1;

			foundMASymbol symbolRec = new foundMASymbol();

			startFromIdx = ptrIdx = ptrIdx1 = 0;
			
			/*
			<tr class="alt">
			<td class="first"><a href="/q?s=TROVU">TROVU</a></td>
			<td class="second name">TransAtlantic Petroleum Ltd.</td>
*/			
			
			// The scan starts at the first row's marker, or at 0 on a page without one.
			startFromIdx	= Math.Max(symbols.IndexOf("class=\"first\"", startFromIdx, StringComparison.OrdinalIgnoreCase), 0);
			while (true) {
				// when ptrIdx = -1 means the search string was not found, no more to search
				// find symbol			
				
				
				ptrIdx			= symbols.IndexOf("class=\"first\"", startFromIdx, StringComparison.OrdinalIgnoreCase);
				// Any missing marker ends the whole scan. A row whose name was not found is
				// dropped.
				if (ptrIdx == -1) break;
				ptrIdx			= symbols.IndexOf("<a href=\"/q?s=", ptrIdx, StringComparison.OrdinalIgnoreCase);
				if (ptrIdx == -1) break;
				ptrIdx1			= symbols.IndexOf("\">", ptrIdx, StringComparison.OrdinalIgnoreCase);
				if (ptrIdx1 == -1) break;
			
				// 14 is the length of <a href="/q?s=. For <a href="/q?s=TROVU"> this gives TROVU.
				symbolRec.symb	= symbols.Substring(ptrIdx + 14, ptrIdx1-ptrIdx-14);

				// a caret is used in the text; ticker symbols must be numbers and letters
				if ((symbolRec.symb.Length >= 3) && (symbolRec.symb.Substring(0,3).Equals("%5E")))
					symbolRec.symb = @"^" + symbolRec.symb.Substring(3, symbolRec.symb.Length-3);
				
				startFromIdx	= ptrIdx1;

				// find name
				ptrIdx			= symbols.IndexOf("class=\"second name\">", startFromIdx, StringComparison.OrdinalIgnoreCase);
				if (ptrIdx == -1) break;
				ptrIdx1			= symbols.IndexOf("</td>", ptrIdx, StringComparison.OrdinalIgnoreCase);
				if (ptrIdx1 == -1) break;
				// 20 is the length of class="second name">, so the name runs up to the next </td>.
				symbolRec.name	= symbols.Substring(ptrIdx + 20, ptrIdx1 - ptrIdx - 20);
				
				// Adding boxes a copy of the struct, so reusing symbolRec on the next pass does
				// not change stored entries.
				symbolItems.Add(symbolRec);
				
				startFromIdx = ptrIdx1;

			} // end while
			
			
			if (symbolItems.Count > 0) {
				menuItemAddSel.Enabled = true;
				
				foundMASymbol symbolRecFound = new foundMASymbol();

				Graphics g		= this.CreateGraphics();
				Font symbFont	= new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
				Font nameFont	= new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Bold);
				SizeF sizef		= g.MeasureString("A", nameFont);
				
				const int sbWidth = 6;
	
				// Row height is 1.1 times the font height. The checkbox is ten widths of "A" wide,
				// and the name starts 10 px to its right. For example, if "A" is 8.4 px wide,
				// colWidth is 9, the box is 90 wide and the name sits at x=100.
				int rowHeight		= (int)(sizef.Height*1.1);
				int colWidth		= (int)(g.MeasureString("A", nameFont).Width*1.1);
				int maxNameWidth	= myClientSize.Width - sbWidth - 2;
				int ypos			= 0;
				
				// add row for each symbol found
				symbBox	= new CheckBox[symbolItems.Count];
				for (int i=0; i<symbolItems.Count; i++) {
					symbolRecFound	= (foundMASymbol)symbolItems[i];
					symbBox[i]		= new CheckBox();
					symbBox[i].Font = symbFont;
					symbBox[i].Text = symbolRecFound.symb;
					symbBox[i].Location = new System.Drawing.Point(0, ypos);
					symbBox[i].Size = new System.Drawing.Size(10*colWidth, rowHeight);
					symbBox[i].ForeColor = System.Drawing.Color.Blue;
					Controls.Add(symbBox[i]);
					Label name1		= new System.Windows.Forms.Label();
					name1.Font		= nameFont;
					name1.Text		= symbolRecFound.name;
					name1.Location	= new System.Drawing.Point(10*colWidth+10, ypos);
					name1.Size		= new System.Drawing.Size(maxNameWidth - 10*colWidth-10, rowHeight);
					Controls.Add(name1);
		
					ypos = ypos + rowHeight;
				}
				// Safe to index 0 because this branch requires at least one symbol.
				symbBox[0].Focus();
				g.Dispose();
			} else {
				Font font1 = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
				Label errMsg = new System.Windows.Forms.Label();
				errMsg.Font = font1;
				errMsg.Text = "Most Actives data not available!";
				errMsg.Location = new System.Drawing.Point(0, 0);
				errMsg.Size = new System.Drawing.Size(myClientSize.Width-1, 20);
				Controls.Add(errMsg);
			}
		} // end ParseSymbols



		// set results, close form
		void MenuItemAddSelClick(object sender, EventArgs e)
		{
			// Leaves the boxes ticked so that GetResults still reports them after the form closes.
			waitResponseTimer.Enabled = false;
			Cursor.Current = Cursors.Default;
			
			parentForm.Focus();
			Close();
		}
		
		// ignore results, close form
		void MenuItemCancelClick(object sender, EventArgs e)
		{
			waitResponseTimer.Enabled = false;
			Cursor.Current = Cursors.Default;
			
			// Unticks every box so that GetResults returns null after a cancel.
			for (int i=0; i<symbolItems.Count; i++) {
				symbBox[i].Checked = false;
			}
			parentForm.Focus();
			Close();
		}
		
		
	} // class
}
