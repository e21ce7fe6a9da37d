/*
 * Unit tests that pin down quote parsing, market hours, symbol adding, sorting, list navigation,
 * the trial period, HTML filtering and the notices each form shows when a lookup finds nothing or
 * a download fails. Most tests build a Main, drive it through keys, clicks or direct calls, then
 * poll for the result. Several tests swap the process-wide default web proxy or rewrite registry
 * keys. Sharing the "STQ" xUnit collection keeps these tests from running in parallel and seeing
 * each other's global state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ticker_app.Tests
{
	/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
	[Collection("STQ")]
	public class RuleTests
	{
		/// <summary>
		/// Builds Main directly once T.Settings has the space-separated symbol list, for tests that
		/// call parsing or sorting methods without going through T.Main.
		/// </summary>
		static Main Unshown(string symbols)
		{
			T.Settings(symbols);
			return new Main();
		}

		[Fact]
		public void QuotesCsvKeepsQuotedCommasReadsNAAsZeroAndDerivesTheChange()
		{
			StqFixture.Gui(delegate() {
				Main main = Unshown("IMO XYZ");
				// The fourteenth field holds a quoted comma that must not split the name, and the
				// last two fields land in ask and then bid. In the XYZ row every numeric field is
				// N/A, which becomes 0 in the numeric fields but stays as text in bid.
				main.ParseQuotes("\"IMO\",71.50,\"12/11/2026\",\"4:00pm\",+0.20,71.30,71.90,71.10,612000,47.88,74.52,7.41,9.65,\"Imperial Oil, Limited\",71.52,71.48\r\n" +
					"\"XYZ\",N/A,\"N/A\",\"N/A\",N/A,N/A,N/A,N/A,N/A,N/A,N/A,N/A,N/A,\"XYZ\",N/A,N/A\r\n");
				stockInfo imo = T.Stock(main, "IMO"), xyz = T.Stock(main, "XYZ");
				Assert.Equal("Imperial Oil, Limited", imo.name);
				Assert.Equal("71.48", imo.bid);
				Assert.Equal("71.52", imo.ask);
				Assert.Equal(612000, imo.volume);
				Assert.Equal(71.30, imo.prevCls, 6);
				// The change is derived from the change field over the previous close: 0.20 /
				// 71.30 is about 0.002805.
				Assert.Equal(0.20 / 71.30, imo.changePerc, 6);
				Assert.True(imo.updated && imo.movingUp);
				Assert.Equal(0, xyz.lastTrade);
				Assert.Equal(0, xyz.changePerc);
				Assert.Equal("N/A", xyz.bid);
				// The price falls from 71.50 to 71.40, so the row still counts as updated but is
				// no longer moving up.
				main.ParseQuotes("\"IMO\",71.40,\"12/11/2026\",\"4:01pm\",+0.10,71.30,71.90,71.10,612000,47.88,74.52,7.41,9.64,\"Imperial Oil, Limited\",71.42,71.38\r\n");
				Assert.True(imo.updated && !imo.movingUp);
				// Only the time differs from the previous row, which leaves updated false.
				main.ParseQuotes("\"IMO\",71.40,\"12/11/2026\",\"4:02pm\",+0.10,71.30,71.90,71.10,612000,47.88,74.52,7.41,9.64,\"Imperial Oil, Limited\",71.42,71.38\r\n");
				Assert.False(imo.updated);
			});
		}

		[Fact]
		public void MarketIsOpenOnWeekdaysFromNineThirtyToFourInNewYork()
		{
			StqFixture.Gui(delegate() {
				Main main = Unshown("");
				// Each time is built in UTC, so the check itself must convert to New York time,
				// including daylight saving.
				Func<int, int, int, int, int, bool> open = (mo, d, h, mi, y) => main.IsMarketOpen(new DateTime(y, mo, d, h, mi, 0, DateTimeKind.Utc));
				// 14:30 UTC in December is 9:30 at UTC-5; one minute earlier is closed.
				Assert.True(open(12, 14, 14, 30, 2026));    // Monday 9:30 EST
				Assert.False(open(12, 14, 14, 29, 2026));
				Assert.True(open(12, 14, 20, 59, 2026));    // 15:59 EST
				Assert.False(open(12, 14, 21, 0, 2026));    // 16:00 EST
				// In July, 13:30 UTC is 9:30 at UTC-4, which shows the summer offset is applied.
				Assert.True(open(7, 6, 13, 30, 2026));      // Monday 9:30 EDT
				Assert.False(open(12, 12, 16, 0, 2026));    // Saturday
				// With usMarket off, noon UTC on a Monday counts as open, but a Sunday still does
				// not.
				main.usMarket = false;
				Assert.True(open(12, 14, 12, 0, 2026));
				Assert.False(open(12, 13, 12, 0, 2026));    // Sunday
			});
		}

		[Fact]
		public void AddingSymbolsSkipsThoseAlreadyListedAndFetchesOnlyTheNew()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM");
				// IBM is already listed and XOM appears twice with a trailing space, so only one
				// XOM entry is added.
				main.AddSymbols("IBM XOM XOM ");
				Assert.Equal(new[] { "IBM", "XOM" }, main.stocksArray.Cast<stockInfo>().Select(s => s.symbol));
				// Only the new symbol is requested, and only that row is marked updated
				// afterwards.
				Assert.True(T.Pump(() => T.Requests("quotes.csv?s=XOM&") == 1 && T.Quoted(main)));
				Assert.Equal(new[] { "XOM" }, main.stocksArray.Cast<stockInfo>().Where(s => s.updated).Select(s => s.symbol));
				// A null argument adds nothing and does not throw.
				main.AddSymbols(null);
				Assert.Equal(2, main.stocksArray.Count);
			});
		}

		[Fact]
		public void SortByChangePercentInBothDirections()
		{
			StqFixture.Gui(delegate() {
				Main main = Unshown("A B C");
				double[] perc = { 0.01, -0.02, 0.005 };
				for (int i = 0; i < 3; i++) ((stockInfo)main.stocksArray[i]).changePerc = perc[i];
				// Ascending change percent puts B (-0.02) first, then C (0.005), then A (0.01);
				// passing false reverses the order.
				main.slv.UpdateSortMethod(SortMethod.ByChangePerc);
				Assert.Equal(new[] { "B", "C", "A" }, T.Listed(main));
				main.slv.UpdateSortMethod(false);
				Assert.Equal(new[] { "A", "C", "B" }, T.Listed(main));
			});
		}

		[Fact]
		public void DetailUpFromTheFirstRowSelectsTheTitle()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM");
				// Return opens the detail list with nothing selected; pressing Up after one Down
				// goes back to -1 and sets reachedTitle.
				T.Key(main.slv, Keys.Return);
				OwnerDrawnList dlv = (OwnerDrawnList)T.Get(main.sdf, "dlv");
				Assert.Equal(-1, dlv.SelectedIndex);
				T.Key(dlv, Keys.Down);
				Assert.False((bool)T.Get(main.sdf, "reachedTitle"));
				T.Key(dlv, Keys.Up);
				Assert.Equal(-1, dlv.SelectedIndex);
				Assert.True((bool)T.Get(main.sdf, "reachedTitle"));
			});
		}

		/// <summary>
		/// Shows the form and reads its text through the lambda given to T.Pump, keeping the last
		/// value read. The form is disposed before returning, so each call consumes its form.
		/// </summary>
		static string Shows(Form f, Func<string> text)
		{
			f.Show();
			string shown = null;
			T.Pump(() => !string.IsNullOrEmpty(shown = text()));
			f.Dispose();
			return shown;
		}

		static string Label(Form f)
		{
			return Shows(f, () => T.Labels(f));
		}

		static string TextBox(ComInfo f)
		{
			return Shows(f, () => ((TextBox)T.Get(f, "textBox1")).Text);
		}

		[Fact]
		public void EachLookUpSaysWhenItFindsNothing()
		{
			StqFixture.Gui(delegate() {
				Main main = Unshown("IBM");
				// Both an unknown query and one with no match in the chosen market produce the
				// same label.
				Assert.Equal("No symbol found!", Label(new SymbolLookUpResult(new SymbolLookUp(main), "zzzz", "Stock", "US & Canada")));
				Assert.Equal("No symbol found!", Label(new SymbolLookUpResult(new SymbolLookUp(main), "sap", "Stock", "US & Canada")));
				Assert.Equal("No symbol found!", Label(new Competitors(main.sdf, "ZZZZ")));
				Assert.Equal("Most Actives data not available!", Label(new MostActives(main, "http://finance.yahoo.com/q/pr?s=IBM", "t")));
				Assert.Equal("Most Actives data not available!", Label(new MostActives(main, "http://finance.yahoo.com/dnh?s=ZZZZ&n=1", "t")));
				Assert.Equal("No Business Summary found!", TextBox(new ComInfo(main.sdf, "ZZZZ")));
			});
		}

		[Fact]
		public void EachDownloadFormSaysWhenTheDownloadFails()
		{
			StqFixture.Gui(delegate() {
				Main main = Unshown("IBM");
				Assert.Equal("Downloading failed!", Label(new MostActives(main, "http://finance.yahoo.com/actives?e=zz", "t")));
				IWebProxy proxy = WebRequest.DefaultWebProxy;
				// A proxy on port 1 of the loopback address makes each request fail to connect.
				// The finally block restores the default so later tests in the collection still
				// reach the network.
				WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 1);
				try {
					Assert.Equal("Symbol lookup failed!", Label(new SymbolLookUpResult(new SymbolLookUp(main), "ibm", "Stock", "US & Canada")));
					Assert.Equal("Competitors lookup failed!", Label(new Competitors(main.sdf, "IBM")));
					Assert.Equal("Download company info failed!", TextBox(new ComInfo(main.sdf, "IBM")));
				} finally {
					WebRequest.DefaultWebProxy = proxy;
				}
			});
		}

		[Fact]
		public void PreAfterHoursShowsADropAndSaysWhenThereIsNone()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("ORCL ^DJI");
				T.Key(main.slv, Keys.Return);
				StockDetailForm sdf = main.sdf;
				// For the first symbol the pre/after-hours view replaces the detail rows: row 2
				// becomes "Time" and row 3 shows a negative change drawn in red.
				T.Click(sdf, "menuItemAfterHours");
				Assert.True(T.Pump(() => ((itemInfo)sdf.detailItems[2]).col1Str == "Time"));
				Assert.StartsWith("-", ((itemInfo)sdf.detailItems[3]).col2Str);
				Assert.Equal(Color.Red, ((itemInfo)sdf.detailItems[3]).col2Color);
				List<string> said = new List<string>();
				T.Key(main.slv, Keys.Down);
				T.Key(main.slv, Keys.Return);
				// The second symbol has no such quote, so a modal box appears instead; its text is
				// captured before it is answered with OK.
				T.Modal(() => T.Click(sdf, "menuItemAfterHours"), T.Answer(DialogResult.OK, said));
				Assert.Equal("After Hours/Pre-Market quote not available!", said[0]);
			});
		}

		[Fact]
		public void KeyCheckRefusesWrongEmptyAndDecoyPairs()
		{
			StqFixture.Gui(delegate() {
				Main main = Unshown("");
				// Wrong, empty and null pairs are all refused.
				Assert.False(main.KeyCheck("someone@example.com", "0123456789abcdef"));
				Assert.False(main.KeyCheck("", ""));
				Assert.False(main.KeyCheck("someone@example.com", ""));
				Assert.False(main.KeyCheck(null, null));
				Assert.False(main.KeyCheck("w95aozwraoo", "dfiajq98432adsfa"));
				Assert.False(main.KeyCheck("Ysdf2k49sUq", "a984ewfoaqkakasl"));
			});
		}

		[Fact]
		public void TheTrialCountsFiveDaysFromTheFirstRun()
		{
			StqFixture.Gui(delegate() {
				// The first run is dated four days back, leaving 5 − 4 = 1 day. Five days back
				// leaves none and opens RegisterForm, which is closed through its Done item.
				T.Settings("", DateTime.Now.AddDays(-4).ToString("yyyy-MM-dd"));
				Main main = new Main();
				Assert.True(main.CheckRegistration());
				Assert.Equal("(1 days left)", main.daysLeft);
				T.Settings("", DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd"));
				main = new Main();
				T.Modal(() => Assert.False(main.CheckRegistration()), T.On<RegisterForm>(f => T.Click(f, "menuItemDone")));
				Assert.Equal("(trial expired)", main.daysLeft);
				// Removing the key makes the next Main a new install, starting a full five days
				// and writing today's date as FirstRun.
				Registry.LocalMachine.DeleteSubKeyTree("Software\\stq", false);
				main = new Main();
				Assert.True(main.newInstall);
				Assert.True(main.CheckRegistration());
				Assert.Equal("(5 days left)", main.daysLeft);
				Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), T.Setting("FirstRun"));
			});
		}

		[Fact]
		public void TellAFriendWithNoNumberSaysItCannotBeSent()
		{
			StqFixture.Gui(delegate() {
				List<string> said = new List<string>();
				// Sending with no number entered shows a modal error, which is captured.
				T.Modal(() => new TellFriend().ShowDialog(), T.On<TellFriend>(f => T.Click(f, "menuItem1")), T.Answer(DialogResult.OK, said));
				Assert.Equal("SMS message cannot be sent. Please try again.", said[0]);
			});
		}

		[Fact]
		public void HomeScreenIsLeftAloneWhenTheLayoutHasTheTickerAlready()
		{
			StqFixture.Gui(delegate() {
				string dir = T.HomeLayout("home2", "<home><title>T</title><plugin name=\"StockTicker\"></plugin></home>");
				object scheme = Registry.CurrentUser.OpenSubKey("ControlPanel\\Home").GetValue("Scheme");
				// The existing layout names the plugin as "StockTicker" while the added plugin
				// uses lower case. No layout file is written and the Scheme value is unchanged, so
				// the match ignores case.
				new HomeScreenLayout().AddPlugin("<plugin name=\"stockticker\"></plugin>", 1);
				Assert.False(File.Exists(Path.Combine(dir, "STQ.home.xml")));
				Assert.Equal(scheme, Registry.CurrentUser.OpenSubKey("ControlPanel\\Home").GetValue("Scheme"));
			});
		}

		[Fact]
		public void TheBrowserDropsOnlyStylesheetLinksAndStopsAtAnUnclosedTag()
		{
			StqFixture.Gui(delegate() {
				NewsBrowser nb = new NewsBrowser();
				System.Reflection.FieldInfo news = typeof(NewsBrowser).GetField("news", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
				// The private news field is set through reflection. Only the stylesheet link is
				// removed, matched in upper case too, and the icon link stays.
				news.SetValue(nb, "<link rel=\"icon\" href=\"i.ico\"><p>a</p><LINK REL=\"stylesheet\" href=\"s.css\"><p>b</p>");
				T.Call(nb, "FilterCSS");
				Assert.Equal("<link rel=\"icon\" href=\"i.ico\"><p>a</p><p>b</p>", news.GetValue(nb));
				// A stylesheet link with no closing bracket is left as it is.
				news.SetValue(nb, "<p>a</p><link rel=\"stylesheet\" href=\"s.css\"");
				T.Call(nb, "FilterCSS");
				Assert.Equal("<p>a</p><link rel=\"stylesheet\" href=\"s.css\"", news.GetValue(nb));
				// The closed img tag is removed and the unclosed one after it is kept.
				news.SetValue(nb, "a<img src=1>b<IMG src=2");
				T.Call(nb, "FilterTag", "<img", ">");
				Assert.Equal("ab<IMG src=2", news.GetValue(nb));
			});
		}

		[Fact]
		public void MostActivesListsTheFirstRowOfAPageWithoutAHeader()
		{
			StqFixture.Gui(delegate() {
				Main main = Unshown("");
				// The page has a single data row with no header row, and it must still yield the
				// first checkbox.
				string page = "<table><tr class=\"alt\"><td class=\"first\"><a href=\"/q?s=ORCL\">ORCL</a></td><td class=\"second name\">Oracle Corporation</td></tr></table>";
				MostActives f = null;
				T.Stall(() => f = new MostActives(main, "http://finance.yahoo.com/actives?e=o", "t"),
					"HTTP/1.1 200 OK\r\nContent-Length: " + page.Length + "\r\n\r\n" + page, "").Set();
				Assert.Equal("ORCL", Shows(f, () => T.Get(f, "symbBox") == null ? null : ((CheckBox[])T.Get(f, "symbBox"))[0].Text));
			});
		}

		[Fact]
		public void AChartChosenWhileTheLastOneDownloadsFailsTheOldAndShowsTheNew()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM");
				T.Key(main.slv, Keys.Return);
				StockChart sc = main.sc;
				sc.UpdateForm();
				Assert.True(T.Pump(() => T.Get(sc, "chartBmp") != null));
				HttpRequestClass stalled = null;
				System.Threading.ManualResetEvent rest = T.Stall(delegate() {
					T.Click(sc, "menuItem1Day");
					stalled = (HttpRequestClass)T.Get(sc, "newReq");
				}, "HTTP/1.1 200 OK\r\nContent-Length: 2000\r\n\r\n" + new string('x', 1000), new string('x', 1000));
				int before = T.Requests("z?s=IBM&t=5y");
				T.Click(sc, "menuItem5Yr");
				rest.Set();
				// Releasing the rest of the data lets the superseded request finish as Failed. The
				// five-year request is then sent and the progress timer stops.
				Assert.True(T.Pump(() => stalled.IsDone() == WebReqStatus.Failed));
				Assert.True(T.Pump(() => T.Requests("z?s=IBM&t=5y") > before && !((Timer)T.Get(sc, "chartProgBarTimer")).Enabled));
			});
		}

		[Fact]
		public void AChartOrHeadlinesThatFailShowTheNotice()
		{
			StqFixture.Gui(delegate() {
				Main main = T.Main("IBM");
				// ZZZZ has no chart, so the chart form shows a TransientMB notice, which is
				// disposed before the headlines check.
				main.AddSymbols("ZZZZ ");
				T.Key(main.slv, Keys.Down);
				T.Key(main.slv, Keys.Return);
				main.sc.UpdateForm();
				Assert.True(T.Pump(() => T.Open<TransientMB>() != null));
				T.Open<TransientMB>().Dispose();
				IWebProxy proxy = WebRequest.DefaultWebProxy;
				WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 1);
				try {
					// With the dead proxy in place, the headlines download fails and must show the
					// same notice.
					main.nh.UpdateForm();
					Assert.True(T.Pump(() => T.Open<TransientMB>() != null));
				} finally {
					WebRequest.DefaultWebProxy = proxy;
				}
			});
		}
	}
}
