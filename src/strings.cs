/*
 * Provides the app's splash screen, an SMS share form, and the owner-drawn stock list with its
 * sort comparers and stock records. The splash form lays out its controls against
 * OverrideClientSize in its constructor. A timer then closes it after a single tick, first asking
 * for license acceptance and creating Options on a new install. TellFriend rebuilds its message
 * body from the typed name and sends it through Microsoft.Wireless.SMS. StockListView never edits
 * the shared global stock list: on each change it clones it, filters by a typed symbol prefix,
 * sorts with one of six comparers, re-selects a row and repaints through an offscreen bitmap.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using Microsoft.Wireless;

namespace ticker_app
{
	/// <summary>
	/// Splash form shown until the first 3500 ms timer tick, whose handler decides whether the
	/// license prompt runs before the form closes.
	/// </summary>
	public class WelcomeForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Timer welcomeTimer;
		private System.Windows.Forms.PictureBox stqIcon;
		private System.Windows.Forms.Label label3;

		/// <summary>
		/// Passed on to Options, and only when newInstall is true.
		/// </summary>
		private Main parentForm;
		/// <summary>
		/// When true, the timer tick shows the license prompt and, on Yes, creates Options.
		/// </summary>
		private bool newInstall;
		/// <summary>
		/// Public so the caller can read it after the form closes; it keeps its default
		/// (DialogResult.None) unless newInstall is true.
		/// </summary>
		public System.Windows.Forms.DialogResult eulaResult;
		/// <summary>
		/// Supplies the width used below to center the labels, replacing the designer coordinates.
		/// </summary>
		private OverrideClientSize myClientSize;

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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WelcomeForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.welcomeTimer = new System.Windows.Forms.Timer();
			this.stqIcon = new System.Windows.Forms.PictureBox();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Segoe Condensed", 16F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(87, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 24);
			this.label1.Text = "STQ ";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(-5, 124);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(181, 90);
			this.label2.Text = "Stock Ticker Quotes On-The-Go\r\n\r\nCalvebex Inc\r\nCopyright 2007\r\nhttp://www.magni" +
				"foca.com";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// welcomeTimer
			// 
			this.welcomeTimer.Enabled = true;
			this.welcomeTimer.Interval = 3500;
			this.welcomeTimer.Tick += new System.EventHandler(this.welcomeTimerTick);
			// 
			// stqIcon
			// 
			this.stqIcon.Image = ((System.Drawing.Image)(resources.GetObject("stqIcon.Image")));
			this.stqIcon.Location = new System.Drawing.Point(25, 40);
			this.stqIcon.Name = "stqIcon";
			this.stqIcon.Size = new System.Drawing.Size(48, 48);
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(79, 75);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 24);
			this.label3.Text = "2.05.2";
			// 
			// WelcomeForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Beige;
			this.ClientSize = new System.Drawing.Size(169, 193);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.stqIcon);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "WelcomeForm";
			this.Text = "STQ";
			this.ResumeLayout(false);

		}

		//
		// Custom Contructor
		//
		public WelcomeForm(Main inParentForm, bool ni)
		{
			parentForm = inParentForm;
			newInstall = ni;
			// Must run before the layout code, because it creates the controls whose Location the
			// constructor then overwrites.
			InitializeComponent();
			myClientSize = new OverrideClientSize();

			// set location of controls
			int dialogLTop = 10;
			int iconLLeft = 10;
			int titleLTop = 10;
			int buildLTop;
			int dialogLLeft;

			stqIcon.Location = new Point(iconLLeft, dialogLTop);
			titleLTop = 10;
			// Title is centered in the width left beside the icon, e.g. a width of 240 with a
			// 48-pixel icon gives (240-48-10)/2 = 91.
			label1.Location = new Point((myClientSize.Width-stqIcon.Width-10)/2, titleLTop);
	
			// Build label sits directly under the title; with the designer height of 24 that is
			// 10+24 = 34.
			buildLTop = titleLTop + label1.Size.Height;
			label3.Location = new Point((myClientSize.Width-stqIcon.Width-10)/2, buildLTop);

			// Text block starts below the icon with 10 pixels of margin on each side: 10+48+10 =
			// 68.
			dialogLTop = 10 + stqIcon.Height + 10;
			// Centers the 181-pixel block, e.g. (240-181)/2 = 29 for a width of 240.
			dialogLLeft = (myClientSize.Width-label2.Size.Width)/2;
			label2.Location = new Point(dialogLLeft, dialogLTop);
		}

		// ***************************************************************
		//
		// METHODS
		//
		// ***************************************************************
		private void welcomeTimerTick(object sender, System.EventArgs e)
		{
			Debug.WriteLine("+WelcomForm: welcomeTimerTick");
			// Disabled first so the handler runs only once; the modal prompt below keeps pumping
			// messages and could otherwise receive further ticks.
			welcomeTimer.Enabled=false;

			// start up options form, if for the first time
			if (newInstall) {
				// Blocks until Yes or No is chosen; the answer is stored in the public field for
				// the caller.
				eulaResult = MessageBox.Show(
					"END USER LICENSE AGREEMENT\r\n\r\n" +
					"This product is protected by Federal Copyright Law. Calvebex Inc. retains the title to and ownership of the Product. " +
					"You are licensed to use this Product on the following terms and conditions:" +
					"\r\n\r\n\r\nLICENSE - The licensee is defined as the individual or company utilizing the Software Product. Calvebex Inc hereby grants the licensee " +
					"a nonexclusive license authorizing the licensee to use the enclosed Product on one Smartphone device at a time. Please contact Calvebex Inc if " +
					"you require additional licenses. Use of this product by more than one individual or by anyone other than the licensee terminates, without " +
					"notification, this license and the right to use this product.\r\n\r\nYOU MAY NOT: Distribute, rent, sub-license or otherwise make available to " +
					"others the software or documentation or copies thereof, except as expressly permitted in this License without prior written consent from " +
					"Calvebex Inc. In the case of an authorized transfer, the transferee must agree to be bound by the terms and conditions of this License " +
					"Agreement." +
					"\r\n\r\n\r\nRESTRICTIONS: - You may not remove any proprietary notices, labels, trademarks on the software or documentation.\r\n\r\n" +
					"You may not modify, de-compile, disassemble, reverse engineer or translate the software." +
					"\r\n\r\n\r\nUS GOVERNMENT RESTRICTED RIGHTS - Use, duplication or disclosure by the United States Government is subject to restrictions as set forth under DFARS " +
					"252.227-7013 or in FARS 52.227-19 Commercial Computer Software - Restricted Rights." +
					"\r\n\r\n\r\nTERM - You may terminate your License and this Agreement at anytime by destroying all copies of the Product and Product Documentation. " +
					"They will also terminate automatically if you fail to comply with any term or condition in this Agreement." +
					"\r\n\r\n\r\nLIMITED WARRANTY - This software and documentation are sold \"as is\" without any warranty as to their performance, merchantability or fitness for " +
					"any particular purpose. The licensee assumes the entire risk as to the quality and performance of the software. In no event shall Calvebex Inc " +
					"or anyone else who has been involved in the creation, development, production, or delivery of this software be liable for any direct, incidental or " +
					"consequential damages, such as, but not limited to, loss of anticipated profits, benefits, use, or data resulting from the use of this software, " +
					"or arising out of any breach of warranty." +
					"\r\n\r\n\r\nSelect YES to accept the above End User License Agreement. Select NO to exit", 
					"EULA",
					MessageBoxButtons.YesNo, 
					MessageBoxIcon.None,
					MessageBoxDefaultButton.Button1);

				// On No the form closes without creating Options, and the caller sees No in
				// eulaResult.
				if (eulaResult == DialogResult.No)
				{
					Close();
					return;
				}

				// Reached only after Yes on a new install; Options receives the parent form and
				// true.
				Options opt = new Options(parentForm, true);
			}

			Debug.WriteLine("-WelcomForm: welcomeTimerTick");
			// Reached when this is not a new install, or after Yes.
			Close();
			return;
		}
	}


	 /// <summary>
	 /// Summary description for TellFriend.
	 /// </summary>
	public class TellFriend : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtPhoneNumber;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox smsMsg;
		/// <summary>
		/// Fixed tail appended after the sender's name to build the SMS body.
		/// </summary>
		private string genericMsg;
		private System.Windows.Forms.LinkLabel linkLabel1;
		//global sms object thisSMS - so that sender can "see" it
		public Microsoft.Wireless.SMS thisSMS;

		/// <summary>
		/// Constructor
		/// </summary>
		public TellFriend()
		{
			InitializeComponent();
			// Set after InitializeComponent because smsMsg must already exist before it is filled.
			genericMsg = " urge you try STQ. Get it at http://go.mobihand.com?op=dlmh&pd=12391";
			// Placeholder shown until a name is typed.
			smsMsg.Text = "(Your name)" + genericMsg;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.txtPhoneNumber = new System.Windows.Forms.TextBox();
			this. textBoxName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this. smsMsg = new System.Windows.Forms.TextBox();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Send SMS";
			this.menuItem1.Click += new System.EventHandler(this.OKClick);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "Cancel";
			this.menuItem2.Click += new System.EventHandler(this.CancelClick);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(185, 22);
			this.label1.Text = "Friend\'s phone number:";
			// 
			// txtPhoneNumber
			// 
			this.txtPhoneNumber.Location = new System.Drawing.Point(3, 97);
			this.txtPhoneNumber.MaxLength = 32;
			this.txtPhoneNumber.Name = "txtPhoneNumber";
			this.txtPhoneNumber.Size = new System.Drawing.Size(152, 22);
			this.txtPhoneNumber.TabIndex = 3;
			// 
			// textBoxName
			// 
			this. textBoxName.Location = new System.Drawing.Point(3, 36);
			this. textBoxName.MaxLength = 12;
			this. textBoxName.Name = "textBoxName";
			this. textBoxName.Size = new System.Drawing.Size(152, 22);
			this. textBoxName.TabIndex = 2;
			this. textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(3, 11);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(152, 22);
			this.label2.Text = "Your name:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(3, 134);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(185, 22);
			this.label3.Text = "Message:";
			// 
			// smsMsg
			// 
			this. smsMsg.Location = new System.Drawing.Point(3, 159);
			this. smsMsg.MaxLength = 80;
			this. smsMsg.Multiline = true;
			this. smsMsg.Name = "smsMsg";
			this. smsMsg.Size = new System.Drawing.Size(220, 87);
			this. smsMsg.TabIndex = 6;
			// 
			// linkLabel1
			// 
			this.linkLabel1.Location = new System.Drawing.Point(0, 0);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(1, 1);
			this.linkLabel1.TabIndex = 1;
			// 
			// TellFriend
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Beige;
			this.ClientSize = new System.Drawing.Size(358, 323);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this. smsMsg);
			this.Controls.Add(this.label3);
			this.Controls.Add(this. textBoxName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtPhoneNumber);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.Name = "TellFriend";
			this.Text = "STQ [Share]";
			this.ResumeLayout(false);

		}
		#endregion

		private void OKClick(object sender, System.EventArgs e)
		{
			try {
				// Sends to whatever is in the phone box. Any exception, including one raised for
				// an empty or malformed number, lands in the catch below.
				Microsoft.Wireless.SMS.SendMessage( txtPhoneNumber.Text, smsMsg.Text);
				MessageBox.Show(
					"SMS message sent. Thank you for sharing STQ.", 
					"STQ [Share]",
					MessageBoxButtons.OK, 
					MessageBoxIcon.Asterisk,
					MessageBoxDefaultButton.Button1);
			} catch {
				MessageBox.Show(
					"SMS message cannot be sent. Please try again.", 
					"STQ [Error]",
					MessageBoxButtons.OK, 
					MessageBoxIcon.Exclamation,
					MessageBoxDefaultButton.Button1);
			}

			// Closes after success and after failure alike, so the user has to reopen the form to
			// try again.
			Close();
			return;
		}

		private void CancelClick(object sender, System.EventArgs e)
		{
			Close();
			return;
		}

		private void textBoxName_TextChanged(object sender, System.EventArgs e)
		{
			// Each keystroke rewrites the whole message, so hand edits in smsMsg are lost. The
			// 80-character MaxLength limits typing only, not this programmatic assignment.
			if (!textBoxName.Text.Equals("")) {
				smsMsg.Text = textBoxName.Text + genericMsg;
			} else {
				// Clearing the name restores the placeholder.
				smsMsg.Text = "(Your name)" + genericMsg;
			}
			return;
		}
	}


	/// <summary>
	/// Summary description for StockListView.
	/// </summary>
	public class StockListView : OwnerDrawnList {	
		/// <summary>
		/// Bold is used for the selected row, regular for all other rows.
		/// </summary>
		private Font font_b;
		private Font font_r;

		/// <summary>
		/// Sort key and direction; SortStocks combines the two to pick one of the six comparers.
		/// </summary>
		SortMethod sortMethod = SortMethod.ByName;
		bool sortAscending = true;
		/// <summary>
		/// Comparers are created once in the constructor and reused on every sort.
		/// </summary>
		private System.Collections.IComparer sortByNameA;
		private System.Collections.IComparer sortByChangeA;
		private System.Collections.IComparer sortByChangePercA;
		private System.Collections.IComparer sortByNameD;
		private System.Collections.IComparer sortByChangeD;
		private System.Collections.IComparer sortByChangePercD;

		/// <summary>
		/// While true, OnPaint tints the value cells of stocks whose updated flag is set.
		/// HighlightUpdate sets it and DeHighlightUpdate clears it.
		/// </summary>
		private bool highlightUpdate;

		/// <summary>
		/// Row height in pixels, also used by UpdateVs to work out how many rows fit.
		/// </summary>
		private const int slvItemHeight = 28;
		private	const int Column0Left = 1;
		/// <summary>
		/// Column bounds in pixels: symbol 5–70, last trade right-aligned to 150, arrow at 170,
		/// dollar change 185–230, percent 250–300.
		/// </summary>
		private	const int Column1Left = 5;
		private	const int Column1Right = 70;
		private	const int Column2Left = 70;
		private	const int Column2Right = 150;
		private	const int Column3Left = 170;
		private	const int Column3Right = 185;
		private	const int Column4Left = 185;
		private	const int Column4Right = 230;
		private const int Column5Left = 250;
		private const int Column5Right = 300;
		/// <summary>
		/// Loaded from embedded resources in the constructor and released in Dispose.
		/// </summary>
		private Bitmap bmp_down;
		private Bitmap bmp_up;
		private Bitmap bmp_alarm;
		private Bitmap bmp_glass_dark;
		private Bitmap bmp_glass_light;
		/// <summary>
		/// Typed symbol prefix used by FilterStocks. It gains one uppercase letter per A–Z key and
		/// loses its last letter on Escape.
		/// </summary>
		StringBuilder symbolSearchStr = new StringBuilder("");
		/// <summary>
		/// Title suffix built from the prefix, e.g. " [Find: AB_]", or "" when no search is active.
		/// </summary>
		public String searchString = "";
		/// <summary>
		/// Shared list owned by the caller. This class only clones it and never adds or removes
		/// entries.
		/// </summary>
		public ArrayList globalStocksArray;
		/// <summary>
		/// Shallow clone that holds the filtered, sorted rows. SelectedIndex and the row positions
		/// in OnPaint index into this list.
		/// </summary>
		public ArrayList localStocksArray;
		private StringFormat rightAlign;
		private StringFormat centerAlign;
		/// <summary>
		/// The color key makes pure white pixels transparent wherever images are drawn with it.
		/// </summary>
		private System.Drawing.Imaging.ImageAttributes ia;
		System.Globalization.CultureInfo USCulture;

		public StockListView(ArrayList al) {
			Graphics g = CreateGraphics();
			font_b = new Font("Segoe Condensed", 10F, FontStyle.Bold);
			font_r = new Font("Segoe Condensed", 9F, FontStyle.Regular);
			ItemHeight = slvItemHeight;
			g.Dispose();
			
			globalStocksArray = al;
			// Clone copies only the ArrayList, so both lists hold the same stockInfo objects.
			localStocksArray = (ArrayList)globalStocksArray.Clone();
			

			initialItemCount = globalStocksArray.Count;

			// INITIALIZE SORT COMPARERS
			sortByNameA = new SortByNameA();
			sortByChangeA = new SortByChangeA();
			sortByChangePercA = new SortByChangePercA();
			sortByNameD = new SortByNameD();
			sortByChangeD = new SortByChangeD();
			sortByChangePercD = new SortByChangePercD();

			// -1 marks an empty list; SelectedStockSymbol and the key handlers test for it.
			if (globalStocksArray.Count == 0) {
				SelectedIndex = -1;
			} else {
				SelectedIndex = 0;
			}

			// load images for change and alarm indicators and row backgrounds
			System.Reflection.Assembly objCurrentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			System.Reflection.AssemblyName objCurrentAssemblyName = objCurrentAssembly.GetName();
			// Resource names are the assembly name followed by the file name, as
			// GetManifestResourceStream expects.
			bmp_down = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(objCurrentAssemblyName.Name + ".down_r.gif"));
			bmp_up = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(objCurrentAssemblyName.Name + ".up_g.gif"));
			bmp_alarm = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(objCurrentAssemblyName.Name + ".alarm.gif"));
			bmp_glass_dark = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(objCurrentAssemblyName.Name + ".glass_dark.gif"));
			bmp_glass_light = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(objCurrentAssemblyName.Name + ".glass_light.png"));

			rightAlign = new StringFormat();
			rightAlign.Alignment = StringAlignment.Far;
			centerAlign = new StringFormat();
			centerAlign.Alignment = StringAlignment.Center;

			ia = new System.Drawing.Imaging.ImageAttributes();
			ia.SetColorKey(Color.White, Color.White);

			// KeyDown handles navigation, Return and letters; KeyPress handles Escape; a scroll
			// change repaints.
			KeyDown += new KeyEventHandler(SlvKeyDownHandler);
			KeyPress += new KeyPressEventHandler(SlvKeyPressHandler);
			vs.ValueChanged += new EventHandler(this.ScrollValueChanged);

			USCulture = new CultureInfo("en-US");
		}

		public string SelectedStockSymbol {
			get {
				// Returns "" when nothing is selected, so a search for that value in the rebuilt
				// list finds no row.
				if (SelectedIndex != -1) {
					return ((stockInfo)localStocksArray[SelectedIndex]).symbol;
				} else {
					return "";
				}
			}
		}

		public string SearchString {
			get {
				return this.searchString;
			}
			set {
				searchString = value;
			}
		}

		/// <summary>
		/// Rebuilds the list to include fresh data, then finds the previously selected symbol again
		/// so the selection follows that stock after the reorder. If the symbol is gone,
		/// SelectedIndex stays as it was and no repaint happens here.
		/// </summary>
		public void HighlightUpdate() {
			highlightUpdate = true;

			// remember and save current selected item
			String symbol = SelectedStockSymbol;

			// sort/refresh list to add items from globala
			localStocksArray = (ArrayList)globalStocksArray.Clone();
			FilterStocks();
			SortStocks();

			int idx;
			for (idx=0; idx<localStocksArray.Count; idx++) {
				if (((stockInfo)localStocksArray[idx]).symbol.Equals(symbol)) {
					SelectedIndex = idx;
					EnsureVisible(SelectedIndex);
					Refresh();
					break;
				}
			}
		}

		public void DeHighlightUpdate() {
			highlightUpdate = false;
			Refresh();
		}

		protected void ScrollValueChanged(Object o, EventArgs e) {
			Refresh();
		}

		public void MoveDown() {
			// vs.Maximum is Count-1 (set by UpdateVs), so movement stops on the last row; with 5
			// rows, index 4 does not advance.
			if (SelectedIndex >= 0 && SelectedIndex < vs.Maximum) {					
				SelectedIndex++;					
				EnsureVisible(SelectedIndex);					
				Refresh();
			}
		}

		public void MoveUp() {
			// Stops at vs.Minimum; the first test also blocks movement when nothing is selected
			// (-1).
			if (SelectedIndex >= 0 && SelectedIndex > vs.Minimum) {
				SelectedIndex--;					
				EnsureVisible(SelectedIndex);					
				Refresh();
			}
		}

		/// <summary>
		/// Changing direction resorts the current list in place and moves the selection to the top
		/// row.
		/// </summary>
		public void UpdateSortMethod(bool ascending) {
			sortAscending = ascending;
			
			// sort list
			FilterStocks();
			SortStocks();

			SelectedIndex = (localStocksArray.Count > 0) ? 0 : -1;
			EnsureVisible(SelectedIndex);
			Refresh();
		}


		/// <summary>
		/// Changing the key behaves like a direction change: the list is resorted in place and
		/// selection returns to the top row.
		/// </summary>
		public void UpdateSortMethod(SortMethod sm) {
			sortMethod = sm;

			// sort list
			FilterStocks();
			SortStocks();
			SelectedIndex = (localStocksArray.Count > 0) ? 0 : -1;
			EnsureVisible(SelectedIndex);
			Refresh();
		}

		/// <summary>
		/// With filterMore, the prefix only grew, so the current list already contains every match
		/// and filtering it in place is enough. A shorter prefix needs a fresh clone, e.g. going
		/// from "AB" to "A" must bring back "AC".
		/// </summary>
		public void UpdateFilter(bool filterMore) {
			// sort/refresh list to add items from global
			if (!filterMore) {
				localStocksArray = (ArrayList)globalStocksArray.Clone();
			}
			FilterStocks();
			SortStocks();
			// Recomputed here because filtering changes the row count and therefore the scrollbar
			// range.
			UpdateVs();

			// After a filter change the selection returns to the top row, or to -1 when nothing
			// matches.
			SelectedIndex = (localStocksArray.Count > 0) ? 0 : -1;
			EnsureVisible(SelectedIndex);
			Refresh();
		}

		protected void SlvKeyPressHandler(Object sender, KeyPressEventArgs e) {
			switch (e.KeyChar) {
				case (char)27:
					// Marked handled only when a search is active. With no prefix, Escape passes
					// on unhandled.
					if (symbolSearchStr.Length > 0) {
						e.Handled = true;	// don't send to parent
						symbolSearchStr.Remove(symbolSearchStr.Length-1, 1);
						if (symbolSearchStr.Length > 0) {
							searchString = " [Find: " + symbolSearchStr.ToString() + "_]";
							((Main)Parent).UpdateFormTitle();
						} else {
							searchString = "";
							((Main)Parent).UpdateFormTitle();
						}
						// false forces a fresh clone, since stocks removed by the longer prefix
						// may match again.
						UpdateFilter(false);
					}
					break;
				default:
					break;
			}
		}

		protected void SlvKeyDownHandler(Object sender, KeyEventArgs e) {
			switch (e.KeyCode) {
				case Keys.Return:
					// Runs only on a valid row. It resets Visited on the parent's sdf, nh and sc,
					// then calls sdf.UpdateForm(true) and shows it.
					if (SelectedIndex >= 0 && SelectedIndex < localStocksArray.Count) { // check to make sure array is not empty
						((Main)Parent).sdf.Visited = false; // forces detailsform to update
						((Main)Parent).nh.Visited = false;
						((Main)Parent).sc.Visited = false;
						((Main)Parent).sdf.UpdateForm(true);
						((Main)Parent).sdf.Show();
					}
					break;
				case Keys.Down:
					MoveDown();
					break;
				case Keys.Up:
					MoveUp();
					break;
				default :
					// Letters are ignored once the filter leaves no rows, so the prefix cannot
					// grow past the last match.
					if ((e.KeyCode >= Keys.A) &&
						(e.KeyCode <= Keys.Z) &&
						(localStocksArray.Count > 0)) {
						// map value to A-Z
						char temp = (char)(e.KeyCode - Keys.A);
						// Keys.A to Keys.Z are consecutive, so the offset plus 'a' gives the
						// letter; e.g. Keys.C - Keys.A = 2 gives 'c', which is appended as 'C'.
						temp = (char)(temp + 'a');

						symbolSearchStr.Append(Char.ToUpper(temp));
						searchString = " [Find: " + symbolSearchStr.ToString() + "_]";
						((Main)Parent).UpdateFormTitle();
						// true, because appending a letter can only narrow the current matches.
						UpdateFilter(true);
					}
					break;
			}
		}

		// Filter list
		public void FilterStocks() {
			int idx = localStocksArray.Count;
			// Walks backward so that removals do not shift entries not yet visited. An empty
			// prefix matches every symbol and keeps the whole list.
			for (int i=idx-1; i>=0; i--) {
				if (!((stockInfo)localStocksArray[i]).symbol.StartsWith(symbolSearchStr.ToString())) {
					localStocksArray.Remove(localStocksArray[i]);
				}
			}
			// The parent's update menu item is enabled only while at least one row is shown.
			if (localStocksArray.Count == 0) {
				((Main)Parent).menuItemUpdate.Enabled = false;
			} else {
				((Main)Parent).menuItemUpdate.Enabled = true;
			}
		}

		// Sort list
		public void SortStocks() {
			// Each of the three SortMethod values has a case, so exactly one comparer is applied.
			switch (sortMethod) {
				case SortMethod.ByName:
					if (sortAscending) {
						localStocksArray.Sort(sortByNameA);
					} else {
						localStocksArray.Sort(sortByNameD);
					}
					break;
				case SortMethod.ByChange:
					if (sortAscending) {
						localStocksArray.Sort(sortByChangeA);
					} else {
						localStocksArray.Sort(sortByChangeD);
					}
					break;
				case SortMethod.ByChangePerc:
					if (sortAscending) {
						localStocksArray.Sort(sortByChangePercA);
					} else {
						localStocksArray.Sort(sortByChangePercD);
					}
					break;
			}
		}

		// called when size of list box changes, either on "do" or "filter"
		// localStocksArray should be sorted and updated before calling
		public void UpdateVs() {
			// Rows that fit = height / 28; e.g. a height of 268 gives 9 rows.
			int countCanDisplay = myClientSize.Height/ItemHeight;
			// The previous offscreen bitmap is disposed before it is replaced.
			if (offScreen != null) {
				offScreen.Dispose();
			}
			// With 12 stocks and 9 visible rows, the scrollbar shows, a page is 9 rows, and the
			// bitmap is narrowed by the scrollbar width.
			if (localStocksArray.Count > countCanDisplay) {
				// frame needs a scrollbar
				vs.Visible = true;
				vs.LargeChange = countCanDisplay;
				offScreen = new Bitmap(myClientSize.Width-scrollWidth, myClientSize.Height);
			} else {
				vs.Visible = false;
				vs.LargeChange = localStocksArray.Count;
				offScreen = new Bitmap(myClientSize.Width, myClientSize.Height);
			}
			// Maximum becomes -1 for an empty list, and MoveDown and MoveUp rely on this value as
			// the last index.
			vs.Maximum = localStocksArray.Count-1;
		}

		/// <summary>
		/// Selects the new symbol if it passes the current filter. Otherwise the selection and the
		/// screen are left for the caller to refresh.
		/// </summary>
		public void AddStock(string name) {
			// sort/refresh list for added stock
			localStocksArray = (ArrayList)globalStocksArray.Clone();
			FilterStocks();
			// resort
			SortStocks();

			UpdateVs();

			int idx;
			for (idx=0; idx<localStocksArray.Count; idx++) {
				if (((stockInfo)localStocksArray[idx]).symbol.Equals(name)) {
					SelectedIndex = idx;
					EnsureVisible(SelectedIndex);
					Refresh();
					break;
				}
			}
		}

		public void EditStock(string name) {
			// clone global array
			localStocksArray = (ArrayList)globalStocksArray.Clone();

			// resort/refilter
			FilterStocks();
			SortStocks();

			UpdateVs();

			// The edited stock stays selected wherever the new order puts it.
			for (int idx=0; idx<localStocksArray.Count; idx++) {
				// The loop does not break, so if the symbol appears more than once, the last match
				// is selected; if it is filtered out, SelectedIndex is unchanged.
				if (((stockInfo)localStocksArray[idx]).symbol.Equals(name)) {
					SelectedIndex = idx;
				}
			}
			EnsureVisible(SelectedIndex);
			Refresh();
		}

		public void DeleteStock() {
			localStocksArray = (ArrayList)globalStocksArray.Clone();
			FilterStocks();
			SortStocks();

			UpdateVs();

			// adjust SelectedIndex
			if (SelectedIndex >= localStocksArray.Count) {
				// Steps back one row when the last row was removed, e.g. 5 rows becoming 4 moves
				// index 4 to 3, and a list that becomes empty moves 0 to -1.
				SelectedIndex--;
			}
			EnsureVisible(SelectedIndex);
			Refresh();
		}

		/// <summary>
		/// Draws DrawCount rows, starting at the scroll value, into the offscreen bitmap and copies
		/// it to the screen once; this, together with the empty OnPaintBackground, keeps the list
		/// from flickering.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			Color f = ForeColor;
			Color b = Color.White;
			// p colors the change texts; h is the tint behind updated cells.
			Color p, h;

			Graphics offScreenGraphics = Graphics.FromImage(offScreen);
			offScreenGraphics.FillRectangle(new SolidBrush(b), ClientRectangle);

			int yStart1 = 0; //draw start
			Bitmap bmp = null;
			Font itemFont = null;
			for (int i=VScrollBar.Value; i<VScrollBar.Value+DrawCount; i++) {
				stockInfo currentStock = (stockInfo)localStocksArray[i];

				// set highlightUpdate
				if (currentStock.updated && highlightUpdate) {
					// A rising stock is tinted light green and a falling one pink, only while
					// highlightUpdate is on.
					if (currentStock.movingUp) {
						h = Color.LightGreen;
					} else {
						h = Color.Pink;
					}
				} else {
					h = b;
				}

				// set highlights
				if (currentStock.change < 0) {
					p = Color.Red;
					bmp = bmp_down;
				} else if (currentStock.change > 0) {
					p = Color.DarkGreen;
					bmp = bmp_up;
				} else {
					if (i==SelectedIndex) {
						p = f;
					} else {
						p = ForeColor;
					}
				}

				// draw row shading
				Rectangle r = new Rectangle(0, yStart1, myClientSize.Width-(VScrollBar.Visible?VScrollBar.Width:0), ItemHeight);
				if (i==SelectedIndex) {
					offScreenGraphics.DrawImage(bmp_glass_dark, r, 0, 0, bmp_glass_dark.Width, bmp_glass_dark.Height, System.Drawing.GraphicsUnit.Pixel, ia);
				}else{
					offScreenGraphics.DrawImage(bmp_glass_light, r, 0, 0, bmp_glass_light.Width, bmp_glass_light.Height, System.Drawing.GraphicsUnit.Pixel, ia);
				}

				// draw alarm image
				if (currentStock.alarm1.enabled || currentStock.alarm2.enabled || currentStock.alarm3.enabled || currentStock.alarm4.enabled) {
					r = new Rectangle(Column1Left, yStart1+4, bmp_alarm.Width, bmp_alarm.Height);
					offScreenGraphics.DrawImage(bmp_alarm, r, 0, 0, bmp_alarm.Width, bmp_alarm.Height, System.Drawing.GraphicsUnit.Pixel, ia);
				}
				
				// define font; used for symbol, last trade, dollar change, percentage change
				if (i==SelectedIndex) {
					itemFont = font_b;
				} else {
					itemFont = font_r;
				}

				// draw symbol
				r = new Rectangle(Column1Left, yStart1+4, Column1Right-Column1Left, ItemHeight);
				offScreenGraphics.DrawString(currentStock.symbol, itemFont, new SolidBrush(f), r, centerAlign);
	
				// determine width of lastTrade text
				float sizeLast = offScreenGraphics.MeasureString(String.Format("{0:N2}", currentStock.lastTrade), itemFont).Width;
				r = new Rectangle(Column2Right-(int)sizeLast, yStart1+4, (int)sizeLast, ItemHeight);
				// draw highlight on top of background
				if (currentStock.updated && highlightUpdate) {
					offScreenGraphics.FillRectangle(new SolidBrush(h), r);
				}
				// draw last trade
				offScreenGraphics.DrawString(String.Format("{0:N2}",currentStock.lastTrade), itemFont, new SolidBrush(f), r, rightAlign);

				// draw dollar change
				r = new Rectangle(Column3Right, yStart1+4, Column4Right-Column3Right, ItemHeight);
				if (currentStock.updated && highlightUpdate) {
					offScreenGraphics.FillRectangle(new SolidBrush(h), r);
				}
				// Dollar and percent changes are shown as absolute values; the sign shows only
				// through the color and the arrow. Both are formatted with the current culture.
				offScreenGraphics.DrawString(String.Format("{0:N2}", Math.Abs(currentStock.change)), itemFont, new SolidBrush(p), r, rightAlign);

				// draw percent change
				r = new Rectangle(Column5Left, yStart1+4, Column5Right-Column5Left, ItemHeight);
				if (currentStock.updated && highlightUpdate) {
					offScreenGraphics.FillRectangle(new SolidBrush(h), r);
				}
				offScreenGraphics.DrawString(String.Format("{0:P}", Math.Abs(currentStock.changePerc)), itemFont, new SolidBrush(p), r, rightAlign);

				// draw images
				if (currentStock.change != 0) {
					// The arrow is drawn 3 pixels lower than the text, at the fixed Column3Left
					// position.
					r = new Rectangle(Column3Left, yStart1+7, bmp.Width, bmp.Height);
					offScreenGraphics.DrawImage(bmp, r, 0, 0, bmp.Width, bmp.Height, System.Drawing.GraphicsUnit.Pixel, ia);
				}

				yStart1 += ItemHeight;
			}

			// The finished frame is copied to the screen, then the offscreen Graphics is released.
			e.Graphics.DrawImage(offScreen, 0, 0);
			offScreenGraphics.Dispose();
		}

		protected override void OnPaintBackground(PaintEventArgs e) {
			// Do nothing
		}

		protected override void Dispose(bool disposing) {
			// Frees the fonts and bitmaps created in the constructor before the base class
			// disposes.
			font_b.Dispose();
			font_r.Dispose();
			bmp_down.Dispose();
			bmp_up.Dispose();
			bmp_alarm.Dispose();
			bmp_glass_dark.Dispose();
			bmp_glass_light.Dispose();
			base.Dispose (disposing);
		}
	}


	/// <summary>
	/// Selects the comparer family used by SortStocks.
	/// </summary>
	public enum SortMethod { ByName, ByChange, ByChangePerc }

	/// <summary>
	/// Comparers for StockListView: A ascending, D descending, by symbol, change or change %.
	/// </summary>
	public class SortByNameA : IComparer {
		public int Compare(object x, object y) {
			// Ordinal comparison uses character codes, so it is case-sensitive and sorts uppercase
			// before lowercase.
			return String.CompareOrdinal(((stockInfo)x).symbol, ((stockInfo)y).symbol);
		}
	}

	public class SortByNameD : IComparer {
		public int Compare(object x, object y) {
			// The descending comparers swap their arguments to reverse the order.
			return String.CompareOrdinal(((stockInfo)y).symbol, ((stockInfo)x).symbol);
		}
	}

	public class SortByChangeA : IComparer {
		public int Compare(object x, object y) {
			// Double.CompareTo sorts NaN before every number.
			return ((stockInfo)x).change.CompareTo(((stockInfo)y).change);
		}
	}

	public class SortByChangeD : IComparer {
		public int Compare(object x, object y) {
			return ((stockInfo)y).change.CompareTo(((stockInfo)x).change);
		}
	}

	public class SortByChangePercA : IComparer {
		public int Compare(object x, object y) {
			return ((stockInfo)x).changePerc.CompareTo(((stockInfo)y).changePerc);
		}
	}

	public class SortByChangePercD : IComparer {
		public int Compare(object x, object y) {
			return ((stockInfo)y).changePerc.CompareTo(((stockInfo)x).changePerc);
		}
	}

	/// <summary>
	/// A price alarm of a stock; the list shows the alarm image when one is enabled.
	/// </summary>
	public struct alarmInfo {
		/// <summary>
		/// Read by OnPaint to decide whether the row shows the alarm image.
		/// </summary>
		public bool enabled;
	}

	/// <summary>
	/// One stock of Main's stocksArray. A class, so the global and the filtered list share one
	/// object per stock. changePerc is a fraction (0.0152 for 1.52%).
	/// </summary>
	public class stockInfo {
		/// <summary>
		/// The text fields start as "" so reads such as StartsWith do not meet null unless null is
		/// assigned.
		/// </summary>
		public string symbol = "";
		public string name = "";
		public string date = "";
		public string time = "";
		public string bid = "";
		public string ask = "";
		public string openPrice = "";
		public string rangeLow = "";
		public string rangeHigh = "";
		public string pe = "";
		public string eps = "";
		public string range52wkLow = "";
		public string range52wkHigh = "";
		public double lastTrade;
		public double change;
		public double changePerc;
		public double prevCls;
		public double costBasis;
		public long volume;
		public int noOfShares;
		/// <summary>
		/// updated and movingUp together pick the tint OnPaint draws while highlighting is on.
		/// </summary>
		public bool updated;
		public bool movingUp;
		public alarmInfo alarm1;
		public alarmInfo alarm2;
		public alarmInfo alarm3;
		public alarmInfo alarm4;
	}

}
