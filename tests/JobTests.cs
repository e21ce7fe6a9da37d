/*
 * Drives the program's forms as a user would, one test per job, against the finance server that
 * the shared fixture starts and sets as the default web proxy. Each test runs inside
 * StqFixture.Gui on the single STA thread, which afterwards closes any Main and disposes every
 * open form, so no test sees another's windows. T.Main first rewrites the stq registry key with
 * manual updates, the US market and today as the first run, then waits for the first quotes. Modal
 * dialogs are driven through T.Modal, whose timer runs each step from the message queue once its
 * condition holds. Download counts come from the server's shared request log, so tests read a
 * count before an action and compare it after.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ticker_app.Tests
{
	/// <summary>One test a job of shared/JOBS.md, through the program's own forms.</summary>
	[Collection("STQ")]
	public class JobTests
	{
		[Fact]
		public void Job01_StartShowsSplashAgreementSetupThenTheList()
		{
			StqFixture.Gui(delegate() {
				// Removing the stq key makes this a first run: the first message box is answered
				// Yes, the setup form is accepted with its defaults, and Main is closed once
				// shown. The saved interval must be 30 minutes (30 × 60 × 1000 = 1800000 ms).
				Registry.LocalMachine.DeleteSubKeyTree("Software\\stq", false);
				Main shown = null;
				T.Modal(() => Program.Main(),
					T.Answer(DialogResult.Yes),
					T.On<Config1Form>(f => T.Click(f, "menuItemOK")),
					T.On<Main>(m => { shown = m; m.Close(); }));
				Assert.NotNull(shown);
				Assert.Equal("1800000", T.Setting("UpdateInterval"));
				Assert.Equal("True", T.Setting("USMarket"));
			});
		}

		[Fact]
		public void Job02_UpdateDownloadsAndParsesEveryQuote()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM MSFT");
				stockInfo ibm = T.Stock(main, "IBM");
				Assert.Equal("International Business Machines Corporation", ibm.name);
				double last = ibm.lastTrade;
				// The symbols travel as 'IBM+MSFT'; the server decodes '+' to a space and splits
				// on it, so one request carries both quotes.
				int before = T.Requests("quotes.csv?s=IBM+MSFT");
				T.Click(main, "menuItemUpdate");
				Assert.True(T.Pump(() => T.Requests("quotes.csv?s=IBM+MSFT") > before && T.Quoted(main)));
				Assert.True(T.Pump(() => (bool)T.Get(main.slv, "highlightUpdate")));
				// Each quote request moves a price by at most half a percent, rounded to cents, so
				// it can come back unchanged; updated must match whether it moved. Change is price
				// minus previous close: 101.23 and 100.00 give +1.23, and 101.23 - 1.23 gives back
				// 100.00.
				Assert.Equal(ibm.lastTrade != last, ibm.updated);
				Assert.Equal(ibm.lastTrade - ibm.change, ibm.prevCls, 6);
				// The highlight must also clear by itself within ten seconds.
				Assert.True(T.Pump(() => !(bool)T.Get(main.slv, "highlightUpdate"), 10));
			});
		}

		[Fact]
		public void Job03_SortByChangeDescendingThenByName()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("XOM IBM MSFT ^DJI");
				// The descending choice made here carries over to the sort by name below.
				T.Click(main, "menuItemByChange");
				T.Click(main, "menuItemDescending");
				double[] changes = main.slv.localStocksArray.Cast<stockInfo>().Select(s => s.change).ToArray();
				Assert.Equal(changes.OrderByDescending(c => c), changes);
				T.Click(main, "menuItemByName");
				// This is descending ordinal order of the symbols: '^' (94) sorts after the
				// capital letters, so ^DJI comes first.
				Assert.Equal(new[] { "^DJI", "XOM", "MSFT", "IBM" }, T.Listed(main));
				Assert.True(((MenuItem)T.Get(main, "menuItemByName")).Checked);
				Assert.False(((MenuItem)T.Get(main, "menuItemByChange")).Checked);
				// Z filters the list down to nothing, and Delete with no row shown must leave all
				// four symbols.
				T.Key(main.slv, Keys.Z);
				T.Click(main, "menuItemByChange");
				T.Click(main, "menuItemDelete");
				Assert.Equal(4, main.stocksArray.Count);
			});
		}

		[Fact]
		public void Job04_TypingNarrowsTheListAndEscapeRemovesALetter()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM IMO MSFT");
				T.Key(main.slv, Keys.I);
				T.Key(main.slv, Keys.M);
				Assert.Equal(new[] { "IMO" }, T.Listed(main));
				Assert.Equal("STQ [Find: IM_]", main.Text);
				// Escape arrives as key press 27 and drops the last letter, leaving 'I', which
				// keeps IBM and IMO but not MSFT.
				T.Call(main.slv, "OnKeyPress", new KeyPressEventArgs((char)27));
				Assert.Equal(new[] { "IBM", "IMO" }, T.Listed(main));
				// 'IZ' matches nothing, so Update must be disabled and Delete must remove nothing.
				T.Key(main.slv, Keys.Z);
				Assert.Empty(T.Listed(main));
				Assert.False(main.menuItemUpdate.Enabled);
				T.Click(main, "menuItemDelete");
				Assert.Equal(3, main.stocksArray.Count);
			});
		}
	
		static StockDetailForm Detail(Main main)
		{
			T.Key(main.slv, Keys.Return);
			Assert.True(main.sdf.Visible);
			return main.sdf;
		}

		static itemInfo Row(StockDetailForm sdf, int row)
		{
			return (itemInfo)sdf.detailItems[row];
		}

		static CheckBox Box(Form f, string symbol)
		{
			return ((CheckBox[])T.Get(f, "symbBox")).First(b => b.Text == symbol);
		}

		/// <summary>
		/// Waits until form F is open and its Add Selected item is enabled, then ticks the symbol's
		/// box and adds it.
		/// </summary>
		static Tuple<Func<bool>, Action> AddSelected<F>(string symbol) where F : Form
		{
			return T.Step(() => T.Open<F>() != null && ((MenuItem)T.Get(T.Open<F>(), "menuItemAddSel")).Enabled, delegate() {
				Box(T.Open<F>(), symbol).Checked = true;
				T.Click(T.Open<F>(), "menuItemAddSel");
			});
		}

		[Fact]
		public void Job05_AddByLookUpAddsTheTickedMatchAndFetchesItsQuote()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM");
				// The server's look-up matches 'oil' against symbols and names ignoring case, so
				// IMO is found through its name.
				T.Modal(() => T.Click(main, "menuItemAddSymbol"),
					T.On<SymbolLookUp>(f => { ((TextBox)T.Get(f, "textBoxName")).Text = "oil"; T.Click(f, "menuItemLU"); }),
					AddSelected<SymbolLookUpResult>("IMO"));
				Assert.Equal(new[] { "IBM", "IMO" }, T.Listed(main));
				Assert.True(T.Pump(() => T.Quoted(main)));
				Assert.Equal("Imperial Oil, Limited", T.Stock(main, "IMO").name);
			});
		}

		[Fact]
		public void Job06_MostActivesAddsTheTickedSymbols()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM");
				T.Modal(() => T.Click(main, "menuItemNasdaq"), AddSelected<MostActives>("ORCL"));
				Assert.Equal(new[] { "IBM", "ORCL" }, T.Listed(main));
				Assert.True(T.Pump(() => T.Quoted(main)));
			});
		}

		[Fact]
		public void Job07_DeleteRemovesTheSelectedSymbol()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("MSFT IBM");
				// Down is expected to leave MSFT selected, and Delete must take it out of both the
				// shown list and stocksArray.
				T.Key(main.slv, Keys.Down);
				T.Click(main, "menuItemDelete");
				Assert.Equal(new[] { "IBM" }, T.Listed(main));
				Assert.Equal(new[] { "IBM" }, main.stocksArray.Cast<stockInfo>().Select(x => x.symbol));
			});
		}

		[Fact]
		public void Job08_DetailShowsTheStockMovesAndUpdatesIt()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM MSFT");
				// A change of 1000 fixes MSFT's place under the sort by change; the detail form
				// must still open on IBM.
				T.Stock(main, "MSFT").change = 1000;
				T.Click(main, "menuItemByChange");
				StockDetailForm sdf = Detail(main);
				Assert.Equal(15, sdf.detailItems.Count);
				Assert.Equal("International Business Machines Corporation", Row(sdf, 0).col1Str);
				Assert.Equal(T.Stock(main, "IBM").lastTrade.ToString("N2"), Row(sdf, 1).col2Str);
				OwnerDrawnList dlv = (OwnerDrawnList)T.Get(sdf, "dlv");
				T.Key(dlv, Keys.Down);
				T.Key(dlv, Keys.Down);
				Assert.Equal(1, dlv.SelectedIndex);
				// Only IBM is fetched ('s=IBM&'), so MSFT keeps the planted -1000 and sorts first,
				// while IBM stays selected and its row shows the new price.
				int before = T.Requests("s=IBM&");
				T.Stock(main, "MSFT").change = -1000;
				T.Click(sdf, "menuItemUpdate");
				Assert.True(T.Pump(() => T.Requests("s=IBM&") > before && T.Quoted(main)));
				Assert.Equal(new[] { "MSFT", "IBM" }, T.Listed(main));
				Assert.Equal("IBM", main.slv.SelectedStockSymbol);
				Assert.Equal(T.Stock(main, "IBM").lastTrade.ToString("N2"), Row(sdf, 1).col2Str);
			});
		}

		[Fact]
		public void Job09_PreAfterHoursFillsRowsOneToThree()
		{
			StqFixture.Gui(delegate() {
				StockDetailForm sdf = Detail(T.Main("IBM"));
				T.Click(sdf, "menuItemAfterHours");
				// Row 2 reading 'Time' marks the data as loaded. The server labels it Pre-Market
				// before 9:30 New York time and After Hours otherwise, so either is accepted; the
				// plus sign and green need a positive after-hours move for IBM in market.txt.
				Assert.True(T.Pump(() => Row(sdf, 2).col1Str == "Time"));
				Assert.Contains(Row(sdf, 1).col1Str, new[] { "After Hours", "Pre-Market" });
				Assert.StartsWith("+", Row(sdf, 3).col2Str);
				Assert.Equal(Color.Green, Row(sdf, 3).col2Color);
			});
		}

		[Fact]
		public void Job10_BusinessSummaryShowsTheSummary()
		{
			StqFixture.Gui(delegate() {
				StockDetailForm sdf = Detail(T.Main("IBM"));
				string shown = null;
				T.Modal(() => T.Click(sdf, "menuItemBusSum"),
					T.Step(() => T.Open<ComInfo>() != null && ((TextBox)T.Get(T.Open<ComInfo>(), "textBox1")).Text != "", delegate() {
						shown = ((TextBox)T.Get(T.Open<ComInfo>(), "textBox1")).Text;
						T.Click(T.Open<ComInfo>(), "menuItemOK");
					}));
				Assert.StartsWith("International Business Machines Corporation provides", shown);
			});
		}

		[Fact]
		public void Job11_TickedCompetitorsReachMain()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("XOM");
				StockDetailForm sdf = Detail(main);
				// The server lists as competitors the other instruments with XOM's industry and
				// type; after Back, Main must list CVX before XOM and fetch its quote.
				T.Modal(() => T.Click(sdf, "menuItemComp"), AddSelected<Competitors>("CVX"));
				T.Click(sdf, "menuItemBack");
				Assert.True(T.Pump(() => T.Listed(main).Length == 2));
				Assert.Equal(new[] { "CVX", "XOM" }, T.Listed(main));
				Assert.True(T.Pump(() => T.Quoted(main)));
			});
		}

		[Fact]
		public void Job12_ChartDownloadsForEachChoiceZoomsPansAndMovesOn()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM");
				OwnerDrawnList dlv = (OwnerDrawnList)T.Get(Detail(main), "dlv");
				// The third argument sends OnKeyUp. The default size gives a 320-pixel-wide chart,
				// and size L gives 512.
				T.Key(dlv, Keys.Left, true);
				StockChart sc = main.sc;
				Assert.True(T.Pump(() => T.Get(sc, "chartBmp") != null));
				Assert.Equal(320, ((Bitmap)T.Get(sc, "chartBmp")).Width);
				T.Click(sc, "menuItemSizeL");
				Assert.True(T.Pump(() => T.Get(sc, "chartBmp") != null && ((Bitmap)T.Get(sc, "chartBmp")).Width == 512));
				T.Click(sc, "menuItem1Day");
				T.Click(sc, "menuItemMA50");
				// Exactly one request must carry both the one-day range and the 50-day average,
				// and the progress timer must have stopped.
				Assert.True(T.Pump(() => T.Requests("z?s=IBM&t=1d&q=l&l=on&z=l&a=v&p=s,m50&c=") == 1 && !((Timer)T.Get(sc, "chartProgBarTimer")).Enabled));
				T.Key(sc, Keys.Enter);
				Assert.Equal(125, (int)T.Get(sc, "zoomLevel"));
				int x = (int)T.Get(sc, "currCenterX");
				T.Key(sc, Keys.Right);
				Assert.True((int)T.Get(sc, "currCenterX") > x);
				T.Click(sc, "menuItemZoomOut");
				T.Key(sc, Keys.Up);
				T.Key(sc, Keys.Up);
				// Zoomed in, Right moves the centre to a larger x; after zooming out, two Ups and
				// releasing Left, the headlines form must be showing.
				T.Key(sc, Keys.Left, true);
				Assert.True(main.nh.Visible);
			});
		}

		[Fact]
		public void Job13_NewsHeadlinesListMoreAndUpdate()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM");
				// The server gives at most n headlines, IBM's own followed by the market-wide
				// ones, so the 20 after More need at least that many in market.txt.
				T.Key((OwnerDrawnList)T.Get(Detail(main), "dlv"), Keys.Right, true);
				NewsHeadlines nh = main.nh;
				Func<int> items = () => ((System.Collections.ArrayList)T.Get(nh, "newsItems")).Count;
				Assert.True(T.Pump(() => items() == 10));
				NewsItem first = (NewsItem)((System.Collections.ArrayList)T.Get(nh, "newsItems"))[0];
				Assert.Equal("1. IBM wins multi-year cloud services contract", first.newsTitle.Text);
				Assert.EndsWith(" Business Wire", nh.newsPanel.Controls.OfType<Label>().First(l => !(l is LinkLabel)).Text);
				T.Call(nh.linkLabelDownload, "OnClick", EventArgs.Empty);
				Assert.True(T.Pump(() => items() == 20));
				T.Click(nh, "menuItemUpdate");
				Assert.True(T.Pump(() => items() == 10));
			});
		}

		[Fact]
		public void Job14_ViewingAHeadlineSavesTheFilteredArticle()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("MSFT");
				T.Key((OwnerDrawnList)T.Get(Detail(main), "dlv"), Keys.Right, true);
				NewsHeadlines nh = main.nh;
				Assert.True(T.Pump(() => ((System.Collections.ArrayList)T.Get(nh, "newsItems")).Count == 10));
				// Deleting the file first means any tmp.htm found later was written during this
				// test.
				string tmp = Path.Combine(StqFixture.Install, "tmp.htm");
				File.Delete(tmp);
				NewsItem first = (NewsItem)((System.Collections.ArrayList)T.Get(nh, "newsItems"))[0];
				T.Call(first.newsTitle, "OnGotFocus", EventArgs.Empty);
				T.Click(nh, "menuItemView");
				Assert.True(T.Pump(() => T.Get(main.nb, "newReq") != null));
				T.Click(main.nb, "menuItemBack");
				NewsItem second = (NewsItem)((System.Collections.ArrayList)T.Get(nh, "newsItems"))[1];
				T.Call(second.newsTitle, "OnGotFocus", EventArgs.Empty);
				T.Click(nh, "menuItemView");
				Assert.True(main.nb.Visible);
				Assert.True(T.Pump(() => File.Exists(tmp)));
				// The server's article page contains each of these pieces, so each must be in
				// orig.htm and gone from the saved tmp.htm.
				string orig = File.ReadAllText(Path.Combine(StqFixture.Install, "orig.htm"));
				string shown = File.ReadAllText(tmp);
				Assert.Contains("Microsoft raises quarterly dividend", shown);
				foreach (string cut in new[] { "<img", "<script", "<span", "<div", "stylesheet" }) {
					Assert.Contains(cut, orig);
					Assert.DoesNotContain(cut, shown);
				}
			});
		}

		[Fact]
		public void Job15_OptionsAreSavedAndTheTimerFollows()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM");
				T.Modal(() => T.Click(main, "menuItemOptions"), T.On<Config1Form>(delegate(Config1Form f) {
					// UpdateInterval -1 from T.Main shows as Manual update; 15 minutes is 15 × 60
					// × 1000 = 900000 ms.
					Assert.Equal("Manual update", ((ComboBox)T.Get(f, "comboBoxMarketOpen")).SelectedItem);
					((ComboBox)T.Get(f, "comboBoxMarketOpen")).SelectedItem = "Every 15 minutes";
					((ComboBox)T.Get(f, "comboBoxMarket")).SelectedItem = "World Markets Open";
					T.Click(f, "menuItemOK");
				}));
				Timer update = (Timer)T.Get(main, "updateTimer");
				Assert.True(update.Enabled);
				Assert.Equal(900000, update.Interval);
				Assert.Equal("900000", T.Setting("UpdateInterval"));
				Assert.Equal("False", T.Setting("USMarket"));
			});
		}

		[Fact]
		public void Job16_AboutShowsTheVersion()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("");
				string version = null;
				T.Modal(() => T.Click(main, "menuItemAbout"), T.On<AboutForm>(delegate(AboutForm f) {
					version = ((Label)T.Get(f, "label3")).Text;
					T.Click(f, "menuItemDone");
				}));
				Assert.Equal("2.05.2", version);
			});
		}

		[Fact]
		public void Job17_RegisterRefusesAWrongKeyAndSecureBuyOpensTheStore()
		{
			StqFixture.Gui(delegate() {
				// A first run two days back must read '(3 days left)'; Job18 pairs six days back
				// with '(trial expired)'.
				Main main = T.Main("", DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd"));
				Assert.True(main.CheckRegistration());
				string daysLeft = null;
				T.Modal(() => T.Click(main, "menuItemRegister"),
					T.On<RegisterForm>(delegate(RegisterForm f) {
						daysLeft = ((Label)T.Get(f, "label2_alt")).Text;
						((TextBox)T.Get(f, "tbRegName")).Text = "someone@example.com";
						((TextBox)T.Get(f, "tbRegKey")).Text = "0123456789abcdef";
						// Done with a wrong key turns the key box red and keeps the form open;
						// after the store form closes, both boxes are emptied so Done leaves
						// without registering.
						T.Click(f, "menuItemDone");
					}),
					T.Step(() => ((TextBox)T.Get(T.Open<RegisterForm>(), "tbRegKey")).BackColor == Color.Red,
						() => T.Click(T.Open<RegisterForm>(), "menuItemBuyOnline")),
					T.On<ShoppingCart>(f => T.Click(f, "menuItemDone")),
					T.Step(() => T.Open<ShoppingCart>() == null, delegate() {
						((TextBox)T.Get(T.Open<RegisterForm>(), "tbRegName")).Text = "";
						((TextBox)T.Get(T.Open<RegisterForm>(), "tbRegKey")).Text = "";
						T.Click(T.Open<RegisterForm>(), "menuItemDone");
					}));
				Assert.Equal("(3 days left)", daysLeft);
				Assert.Null(T.Setting("RegName"));
				Assert.True(main.menuItemRegister.Enabled);
				// WebClient goes through the default proxy, which is the finance server, and it
				// answers the store address with its unpaid page.
				string store = new System.Net.WebClient().DownloadString(ShoppingCart.StoreUrl);
				Assert.Contains("unpaid", store);
			});
		}

		[Fact]
		public void Job18_AnExpiredTrialShowsRegisterFirstAndEnds()
		{
			StqFixture.Gui(delegate() {
				T.Settings("IBM", DateTime.Now.AddDays(-6).ToString("yyyy-MM-dd"));
				string shown = null;
				T.Modal(() => Program.Main(), T.On<RegisterForm>(delegate(RegisterForm f) {
					shown = ((Label)T.Get(f, "label2_alt")).Text;
					T.Click(f, "menuItemDone");
				}));
				Assert.Equal("(trial expired)", shown);
				Assert.Null(T.Open<Main>());
			});
		}

		[Fact]
		public void Job19_TellAFriendSendsTheMessage()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("");
				List<string> said = new List<string>();
				T.Modal(() => T.Click(main, "menuItemTellFriend"),
					T.On<TellFriend>(delegate(TellFriend f) {
						((TextBox)T.Get(f, "textBoxName")).Text = "Ann";
						((TextBox)T.Get(f, "txtPhoneNumber")).Text = "5551234";
						T.Click(f, "menuItem1");
					}),
					T.Answer(DialogResult.OK, said));
				Assert.StartsWith("SMS message sent.", said[0]);
				// The message must be the last line of the file named by SMS_OUTBOX, as number,
				// tab, text.
				Assert.StartsWith("5551234\tAnn urge you try STQ.", File.ReadAllLines(StqFixture.Outbox).Last());
			});
		}

		[Fact]
		public void Job20_AddToHomeScreenWritesTheLayoutAndPointsTheSettingAtIt()
		{
			StqFixture.Gui(delegate() {
				// The layout is written to home.xml and the Scheme setting points at it with
				// backslashes. The copy must gain ' + STQ' in its title and the ticker plugin
				// after the first plugin.
				string dir = T.HomeLayout("home", "<home><title>Plain</title><plugin name=\"clock\"></plugin><plugin name=\"calendar\"></plugin></home>");
				Main main = T.Main("");
				T.Modal(() => T.Click(main, "menuItemHomeScreen"), T.Answer(DialogResult.Yes));
				string copy = dir.Replace('/', '\\') + "\\STQ.home.xml";
				Assert.True(T.Pump(() => copy.Equals(Registry.CurrentUser.OpenSubKey("ControlPanel\\Home").GetValue("Scheme"))));
				Assert.Equal("<home><title>Plain + STQ</title><plugin name=\"clock\"></plugin><plugin name=\"stockticker\" height=\"24\"></plugin>\r\n" +
					"<plugin name=\"calendar\"></plugin></home>", File.ReadAllText(Path.Combine(dir, "STQ.home.xml")));
			});
		}

		[Fact]
		public void Job21_DisplayOffStopsUpdatesOnRestartsThemAndThePluginUpdates()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM");
				// T.Main saved manual updates, so an interval is set here for the timer to restart
				// with.
				main.updateIntervalMarketOpen = 900000;
				Timer update = (Timer)T.Get(main, "updateTimer");
				byte[] off = new byte[8], on = { 0, 0, 0, 0, 0, 0, 1, 0 };
				// Files in the COREDLL_QUEUES folder feed device messages. The two 8-byte power
				// messages differ only at index 6: the first must stop the timer and clear lcdOn,
				// the second must restart the timer.
				File.WriteAllBytes(Path.Combine(StqFixture.Queues, "power"), off);
				Assert.True(T.Pump(() => !update.Enabled && !((PowerNotifications)T.Get(main, "pn")).lcdOn));
				File.WriteAllBytes(Path.Combine(StqFixture.Queues, "power"), on);
				Assert.True(T.Pump(() => update.Enabled));
				int before = T.Requests("quotes.csv?s=IBM&");
				File.WriteAllText(Path.Combine(StqFixture.Queues, "streqq"), "update");
				Assert.True(T.Pump(() => T.Requests("quotes.csv?s=IBM&") > before));
			});
		}

		[Fact]
		public void Job22_AFailedQuoteDownloadIsTriedThreeTimesThenNoticed()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM");
				System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
				// Starting and stopping a listener yields a loopback port with nothing listening,
				// so every download through it is refused; three tries must come before the
				// notice.
				System.Net.Sockets.TcpListener closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
				closed.Start();
				System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("127.0.0.1", ((System.Net.IPEndPoint)closed.LocalEndpoint).Port);
				closed.Stop();
				try {
					T.Click(main, "menuItemUpdate");
					Assert.True(T.Pump(() => T.Open<TransientMB>() != null));
					Assert.Equal(3, ((HttpRequestClass)T.Get(main, "newReq")).noOfTries);
				} finally {
					// Restoring the proxy lets later tests reach the finance server again.
					System.Net.WebRequest.DefaultWebProxy = proxy;
				}
			});
		}

		[Fact]
		public void Job23_TheLogTracesTheStartAndDecliningTheAgreementEnds()
		{
			StqFixture.Gui(delegate() {
				Registry.LocalMachine.DeleteSubKeyTree("Software\\stq", false);
				string path = Path.Combine(StqFixture.Install, "stqlog.txt"), running = null;
				T.Modal(() => Program.Main(), T.Step(() => T.MessageBox() != null, delegate() {
					// FileShare.ReadWrite lets the log be read while the program may still hold it
					// open for writing.
					using (StreamReader r = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
						running = r.ReadToEnd();
					}
				}), T.Answer(DialogResult.No));
				Assert.Contains(" +WelcomForm: welcomeTimerTick", running);
				Assert.Null(T.Setting("UpdateInterval"));
				string log = File.ReadAllText(path);
				Assert.Contains(" +Program:Main", log);
				Assert.Contains(" +WelcomForm: welcomeTimerTick", log);
				Assert.Contains(" -Program:Main", log);
			});
		}

		[Fact]
		public void Job24_SymbolsAndSettingsAreKeptBetweenRuns()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM");
				// A second Main built after Close must read the added symbol and the interval back
				// and not count as a new install.
				main.AddSymbols("XOM ");
				main.updateIntervalMarketOpen = 3600000;
				main.Close();
				Main again = new Main();
				Assert.False(again.newInstall);
				Assert.Equal(new[] { "IBM", "XOM" }, again.stocksArray.Cast<stockInfo>().Select(x => x.symbol));
				Assert.Equal(3600000, again.updateIntervalMarketOpen);
			});
		}
	}
}
