/*
 * Runs a symbol search by name, optionally filtered by security type and market, and lets the user
 * tick results to add. The constructor builds the query, starts the request and polls it once a
 * second. On completion, ParseSymbols walks each symbol link and the name cell after it into
 * symbolItems, then lays out one checkbox and label row per match; when nothing matched or the
 * download failed, it shows a message instead. symbBox and symbolItems share indices. GetResults
 * reports the ticked symbols, and Cancel clears the ticks first.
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
	/// Description of SymbolLookUpResult.
	/// </summary>
	public class SymbolLookUpResult : Form
	{
		public struct foundSymbol{
			public string symb;
			public string name;		
		}
		
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemAddSel;
		private System.Windows.Forms.MenuItem menuItemCancel;
		private System.Windows.Forms.Timer waitResponseTimer;
		/// <summary>
		/// The lookup form that opened this one; it gets focus back when this form closes.
		/// </summary>
		private SymbolLookUp parentForm;
		private string symbols;
		private HttpRequestClass newReq;
		private ArrayList symbolItems;
		private CheckBox[] symbBox;
		private OverrideClientSize myClientSize;
		
		public SymbolLookUpResult (SymbolLookUp inParentForm, string name, string type, string market)
		{
			parentForm = inParentForm;
			symbols = null;	
			InitializeComponent();
			myClientSize = new OverrideClientSize();
			symbolItems = new ArrayList();
			
			// The name is percent-encoded so that spaces and symbols survive in the query; for
			// example, "bank of" becomes "bank%20of".
			string url = "http://finance.yahoo.com/lookup?s=" + Uri.EscapeDataString(name);
			// Each known type adds a one-letter t filter, and any other type string adds none.
			// With "ETF" and "World Market" the query ends in "&t=E&m=ALL".
			if (type.Equals("Stock")) {
				url += "&t=S";
			} else if (type.Equals("ETF")) {
				url += "&t=E";
			} else if (type.Equals("Index")) {
				url += "&t=I";
			} else if (type.Equals("Mutual Fund")) {
				url += "&t=M";
			} else if (type.Equals("Future")) {
				url += "&t=F";
			}
			// Only these two market names add an m filter; any other value leaves it off.
			if (market.Equals("World Market")) {
				url += "&m=ALL";
			} else if (market.Equals("US & Canada")) {
				url += "&m=US";
			}
			newReq = new HttpRequestClass (WebReqType.LookUp, url);
			
            waitResponseTimer.Enabled = true;
		}

        // Wait for lookup finish
        private void WaitResponseTimerTick(object sender, EventArgs e)
        {
            Debug.WriteLine("+SymbolLookUp: WaitResponseTimerTick");
            // Other statuses keep the timer running, so the request is polled again on the next
            // 1000 ms tick.
            WebReqStatus result = newReq.IsDone();
            if (result == WebReqStatus.Done) {
                Debug.WriteLine("SymbolLookUp: symbol list downloaded");
                newReq.GetSymbolResults(ref symbols);
                waitResponseTimer.Enabled = false;
                ParseSymbols();
            } else if (result == WebReqStatus.Failed) {
            	Debug.WriteLine("SymbolLookUp: symbol list download failed");
            	waitResponseTimer.Enabled = false;
            	Font smallSystemFont = new Font ("Segoe Condensed", 10.0f, FontStyle.Regular);
            	Label failLabel = new Label();
                failLabel.Font = smallSystemFont;
                failLabel.Text = "Symbol lookup failed!";
                failLabel.Location = new Point (0, 0);
                failLabel.Size = new Size (myClientSize.Width-1, 20);
                this.Controls.Add (failLabel);
            }
            Debug.WriteLine("-SymbolLookUp: WaitResponseTimerTick");
        }

        // Parsing symbol lookup results
        private void ParseSymbols()
        {
        	int start, end;
        	foundSymbol newSymb = new foundSymbol();
        	start = end = 0;
        	// Scans from the start of the page. Each pass reads one symbol link and the table cell
        	// after it, until a marker is missing or the link text marks the end of the results.
        	while (true) {
	        	// Find Symbol
	        	start = symbols.IndexOf ("<a href=\"/q?s=", start, StringComparison.OrdinalIgnoreCase);
	        	if (start == -1) {
	        		break;
	        	}
	        	// The 11 characters right after the link's closing quote are compared with "View
	        	// Quotes", which marks the end of the result list.
	        	end = symbols.IndexOf ("\">", start, StringComparison.OrdinalIgnoreCase);
	        	if (end == -1) {
	        		break;
	        	} else if (symbols.Substring(end+2,11).Equals("View Quotes")) {
	        		// end of result
	        		break;
	        	}
	        	// Drops the 14-character link prefix; for <a href="/q?s=GOOG"> the symbol is
	        	// "GOOG".
	        	newSymb.symb = symbols.Substring (start+14, end-start-14);
	        	// "%5E" is the percent-encoded caret, so "%5EABC" is shown and returned as "^ABC".
	        	if (newSymb.symb.Length >= 3 && newSymb.symb.Substring(0,3).Equals("%5E")) {
	        		newSymb.symb = "^" + newSymb.symb.Substring(3, newSymb.symb.Length-3);
	        	}
	        	// The name search starts after this link, so the name is the first cell that
	        	// follows the symbol.
	        	// Find name
	        	start = end;
	        	start = symbols.IndexOf ("<td>", start, StringComparison.OrdinalIgnoreCase);
	        	if (start == -1) {
	        		break;
	        	}
	        	end = symbols.IndexOf ("</td>", start, StringComparison.OrdinalIgnoreCase);
	        	if (end == -1) {
	        		break;
	        	}
	        	// Skips the 4-character "<td>" so that only the cell's contents are kept.
	        	newSymb.name = symbols.Substring (start+4, end-start-4);
	        	
	        	// The loop has no explicit advance at its end: start stays at this cell's "<td>",
	        	// and the next pass searches for the following link from there.
	        	symbolItems.Add (newSymb);
        	}
        	
        	if (symbolItems.Count > 0) {
        		// Add Selected stays disabled unless at least one result was parsed.
        		menuItemAddSel.Enabled = true;
                
        		foundSymbol currSymb = new foundSymbol();
        		Graphics formGraphics = this.CreateGraphics();
                Font smallTitleFont = new Font ("Segoe Condensed", 10.0f, FontStyle.Bold | FontStyle.Underline);
                Font smallSystemFont = new Font ("Segoe Condensed", 10.0f, FontStyle.Bold);
        		// Rows use the measured height of "A" plus 10%, checkboxes are ten character
        		// widths wide, and the names fill the rest of lineWidth.
        		int fontHeight = (int)(formGraphics.MeasureString("A", smallSystemFont).Height*1.1);
            	int fontWidth = (int)(formGraphics.MeasureString("A", smallSystemFont).Width*1.1);
            	int sbWidth = 6;
            	int lineWidth = myClientSize.Width - sbWidth - 2;
            	int currY = 0;
            	// symbBox is sized to the parsed count, so it exists whenever Cancel or GetResults
            	// loop over symbolItems.
            	symbBox = new CheckBox[symbolItems.Count];
                for (int i=0; i<symbolItems.Count; i++) {
                	currSymb = (foundSymbol)symbolItems[i];
                		
                	symbBox[i] = new CheckBox();
                    symbBox[i].Font = smallTitleFont;
                    symbBox[i].Text = currSymb.symb;
                    symbBox[i].Location = new Point (0, currY);
                    symbBox[i].Size = new Size (10*fontWidth, fontHeight);
                    symbBox[i].ForeColor = Color.Blue;
                    this.Controls.Add (symbBox[i]);
                    
		            Label symbLabel = new Label();
	                symbLabel.Font = smallSystemFont;
	                symbLabel.Text = currSymb.name;
	                symbLabel.Location = new Point (10*fontWidth + 10, currY);
            		symbLabel.Size = new Size (lineWidth-10*fontWidth-10, fontHeight);
	                this.Controls.Add (symbLabel);
	                
		            currY += fontHeight;
                }
                // symbBox[0] exists because this branch requires at least one result.
                symbBox[0].Focus();
                formGraphics.Dispose();
        	} else {
        		Font smallSystemFont = new Font ("Segoe Condensed", 10.0f, FontStyle.Regular);
            	Label failLabel = new Label();
                failLabel.Font = smallSystemFont;
                failLabel.Text = "No symbol found!";
                failLabel.Location = new Point (0, 0);
                failLabel.Size = new Size (myClientSize.Width-1, 20);
                this.Controls.Add (failLabel);
        	}
        }
        
        // Close keeping the selected symbols, or cancel clearing them
        private void MenuItemAddSelClick(object sender, EventArgs e)
        {
            // The ticks are left as they are so GetResults reports them; stopping the timer keeps
            // a pending request from being polled after the form closes.
            waitResponseTimer.Enabled = false;			
			Cursor.Current = Cursors.Default;
			parentForm.Focus();
			Close ();				
        }
		private void MenuItemCancelClick(object sender, EventArgs e)
        {
            waitResponseTimer.Enabled = false;	
			Cursor.Current = Cursors.Default;
			// Clearing the ticks makes GetResults return null afterwards.
			for (int i=0; i<symbolItems.Count; i++) {
                symbBox[i].Checked=false;
            }  
			parentForm.Focus();
			Close ();
        }
        
        /// <summary>
        /// Joins the ticked symbols with a space after each, e.g. "^ABC GOOG "; the result is null
        /// when nothing is ticked.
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
			// SymbolLookUpResult
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Beige;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Menu = this.mainMenu1;
			this.Name = "SymbolLookUpResult";
			this.Text = "STQ [Symbol Lookup Results]";
			this.ResumeLayout(false);
		}
	}
}
