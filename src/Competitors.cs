/*
 * Looks up competitors of one ticker symbol and lets the user tick the ones to add. The
 * constructor builds the page address, starts the request and enables the one-second polling
 * timer. When the request is done, ParseSymbols extracts symbol and name pairs into symbolItems
 * and builds one checkbox and label row per pair; a failed request or an empty result shows a
 * single message label instead. symbBox and symbolItems share indices, so row i's checkbox belongs
 * to entry i. GetResults reports the ticked symbols, and Cancel clears every tick first.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace ticker_app
{
	/// <summary>
	/// Description of Competitors.
	/// </summary>
	public class Competitors : Form
	{
		/// <summary>
		/// One parsed result: the ticker text taken from the link and the display name that follows
		/// it.
		/// </summary>
		public struct foundSymbol{
			public string symb;
			public string name;		
		}		
		
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemAddSel;
		private System.Windows.Forms.MenuItem menuItemCancel;
		private System.Windows.Forms.Timer waitResponseTimer;
		private StockDetailForm parentForm;
		private string symbols;
		private HttpRequestClass newReq;
		/// <summary>
		/// Holds foundSymbol values in page order; they are boxed in the ArrayList, so readers cast
		/// them back to foundSymbol.
		/// </summary>
		private ArrayList symbolItems;
		/// <summary>
		/// Created only when at least one symbol is parsed, with the same length and order as
		/// symbolItems.
		/// </summary>
		private CheckBox[] symbBox;
		private OverrideClientSize myClientSize;
		
		public Competitors (StockDetailForm inParentForm, string symbol) 
		{
			parentForm = inParentForm;
			symbols = null;	
			InitializeComponent();
			myClientSize = new OverrideClientSize();
			symbolItems = new ArrayList();
			
			string url = "http://finance.yahoo.com/q/co?s=" + symbol;

			newReq = new HttpRequestClass (WebReqType.LookUp, url);
            waitResponseTimer.Enabled = true;
		}

        // Wait for lookup finish
        private void WaitResponseTimerTick(object sender, EventArgs e)
        {
            Debug.WriteLine("+Competitors: WaitResponseTimerTick");
            WebReqStatus result = newReq.IsDone();
            if (result == WebReqStatus.Done) {
                Debug.WriteLine("Competitors: symbol list downloaded");
                newReq.GetSymbolResults(ref symbols);
                waitResponseTimer.Enabled = false;
                ParseSymbols();
            } else if (result == WebReqStatus.Failed) {
            	Debug.WriteLine("Competitors: symbol list download failed");
            	waitResponseTimer.Enabled = false;
            	Font smallSystemFont = new Font ("Segoe Condensed", 10.0f, FontStyle.Regular);
            	Label failLabel = new Label();
                failLabel.Font = smallSystemFont;
                failLabel.Text = "Competitors lookup failed!";
                failLabel.Location = new Point (0, 0);
                // The label spans the client width less one pixel and is 20 pixels tall, matching
                // the "No symbol found!" label.
                failLabel.Size = new Size (myClientSize.Width-1, 20);
                this.Controls.Add (failLabel);
            }
           Debug.WriteLine("-Competitors: WaitResponseTimerTick");
        }

        // Parsing lookup results
        private void ParseSymbols()
        {
        	int start, end, col;
        	foundSymbol newSymb = new foundSymbol();
        	start = end = 0;
        	// Find P/S
        	start = symbols.IndexOf ("P/S", start, StringComparison.OrdinalIgnoreCase);
        	if (start != -1) {
        		col = symbols.IndexOf ("Industry", start, StringComparison.OrdinalIgnoreCase);
        		if (col != -1) {
		        	while (true) {
			        	// Find Symbol
			        	start = symbols.IndexOf ("<a href=\"/q?s=", start, StringComparison.OrdinalIgnoreCase);
			        	// A link at or past col lies beyond that bound, so the scan stops there.
			        	if (start == -1 || start >= col) {
			        		break;
			        	}
			        	end = symbols.IndexOf ("\">", start, StringComparison.OrdinalIgnoreCase);
			        	if (end == -1) {
			        		break;
			        	}
			        	// 14 is the length of the link prefix searched for, so the symbol is the
			        	// text between that prefix and the closing quote; for <a href="/q?s=IBM">
			        	// this gives "IBM".
			        	newSymb.symb = symbols.Substring (start+14, end-start-14);
			        	start = end;
			        	// Find name
			        	start = symbols.IndexOf ("> = ", start, StringComparison.OrdinalIgnoreCase);
			        	if (start == -1) {
			        		break;
			        	}
			        	end = symbols.IndexOf ("</small>", start, StringComparison.OrdinalIgnoreCase);
			        	if (end == -1) {
			        		break;
			        	}
			        	newSymb.name = symbols.Substring (start+4, end-start-4);
			        	
			        	// newSymb is a struct, so Add stores a copy, and reusing the same variable
			        	// on the next pass does not change earlier entries.
			        	symbolItems.Add (newSymb);
			        	// Moving start past the name keeps the next search from finding the same
			        	// link again.
			        	start = end;
		        	}
		        	
		        	if (symbolItems.Count > 0) {
		        		// Add Selected is enabled only here, so it stays disabled after a failed
		        		// or empty lookup.
		        		menuItemAddSel.Enabled = true;
		                
		        		foundSymbol currSymb = new foundSymbol();
		        		Graphics formGraphics = this.CreateGraphics();
		                Font smallTitleFont = new Font ("Segoe Condensed", 10.0f, FontStyle.Bold | FontStyle.Underline);
		                Font smallSystemFont = new Font ("Segoe Condensed", 10.0f, FontStyle.Bold);
		        		// Row height and character width are the measured size of "A" plus 10%,
		        		// truncated to an int; a glyph 20 pixels high gives 22-pixel rows.
		        		int fontHeight = (int)(formGraphics.MeasureString("A", smallSystemFont).Height*1.1);
		            	int fontWidth = (int)(formGraphics.MeasureString("A", smallSystemFont).Width*1.1);
		            	int sbWidth = 6;
		            	int lineWidth = myClientSize.Width - sbWidth - 2;
		            	int currY = 0;
		            	symbBox = new CheckBox[symbolItems.Count];
		                for (int i=0; i<symbolItems.Count; i++) {
		                	currSymb = (foundSymbol)symbolItems[i];
		                		
		                	symbBox[i] = new CheckBox();
		                    symbBox[i].Font = smallTitleFont;
		                    symbBox[i].Text = currSymb.symb;
		                    symbBox[i].Location = new Point (0, currY);
		                    // The checkbox takes ten character widths, and the name label starts
		                    // 10 pixels to its right and fills the rest of lineWidth. With
		                    // fontWidth 12 and lineWidth 232, the label sits at x=130 and is 102
		                    // wide.
		                    symbBox[i].Size = new Size (10*fontWidth, fontHeight);
		                    symbBox[i].ForeColor = Color.Blue;
		                    this.Controls.Add (symbBox[i]);
		                    
				            Label symbLabel = new Label();
			                symbLabel.Font = smallSystemFont;
			                symbLabel.Text = currSymb.name;
			                symbLabel.Location = new Point (10*fontWidth + 10, currY);
		            		symbLabel.Size = new Size (lineWidth-10*fontWidth-10, fontHeight);
			                this.Controls.Add (symbLabel);
			                
				            // Rows are stacked top to bottom; the form's AutoScroll lets the user
				            // reach rows below the client height.
				            currY += fontHeight;
		                }
		                // symbBox[0] exists because this branch runs only when Count is above
		                // zero.
		                symbBox[0].Focus();
		                formGraphics.Dispose();
						return;
		        	}
        		}
        	}
    		// Reached when "P/S", "Industry" or every symbol link is missing.
    		Font regularFont = new Font ("Segoe Condensed", 10.0f, FontStyle.Regular);
        	Label failLabel = new Label();
            failLabel.Font = regularFont;
            failLabel.Text = "No symbol found!";
            failLabel.Location = new Point (0, 0);
            failLabel.Size = new Size (myClientSize.Width-1, 20);
            this.Controls.Add (failLabel);
        }

        // Close keeping the selected symbols, or cancel clearing them
        private void MenuItemAddSelClick(object sender, EventArgs e)
        {
            waitResponseTimer.Enabled = false;			
			Cursor.Current = Cursors.Default;
			parentForm.Focus();
			Close ();				
        }
		private void MenuItemCancelClick(object sender, EventArgs e)
        {
            waitResponseTimer.Enabled = false;	
			Cursor.Current = Cursors.Default;
			// Unticking every box makes GetResults return null after a cancel.
			for (int i=0; i<symbolItems.Count; i++) {
                symbBox[i].Checked=false;
            }  
			parentForm.Focus();
			Close ();
        }
        
        /// <summary>
        /// Builds a list of ticked symbols, each followed by a space, e.g. "IBM MSFT ".
        /// Concatenating onto null yields just the appended string, so the first hit starts the
        /// list, and the result stays null when nothing is ticked.
        /// </summary>
        public String GetResults ()
        {
        	String searchResults = null;
        	for (int i=0; i<symbolItems.Count; i++) {
                if (symbBox[i] != null && symbBox[i].Checked == true) {
                	searchResults += ((foundSymbol)symbolItems[i]).symb + " ";
                }
            }
        	return searchResults;
        }

		/// <summary>
		/// Disposes resources used by this form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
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
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemAddSel = new System.Windows.Forms.MenuItem();
			this.menuItemCancel = new System.Windows.Forms.MenuItem();
			this.waitResponseTimer = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItemAddSel);
			this.mainMenu1.MenuItems.Add(this.menuItemCancel);
			// 
			// menuItemAddSel
			// 
			this.menuItemAddSel.Enabled = false;
			this.menuItemAddSel.Text = "Add Selected";
			this.menuItemAddSel.Click += new System.EventHandler(this.MenuItemAddSelClick);
			// 
			// menuItemCancel
			// 
			this.menuItemCancel.Text = "Cancel";
			this.menuItemCancel.Click += new System.EventHandler(this.MenuItemCancelClick);
			// 
			// waitResponseTimer
			// 
			this.waitResponseTimer.Interval = 1000;
			this.waitResponseTimer.Tick += new System.EventHandler(this.WaitResponseTimerTick);
			// 
			// Competitors
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Beige;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Menu = this.mainMenu1;
			this.Name = "Competitors";
			this.Text = "STQ [Competitors]";
			this.ResumeLayout(false);
		}
	}
}
