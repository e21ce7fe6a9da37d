/*
 * Shows a detail screen for the stock selected in the parent form's list. GetStockDetail finds
 * that symbol in the parent's stock array and builds a fixed sequence of label/value rows. A
 * DetailListView child shows these rows below a 24-pixel title strip that OnPaintBackground
 * paints. UpdateForm is the entry point that sets the caption, rebuilds the rows and reinitializes
 * the view. The Pre/After Hours item starts a web request that a one-second timer polls, and
 * ParseAfterHours then overwrites rows 1 to 3 in place. The Competitors dialog's result is kept in
 * compSymbols until GetSymbols hands it out once.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;

namespace ticker_app
{
  
	/// <summary>
	/// Summary description for StockDetailForm.
	/// </summary>
	public class StockDetailForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemMenu;
		private System.Windows.Forms.MenuItem menuItemBack;
		private System.Windows.Forms.MenuItem menuItemUpdate;
		private System.Windows.Forms.MenuItem menuItemAfterHours;
		/// <summary>
		/// Ticks every 1000 ms while an after-hours request is pending. MenuItemAfterHoursClick
		/// turns it on, and WaitResponseTimerTick turns it off once the request is done or has
		/// failed.
		/// </summary>
		private System.Windows.Forms.Timer waitResponseTimer;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItemComInfo;
		private System.Windows.Forms.MenuItem menuItemBusSum;
		private System.Windows.Forms.MenuItem menuItemComp;

		/// <summary>
		/// Supplies the stock array, the selected symbol through slv, the market-hours check and
		/// the news and chart forms nh and sc that this form opens.
		/// </summary>
		public Main parentForm;
		/// <summary>
		/// Position in parentForm.stocksArray of the symbol last passed to GetStockDetail.
		/// UpdateDetailQuote reads it back, so it is only meaningful after a GetStockDetail call.
		/// </summary>
		public int stockIndex;
		/// <summary>
		/// Rows of itemInfo in a fixed order: 0 title, 1 Last Trade, 2 Last Update, 3 Change, then
		/// Bid through My Gain/Loss. ParseAfterHours depends on indexes 1 to 3 keeping these
		/// meanings.
		/// </summary>
		public ArrayList detailItems;

		/// <summary>
		/// The current after-hours request. Each click of the menu item replaces it, and the timer
		/// polls whichever request is stored here at the time.
		/// </summary>
		private HttpRequestClass newReq;

		//Title height 24
		private const int dlvTitleHeight = 24;
		/// <summary>
		/// Child list view placed under the title strip by the constructor. It is reinitialized by
		/// UpdateForm and refreshed after ParseAfterHours edits rows.
		/// </summary>
		private DetailListView dlv;
		private StringFormat leftAlign, rightAlign, centerAlign;
		/// <summary>
		/// Set to true by UpdateForm and exposed through Visited. Other forms can then tell whether
		/// this one has been filled at least once.
		/// </summary>
		private bool visited;
		/// <summary>
		/// Selects which title image OnPaintBackground draws. ReachedTitle sets it, and UpdateForm
		/// resets it to true when asked to reposition.
		/// </summary>
		private bool reachedTitle = true;

		private int lastLeftDownTime;
		private int lastRightDownTime;
		
		/// <summary>
		/// Provides the width and height used to size both dlv and the title bitmap, in place of
		/// the form's own ClientSize.
		/// </summary>
		private OverrideClientSize myClientSize;

		/// <summary>
		/// Symbol last loaded by GetStockDetail. It goes into the after-hours request and into the
		/// caption of the failure message.
		/// </summary>
		private String currentSymbol = "";
		/// <summary>
		/// Fixed en-US formatting keeps the grouping and decimal marks the same whatever the device
		/// locale. For example, 1234.5 formatted with "N2" gives "1,234.50".
		/// </summary>
		CultureInfo USCulture;

		//after hours et all.
		private String ahresults;

		//company.
		private String compSymbols = "";
		

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// Builds two top-level entries, Back and Menu. Menu holds Update, Pre/After Hours, a
		/// separator and a Company Info submenu with Business Summary and Competitors. It also
		/// wires the one-second timer and the form events.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemBack = new System.Windows.Forms.MenuItem();
			this.menuItemMenu = new System.Windows.Forms.MenuItem();
			this.menuItemUpdate = new System.Windows.Forms.MenuItem();
			this.menuItemAfterHours = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItemComInfo = new System.Windows.Forms.MenuItem();
			this.menuItemBusSum = new System.Windows.Forms.MenuItem();
			this.menuItemComp = new System.Windows.Forms.MenuItem();
			this.waitResponseTimer = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItemBack);
			this.mainMenu1.MenuItems.Add(this.menuItemMenu);
			// 
			// menuItemBack
			// 
			this.menuItemBack.Text = "Back";
			this.menuItemBack.Click += new System.EventHandler(this.MenuItemBackClick);
			// 
			// menuItemMenu
			// 
			this.menuItemMenu.MenuItems.Add(this.menuItemUpdate);
			this.menuItemMenu.MenuItems.Add(this.menuItemAfterHours);
			this.menuItemMenu.MenuItems.Add(this.menuItem2);
			this.menuItemMenu.MenuItems.Add(this.menuItemComInfo);
			this.menuItemMenu.Text = "Menu";
			this.menuItemMenu.Popup += new System.EventHandler(this.menuItemMenu_Popup);
			// 
			// menuItemUpdate
			// 
			this.menuItemUpdate.Text = "Update";
			this.menuItemUpdate.Click += new System.EventHandler(this.MenuItemUpdateClick);
			// 
			// menuItemAfterHours
			// 
			this.menuItemAfterHours.Text = "Update Pre/After Hours";
			this.menuItemAfterHours.Click += new System.EventHandler(this.MenuItemAfterHoursClick);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "-";
			// 
			// menuItemComInfo
			// 
			this.menuItemComInfo.MenuItems.Add(this.menuItemBusSum);
			this.menuItemComInfo.MenuItems.Add(this.menuItemComp);
			this.menuItemComInfo.Text = "Company Info";
			// 
			// menuItemBusSum
			// 
			this.menuItemBusSum.Text = "Business Summary";
			this.menuItemBusSum.Click += new System.EventHandler(this.MenuItemBusSumClick);
			// 
			// menuItemComp
			// 
			this.menuItemComp.Text = "Competitors";
			this.menuItemComp.Click += new System.EventHandler(this.MenuItemCompClick);
			// 
			// waitResponseTimer
			// 
			this.waitResponseTimer.Interval = 1000;
			this.waitResponseTimer.Tick += new System.EventHandler(this.WaitResponseTimerTick);
			// 
			// StockDetailForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Beige;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Menu = this.mainMenu1;
			this.Name = "StockDetailForm";
			this.Text = "STQ [Stock Detail]";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.StockDetailFormClosing);
			this.LostFocus += new System.EventHandler(this.StockDetailFormLostFocus);
			this.GotFocus += new System.EventHandler(this.StockDetailFormGotFocus);
			this.Load += new System.EventHandler(this.StockDetailFormLoad);
			this.ResumeLayout(false);
		}


		/// <summary>
		/// The parent must be stored before anything else, because every later method reaches the
		/// stock data through it. The list view fills the client area below the title strip: for a
		/// height of 180, it starts at y=24 and is 156 pixels tall.
		/// </summary>
		public StockDetailForm(Main inParentForm)
		{
			Debug.WriteLine("+StockDetailForm:StockDetailForm");

			parentForm = inParentForm;
			this.InitializeComponent();

			myClientSize = new OverrideClientSize();
			leftAlign = new StringFormat();
			leftAlign.Alignment = StringAlignment.Near;

			rightAlign = new StringFormat();
			rightAlign.Alignment = StringAlignment.Far;

			centerAlign = new StringFormat();
			centerAlign.Alignment = StringAlignment.Center;

			detailItems = new ArrayList();

			dlv = new DetailListView();
			dlv.Parent = this;

			dlv.Bounds = new Rectangle( 0, dlvTitleHeight, myClientSize.Width, myClientSize.Height - dlvTitleHeight );

			USCulture = new CultureInfo("en-US");

			Debug.WriteLine("-StockDetailForm:StockDetailForm");
		}
		

		public bool Visited
		{
			get
			{
				return visited;
			}

			set
			{
				visited = value;
			}
		}


		/// <summary>
		/// Invalidate forces a repaint so OnPaintBackground draws the title image that matches the
		/// new flag.
		/// </summary>
		public void ReachedTitle( bool rt )
		{
			reachedTitle = rt;
			Invalidate();
		}


		/// <summary>
		/// When repositionGlassBar is false, reachedTitle keeps its current value. The after-hours
		/// item is only disabled here, never re-enabled; menuItemMenu_Popup recomputes its state
		/// each time the menu opens.
		/// </summary>
		public void UpdateForm( bool repositionGlassBar )
		{
			Debug.WriteLine("+StockDetailForm:UpdateForm: " + repositionGlassBar.ToString() );

			visited = true;
			Cursor.Current = Cursors.Default;

			if( repositionGlassBar == true )
			{
				reachedTitle = true;
			}

			// A selected symbol "ABC" gives the caption "STQ [ABC info]". The rows are rebuilt
			// before dlv.InitializeView so the view starts from fresh data.
			this.Text = "STQ [" + parentForm.slv.SelectedStockSymbol + " info]";
			GetStockDetail( parentForm.slv.SelectedStockSymbol );
			
			dlv.InitializeView( repositionGlassBar );

			if( ( repositionGlassBar == true ) && ( parentForm.IsMarketOpen() == true ) )
			{
				menuItemAfterHours.Enabled = false;
			}
			
			Debug.WriteLine("-StockDetailForm:UpdateForm");
		}


		/// <summary>
		/// Rebuilds detailItems from scratch, so any after-hours values shown earlier are
		/// discarded. sn must be present in parentForm.stocksArray and is matched exactly, with
		/// case-sensitive comparison. Otherwise the loop ends with i equal to Count and the indexer
		/// below is handed an out-of-range index.
		/// </summary>
		public void GetStockDetail( String sn )
		{
			Debug.WriteLine("+StockDetailForm:GetStockDetail: " + sn );

			currentSymbol = sn;
			detailItems.Clear();
			stockInfo si;
			int i;
			for( i = 0; i < parentForm.stocksArray.Count; i++ )
			{
				if( (((stockInfo)parentForm.stocksArray[i]).symbol).Equals(sn) == true )
					break;
			}
			stockIndex = i;
			si = (stockInfo)parentForm.stocksArray[i];

			itemInfo ii = new itemInfo();
			// The title row shows the company name, or the symbol when the name is empty. Its
			// second column is null, so the row carries only one centered text.
			if( si.name.Equals("") == true )
			{
				ii.col1Str = si.symbol;
			}
			else
			{
				ii.col1Str = si.name;
			}

			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = centerAlign;
			ii.col1Color = this.ForeColor;

			ii.col2Str = null;
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = null;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );
			
			ii = new itemInfo();
			ii.col1Str = "Last Trade";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			ii.col2Str = si.lastTrade.ToString( "N2", USCulture );
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "Last Update";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			ii.col2Str = si.date + " " + si.time;
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "Change";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			// The sign and color follow si.change, and a negative value gets its minus sign from
			// ToString itself. changePerc is a fraction, so 0.0123 shows as about 1.23 percent.
			// The percent is formatted with the current culture rather than USCulture. A change of
			// exactly zero shows the fixed text "0.00 (0.00%)".
			if( si.change > 0d )
			{
				ii.col2Str = "+" + si.change.ToString( "N2", USCulture ) + " (" + String.Format( "{0:P}", si.changePerc ) + ")";
				ii.col2Color = Color.Green;
			}
			else if( si.change < 0d )
			{
				ii.col2Str = si.change.ToString( "N2", USCulture ) + " (" + String.Format( "{0:P}", si.changePerc ) + ")";
				ii.col2Color = Color.Red;
			}
			else
			{
				ii.col2Str = "0.00 (0.00%)";
				ii.col2Color = this.ForeColor;
			}

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "Bid";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			// Bid, Ask, Open, P/E, EPS and the two ranges are stored as strings and are shown
			// exactly as held, with no number formatting.
			ii.col2Str = si.bid;
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "Ask";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			ii.col2Str = si.ask;
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "Volume";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			// "N0" adds grouping and drops decimals: 1234567 becomes "1,234,567".
			ii.col2Str = si.volume.ToString("N0", USCulture);
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "Open";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			ii.col2Str = si.openPrice;
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "Prev Close";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			ii.col2Str = si.prevCls.ToString("N2", USCulture);
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "Day's Range";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			ii.col2Str = si.rangeLow + " - " + si.rangeHigh;
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "P/E(ttm)";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			ii.col2Str = si.pe;
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "EPS(ttm)";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			ii.col2Str = si.eps;
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "52wk Range";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			ii.col2Str = si.range52wkLow + " - " + si.range52wkHigh;
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "My Position";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;
			ii.col2Str = si.noOfShares.ToString();
			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			ii.col2Color = this.ForeColor;

			detailItems.Add( ii );

			ii = new itemInfo();
			ii.col1Str = "My Gain/Loss";
			ii.col1IsBmp = false;
			ii.col1Bmp = null;
			ii.col1Align = leftAlign;
			ii.col1Color = this.ForeColor;

			ii.col2IsBmp = false;
			ii.col2Bmp = null;
			ii.col2Align = rightAlign;
			// Gain is shares times the difference between the last trade and the cost basis. For
			// 100 shares at last 12.50 and cost 10.00, dif is 250, shown as "+250.00" in green. A
			// loss uses Math.Abs with an explicit "-" so only one minus sign appears.
			double dif = si.noOfShares * ( si.lastTrade - si.costBasis );
			if( si.lastTrade > si.costBasis )
			{
				ii.col2Str = "+" + dif.ToString( "N2", USCulture );
				ii.col2Color = Color.Green;
			}
			else if( si.lastTrade < si.costBasis )
			{
				ii.col2Str = "-" + Math.Abs( dif ).ToString( "N2", USCulture );
				ii.col2Color = Color.Red;
			}
			else
			{
				ii.col2Str = "0.00";
				ii.col2Color = this.ForeColor;
			}


			detailItems.Add( ii );

			Debug.WriteLine("-StockDetailForm:GetStockDetail");
		}

		private void StockDetailFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		private void StockDetailFormLoad(object sender, System.EventArgs e)
		{

		}


		private void StockDetailFormGotFocus(object sender, System.EventArgs e)
		{
		}

		private void StockDetailFormLostFocus(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// The news form is filled only the first time it is shown; later calls just show it with
		/// its existing content.
		/// </summary>
		public void ShowNews()
		{
			Debug.WriteLine("+StockDetailForm:ShowNews");

			if( parentForm.nh.Visited == false )
			{
				parentForm.nh.UpdateForm();
			}
			parentForm.nh.Show();

			Debug.WriteLine("-StockDetailForm:ShowNews");
		}


		/// <summary>
		/// Only moves focus to the parent form; this form is not closed, so it can be shown again
		/// with its state intact.
		/// </summary>
		private void MenuItemBackClick(object sender, System.EventArgs e)
		{
			Debug.WriteLine("+StockDetailForm:MenuItemBackClick");

			parentForm.Focus();
			Cursor.Current = Cursors.Default;

			Debug.WriteLine("-StockDetailForm:MenuItemBackClick");
		}

		/// <summary>
		/// The chart form is filled only the first time it is shown; later calls just show it
		/// again.
		/// </summary>
		public void ShowChart()
		{
			Debug.WriteLine("+StockDetailForm:ShowChart");

			if( parentForm.sc.Visited == false )
			{
				parentForm.sc.UpdateForm();
			}
			parentForm.sc.Show();

			Debug.WriteLine("-StockDetailForm:ShowChart");
		}


		/// <summary>
		/// Paints only the 24-pixel title strip and does not call the base method. The PNG is read
		/// from a manifest resource named with the assembly name as prefix, and the "_dh" variant
		/// is used while reachedTitle is false. The image is stretched to the full width into an
		/// offscreen bitmap, which is then drawn at 0,0. All three bitmaps and the graphics object
		/// are disposed on each paint.
		/// </summary>
		protected override void OnPaintBackground( PaintEventArgs e )
		{	
			Bitmap bmp = new Bitmap( myClientSize.Width, dlvTitleHeight );
			Graphics bmpG = Graphics.FromImage( bmp );
			Rectangle destRect;
			Rectangle sourceRect;

			Assembly a = Assembly.GetExecutingAssembly();
			AssemblyName an = a.GetName();
			
			Bitmap topBmp;
			if( reachedTitle == true )
			{
				topBmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(an.Name + ".glass_title_info.png"));
			}
			else
			{
				topBmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(an.Name + ".glass_title_info_dh.png"));
			}
			destRect = new Rectangle( 0, 0, myClientSize.Width, dlvTitleHeight );
			sourceRect = new Rectangle( 0, 0, topBmp.Width, topBmp.Height );
			bmpG.DrawImage( topBmp, destRect, sourceRect, GraphicsUnit.Pixel );
			
			e.Graphics.DrawImage(bmp, 0, 0);
			
			topBmp.Dispose();
			bmpG.Dispose();
			bmp.Dispose();
		}


		private void MenuItemUpdateClick(object sender, System.EventArgs e)
		{
			Debug.WriteLine("+StockDetailForm:MenuitemUpdateClick");

			UpdateDetailQuote();

			Debug.WriteLine("-StockDetailForm:MenuitemUpdateClick");
		}

		/// <summary>
		/// Depends on stockIndex from the last GetStockDetail call and asks the parent to request a
		/// new quote for that symbol.
		/// </summary>
		public void UpdateDetailQuote()
		{
			Debug.WriteLine("+StockDetailForm:UpdateDetailQuote");

			stockInfo si = (stockInfo)parentForm.stocksArray[stockIndex];
			parentForm.InitiateQuoteRequest( si.symbol, true );

			Debug.WriteLine("-StockDetailForm:UpdateDetailQuote");
		}

		/// <summary>
		/// The timer is started only after the request object exists, so the first tick always
		/// finds newReq set.
		/// </summary>
		private void MenuItemAfterHoursClick(object sender, System.EventArgs e)
		{	
			newReq = new HttpRequestClass( WebReqType.AfterHoursQuote, "http://finance.yahoo.com/q?s=" + currentSymbol );
			waitResponseTimer.Enabled = true;
		}

		/// <summary>
		/// Any status other than Done or Failed leaves the timer running, so the request is checked
		/// again a second later. Once the results are read, the timer is stopped before parsing.
		/// </summary>
		private void WaitResponseTimerTick(object sender, System.EventArgs e)
		{
			Debug.WriteLine("+StockDetailView: WaitResponseTimerTick");

			WebReqStatus done = newReq.IsDone();
			if( done == WebReqStatus.Done )
			{
				Debug.WriteLine("StockDetailView: after hours quote downloaded");
				newReq.GetAfterHoursResults( ref ahresults );
				waitResponseTimer.Enabled = false;
				ParseAfterHours();
			}
			else if( done == WebReqStatus.Failed )
			{
				Debug.WriteLine("StockDetailView: after hours quote download failed");
				waitResponseTimer.Enabled = false;
				MessageBox.Show( "After Hours quote download failed!" );
			}

			Debug.WriteLine("-StockDetailView: WaitResponseTimerTick");
		}


		
		/// <summary>
		/// "After Hours" is searched first and "Pre-Market" second, both without regard to case, so
		/// After Hours wins if both appear. The caption found becomes the label of row 1. Direction
		/// comes from the first "Down", or failing that "Up", that appears before the next
		/// "&lt;/table&gt;". When neither is found, the change shows as zero. Any exception while
		/// scanning or indexing, such as fewer than six tokens, falls into the catch and ends in
		/// the not-available message.
		/// </summary>
		private void ParseAfterHours()
		{
			String result = "";
			String tmp = "";
			int curPos = 0;
			int lastPos;
			int tablePos;
			int i;
			bool isDown = false;
			bool isUp = false;

			bool success = false;
			curPos = tablePos = 0;

			int aft = ahresults.IndexOf("After Hours", curPos, StringComparison.OrdinalIgnoreCase);
			int pre = ahresults.IndexOf("Pre-Market", curPos, StringComparison.OrdinalIgnoreCase);
			String caption = "";
			if( aft != -1 )
			{
				caption = "After Hours";
				curPos = aft;
			}
			else if( pre != -1 )
			{
				caption = "Pre-Market";
				curPos = pre;
			}
			else
			{
				curPos = -1;
			}

			if( curPos != -1 )
			{
				if( ( tablePos = ahresults.IndexOf( "</table>", curPos, StringComparison.OrdinalIgnoreCase ) ) != -1 )
				{
					i = ahresults.IndexOf( "Down", curPos, StringComparison.OrdinalIgnoreCase );
					if( ( i != -1 ) && ( i < tablePos ) )
					{
						//Down
						isDown = true;
						isUp = false;
					}
					else
					{
						i = ahresults.IndexOf( "Up", curPos, StringComparison.OrdinalIgnoreCase );
						if( ( i != -1 ) && ( i < tablePos ) )
						{
							//Up
							isDown = false;
							isUp = true;
						}
					}

					try
					{
						// Each pass takes the text between the next '>' and the following '<' and
						// appends it, which drops all tags up to the table end. Adjacent text
						// pieces are joined with no separator, so the words are split only by
						// spaces inside the text itself.
						while( curPos < tablePos )
						{
							//get rid of "<.*"
							lastPos = ahresults.IndexOf( ">", curPos, StringComparison.OrdinalIgnoreCase );
							curPos = ahresults.IndexOf( "<", lastPos, StringComparison.OrdinalIgnoreCase );
							tmp = ahresults.Substring( lastPos + 1, curPos - lastPos - 1 );
							result += tmp;
						}
					
						// Splitting on single spaces leaves empty entries for repeated spaces, so
						// those are dropped. For tokens A B C D E F, row 1 shows A, row 2 shows
						// "Time" with F, and row 3 shows "+B C" or "-B C".
						String[] arrStr = result.Split( ' ' );
						ArrayList strList = new ArrayList();
						for( i = 0; i < arrStr.Length; i++ )
						{
							if( !arrStr[i].Equals("") )
							{
								strList.Add( arrStr[i] );
							}
						}

						itemInfo tmpItem;
						tmpItem = (itemInfo)detailItems[1];
						tmpItem.col1Str = caption;
						tmpItem.col2Str = (String)strList[0];
						detailItems[1] = tmpItem;

						tmpItem = (itemInfo)detailItems[2];
						tmpItem.col1Str = "Time";
						tmpItem.col2Str = (String)strList[5];
						detailItems[2] = tmpItem;

						tmpItem = (itemInfo)detailItems[3];
						if( isUp == true )
						{
							tmpItem.col2Str = "+" + (String)strList[1] + " " + (String)strList[2];
							tmpItem.col2Color = Color.Green;
						}
						else if( isDown == true )
						{
							tmpItem.col2Str = "-" + (String)strList[1] + " " + (String)strList[2];
							tmpItem.col2Color = Color.Red;
						}
						else
						{
							tmpItem.col2Str = "0.00 (0.00%)";
							tmpItem.col2Color = this.ForeColor;
						}

						detailItems[3] = tmpItem;

						dlv.Refresh();
						success = true;
					}
					catch
					{
						success = false;
					}
				}
			}
			
			if( success == false )
			{
				MessageBox.Show( "After Hours/Pre-Market quote not available!", "STQ [" + currentSymbol + "]", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1 );
			}
		}
		




		/// <summary>
		/// Opens the business summary as a modal dialog for the selected symbol and disposes it
		/// once it closes.
		/// </summary>
		private void MenuItemBusSumClick(object sender, System.EventArgs e)
		{
			ComInfo ci = new ComInfo( this, parentForm.slv.SelectedStockSymbol );
			ci.ShowDialog();
			ci.Dispose();
		}

		/// <summary>
		/// One-shot read: the competitor symbols are returned and then cleared, so a second call
		/// returns an empty string until the dialog runs again.
		/// </summary>
		public String GetSymbols()
		{
			String tmpStr = compSymbols;
			compSymbols = "";
			return tmpStr;
		}
		
		/// <summary>
		/// The dialog's results are read only after ShowDialog returns and before Dispose, then
		/// kept for GetSymbols.
		/// </summary>
		private void MenuItemCompClick(object sender, System.EventArgs e)
		{
			Competitors com = new Competitors( this, parentForm.slv.SelectedStockSymbol );
			com.ShowDialog();
			compSymbols = com.GetResults();
			com.Dispose();
		}

		private void menuItemMenu_Popup(object sender, System.EventArgs e)
		{
			//Hide compnay info menu if we are on index.

			String s = parentForm.slv.SelectedStockSymbol;
			// A symbol containing '^' gives more than one part and is treated as an index.
			// Pre/after-hours and company info are then disabled. This runs on every menu open, so
			// for a stock it disables pre/after-hours while the market is open, as UpdateForm does.
			String[] sArray = s.Split('^');
			if( sArray.Length > 1 )
			{
				menuItemAfterHours.Enabled = false;
				menuItemComInfo.Enabled = false;
			}
			else
			{
				menuItemAfterHours.Enabled = !parentForm.IsMarketOpen();
				menuItemComInfo.Enabled = true;
			}
		}
	}
}
