/*
 * Runs the stock quote screen. Program builds Main, which reads its settings and symbols from the
 * registry, then shows the welcome screen and the registration check before the message loop
 * starts. Every quote download goes through InitiateQuoteRequest, which starts a request and a
 * one-second poll timer. WaitResponseTimerTick reads the CSV when it is done, ParseQuotes fills
 * the shared stocksArray, and the list view is either refreshed or highlighted. Symbols enter
 * through AddSymbols and leave through Delete, and stocksArray and the StockListView must be
 * changed together.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ticker_app
{
	/// <summary>
	/// Main wraps LCDEvent in its public myDelegateLCDEvent; a false lcdOn stops the automatic
	/// updates.
	/// </summary>
	public delegate void LCDEventDelegate(bool lcdOn);
	/// <summary>
	/// Main wraps PluginEvent in its public myDelegatePluginEvent; it requests every quote at once.
	/// </summary>
	public delegate void PluginEventDelegate();

	/// <summary>
	/// The main screen: the user's stocks in a StockListView, the menus that add, delete and sort
	/// them, and the quote downloads that keep them current. Settings, symbols and the
	/// registration live in the registry key Software\stq under LocalMachine.
	/// </summary>
	public class Main : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		public System.Windows.Forms.MenuItem menuItemUpdate;
		private System.Windows.Forms.MenuItem menuItemMenu;
		private System.Windows.Forms.MenuItem menuItemAddSymbol;
		private System.Windows.Forms.MenuItem menuItemMostActives;
		private System.Windows.Forms.MenuItem menuItemNYSE;
		private System.Windows.Forms.MenuItem menuItemNasdaq;
		private System.Windows.Forms.MenuItem menuItemAMEX;
		private System.Windows.Forms.MenuItem menuItemDelete;
		private System.Windows.Forms.MenuItem menuItemSort;
		private System.Windows.Forms.MenuItem menuItemByName;
		private System.Windows.Forms.MenuItem menuItemByChange;
		private System.Windows.Forms.MenuItem menuItemByChangePerc;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItemAscending;
		private System.Windows.Forms.MenuItem menuItemDescending;
		private System.Windows.Forms.MenuItem menuItemOptions;
		private System.Windows.Forms.MenuItem menuItemHomeScreen;
		private System.Windows.Forms.MenuItem menuItemTellFriend;
		public System.Windows.Forms.MenuItem menuItemRegister;
		private System.Windows.Forms.MenuItem menuItemAbout;
		private System.Windows.Forms.MenuItem menuItemExit;
		/// <summary>
		/// Polls the pending request every 1000 ms while a download is in flight.
		/// InitiateQuoteRequest enables it, and the tick disables it on success or once the retries
		/// are used up.
		/// </summary>
		private System.Windows.Forms.Timer waitResponseTimer;
		/// <summary>
		/// Fires every updateIntervalMarketOpen milliseconds as set by SetUpdateTimer, but its tick
		/// downloads only while IsMarketOpen holds.
		/// </summary>
		private System.Windows.Forms.Timer updateTimer;
		/// <summary>
		/// One-shot: it is enabled after a full update and disabled on its first tick, so
		/// highlights last about three seconds.
		/// </summary>
		private System.Windows.Forms.Timer highlightTimer;

		private const string RegistryPath = "Software\\stq";
		/// <summary>
		/// Counted in whole days from the FirstRun date: on the first day 5 days are left, and from
		/// the fifth day after it the trial is over.
		/// </summary>
		private const int TrialDays = 5;
		// Held in Main: the registration key is a digest of the name and this.
		private const string KeyDigestSalt = "STQ 2.05.2 registration";

		/// <summary>
		/// Holds stockInfo entries in the order saved to the registry. StockListView is handed this
		/// same list, so adds and removes here are mirrored on slv.
		/// </summary>
		public ArrayList stocksArray;
		public StockListView slv;
		public StockDetailForm sdf;
		public NewsHeadlines nh;
		public StockChart sc;
		public NewsBrowser nb;

		/// <summary>
		/// Milliseconds between automatic updates; 1800000 is 30 minutes. -1 turns them off (see
		/// SetUpdateTimer). It is saved as UpdateInterval.
		/// </summary>
		public int updateIntervalMarketOpen = 1800000;
		public bool usMarket = true;
		public bool streamOn;
		public bool browserNoPic = true;
		public bool browserNoScript = true;
		public bool browserNoSpan = true;

		public LCDEventDelegate myDelegateLCDEvent;
		public PluginEventDelegate myDelegatePluginEvent;

		/// <summary>
		/// True when no UpdateInterval value was found. Program passes it to the welcome screen.
		/// </summary>
		public bool newInstall;
		/// <summary>
		/// Text such as (3 days left), set by CheckRegistration and passed to RegisterForm. It
		/// stays empty for a registered copy.
		/// </summary>
		public string daysLeft = "";
		private DateTime firstRun;
		private PowerNotifications pn;
		private HttpRequestClass newReq;
		/// <summary>
		/// Set with each request so the tick knows whether to refresh one stock's detail screen or
		/// highlight the whole list.
		/// </summary>
		private bool singleUpdate;
		/// <summary>
		/// The symbols string of the last request; for a single update it is the one symbol passed
		/// to EditStock.
		/// </summary>
		private string singleSymbol;
		private OverrideClientSize myClientSize;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemUpdate = new System.Windows.Forms.MenuItem();
			this.menuItemMenu = new System.Windows.Forms.MenuItem();
			this.menuItemAddSymbol = new System.Windows.Forms.MenuItem();
			this.menuItemMostActives = new System.Windows.Forms.MenuItem();
			this.menuItemNYSE = new System.Windows.Forms.MenuItem();
			this.menuItemNasdaq = new System.Windows.Forms.MenuItem();
			this.menuItemAMEX = new System.Windows.Forms.MenuItem();
			this.menuItemDelete = new System.Windows.Forms.MenuItem();
			this.menuItemSort = new System.Windows.Forms.MenuItem();
			this.menuItemByName = new System.Windows.Forms.MenuItem();
			this.menuItemByChange = new System.Windows.Forms.MenuItem();
			this.menuItemByChangePerc = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItemAscending = new System.Windows.Forms.MenuItem();
			this.menuItemDescending = new System.Windows.Forms.MenuItem();
			this.menuItemOptions = new System.Windows.Forms.MenuItem();
			this.menuItemHomeScreen = new System.Windows.Forms.MenuItem();
			this.menuItemTellFriend = new System.Windows.Forms.MenuItem();
			this.menuItemRegister = new System.Windows.Forms.MenuItem();
			this.menuItemAbout = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.waitResponseTimer = new System.Windows.Forms.Timer(this.components);
			this.updateTimer = new System.Windows.Forms.Timer(this.components);
			this.highlightTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItemUpdate);
			this.mainMenu1.MenuItems.Add(this.menuItemMenu);
			// 
			// menuItemUpdate
			// 
			this.menuItemUpdate.Text = "Update";
			this.menuItemUpdate.Click += new System.EventHandler(this.MenuItemUpdateClick);
			// 
			// menuItemMenu
			// 
			this.menuItemMenu.MenuItems.Add(this.menuItemAddSymbol);
			this.menuItemMenu.MenuItems.Add(this.menuItemMostActives);
			this.menuItemMenu.MenuItems.Add(this.menuItemDelete);
			this.menuItemMenu.MenuItems.Add(this.menuItemSort);
			this.menuItemMenu.MenuItems.Add(this.menuItemOptions);
			this.menuItemMenu.MenuItems.Add(this.menuItemHomeScreen);
			this.menuItemMenu.MenuItems.Add(this.menuItemTellFriend);
			this.menuItemMenu.MenuItems.Add(this.menuItemRegister);
			this.menuItemMenu.MenuItems.Add(this.menuItemAbout);
			this.menuItemMenu.MenuItems.Add(this.menuItemExit);
			this.menuItemMenu.Text = "Menu";
			// 
			// menuItemAddSymbol
			// 
			this.menuItemAddSymbol.Text = "Add Symbol";
			this.menuItemAddSymbol.Click += new System.EventHandler(this.MenuItemAddSymbolClick);
			// 
			// menuItemMostActives
			// 
			this.menuItemMostActives.MenuItems.Add(this.menuItemNYSE);
			this.menuItemMostActives.MenuItems.Add(this.menuItemNasdaq);
			this.menuItemMostActives.MenuItems.Add(this.menuItemAMEX);
			this.menuItemMostActives.Text = "Most Actives";
			// 
			// menuItemNYSE
			// 
			this.menuItemNYSE.Text = "NYSE";
			this.menuItemNYSE.Click += new System.EventHandler(this.MenuItemNYSEClick);
			// 
			// menuItemNasdaq
			// 
			this.menuItemNasdaq.Text = "Nasdaq";
			this.menuItemNasdaq.Click += new System.EventHandler(this.MenuItemNasdaqClick);
			// 
			// menuItemAMEX
			// 
			this.menuItemAMEX.Text = "AMEX";
			this.menuItemAMEX.Click += new System.EventHandler(this.MenuItemAMEXClick);
			// 
			// menuItemDelete
			// 
			this.menuItemDelete.Text = "Delete Symbol";
			this.menuItemDelete.Click += new System.EventHandler(this.MenuItemDeleteClick);
			// 
			// menuItemSort
			// 
			this.menuItemSort.MenuItems.Add(this.menuItemByName);
			this.menuItemSort.MenuItems.Add(this.menuItemByChange);
			this.menuItemSort.MenuItems.Add(this.menuItemByChangePerc);
			this.menuItemSort.MenuItems.Add(this.menuItem1);
			this.menuItemSort.MenuItems.Add(this.menuItemAscending);
			this.menuItemSort.MenuItems.Add(this.menuItemDescending);
			this.menuItemSort.Text = "Sort";
			// 
			// menuItemByName
			// 
			this.menuItemByName.Checked = true;
			this.menuItemByName.Text = "By Name";
			this.menuItemByName.Click += new System.EventHandler(this.MenuItemByNameClick);
			// 
			// menuItemByChange
			// 
			this.menuItemByChange.Text = "By Change";
			this.menuItemByChange.Click += new System.EventHandler(this.MenuItemByChangeClick);
			// 
			// menuItemByChangePerc
			// 
			this.menuItemByChangePerc.Text = "By Change %";
			this.menuItemByChangePerc.Click += new System.EventHandler(this.MenuItemByChangePercClick);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "-";
			// 
			// menuItemAscending
			// 
			this.menuItemAscending.Checked = true;
			this.menuItemAscending.Text = "Ascending";
			this.menuItemAscending.Click += new System.EventHandler(this.MenuItemAscendingClick);
			// 
			// menuItemDescending
			// 
			this.menuItemDescending.Text = "Descending";
			this.menuItemDescending.Click += new System.EventHandler(this.MenuItemDescendingClick);
			// 
			// menuItemOptions
			// 
			this.menuItemOptions.Text = "Options";
			this.menuItemOptions.Click += new System.EventHandler(this.MenuItemOptionsClick);
			// 
			// menuItemHomeScreen
			// 
			this.menuItemHomeScreen.Text = "Add to Home Screen";
			this.menuItemHomeScreen.Click += new System.EventHandler(this.MenuItemHomeScreenClick);
			// 
			// menuItemTellFriend
			// 
			this.menuItemTellFriend.Text = "Tell a Friend";
			this.menuItemTellFriend.Click += new System.EventHandler(this.MenuItemTellFriendClick);
			// 
			// menuItemRegister
			// 
			this.menuItemRegister.Text = "Register";
			this.menuItemRegister.Click += new System.EventHandler(this.MenuItemRegisterClick);
			// 
			// menuItemAbout
			// 
			this.menuItemAbout.Text = "About";
			this.menuItemAbout.Click += new System.EventHandler(this.MenuItemAboutClick);
			// 
			// menuItemExit
			// 
			this.menuItemExit.Text = "Exit";
			this.menuItemExit.Click += new System.EventHandler(this.MenuItemExitClick);
			// 
			// waitResponseTimer
			// 
			this.waitResponseTimer.Interval = 1000;
			this.waitResponseTimer.Tick += new System.EventHandler(this.WaitResponseTimerTick);
			// 
			// updateTimer
			// 
			this.updateTimer.Tick += new System.EventHandler(this.UpdateTimerTick);
			// 
			// highlightTimer
			// 
			this.highlightTimer.Interval = 3000;
			this.highlightTimer.Tick += new System.EventHandler(this.HighlightTimerTick);
			// 
			// Main
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.Beige;
			this.Menu = this.mainMenu1;
			this.Name = "Main";
			this.Text = "STQ";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainClosing);
			this.GotFocus += new System.EventHandler(this.MainGotFocus);
			this.Activated += new System.EventHandler(this.MainGotFocus);
			this.Load += new System.EventHandler(this.MainLoad);
			this.ResumeLayout(false);
		}

		public Main()
		{
			Debug.WriteLine("+Main:Main");
			InitializeComponent();
			myClientSize = new OverrideClientSize();
			// The lists lay themselves out for this size.
			this.ClientSize = new Size(myClientSize.Width, myClientSize.Height);

			stocksArray = new ArrayList();
			// Settings must be read before the list view is built, since the view is handed
			// stocksArray with the saved symbols already in it.
			LoadSettings();

			slv = new StockListView(stocksArray);
			slv.Parent = this;
			// Focus moving to the list runs the same handler as the form's activation.
			slv.GotFocus += new System.EventHandler(this.MainGotFocus);
			slv.Bounds = new Rectangle(0, 0, myClientSize.Width, myClientSize.Height);

			sdf = new StockDetailForm(this);
			nh = new NewsHeadlines(this);
			sc = new StockChart(this);
			// The device shows every screen at full size, and these three lay themselves out for it.
			sdf.ClientSize = nh.ClientSize = sc.ClientSize = ClientSize;

			// Public so that classes holding this form can invoke the handlers.
			myDelegateLCDEvent = new LCDEventDelegate(LCDEvent);
			myDelegatePluginEvent = new PluginEventDelegate(PluginEvent);
			Debug.WriteLine("-Main:Main");
		}

		/// <summary>
		/// Reads the settings and symbols. With no settings saved this is a new install. The date
		/// of the first run is saved at once, since the trial counts from it.
		/// </summary>
		private void LoadSettings()
		{
			// CreateSubKey opens the key and creates it on first use, so key is not null here.
			RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryPath);
			// Only UpdateInterval decides a new install; the symbols and FirstRun are read in
			// either case.
			newInstall = (key.GetValue("UpdateInterval") == null);
			if (!newInstall) {
				updateIntervalMarketOpen = Convert.ToInt32(key.GetValue("UpdateInterval"));
				// Missing values fall back to defaults given as strings, which Convert.ToBoolean
				// parses.
				usMarket = Convert.ToBoolean(key.GetValue("USMarket", "True"));
				streamOn = Convert.ToBoolean(key.GetValue("StreamOn", "False"));
			}
			string symbols = (string)key.GetValue("Symbols", "");
			// Symbols are stored space-separated. Empty pieces from doubled or trailing spaces are
			// skipped, so "IBM  MSFT " gives two stocks with no quote data yet.
			foreach (string symbol in symbols.Split(' ')) {
				if (!symbol.Equals("")) {
					stockInfo si = new stockInfo();
					si.symbol = symbol;
					stocksArray.Add(si);
				}
			}
			string first = (string)key.GetValue("FirstRun");
			if (first == null) {
				firstRun = DateTime.Now.Date;
				// Stored in a fixed invariant format, so ParseExact reads it back under any
				// regional settings.
				key.SetValue("FirstRun", firstRun.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			} else {
				firstRun = DateTime.ParseExact(first, "yyyy-MM-dd", CultureInfo.InvariantCulture);
			}
			key.Close();
		}

		public void SaveSettings()
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryPath);
			// The symbols in list order, joined by spaces, in the form LoadSettings splits.
			key.SetValue("Symbols", AllSymbols(" "));
			key.SetValue("UpdateInterval", updateIntervalMarketOpen.ToString());
			key.SetValue("USMarket", usMarket.ToString());
			key.SetValue("StreamOn", streamOn.ToString());
			key.Close();
		}

		/// <summary>
		/// Puts the separator only between symbols: IBM and MSFT with "+" give "IBM+MSFT", and an
		/// empty list gives "".
		/// </summary>
		private string AllSymbols(string separator)
		{
			string symbols = "";
			foreach (stockInfo si in stocksArray) {
				symbols += (symbols.Equals("") ? "" : separator) + si.symbol;
			}
			return symbols;
		}

		/// <summary>
		/// The registration and trial check at start. A registered copy disables the Register item.
		/// An unregistered one runs for TrialDays from its first run; after them the register
		/// screen comes first, and false is returned unless it registered the copy.
		/// </summary>
		public bool CheckRegistration()
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryPath);
			string regName = (string)key.GetValue("RegName", "");
			string regKey = (string)key.GetValue("RegKey", "");
			key.Close();
			// KeyCheck rejects empty values, so a copy that was never registered goes on to the
			// trial.
			if (KeyCheck(regName, regKey)) {
				menuItemRegister.Enabled = false;
				return true;
			}
			// Whole days since the first run: on the first day left is 5, and five days later it
			// is 0 and the trial has expired.
			int left = TrialDays - (DateTime.Now.Date - firstRun).Days;
			if (left > 0) {
				daysLeft = "(" + left + " days left)";
				return true;
			}
			daysLeft = "(trial expired)";
			RegisterForm registerForm = new RegisterForm(this, daysLeft);
			registerForm.ShowDialog();
			// The answer is read from menuItemRegister. It is true only if the item was disabled
			// while the dialog was open, as this method itself does for a valid key.
			return !menuItemRegister.Enabled;
		}

		/// <summary>
		/// A key is the first 16 hex digits of the MD5 of the lower-case name and the salt, in any
		/// letter case.
		/// </summary>
		public bool KeyCheck(string name, string key)
		{
			if (name == null || key == null || name.Equals("") || key.Equals("")) {
				return false;
			}
			// The name is lower-cased before hashing, so it matches in any case. The salt is
			// appended, and the whole string is hashed as UTF-8.
			byte[] digest = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(name.ToLower() + KeyDigestSalt));
			StringBuilder expected = new StringBuilder();
			// The first 8 digest bytes, two lower-case hex digits each, make the 16 expected
			// characters.
			for (int i = 0; i < 8; i++) {
				expected.Append(digest[i].ToString("x2"));
			}
			// The comparison ignores case, so a key typed in capitals is accepted.
			return String.Compare(expected.ToString(), key, true, CultureInfo.InvariantCulture) == 0;
		}

		public void UpdateFormTitle()
		{
			// The list's search text, if any, follows the name in the title.
			this.Text = "STQ" + slv.SearchString;
		}

		public bool IsMarketOpen()
		{
			return IsMarketOpen(DateTime.UtcNow);
		}

		/// <summary>
		/// US markets: Monday to Friday, 9:30 to 16:00 New York time. World markets: Monday to
		/// Friday.
		/// </summary>
		public bool IsMarketOpen(DateTime utcNow)
		{
			if (!usMarket) {
				DayOfWeek day = utcNow.ToLocalTime().DayOfWeek;
				return day != DayOfWeek.Saturday && day != DayOfWeek.Sunday;
			}
			// Converting through the zone follows daylight saving: 14:30 UTC is 9:30 in winter and
			// 10:30 in summer.
			DateTime ny = TimeZoneInfo.ConvertTimeFromUtc(utcNow, TimeZoneInfo.FindSystemTimeZoneById("America/New_York"));
			if (ny.DayOfWeek == DayOfWeek.Saturday || ny.DayOfWeek == DayOfWeek.Sunday) {
				return false;
			}
			// The market opens at 9:30 exactly and is closed from 16:00 on.
			return ny.TimeOfDay >= new TimeSpan(9, 30, 0) && ny.TimeOfDay < new TimeSpan(16, 0, 0);
		}

		/// <summary>
		/// Downloads the quotes of symbols, joined with '+'. single is the detail screen's update
		/// of its one stock. A request still pending is dropped for the new one.
		/// </summary>
		public void InitiateQuoteRequest(string symbols, bool single)
		{
			Debug.WriteLine("+Main:InitiateQuoteRequest: " + symbols);
			// newReq and the poll timer are shared by every request, so a pending request is
			// aborted before it is replaced.
			if (newReq != null && newReq.IsDone() == WebReqStatus.Pending) {
				newReq.AbortReq();
			}
			singleUpdate = single;
			singleSymbol = symbols;
			newReq = new HttpRequestClass(WebReqType.Quotes, symbols);
			waitResponseTimer.Enabled = true;
			Debug.WriteLine("-Main:InitiateQuoteRequest");
		}

		private void UpdateAllQuotes()
		{
			// With no stocks nothing is requested, so an empty symbol string is never sent.
			if (stocksArray.Count > 0) {
				InitiateQuoteRequest(AllSymbols("+"), false);
			}
		}

		private void WaitResponseTimerTick(object sender, EventArgs e)
		{
			Debug.WriteLine("+Main:WaitResponseTimerTick");
			// While the request is still pending, this tick does nothing and the next one follows
			// a second later.
			WebReqStatus status = newReq.IsDone();
			if (status == WebReqStatus.Done) {
				waitResponseTimer.Enabled = false;
				string csv = null;
				// GetCsv fills csv through the ref parameter.
				newReq.GetCsv(ref csv);
				ParseQuotes(csv);
				// A single update refreshes one row and the detail screen. A full update
				// highlights the rows, and highlightTimer clears them three seconds later.
				if (singleUpdate) {
					slv.EditStock(singleSymbol);
					sdf.UpdateForm(false);
				} else {
					slv.HighlightUpdate();
					highlightTimer.Enabled = true;
				}
			} else if (status == WebReqStatus.Failed) {
				// The same request is restarted while noOfTries is below 3. After that, polling
				// stops and a transient message is shown.
				if (newReq.noOfTries < 3) {
					Debug.WriteLine("Main: quote download failed, retrying");
					newReq.StartNewHttpThread();
				} else {
					Debug.WriteLine("Main: quote download failed");
					waitResponseTimer.Enabled = false;
					TransientMB mbw = new TransientMB();
					mbw.Show();
				}
			}
			Debug.WriteLine("-Main:WaitResponseTimerTick");
		}

		private void HighlightTimerTick(object sender, EventArgs e)
		{
			highlightTimer.Enabled = false;
			slv.DeHighlightUpdate();
		}

		/// <summary>
		/// One CSV line a stock, its fields in the order of the request's f= letters s l1 d1 t1 c1
		/// o h g v j k e r n a b. N/A leaves a number 0.
		/// </summary>
		public void ParseQuotes(string csv)
		{
			// Parsing with the invariant culture reads a '.' decimal point the same on any device
			// region.
			CultureInfo us = CultureInfo.InvariantCulture;
			foreach (stockInfo si in stocksArray) {
				// Cleared first, so a stock missing from this response is not shown as updated.
				si.updated = false;
			}
			// Each line is trimmed, which also removes a '\r' before the '\n'.
			foreach (string line in csv.Split('\n')) {
				ArrayList fields = SplitCsv(line.Trim());
				// Lines with fewer than 16 fields are skipped, such as the empty piece after a
				// final newline.
				if (fields.Count < 16) {
					continue;
				}
				// Every listed stock whose symbol matches, ignoring case, takes this line's
				// values.
				foreach (stockInfo si in stocksArray) {
					if (!si.symbol.Equals((string)fields[0], StringComparison.OrdinalIgnoreCase)) {
						continue;
					}
					double last;
					// A field that does not parse, such as N/A, leaves last at 0.
					double.TryParse((string)fields[1], NumberStyles.Float, us, out last);
					// Compared before it is overwritten: a move from 10.00 to 10.25 sets updated
					// and movingUp, while an unchanged price sets neither.
					si.updated = (last != si.lastTrade);
					si.movingUp = (last > si.lastTrade);
					si.lastTrade = last;
					si.date = (string)fields[2];
					si.time = (string)fields[3];
					double.TryParse((string)fields[4], NumberStyles.Float, us, out si.change);
					si.openPrice = (string)fields[5];
					si.rangeHigh = (string)fields[6];
					si.rangeLow = (string)fields[7];
					long.TryParse((string)fields[8], NumberStyles.Integer, us, out si.volume);
					si.range52wkLow = (string)fields[9];
					si.range52wkHigh = (string)fields[10];
					si.eps = (string)fields[11];
					si.pe = (string)fields[12];
					si.name = (string)fields[13];
					si.ask = (string)fields[14];
					si.bid = (string)fields[15];
					// The previous close is derived rather than sent: last 10.25 with change 0.25
					// gives 10.00, and changePerc is then 0.025, a fraction.
					si.prevCls = si.lastTrade - si.change;
					// A zero previous close, as when both fields were N/A, gives 0 instead of
					// dividing by zero.
					si.changePerc = (si.prevCls != 0) ? si.change / si.prevCls : 0;
				}
			}
		}

		/// <summary>
		/// Splits on commas outside double quotes and drops the quotes themselves; "IBM",10.5,"N/A"
		/// gives IBM, 10.5 and N/A.
		/// </summary>
		private static ArrayList SplitCsv(string line)
		{
			ArrayList fields = new ArrayList();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			foreach (char c in line) {
				if (c == '"') {
					quoted = !quoted;
				} else if (c == ',' && !quoted) {
					fields.Add(field.ToString());
					field.Length = 0;
				} else {
					field.Append(c);
				}
			}
			// The last field has no comma after it, so it is added here; an empty line yields one
			// empty field.
			fields.Add(field.ToString());
			return fields;
		}

		/// <summary>
		/// Adds the symbols of a "SYM SYM " string that are not listed yet, then fetches their
		/// quotes in one request.
		/// </summary>
		public void AddSymbols(string symbols)
		{
			// MainGotFocus calls this on every activation, and a null string adds nothing.
			if (symbols == null) {
				return;
			}
			string added = "";
			foreach (string symbol in symbols.Split(' ')) {
				// Skips empty pieces and symbols already listed, compared case-sensitively.
				if (symbol.Equals("") || IsListed(symbol)) {
					continue;
				}
				stockInfo si = new stockInfo();
				si.symbol = symbol;
				stocksArray.Add(si);
				// The stock goes into both stocksArray and the view, which must stay in step.
				slv.AddStock(symbol);
				added += (added.Equals("") ? "" : "+") + symbol;
			}
			if (!added.Equals("")) {
				// Only the new symbols are requested, joined with '+'. A pending request, single
				// or full, is aborted by this one.
				InitiateQuoteRequest(added, false);
			}
		}

		private bool IsListed(string symbol)
		{
			foreach (stockInfo si in stocksArray) {
				if (si.symbol.Equals(symbol)) {
					return true;
				}
			}
			return false;
		}

		private void SetUpdateTimer()
		{
			// Disabling first and then re-enabling restarts the countdown with the current
			// interval. With -1 the timer stays off.
			updateTimer.Enabled = false;
			if (updateIntervalMarketOpen != -1) {
				updateTimer.Interval = updateIntervalMarketOpen;
				updateTimer.Enabled = true;
			}
		}

		private void UpdateTimerTick(object sender, EventArgs e)
		{
			Debug.WriteLine("+Main:UpdateTimerTick");
			// Outside market hours the tick does nothing, but the timer keeps running.
			if (IsMarketOpen()) {
				UpdateAllQuotes();
			}
			Debug.WriteLine("-Main:UpdateTimerTick");
		}

		/// <summary>
		/// Display off stops the automatic updates, display on starts them again.
		/// </summary>
		private void LCDEvent(bool lcdOn)
		{
			Debug.WriteLine("+Main:LCDEvent: " + lcdOn.ToString());
			if (lcdOn) {
				SetUpdateTimer();
			} else {
				// With the display off only the timer stops; a download already pending is still
				// polled.
				updateTimer.Enabled = false;
			}
			Debug.WriteLine("-Main:LCDEvent");
		}

		private void PluginEvent()
		{
			Debug.WriteLine("+Main:PluginEvent");
			// Unlike the timer, this updates regardless of market hours.
			UpdateAllQuotes();
			Debug.WriteLine("-Main:PluginEvent");
		}

		private void MainLoad(object sender, EventArgs e)
		{
			Debug.WriteLine("+Main:MainLoad");
			slv.Focus();
			// Power notifications start once the form loads. The first full update goes out at
			// once, and later ones follow the timer.
			pn = new PowerNotifications(this);
			pn.Start();
			UpdateAllQuotes();
			SetUpdateTimer();
			Debug.WriteLine("-Main:MainLoad");
		}

		private void MainClosing(object sender, CancelEventArgs e)
		{
			Debug.WriteLine("+Main:MainClosing");
			SaveSettings();
			// pn is still null if the form closes before it has loaded.
			if (pn != null) {
				pn.Stop();
			}
			Debug.WriteLine("-Main:MainClosing");
		}

		/// <summary>
		/// Back on Main (the form or its list) the list takes the keys again, and the competitors
		/// ticked on the detail screen are handed over, once.
		/// </summary>
		private void MainGotFocus(object sender, EventArgs e)
		{
			// Focus is set only when the list lacks it, since Focus raises slv's GotFocus and
			// would rerun this handler.
			if (!slv.Focused) {
				slv.Focus();
			}
			AddSymbols(sdf.GetSymbols());
		}

		private void MenuItemUpdateClick(object sender, EventArgs e)
		{
			Debug.WriteLine("+Main:MenuItemUpdateClick");
			UpdateAllQuotes();
			Debug.WriteLine("-Main:MenuItemUpdateClick");
		}

		private void MenuItemAddSymbolClick(object sender, EventArgs e)
		{
			Debug.WriteLine("+Main:MenuItemAddSymbolClick");
			SymbolLookUp lookUp = new SymbolLookUp(this);
			lookUp.ShowDialog();
			// Read after the modal dialog closes; AddSymbols ignores null and symbols already
			// listed.
			AddSymbols(lookUp.LookUpResults);
			Debug.WriteLine("-Main:MenuItemAddSymbolClick");
		}

		private void ShowMostActives(string exchange, string title)
		{
			// The exchange code is appended to the page address. The picks are added only after
			// the modal dialog closes.
			MostActives mostActives = new MostActives(this, "http://finance.yahoo.com/actives?e=" + exchange, title);
			mostActives.ShowDialog();
			AddSymbols(mostActives.GetResults());
		}

		private void MenuItemNYSEClick(object sender, EventArgs e)
		{
			ShowMostActives("nq", "STQ [NYSE Most Actives]");
		}

		private void MenuItemNasdaqClick(object sender, EventArgs e)
		{
			ShowMostActives("o", "STQ [Nasdaq Most Actives]");
		}

		private void MenuItemAMEXClick(object sender, EventArgs e)
		{
			ShowMostActives("aq", "STQ [AMEX Most Actives]");
		}

		private void MenuItemDeleteClick(object sender, EventArgs e)
		{
			Debug.WriteLine("+Main:MenuItemDeleteClick");
			string symbol = slv.SelectedStockSymbol;
			// Matched against the view's selected symbol. Only the first match is removed from
			// both the array and the view, and nothing changes when none matches.
			for (int i = 0; i < stocksArray.Count; i++) {
				if (((stockInfo)stocksArray[i]).symbol.Equals(symbol)) {
					stocksArray.RemoveAt(i);
					slv.DeleteStock();
					break;
				}
			}
			Debug.WriteLine("-Main:MenuItemDeleteClick");
		}

		private void MenuItemByNameClick(object sender, EventArgs e)
		{
			// The three sort-key items behave as a radio group: the clicked one is checked and the
			// other two cleared.
			slv.UpdateSortMethod(SortMethod.ByName);
			this.menuItemByName.Checked = true;
			this.menuItemByChange.Checked = false;
			this.menuItemByChangePerc.Checked = false;
		}

		private void MenuItemByChangeClick(object sender, EventArgs e)
		{
			slv.UpdateSortMethod(SortMethod.ByChange);
			this.menuItemByName.Checked = false;
			this.menuItemByChange.Checked = true;
			this.menuItemByChangePerc.Checked = false;
		}

		private void MenuItemByChangePercClick(object sender, EventArgs e)
		{
			slv.UpdateSortMethod(SortMethod.ByChangePerc);
			this.menuItemByName.Checked = false;
			this.menuItemByChange.Checked = false;
			this.menuItemByChangePerc.Checked = true;
		}

		private void MenuItemAscendingClick(object sender, EventArgs e)
		{
			// The direction is kept apart from the sort key; true means ascending.
			slv.UpdateSortMethod(true);
			this.menuItemAscending.Checked = true;
			this.menuItemDescending.Checked = false;
		}

		private void MenuItemDescendingClick(object sender, EventArgs e)
		{
			slv.UpdateSortMethod(false);
			this.menuItemAscending.Checked = false;
			this.menuItemDescending.Checked = true;
		}

		private void MenuItemOptionsClick(object sender, EventArgs e)
		{
			Debug.WriteLine("+Main:MenuItemOptionsClick");
			Options options = new Options(this, false);
			// Applies and saves whatever interval and market settings are in these fields after
			// Options, so a changed interval takes effect at once.
			SetUpdateTimer();
			SaveSettings();
			Debug.WriteLine("-Main:MenuItemOptionsClick");
		}

		private void MenuItemHomeScreenClick(object sender, EventArgs e)
		{
			HomeScreenLayout homeScreen = new HomeScreenLayout();
			// Adds the plugin's element to the home screen layout.
			homeScreen.AddPlugin("<plugin name=\"stockticker\" height=\"24\"></plugin>\r\n", 1);
		}

		private void MenuItemTellFriendClick(object sender, EventArgs e)
		{
			TellFriend tellFriend = new TellFriend();
			tellFriend.ShowDialog();
		}

		private void MenuItemRegisterClick(object sender, EventArgs e)
		{
			RegisterForm registerForm = new RegisterForm(this, daysLeft);
			registerForm.ShowDialog();
		}

		private void MenuItemAboutClick(object sender, EventArgs e)
		{
			AboutForm aboutForm = new AboutForm(this);
			aboutForm.ShowDialog();
		}

		private void MenuItemExitClick(object sender, EventArgs e)
		{
			// Close raises Closing, where the settings are saved and the notifications stopped.
			Close();
		}
	}

	/// <summary>
	/// The program's entry point.
	/// </summary>
	public class Program
	{
		/// <summary>
		/// The splash (with the licence agreement and setup on a new install), the registration and
		/// trial check, then the main window.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			TextWriterTraceListener log = new TextWriterTraceListener();
			Debug.Listeners.Add(log);
			Debug.WriteLine("+Program:Main");
			Main main = new Main();
			// The welcome screen needs newInstall, which the Main constructor reads, so Main is
			// built first.
			WelcomeForm welcome = new WelcomeForm(main, main.newInstall);
			welcome.ShowDialog();
			// A declined agreement ends the run before the registration check. A failed check ends
			// it without running the message loop.
			if (welcome.eulaResult != DialogResult.No && main.CheckRegistration()) {
				Application.Run(main);
			}
			Debug.WriteLine("-Program:Main");
			// Closing the listener writes out and closes stqlog.txt.
			Debug.Listeners.Remove(log);
			log.Dispose();
		}
	}
}
