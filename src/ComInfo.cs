/*
 * Fetches a company's business summary page for one ticker symbol and shows the summary text in a
 * read-only multiline box. The constructor builds the page address from the symbol, starts the
 * request and enables a one-second timer. Each tick polls the request: on Done the raw page is
 * copied into busSum and ParseComInfo cuts the summary out of it, and on Failed an error message
 * is shown instead. The OK menu stops polling, returns focus to the detail form that opened this
 * one and closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace ticker_app
{
	/// <summary>
	/// Description of ComInfo.
	/// </summary>
	public class ComInfo : Form
	{
		private StockDetailForm parentForm;
		/// <summary>
		/// Raw downloaded page text; it stays null until the request reports Done.
		/// </summary>
		private string busSum;
		private HttpRequestClass newReq;
		private OverrideClientSize myClientSize;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemOK;
		private System.Windows.Forms.Timer waitResponseTimer;
		private System.Windows.Forms.TextBox textBox1;
		
		public ComInfo (StockDetailForm inParentForm, string symbol) 
		{
			parentForm = inParentForm;
			busSum = null;	
			InitializeComponent();
			
			myClientSize = new OverrideClientSize();
			string url = "http://finance.yahoo.com/q/pr?s=" + symbol;
			newReq = new HttpRequestClass(WebReqType.ComInfo, url);
            // Polling can start only after InitializeComponent has created the timer, so this
            // order in the constructor matters.
            waitResponseTimer.Enabled = true;
		}

        // Wait for download finish
        private void WaitResponseTimerTick(object sender, EventArgs e)
        {
            Debug.WriteLine("+ComInfo: WaitResponseTimerTick");
            // Any status other than Done or Failed leaves the timer running, so the request is
            // polled again on the next 1000 ms tick.
            WebReqStatus result = newReq.IsDone();
            if (result == WebReqStatus.Done) {
                Debug.WriteLine("Business Summary: downloaded");
                newReq.GetComInfo(ref busSum);
                // Polling stops before parsing so that no later tick fetches and parses the page
                // again.
                waitResponseTimer.Enabled = false;
                ParseComInfo();
            } else if (result == WebReqStatus.Failed) {
            	Debug.WriteLine("Business Summary: download failed");
            	waitResponseTimer.Enabled = false;
            	textBox1.Text = "Download company info failed!";
            }
            Debug.WriteLine("-ComInfo: WaitResponseTimerTick");
        }

        // Parsing company info results
        private void ParseComInfo()
        {
        	Font fontNormal = new Font ("Segoe Condensed", 10.0f, FontStyle.Regular);
            textBox1.Font = fontNormal;
            int start, end;
        	start = end = 0;
        	// Find summary start
			start = busSum.IndexOf ("<b>BUSINESS SUMMARY</b>", start, StringComparison.OrdinalIgnoreCase);
		  	if (start != -1) {
		  		// The summary body is taken as the first table cell after the heading. 4 is the
		  		// length of "<td>", so the text starts right after that tag.
		  		start = busSum.IndexOf ("<td>", start, StringComparison.OrdinalIgnoreCase);
		  		if (start != -1) {
		  			// point to real start
		  			start += 4;
		  			// find end
		  			end = busSum.IndexOf ("</td>", start, StringComparison.OrdinalIgnoreCase);
        			if (end != -1) {
        				textBox1.Text = busSum.Substring (start, end-start);
        				return;
        			}
		  		}
			}
			// Reached when the heading, the cell start or the cell end is missing.
			textBox1.Text = "No Business Summary found!";
        }
		
		private void MenuItemOKClick(object sender, EventArgs e)
        {
            // Stopping the timer first keeps a pending download from being polled after the form
            // is closed.
            waitResponseTimer.Enabled = false;			
			Cursor.Current = Cursors.Default;		
			parentForm.Focus();
			Close ();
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
			this.menuItemOK = new System.Windows.Forms.MenuItem();
			this.waitResponseTimer = new System.Windows.Forms.Timer();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItemOK);
			// 
			// menuItemOK
			// 
			this.menuItemOK.Text = "OK";
			this.menuItemOK.Click += new System.EventHandler(this.MenuItemOKClick);
			// 
			// waitResponseTimer
			// 
			this.waitResponseTimer.Interval = 1000;
			this.waitResponseTimer.Tick += new System.EventHandler(this.WaitResponseTimerTick);
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.Color.Beige;
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(176, 180);
			this.textBox1.TabIndex = 0;
			// 
			// ComInfo
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.textBox1);
			this.Menu = this.mainMenu1;
			this.Name = "ComInfo";
			this.Text = "STQ [Business Summary]";
			this.ResumeLayout(false);
		}
	}
}
