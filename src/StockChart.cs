/*
 * Downloads a chart image for the stock selected in the parent form and shows it below a fixed
 * title strip, with key-driven zooming and panning. The chart options are short code strings that
 * DownloadChart joins into a query; each menu handler changes one code, replaces the chart stream,
 * starts a request and enables a one-second timer. The timer polls the request and, once it is
 * done, decodes the stream into chartBmp and repaints. OnPaint crops a window of that bitmap
 * around currCenterX/currCenterY, sized by zoomLevel. The reached* flags record where the view
 * sits; they choose the title image and decide whether releasing Left or Right switches to another
 * form. UpdateForm must run before any option handler, because those handlers close the chart
 * stream first.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace ticker_app
{
	/// <summary>
	/// Summary description for StockChart.
	/// </summary>
	public class StockChart : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemBack;
		private System.Windows.Forms.MenuItem menuItemMenu;
		private System.Windows.Forms.MenuItem menuItemRange;
		private System.Windows.Forms.MenuItem menuItem1Day;
		private System.Windows.Forms.MenuItem menuItem5Day;
		private System.Windows.Forms.MenuItem menuItem3Mo;
		private System.Windows.Forms.MenuItem menuItem6Mo;
		private System.Windows.Forms.MenuItem menuItem1Yr;
		private System.Windows.Forms.MenuItem menuItem2Yr;
		private System.Windows.Forms.MenuItem menuItem5Yr;
		private System.Windows.Forms.MenuItem menuItemMax;
		private System.Windows.Forms.MenuItem menuItemType;
		private System.Windows.Forms.MenuItem menuItemLine;
		private System.Windows.Forms.MenuItem menuItemBar;
		private System.Windows.Forms.Timer chartProgBarTimer;
		private System.Windows.Forms.MenuItem menuItemCdl;
		private System.Windows.Forms.MenuItem menuItemZoomIn;
		private System.Windows.Forms.MenuItem menuItemZoomOut;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItemAdv;
		private System.Windows.Forms.MenuItem menuItemAdvInd;
		private System.Windows.Forms.MenuItem menuItemAdvOvl;
		private System.Windows.Forms.MenuItem menuItemSize;
		private System.Windows.Forms.MenuItem menuItemSizeM;
		private System.Windows.Forms.MenuItem menuItemSizeL;
		private System.Windows.Forms.MenuItem menuItemMacd;
		private System.Windows.Forms.MenuItem menuItemMfi;
		private System.Windows.Forms.MenuItem menuItemRoc;
		private System.Windows.Forms.MenuItem menuItemRsi;
		private System.Windows.Forms.MenuItem menuItemVolInd;
		private System.Windows.Forms.MenuItem menuItemWr;
		private System.Windows.Forms.MenuItem menuItemBollinger;
		private System.Windows.Forms.MenuItem menuItemPsar;
		private System.Windows.Forms.MenuItem menuItemSplits;
		private System.Windows.Forms.MenuItem menuItemVolOvl;
		private System.Windows.Forms.MenuItem menuItemMA;
		private System.Windows.Forms.MenuItem menuItemMA5;
		private System.Windows.Forms.MenuItem menuItemMA10;
		private System.Windows.Forms.MenuItem menuItemMA20;
		private System.Windows.Forms.MenuItem menuItemMA50;
		private System.Windows.Forms.MenuItem menuItemMA100;
		private System.Windows.Forms.MenuItem menuItemMA200;
		private System.Windows.Forms.MenuItem menuItemComp;
		private System.Windows.Forms.MenuItem menuItemCompDow;
		private System.Windows.Forms.MenuItem menuItemCompSP;
		private System.Windows.Forms.MenuItem menuItemCompNasdaq;

		/// <summary>
		/// Supplies stocksArray and the sdf and nh forms; sdf's stockIndex picks the charted
		/// symbol, and KeyUp navigates to sdf or nh.
		/// </summary>
		public Main parentForm;
		/// <summary>
		/// Request currently in flight; DownloadChart replaces it and ChartProgBarTimerTick polls
		/// it.
		/// </summary>
		private HttpRequestClass newReq;
		/// <summary>
		/// Stream the request writes into, decoded into chartBmp when the request completes; a
		/// fresh stream is created before every download.
		/// </summary>
		public MemoryStream chart;
		/// <summary>
		/// Drawing surface the size of the client area minus the title strip, created once in the
		/// constructor and reused on every paint.
		/// </summary>
		private Bitmap offScreen;
		/// <summary>
		/// Decoded chart, null until a download finishes and again after UpdateForm; the zoom and
		/// move methods do nothing to the view while it is null.
		/// </summary>
		private Bitmap chartBmp;
		/// <summary>
		/// Colour key that stops white chart pixels from being copied, so the white fill underneath
		/// shows through.
		/// </summary>
		private System.Drawing.Imaging.ImageAttributes ia;

		//Chart parameters
		private String stockChartRange = "3m";
		/// <summary>
		/// Chart type code, one of "l", "b" or "c", kept in step with the Chart Type menu.
		/// </summary>
		private String stockChartType = "l";
		/// <summary>
		/// Size code "m" or "l"; the checked size item also picks the zoom cap.
		/// </summary>
		private String stockChartSize = "m";
		/// <summary>
		/// Comma-separated comparison list built by CompUpdate; empty means no comparison.
		/// </summary>
		private String stockChartComp = "";
		/// <summary>
		/// Indicator list built by IndUpdate; the default "v" matches the Volumn indicator item
		/// that starts checked.
		/// </summary>
		private String stockChartInd = "v";
		/// <summary>
		/// Overlay list built by OvlUpdate; the default "s" matches the Splits item that starts
		/// checked.
		/// </summary>
		private String stockChartOvl = "s";

		// Zoom Control
		private const int MAX_ZOOM_LEVEL_M = 250;
		/// <summary>
		/// Zoom levels are percentages of the bitmap's own scale: at 200 the visible source window
		/// is half the bitmap's width and height. The large-size cap allows 12 steps from 100, the
		/// medium cap 6.
		/// </summary>
		private const int MAX_ZOOM_LEVEL_L = 400;
		/// <summary>
		/// At 100 the source window is the whole bitmap, so the centre can sit only at the bitmap's
		/// midpoint.
		/// </summary>
		private const int MIN_ZOOM_LEVEL = 100;
		private const int ZOOM_STEP = 25;
		/// <summary>
		/// Reset to MIN_ZOOM_LEVEL whenever a new chart is decoded.
		/// </summary>
		private int zoomLevel = MIN_ZOOM_LEVEL;
		/// <summary>
		/// Centre of the visible window in bitmap pixels; the move and zoom-out methods clamp it so
		/// the window stays inside the bitmap.
		/// </summary>
		private int currCenterX;
		private int currCenterY;
		/// <summary>
		/// True while the view is at the top edge; one more Up from here moves focus to the title
		/// strip.
		/// </summary>
		private bool reachedTop = true;
		/// <summary>
		/// The chart is drawn this many pixels down, below the title image painted by
		/// OnPaintBackground.
		/// </summary>
		private const int chartTitleHeight = 24;
		/// <summary>
		/// Title focus: panning with Left/Right is disabled, their release switches forms, and the
		/// brighter title image is drawn. The first Down clears it without scrolling.
		/// </summary>
		private bool reachedTitle = true;
		private bool reachedLeft = true;
		private bool reachedRight = true;
		/// <summary>
		/// Set when a chart download completes; read by other forms through Visited.
		/// </summary>
		private bool visited;

		//Key Control
		private int leftDownWithoutUp = 0;
		/// <summary>
		/// Count of KeyDown events, including auto-repeats, since the last KeyUp of that key. A
		/// release after at most one counts as a single tap, which may navigate away at an edge.
		/// </summary>
		private int rightDownWithoutUp = 0;

		/// <summary>
		/// Polling ticks since the current download started; the timer interval is 1000 ms, so each
		/// tick is about one second.
		/// </summary>
		private int waitRespSec = 0;
		/// <summary>
		/// Supplies the width and height used for drawing instead of the form's own ClientSize.
		/// </summary>
		private OverrideClientSize myClientSize;

		/// <summary>
		/// Builds the menus, the off-screen surface and the colour key, and hooks the key handlers.
		/// No download starts here; UpdateForm starts the first one.
		/// </summary>
		public StockChart(Main inParentForm)
		{
			Debug.WriteLine("StockChart: entering");
			parentForm = inParentForm;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			myClientSize = new OverrideClientSize();
			// Height excludes the title strip because OnPaint draws this bitmap at y =
			// chartTitleHeight.
			offScreen = new Bitmap(myClientSize.Width, myClientSize.Height - chartTitleHeight);
			ia = new System.Drawing.Imaging.ImageAttributes();
			ia.SetColorKey(Color.White, Color.White);

			// Event for key control
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ScvKeyDownHandler);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ScvKeyUpHandler);
			
			Debug.WriteLine("StockChart: exiting");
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
		/// Starts a fresh chart for the currently selected stock. The view returns to title focus
		/// with every edge flag set, the old bitmap is dropped, and the download begins. The
		/// request exists before the timer is enabled, and the tick handler needs it on its first
		/// tick.
		/// </summary>
		public void UpdateForm()
		{
			reachedTitle = true;
			reachedTop = true;
			reachedLeft = true;
			reachedRight = true;
			this.chart = new MemoryStream();
			// With chartBmp null, OnPaint shows only the white fill and panning stays inert until
			// the new chart is decoded.
			this.chartBmp = null;
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
	
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemBack = new System.Windows.Forms.MenuItem();
			this.menuItemMenu = new System.Windows.Forms.MenuItem();
			this.menuItemZoomIn = new System.Windows.Forms.MenuItem();
			this.menuItemZoomOut = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItemRange = new System.Windows.Forms.MenuItem();
			this.menuItem1Day = new System.Windows.Forms.MenuItem();
			this.menuItem5Day = new System.Windows.Forms.MenuItem();
			this.menuItem3Mo = new System.Windows.Forms.MenuItem();
			this.menuItem6Mo = new System.Windows.Forms.MenuItem();
			this.menuItem1Yr = new System.Windows.Forms.MenuItem();
			this.menuItem2Yr = new System.Windows.Forms.MenuItem();
			this.menuItem5Yr = new System.Windows.Forms.MenuItem();
			this.menuItemMax = new System.Windows.Forms.MenuItem();
			this.menuItemType = new System.Windows.Forms.MenuItem();
			this.menuItemLine = new System.Windows.Forms.MenuItem();
			this.menuItemBar = new System.Windows.Forms.MenuItem();
			this.menuItemCdl = new System.Windows.Forms.MenuItem();
			this.menuItemSize = new System.Windows.Forms.MenuItem();
			this.menuItemSizeM = new System.Windows.Forms.MenuItem();
			this.menuItemSizeL = new System.Windows.Forms.MenuItem();
			this.menuItemAdv = new System.Windows.Forms.MenuItem();
			this.menuItemAdvInd = new System.Windows.Forms.MenuItem();
			this.menuItemMacd = new System.Windows.Forms.MenuItem();
			this.menuItemMfi = new System.Windows.Forms.MenuItem();
			this.menuItemRoc = new System.Windows.Forms.MenuItem();
			this.menuItemRsi = new System.Windows.Forms.MenuItem();
			this.menuItemVolInd = new System.Windows.Forms.MenuItem();
			this.menuItemWr = new System.Windows.Forms.MenuItem();
			this.menuItemAdvOvl = new System.Windows.Forms.MenuItem();
			this.menuItemBollinger = new System.Windows.Forms.MenuItem();
			this.menuItemPsar = new System.Windows.Forms.MenuItem();
			this.menuItemSplits = new System.Windows.Forms.MenuItem();
			this.menuItemVolOvl = new System.Windows.Forms.MenuItem();
			this.menuItemMA = new System.Windows.Forms.MenuItem();
			this.menuItemMA5 = new System.Windows.Forms.MenuItem();
			this.menuItemMA10 = new System.Windows.Forms.MenuItem();
			this.menuItemMA20 = new System.Windows.Forms.MenuItem();
			this.menuItemMA50 = new System.Windows.Forms.MenuItem();
			this.menuItemMA100 = new System.Windows.Forms.MenuItem();
			this.menuItemMA200 = new System.Windows.Forms.MenuItem();
			this.menuItemComp = new System.Windows.Forms.MenuItem();
			this.menuItemCompDow = new System.Windows.Forms.MenuItem();
			this.menuItemCompSP = new System.Windows.Forms.MenuItem();
			this.menuItemCompNasdaq = new System.Windows.Forms.MenuItem();
			this.chartProgBarTimer = new System.Windows.Forms.Timer();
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
			this.menuItemMenu.MenuItems.Add(this.menuItemZoomIn);
			this.menuItemMenu.MenuItems.Add(this.menuItemZoomOut);
			this.menuItemMenu.MenuItems.Add(this.menuItem3);
			this.menuItemMenu.MenuItems.Add(this.menuItemRange);
			this.menuItemMenu.MenuItems.Add(this.menuItemType);
			this.menuItemMenu.MenuItems.Add(this.menuItemSize);
			this.menuItemMenu.MenuItems.Add(this.menuItemAdv);
			this.menuItemMenu.Text = "Menu";
			this.menuItemMenu.Popup += new System.EventHandler(this.MenuItemMenuPopUp);
			// 
			// menuItemZoomIn
			// 
			this.menuItemZoomIn.Text = "Zoom In";
			this.menuItemZoomIn.Click += new System.EventHandler(this.MenuItemZoomInClick);
			// 
			// menuItemZoomOut
			// 
			this.menuItemZoomOut.Text = "Zoom Out";
			this.menuItemZoomOut.Click += new System.EventHandler(this.MenuItemZoomOutClick);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "-";
			// 
			// menuItemRange
			// 
			this.menuItemRange.MenuItems.Add(this.menuItem1Day);
			this.menuItemRange.MenuItems.Add(this.menuItem5Day);
			this.menuItemRange.MenuItems.Add(this.menuItem3Mo);
			this.menuItemRange.MenuItems.Add(this.menuItem6Mo);
			this.menuItemRange.MenuItems.Add(this.menuItem1Yr);
			this.menuItemRange.MenuItems.Add(this.menuItem2Yr);
			this.menuItemRange.MenuItems.Add(this.menuItem5Yr);
			this.menuItemRange.MenuItems.Add(this.menuItemMax);
			this.menuItemRange.Text = "Chart Range";
			// 
			// menuItem1Day
			// 
			this.menuItem1Day.Text = "1 day";
			this.menuItem1Day.Click += new System.EventHandler(this.MenuItem1DayClick);
			// 
			// menuItem5Day
			// 
			this.menuItem5Day.Text = "5 day";
			this.menuItem5Day.Click += new System.EventHandler(this.MenuItem5DayClick);
			// 
			// menuItem3Mo
			// 
			this.menuItem3Mo.Checked = true;
			this.menuItem3Mo.Text = "3 mo";
			this.menuItem3Mo.Click += new System.EventHandler(this.MenuItem3MoClick);
			// 
			// menuItem6Mo
			// 
			this.menuItem6Mo.Text = "6 mo";
			this.menuItem6Mo.Click += new System.EventHandler(this.MenuItem6MoClick);
			// 
			// menuItem1Yr
			// 
			this.menuItem1Yr.Text = "1 yr";
			this.menuItem1Yr.Click += new System.EventHandler(this.MenuItem1YrClick);
			// 
			// menuItem2Yr
			// 
			this.menuItem2Yr.Text = "2 yr";
			this.menuItem2Yr.Click += new System.EventHandler(this.MenuItem2YrClick);
			// 
			// menuItem5Yr
			// 
			this.menuItem5Yr.Text = "5 yr";
			this.menuItem5Yr.Click += new System.EventHandler(this.MenuItem5YrClick);
			// 
			// menuItemMax
			// 
			this.menuItemMax.Text = "max";
			this.menuItemMax.Click += new System.EventHandler(this.MenuItemMaxClick);
			// 
			// menuItemType
			// 
			this.menuItemType.MenuItems.Add(this.menuItemLine);
			this.menuItemType.MenuItems.Add(this.menuItemBar);
			this.menuItemType.MenuItems.Add(this.menuItemCdl);
			this.menuItemType.Text = "Chart Type";
			// 
			// menuItemLine
			// 
			this.menuItemLine.Checked = true;
			this.menuItemLine.Text = "Line";
			this.menuItemLine.Click += new System.EventHandler(this.MenuItemLineClick);
			// 
			// menuItemBar
			// 
			this.menuItemBar.Text = "Bar";
			this.menuItemBar.Click += new System.EventHandler(this.MenuItemBarClick);
			// 
			// menuItemCdl
			// 
			this.menuItemCdl.Text = "Cdl";
			this.menuItemCdl.Click += new System.EventHandler(this.MenuItemCdlClick);
			// 
			// menuItemSize
			// 
			this.menuItemSize.MenuItems.Add(this.menuItemSizeM);
			this.menuItemSize.MenuItems.Add(this.menuItemSizeL);
			this.menuItemSize.Text = "Chart Size";
			// 
			// menuItemSizeM
			// 
			this.menuItemSizeM.Checked = true;
			this.menuItemSizeM.Text = "Medium";
			this.menuItemSizeM.Click += new System.EventHandler(this.MenuItemSizeMClick);
			// 
			// menuItemSizeL
			// 
			this.menuItemSizeL.Text = "Large";
			this.menuItemSizeL.Click += new System.EventHandler(this.MenuItemSizeLClick);
			// 
			// menuItemAdv
			// 
			this.menuItemAdv.MenuItems.Add(this.menuItemAdvInd);
			this.menuItemAdv.MenuItems.Add(this.menuItemAdvOvl);
			this.menuItemAdv.MenuItems.Add(this.menuItemMA);
			this.menuItemAdv.MenuItems.Add(this.menuItemComp);
			this.menuItemAdv.Text = "Advanced";
			// 
			// menuItemAdvInd
			// 
			this.menuItemAdvInd.MenuItems.Add(this.menuItemMacd);
			this.menuItemAdvInd.MenuItems.Add(this.menuItemMfi);
			this.menuItemAdvInd.MenuItems.Add(this.menuItemRoc);
			this.menuItemAdvInd.MenuItems.Add(this.menuItemRsi);
			this.menuItemAdvInd.MenuItems.Add(this.menuItemVolInd);
			this.menuItemAdvInd.MenuItems.Add(this.menuItemWr);
			this.menuItemAdvInd.Text = "Indicators";
			// 
			// menuItemMacd
			// 
			this.menuItemMacd.Text = "MACD";
			this.menuItemMacd.Click += new System.EventHandler(this.MenuItemMacdClick);
			// 
			// menuItemMfi
			// 
			this.menuItemMfi.Text = "MFI";
			this.menuItemMfi.Click += new System.EventHandler(this.MenuItemMfiClick);
			// 
			// menuItemRoc
			// 
			this.menuItemRoc.Text = "ROC";
			this.menuItemRoc.Click += new System.EventHandler(this.MenuItemRocClick);
			// 
			// menuItemRsi
			// 
			this.menuItemRsi.Text = "RSI";
			this.menuItemRsi.Click += new System.EventHandler(this.MenuItemRsiClick);
			// 
			// menuItemVolInd
			// 
			this.menuItemVolInd.Checked = true;
			this.menuItemVolInd.Text = "Volumn";
			this.menuItemVolInd.Click += new System.EventHandler(this.MenuItemVolIndClick);
			// 
			// menuItemWr
			// 
			this.menuItemWr.Text = "W%R";
			this.menuItemWr.Click += new System.EventHandler(this.MenuItemWrClick);
			// 
			// menuItemAdvOvl
			// 
			this.menuItemAdvOvl.MenuItems.Add(this.menuItemBollinger);
			this.menuItemAdvOvl.MenuItems.Add(this.menuItemPsar);
			this.menuItemAdvOvl.MenuItems.Add(this.menuItemSplits);
			this.menuItemAdvOvl.MenuItems.Add(this.menuItemVolOvl);
			this.menuItemAdvOvl.Text = "Overlays";
			// 
			// menuItemBollinger
			// 
			this.menuItemBollinger.Text = "Bollinger Band";
			this.menuItemBollinger.Click += new System.EventHandler(this.MenuItemBollingerClick);
			// 
			// menuItemPsar
			// 
			this.menuItemPsar.Text = "Parabolic SAR";
			this.menuItemPsar.Click += new System.EventHandler(this.MenuItemPsarClick);
			// 
			// menuItemSplits
			// 
			this.menuItemSplits.Checked = true;
			this.menuItemSplits.Text = "Splits";
			this.menuItemSplits.Click += new System.EventHandler(this.MenuItemSplitsClick);
			// 
			// menuItemVolOvl
			// 
			this.menuItemVolOvl.Text = "Volumn";
			this.menuItemVolOvl.Click += new System.EventHandler(this.MenuItemVolOvlClick);
			// 
			// menuItemMA
			// 
			this.menuItemMA.MenuItems.Add(this.menuItemMA5);
			this.menuItemMA.MenuItems.Add(this.menuItemMA10);
			this.menuItemMA.MenuItems.Add(this.menuItemMA20);
			this.menuItemMA.MenuItems.Add(this.menuItemMA50);
			this.menuItemMA.MenuItems.Add(this.menuItemMA100);
			this.menuItemMA.MenuItems.Add(this.menuItemMA200);
			this.menuItemMA.Text = "Moving Average";
			// 
			// menuItemMA5
			// 
			this.menuItemMA5.Text = "5 Days";
			this.menuItemMA5.Click += new System.EventHandler(this.MenuItemMA5Click);
			// 
			// menuItemMA10
			// 
			this.menuItemMA10.Text = "10 Days";
			this.menuItemMA10.Click += new System.EventHandler(this.MenuItemMA10Click);
			// 
			// menuItemMA20
			// 
			this.menuItemMA20.Text = "20 Days";
			this.menuItemMA20.Click += new System.EventHandler(this.MenuItemMA20Click);
			// 
			// menuItemMA50
			// 
			this.menuItemMA50.Text = "50 Days";
			this.menuItemMA50.Click += new System.EventHandler(this.MenuItemMA50Click);
			// 
			// menuItemMA100
			// 
			this.menuItemMA100.Text = "100 Days";
			this.menuItemMA100.Click += new System.EventHandler(this.MenuItemMA100Click);
			// 
			// menuItemMA200
			// 
			this.menuItemMA200.Text = "200 Days";
			this.menuItemMA200.Click += new System.EventHandler(this.MenuItemMA200Click);
			// 
			// menuItemComp
			// 
			this.menuItemComp.MenuItems.Add(this.menuItemCompDow);
			this.menuItemComp.MenuItems.Add(this.menuItemCompSP);
			this.menuItemComp.MenuItems.Add(this.menuItemCompNasdaq);
			this.menuItemComp.Text = "Compare To";
			// 
			// menuItemCompDow
			// 
			this.menuItemCompDow.Text = "Dow";
			this.menuItemCompDow.Click += new System.EventHandler(this.MenuItemCompDowClick);
			// 
			// menuItemCompSP
			// 
			this.menuItemCompSP.Text = "Standard Poor";
			this.menuItemCompSP.Click += new System.EventHandler(this.MenuItemCompSPClick);
			// 
			// menuItemCompNasdaq
			// 
			this.menuItemCompNasdaq.Text = "NASDAQ";
			this.menuItemCompNasdaq.Click += new System.EventHandler(this.MenuItemCompNasdaqClick);
			// 
			// chartProgBarTimer
			// 
			this.chartProgBarTimer.Interval = 1000;
			this.chartProgBarTimer.Tick += new System.EventHandler(this.ChartProgBarTimerTick);
			// 
			// StockChart
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Beige;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Menu = this.mainMenu1;
			this.Name = "StockChart";
			this.Text = "STQ [Stock Detail]";
			this.ResumeLayout(false);
		}
	
		#endregion


		/// <summary>
		/// Scales a window of chartBmp into the off-screen area. Example with a 512×288 bitmap at
		/// zoom 200 and centre (256,144): source width 512*100/200 = 256 and x = 256 - 256/2 = 128,
		/// so columns 128–383 fill the whole area. Each term multiplies before dividing, to keep
		/// integer precision.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle offScreenRec = new Rectangle(0, 0, myClientSize.Width, myClientSize.Height - chartTitleHeight);

			// Without a chart, only the white background is drawn, so the area below the title is
			// blank while a download is pending.
			if(chartBmp != null)
			{
				Color chartBackColor = Color.White;
				Graphics offScreenG = Graphics.FromImage(offScreen);
				SolidBrush chartBackBrush = new SolidBrush(chartBackColor);
				offScreenG.FillRectangle(chartBackBrush, offScreenRec);
				offScreenG.DrawImage(chartBmp, offScreenRec, 
					currCenterX - chartBmp.Width * MIN_ZOOM_LEVEL / zoomLevel / 2, 
					currCenterY - chartBmp.Height * MIN_ZOOM_LEVEL / zoomLevel / 2,
					chartBmp.Width * MIN_ZOOM_LEVEL / zoomLevel, chartBmp.Height * MIN_ZOOM_LEVEL / zoomLevel, 
					GraphicsUnit.Pixel, ia);

				// Copied in one call, below the title strip, so the frame appears without drawing
				// the parts one at a time on screen.
				e.Graphics.DrawImage(offScreen, 0, chartTitleHeight);
				chartBackBrush.Dispose();
				offScreenG.Dispose();
			}
			else
			{
				Color chartBackColor = Color.White;
				Graphics offScreenG = Graphics.FromImage(offScreen);
				SolidBrush chartBackBrush = new SolidBrush(chartBackColor);
				offScreenG.FillRectangle(chartBackBrush, offScreenRec);
				e.Graphics.DrawImage(offScreen, 0, chartTitleHeight);
				chartBackBrush.Dispose();
				offScreenG.Dispose();
			}	
		}
		
		/// <summary>
		/// Paints the title strip from an embedded PNG stretched to the client width and
		/// chartTitleHeight. The resource name is prefixed with the assembly name, and reachedTitle
		/// chooses between the two images.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Bitmap bmpBackTitle = new Bitmap(myClientSize.Width, chartTitleHeight);
			Graphics offScreenG = Graphics.FromImage(bmpBackTitle);

			Assembly assembly = Assembly.GetExecutingAssembly();
			AssemblyName assemblyName = assembly.GetName();
			Bitmap backTitle;
			if(reachedTitle)
				backTitle = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyName.Name + ".glass_title_chart.png"));
			else
				backTitle = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyName.Name + ".glass_title_chart_dh.png"));


			Rectangle recTitle = new Rectangle(0, 0, myClientSize.Width, chartTitleHeight);
			Rectangle recTitleSrc = new Rectangle(0, 0, backTitle.Width, backTitle.Height);
			offScreenG.DrawImage(backTitle, recTitle, recTitleSrc, GraphicsUnit.Pixel);

			e.Graphics.DrawImage(bmpBackTitle, 0, 0);
			backTitle.Dispose();
			offScreenG.Dispose();
			bmpBackTitle.Dispose();
		}
		
		/// <summary>
		/// Reads the symbol from the parent's stock list, sets the window caption, and builds the
		/// query from the six option codes. It then starts a request that writes into the chart
		/// stream. Callers must then enable the timer and reset waitRespSec, because nothing here
		/// polls the request.
		/// </summary>
		private void DownloadChart()
		{
			String urlchart;
			//Sets stock info from parentForm array
			// The symbol comes from the entry at parentForm.sdf.stockIndex, so that index must be
			// valid for stocksArray.
			stockInfo tempStock = (stockInfo)parentForm.stocksArray[parentForm.sdf.stockIndex];
			this.Text = "STQ [" + tempStock.symbol + " chart]";

			//Sets url with new data
			urlchart = "http://ichart.finance.yahoo.com/z?s=" + tempStock.symbol + "&t="+stockChartRange+
				"&q="+stockChartType+"&l=on&z="+stockChartSize+"&a="+stockChartInd+"&p="+stockChartOvl+"&c="+stockChartComp;

			//Sets query
			newReq = new HttpRequestClass(WebReqType.BigChart,urlchart,chart);
			Debug.WriteLine("DownloadChart: begin download");
		}

		/// <summary>
		/// Runs once a second while a download is pending. A finished request is decoded and shown;
		/// a failed one stops the timer and shows a transient message. The post-increment compares
		/// the old count, so the first pending tick checks 0 and the 121st pending tick reaches 120
		/// and gives up.
		/// </summary>
		private void ChartProgBarTimerTick(object sender, System.EventArgs e)
		{
			Debug.WriteLine("+StockChart: ChartProgBarTimerTick");
			WebReqStatus done = newReq.IsDone();
			//If finished. 
			if(done == WebReqStatus.Done)
			{
				visited = true;
				Debug.WriteLine("StockChart: ChartProgBarTimerTick: chart done, length = "+chart.Length.ToString());
				// Decoding replaces the old bitmap, which is released. The view is recentred and
				// zoom reset because the new image may have a different size.
				if (chartBmp != null)
					chartBmp.Dispose();
				// Bitmap reads the image from the stream's current position, so the request must
				// leave the stream ready to be read.
				this.chartBmp = new Bitmap(chart);
				currCenterX = chartBmp.Width / 2;
				currCenterY = chartBmp.Height / 2;
				zoomLevel = MIN_ZOOM_LEVEL;
				this.Invalidate();
				chartProgBarTimer.Enabled = false;
			}
			else if(done == WebReqStatus.Failed)
			{
				Debug.WriteLine("StockChart: ChartProgBarTimerTick: download chart failed");
				chartProgBarTimer.Enabled = false;
				TransientMB tmb = new TransientMB();
				tmb.Show();
			}
			else
			{
				// Timeout after 120 sec
				if(waitRespSec++ >= 120)
				{
					Debug.WriteLine("StockChart: ChartProgBarTimerTick: download chart failed, 120 sec timeout");
					chartProgBarTimer.Enabled = false;
					TransientMB tmb = new TransientMB();
					tmb.Show();
				}
			}
			Debug.WriteLine("-StockChart: ChartProgBarTimerTick");
		}


		private void MenuItemBackClick(object sender, System.EventArgs e)
		{
			//Cursor busy turn off
			Cursor.Current = Cursors.Default;
			chartProgBarTimer.Enabled = false;
			parentForm.Focus();
		}

		/// <summary>
		/// Each range handler sets the range code, closes and replaces the stream, restarts the
		/// download and the timeout count, then checks only its own item so the range items act as
		/// a radio group.
		/// </summary>
		private void MenuItem1DayClick(object sender, System.EventArgs e)
		{
			stockChartRange="1d";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItem1Day.Checked = true;
			this.menuItem5Day.Checked = false;
			this.menuItem3Mo.Checked = false;
			this.menuItem6Mo.Checked = false;
			this.menuItem1Yr.Checked = false;
			this.menuItem2Yr.Checked = false;
			this.menuItem5Yr.Checked = false;
			this.menuItemMax.Checked = false;
		}

		private void MenuItem5DayClick(object sender, System.EventArgs e)
		{
			// Picking the range already shown returns without downloading again.
			if(this.menuItem5Day.Checked)
				return;
			stockChartRange="5d";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItem1Day.Checked = false;
			this.menuItem5Day.Checked = true;
			this.menuItem3Mo.Checked = false;
			this.menuItem6Mo.Checked = false;
			this.menuItem1Yr.Checked = false;
			this.menuItem2Yr.Checked = false;
			this.menuItem5Yr.Checked = false;
			this.menuItemMax.Checked = false;
		}

		private void MenuItem3MoClick(object sender, System.EventArgs e)
		{
			if(this.menuItem3Mo.Checked)
				return;
			stockChartRange="3m";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItem1Day.Checked = false;
			this.menuItem5Day.Checked = false;
			this.menuItem3Mo.Checked = true;
			this.menuItem6Mo.Checked = false;
			this.menuItem1Yr.Checked = false;
			this.menuItem2Yr.Checked = false;
			this.menuItem5Yr.Checked = false;
			this.menuItemMax.Checked = false;
		}

		private void MenuItem6MoClick(object sender, System.EventArgs e)
		{
			if(this.menuItem6Mo.Checked)
				return;
			stockChartRange="6m";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItem1Day.Checked = false;
			this.menuItem5Day.Checked = false;
			this.menuItem3Mo.Checked = false;
			this.menuItem6Mo.Checked = true;
			this.menuItem1Yr.Checked = false;
			this.menuItem2Yr.Checked = false;
			this.menuItem5Yr.Checked = false;
			this.menuItemMax.Checked = false;
		}

		private void MenuItem1YrClick(object sender, System.EventArgs e)
		{
			if(this.menuItem1Yr.Checked)
				return;
			stockChartRange="1y";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItem1Day.Checked = false;
			this.menuItem5Day.Checked = false;
			this.menuItem3Mo.Checked = false;
			this.menuItem6Mo.Checked = false;
			this.menuItem1Yr.Checked = true;
			this.menuItem2Yr.Checked = false;
			this.menuItem5Yr.Checked = false;
			this.menuItemMax.Checked = false;
		}

		private void MenuItem2YrClick(object sender, System.EventArgs e)
		{
			if(this.menuItem2Yr.Checked)
				return;
			stockChartRange="2y";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItem1Day.Checked = false;
			this.menuItem5Day.Checked = false;
			this.menuItem3Mo.Checked = false;
			this.menuItem6Mo.Checked = false;
			this.menuItem1Yr.Checked = false;
			this.menuItem2Yr.Checked = true;
			this.menuItem5Yr.Checked = false;
			this.menuItemMax.Checked = false;
		}

		private void MenuItem5YrClick(object sender, System.EventArgs e)
		{
			if(this.menuItem5Yr.Checked)
				return;
			stockChartRange="5y";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItem1Day.Checked = false;
			this.menuItem5Day.Checked = false;
			this.menuItem3Mo.Checked = false;
			this.menuItem6Mo.Checked = false;
			this.menuItem1Yr.Checked = false;
			this.menuItem2Yr.Checked = false;
			this.menuItem5Yr.Checked = true;
			this.menuItemMax.Checked = false;
		}

		private void MenuItemMaxClick(object sender, System.EventArgs e)
		{
			if(this.menuItemMax.Checked)
				return;
			stockChartRange="my";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItem1Day.Checked = false;
			this.menuItem5Day.Checked = false;
			this.menuItem3Mo.Checked = false;
			this.menuItem6Mo.Checked = false;
			this.menuItem1Yr.Checked = false;
			this.menuItem2Yr.Checked = false;
			this.menuItem5Yr.Checked = false;
			this.menuItemMax.Checked = true;
		}

		/// <summary>
		/// Chart type radio group; it works like the range handlers but updates stockChartType and
		/// the three type items.
		/// </summary>
		private void MenuItemLineClick(object sender, System.EventArgs e)
		{
			if(this.menuItemLine.Checked)
				return;
			stockChartType="l";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItemLine.Checked = true;
			this.menuItemBar.Checked = false;
			this.menuItemCdl.Checked = false;
		}

		private void MenuItemBarClick(object sender, System.EventArgs e)
		{
			if(this.menuItemBar.Checked)
				return;
			stockChartType="b";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItemLine.Checked = false;
			this.menuItemBar.Checked = true;
			this.menuItemCdl.Checked = false;
		}

		private void MenuItemCdlClick(object sender, System.EventArgs e)
		{
			if(this.menuItemCdl.Checked)
				return;
			stockChartType="c";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItemLine.Checked = false;
			this.menuItemBar.Checked = false;
			this.menuItemCdl.Checked = true;
		}

		/// <summary>
		/// Changing size also changes the zoom cap used by ScvZoomIn and MenuItemMenuPopUp.
		/// zoomLevel itself is reset only when the new chart is decoded.
		/// </summary>
		private void MenuItemSizeMClick(object sender, System.EventArgs e)
		{
			if(this.menuItemSizeM.Checked)
				return;
			stockChartSize="m";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItemSizeM.Checked = true;
			this.menuItemSizeL.Checked = false;
		}

		private void MenuItemSizeLClick(object sender, System.EventArgs e)
		{
			if(this.menuItemSizeL.Checked)
				return;
			stockChartSize="l";
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
			this.menuItemSizeM.Checked = false;
			this.menuItemSizeL.Checked = true;
		}

		/// <summary>
		/// Comparison items are independent toggles; the new check state is set before CompUpdate
		/// reads it.
		/// </summary>
		private void MenuItemCompDowClick(object sender, System.EventArgs e)
		{
			this.menuItemCompDow.Checked = !this.menuItemCompDow.Checked;
			CompUpdate();
		}

		private void MenuItemCompSPClick(object sender, System.EventArgs e)
		{
			this.menuItemCompSP.Checked = !this.menuItemCompSP.Checked;
			CompUpdate();
		}

		private void MenuItemCompNasdaqClick(object sender, System.EventArgs e)
		{
			this.menuItemCompNasdaq.Checked = !this.menuItemCompNasdaq.Checked;
			CompUpdate();
		}

		/// <summary>
		/// Rebuilds the comparison list from scratch in the fixed order Dow, S&amp;P, NASDAQ. A
		/// comma goes only before the second and later entries, so S&amp;P plus NASDAQ gives
		/// "^GSPC,^IXIC". It then downloads again, with an empty list when nothing is checked.
		/// </summary>
		private void CompUpdate()
		{
			this.stockChartComp="";
			if(this.menuItemCompDow.Checked)
			{
				stockChartComp += "^DJI";
			}

			if(this.menuItemCompSP.Checked)
			{
				if(stockChartComp.Equals(""))
					stockChartComp += "^GSPC";
				else
					stockChartComp += ",^GSPC";
			}

			if(this.menuItemCompNasdaq.Checked)
			{
				if(stockChartComp.Equals(""))
					stockChartComp += "^IXIC";
				else
					stockChartComp += ",^IXIC";
			}
			// Every toggle costs a full download, even when the list ends up unchanged.
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
		}

		private void MenuItemMacdClick(object sender, System.EventArgs e)
		{
			this.menuItemMacd.Checked = !this.menuItemMacd.Checked;
			IndUpdate();
		}

		private void MenuItemMfiClick(object sender, System.EventArgs e)
		{
			this.menuItemMfi.Checked = !this.menuItemMfi.Checked;
			IndUpdate();
		}

		private void MenuItemRocClick(object sender, System.EventArgs e)
		{
			this.menuItemRoc.Checked = !this.menuItemRoc.Checked;
			IndUpdate();
		}

		private void MenuItemRsiClick(object sender, System.EventArgs e)
		{
			this.menuItemRsi.Checked = !this.menuItemRsi.Checked;
			IndUpdate();
		}

		private void MenuItemVolIndClick(object sender, System.EventArgs e)
		{
			this.menuItemVolInd.Checked = !this.menuItemVolInd.Checked;
			IndUpdate();
		}

		private void MenuItemWrClick(object sender, System.EventArgs e)
		{
			this.menuItemWr.Checked = !this.menuItemWr.Checked;
			IndUpdate();
		}
		
		/// <summary>
		/// Same scheme for indicators, in the order m, f, p, r, v, w; with MACD and Volumn checked
		/// the code is "m,v".
		/// </summary>
		private void IndUpdate()
		{
			this.stockChartInd="";
			if(this.menuItemMacd.Checked)
			{
				stockChartInd += "m";
			}

			if(this.menuItemMfi.Checked)
			{
				if(stockChartInd.Equals(""))
					stockChartInd += "f";
				else
					stockChartInd += ",f";
			}

			if(this.menuItemRoc.Checked)
			{
				if(stockChartInd.Equals(""))
					stockChartInd += "p";
				else
					stockChartInd += ",p";
			}

			if(this.menuItemRsi.Checked)
			{
				if(stockChartInd.Equals(""))
					stockChartInd += "r";
				else
					stockChartInd += ",r";
			}

			if(this.menuItemVolInd.Checked)
			{
				if(stockChartInd.Equals(""))
					stockChartInd += "v";
				else
					stockChartInd += ",v";
			}

			if(this.menuItemWr.Checked)
			{
				if(stockChartInd.Equals(""))
					stockChartInd += "w";
				else
					stockChartInd += ",w";
			}
			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
		}

		private void MenuItemBollingerClick(object sender, System.EventArgs e)
		{
			this.menuItemBollinger.Checked = !this.menuItemBollinger.Checked;
			OvlUpdate();
		}

		private void MenuItemPsarClick(object sender, System.EventArgs e)
		{
			this.menuItemPsar.Checked = !this.menuItemPsar.Checked;
			OvlUpdate();
		}

		private void MenuItemSplitsClick(object sender, System.EventArgs e)
		{
			this.menuItemSplits.Checked = !this.menuItemSplits.Checked;
			OvlUpdate();
		}

		private void MenuItemVolOvlClick(object sender, System.EventArgs e)
		{
			this.menuItemVolOvl.Checked = !this.menuItemVolOvl.Checked;
			OvlUpdate();
		}

		private void MenuItemMA5Click(object sender, System.EventArgs e)
		{
			this.menuItemMA5.Checked = !this.menuItemMA5.Checked;
			OvlUpdate();
		}

		private void MenuItemMA10Click(object sender, System.EventArgs e)
		{
			this.menuItemMA10.Checked = !this.menuItemMA10.Checked;
			OvlUpdate();
		}

		private void MenuItemMA20Click(object sender, System.EventArgs e)
		{
			this.menuItemMA20.Checked = !this.menuItemMA20.Checked;
			OvlUpdate();
		}

		private void MenuItemMA50Click(object sender, System.EventArgs e)
		{
			this.menuItemMA50.Checked = !this.menuItemMA50.Checked;
			OvlUpdate();
		}

		private void MenuItemMA100Click(object sender, System.EventArgs e)
		{
			this.menuItemMA100.Checked = !this.menuItemMA100.Checked;
			OvlUpdate();
		}

		private void MenuItemMA200Click(object sender, System.EventArgs e)
		{
			this.menuItemMA200.Checked = !this.menuItemMA200.Checked;
			OvlUpdate();
		}


		/// <summary>
		/// Same scheme for overlays and moving averages, in the order b, p, s, v, then m5 through
		/// m200; with Splits and the 50-day average checked the code is "s,m50".
		/// </summary>
		private void OvlUpdate()
		{
			this.stockChartOvl="";
			if(this.menuItemBollinger.Checked)
			{
				stockChartOvl += "b";
			}

			if(this.menuItemPsar.Checked)
			{
				if(stockChartOvl.Equals(""))
					stockChartOvl += "p";
				else
					stockChartOvl += ",p";
			}

			if(this.menuItemSplits.Checked)
			{
				if(stockChartOvl.Equals(""))
					stockChartOvl += "s";
				else
					stockChartOvl += ",s";
			}

			if(this.menuItemVolOvl.Checked)
			{
				if(stockChartOvl.Equals(""))
					stockChartOvl += "v";
				else
					stockChartOvl += ",v";
			}

			if(this.menuItemMA5.Checked)
			{
				if(stockChartOvl.Equals(""))
					stockChartOvl += "m5";
				else
					stockChartOvl += ",m5";
			}

			if(this.menuItemMA10.Checked)
			{
				if(stockChartOvl.Equals(""))
					stockChartOvl += "m10";
				else
					stockChartOvl += ",m10";
			}

			if(this.menuItemMA20.Checked)
			{
				if(stockChartOvl.Equals(""))
					stockChartOvl += "m20";
				else
					stockChartOvl += ",m20";
			}
			if(this.menuItemMA50.Checked)
			{
				if(stockChartOvl.Equals(""))
					stockChartOvl += "m50";
				else
					stockChartOvl += ",m50";
			}
			if(this.menuItemMA100.Checked)
			{
				if(stockChartOvl.Equals(""))
					stockChartOvl += "m100";
				else
					stockChartOvl += ",m100";
			}
			if(this.menuItemMA200.Checked)
			{
				if(stockChartOvl.Equals(""))
					stockChartOvl += "m200";
				else
					stockChartOvl += ",m200";
			}

			chart.Close();
			this.chart = new MemoryStream();		
			DownloadChart();
			chartProgBarTimer.Enabled = true;
			waitRespSec = 0;
		}

		/// <summary>
		/// Raises zoom by ZOOM_STEP up to the cap for the checked size; at the medium cap 225
		/// becomes 250 and then stays. The centre is kept, because a smaller window around it still
		/// fits inside the bitmap.
		/// </summary>
		private void ScvZoomIn()
		{
			int max_zoom_level;
			if(menuItemSizeM.Checked)
				max_zoom_level = MAX_ZOOM_LEVEL_M;
			else
				max_zoom_level = MAX_ZOOM_LEVEL_L;
			if(zoomLevel < max_zoom_level)
				zoomLevel += ZOOM_STEP;
			// After zooming in, the view counts as interior at every edge, so the next Left or
			// Right pans instead of navigating, and the plain title image is drawn.
			reachedTitle = false;
			reachedTop = false;
			reachedLeft = false;
			reachedRight = false;
			this.Invalidate();
		}

		/// <summary>
		/// Lowers zoom and then re-clamps the centre, because the window grows. Example with width
		/// 512 going from 150 to 125: half-window = 512*100/125/2 = 204, so the largest centre is
		/// 308 and a centre of 350 moves to 308, setting reachedRight.
		/// </summary>
		private void ScvZoomOut()
		{
			if(this.chartBmp != null && zoomLevel > MIN_ZOOM_LEVEL)
			{
				zoomLevel -= ZOOM_STEP;
				int newCenterMax = this.chartBmp.Width - this.chartBmp.Width * MIN_ZOOM_LEVEL / zoomLevel / 2;
				if(currCenterX > newCenterMax)
				{
					reachedRight = true;
					currCenterX = newCenterMax;
				}
				int newCenterMin = this.chartBmp.Width * MIN_ZOOM_LEVEL / zoomLevel / 2;
				if(currCenterX < newCenterMin)
				{
					reachedLeft = true;
					currCenterX = newCenterMin;
				}

				newCenterMax = this.chartBmp.Height - this.chartBmp.Height * MIN_ZOOM_LEVEL / zoomLevel / 2;
				if(currCenterY > newCenterMax)
				{
					currCenterY = newCenterMax;
				}
				newCenterMin = this.chartBmp.Height * MIN_ZOOM_LEVEL / zoomLevel / 2;
				if(currCenterY < newCenterMin)
				{
					// Hitting the top while zooming out sets top-edge state but not title focus.
					reachedTitle = false;
					reachedTop = true;
					currCenterY = newCenterMin;
				}

				this.Invalidate();
			}
		}

		/// <summary>
		/// The first Down from title focus only moves focus into the chart, without scrolling.
		/// After that each press moves a tenth of the bitmap height, clamped to the bottom. At zoom
		/// 100 the lowest centre equals the midpoint, so nothing moves and no repaint happens.
		/// </summary>
		private void ScvMoveDown()
		{
			if(this.chartBmp != null)
			{
				if(reachedTitle)
				{
					reachedTitle = false;
					reachedTop = true;
					this.Invalidate();
					return;
				}
				else if(reachedTop)
				{
					reachedTop = false;
				}
				int oldY = currCenterY;
				currCenterY += (this.chartBmp.Height / 10);
				int currCenterYMax = (this.chartBmp.Height - (this.chartBmp.Height * MIN_ZOOM_LEVEL / zoomLevel / 2));
				if(currCenterY > currCenterYMax)
					currCenterY = currCenterYMax;
				if(currCenterY != oldY)
					this.Invalidate();
			}
		}

		/// <summary>
		/// Moves up a tenth of the height. The first press that clamps at the top sets reachedTop,
		/// and a further clamped press sets reachedTitle and repaints so the title image changes.
		/// </summary>
		private void ScvMoveUp()
		{
			if(this.chartBmp != null)
			{
				int oldY = currCenterY;
				currCenterY -= (this.chartBmp.Height / 10);
				int currCenterYMin = (this.chartBmp.Height * MIN_ZOOM_LEVEL / zoomLevel / 2);
				if(currCenterY < currCenterYMin)
				{
					currCenterY = currCenterYMin;
					if(!reachedTop)
						reachedTop = true;
					else
					{
						reachedTitle = true;
						this.Invalidate();
					}
				}
				if(currCenterY != oldY)
					this.Invalidate();
			}
		}

		/// <summary>
		/// Moving right always leaves the left edge. At zoom 100 the largest and smallest centres
		/// are both Width/2, so one press clamps immediately and sets reachedRight.
		/// </summary>
		private void ScvMoveRight()
		{
			if(this.chartBmp != null)
			{
				reachedLeft = false;
				int oldX = currCenterX;
				currCenterX += (this.chartBmp.Width / 10);
				int currCenterXMax = (this.chartBmp.Width - (this.chartBmp.Width * MIN_ZOOM_LEVEL / zoomLevel / 2));
				if(currCenterX > currCenterXMax)
				{
					reachedRight = true;
					currCenterX = currCenterXMax;
				}
				if(currCenterX != oldX)
					this.Invalidate();
			}
		}

		/// <summary>
		/// Mirror of ScvMoveRight: it clears reachedRight and sets reachedLeft when clamped at the
		/// left edge.
		/// </summary>
		private void ScvMoveLeft()
		{
			if(this.chartBmp != null)
			{
				reachedRight = false;
				int oldX = currCenterX;
				currCenterX -= (this.chartBmp.Width / 10);
				int currCenterXMin = (this.chartBmp.Width * MIN_ZOOM_LEVEL / zoomLevel / 2);
				if(currCenterX < currCenterXMin)
				{
					reachedLeft = true;
					currCenterX = currCenterXMin;
				}
				if(currCenterX != oldX)
					this.Invalidate();
			}
		}

		/// <summary>
		/// Releasing Left or Right switches forms (Left to nh, Right to sdf) when the title has
		/// focus or the view is at that edge. The key must also have been tapped, not held, so
		/// auto-repeat that pans into an edge does not navigate away. Polling stops before the
		/// switch.
		/// </summary>
		protected void ScvKeyUpHandler(Object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Left)
			{
				int tempLeft = leftDownWithoutUp;
				leftDownWithoutUp = 0;
				if(reachedTitle || (reachedLeft && tempLeft <= 1))
				{
					//Cursor busy turn off
					Cursor.Current = Cursors.Default;
					chartProgBarTimer.Enabled = false;
					waitRespSec = 0;
					// The target form fetches its data only on its first visit; later visits just
					// show it again.
					if(!parentForm.nh.Visited)
					{
						parentForm.nh.UpdateForm();
					}
					parentForm.nh.Show();
				}
			}
			if(e.KeyCode == Keys.Right)
			{
				int tempRight = rightDownWithoutUp;
				rightDownWithoutUp = 0;
				if(reachedTitle || (reachedRight && tempRight <= 1))
				{
					//Cursor busy turn off
					Cursor.Current = Cursors.Default;
					chartProgBarTimer.Enabled = false;
					waitRespSec = 0;
					if(!parentForm.sdf.Visited)
					{
						parentForm.sdf.UpdateForm(false);
					}
					parentForm.sdf.Show();
				}
			}
		}

		/// <summary>
		/// Enter zooms in, Up and Down scroll, and Left and Right count presses. They pan only when
		/// the title has no focus and the view is not already at that edge, so the press at an edge
		/// is left for KeyUp to turn into navigation.
		/// </summary>
		protected void ScvKeyDownHandler(Object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Enter)
			{
				ScvZoomIn();
			}

			if(e.KeyCode == Keys.Down)
			{
				ScvMoveDown();
			}
			if(e.KeyCode == Keys.Up)
			{
				ScvMoveUp();
			}	
			if(e.KeyCode == Keys.Left)
			{
				leftDownWithoutUp++;
				if(!reachedTitle && !reachedLeft)
					ScvMoveLeft();
			}
			if(e.KeyCode == Keys.Right)
			{
				rightDownWithoutUp++;
				if(!reachedTitle && !reachedRight)
					ScvMoveRight();
			}
		}

		private void MenuItemZoomInClick(object sender, System.EventArgs e)
		{
			ScvZoomIn();
		}

		private void MenuItemZoomOutClick(object sender, System.EventArgs e)
		{
			ScvZoomOut();
		}

		/// <summary>
		/// Enables Zoom In and Zoom Out from the current level just before the menu opens. The cap
		/// is chosen the same way as in ScvZoomIn, so the items match what the zoom methods would
		/// do.
		/// </summary>
		private void MenuItemMenuPopUp(object sender, System.EventArgs e)
		{
			int max_zoom_level;
			if(menuItemSizeM.Checked)
				max_zoom_level = MAX_ZOOM_LEVEL_M;
			else
				max_zoom_level = MAX_ZOOM_LEVEL_L;
			if(zoomLevel >= max_zoom_level)
				menuItemZoomIn.Enabled = false;
			else
				menuItemZoomIn.Enabled = true;
			if(zoomLevel <= MIN_ZOOM_LEVEL)
				menuItemZoomOut.Enabled = false;
			else
				menuItemZoomOut.Enabled = true;
		}

	}
}
