/*
 * Shows a news item's web page in an embedded browser after optionally stripping images, scripts,
 * div and span tags and stylesheet links. NewsBrowserNavigate stores the address and starts a
 * one-second timer. Each tick starts an HTTP request if none is pending, then polls it. When the
 * request is done, ParseNews filters the HTML and loads it from a local file. Failure, the
 * timeout, Back or Cancel stop the timer and set currNewsDone, so the next navigation can start a
 * fresh request.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace ticker_app
{
	public class NewsBrowser : Form
	{
		NewsHeadlines parentForm;
		HttpRequestClass newReq;
		string news;
		string address;
		int waitRespSec;
		System.ComponentModel.IContainer components;
		MainMenu mainMenu1;
		MenuItem menuItemBack;
		MenuItem menuItemCancel;
		Timer newsProgBarTimer;
		WebBrowser webBrowser1;
		bool currNewsDone = true;
		string workingDir = "";

		public NewsBrowser()
		{
			InitializeComponent();

			// Uses the first existing folder, falling back to \Windows\; each path ends in a
			// backslash so file names are appended directly.
			if (Directory.Exists (@"\Program Files\STQ")) {
				workingDir = @"\Program Files\STQ\";
			}
			else if (Directory.Exists (@"\Storage Card\Program Files\STQ")) {
				workingDir = @"\Storage Card\Program Files\STQ\";
			}
			else {
				workingDir = @"\Windows\";
			}
		}

		public void NewsBrowserTest()	{
			webBrowser1.DocumentText = "<html><body>this is a test</body></html>";
		}

		public void NewsBrowserNavigate (NewsHeadlines inParentForm, string addr)	{
			webBrowser1.DocumentText = "<html><body></body></html>";
			parentForm = inParentForm;
			address = addr;
			newsProgBarTimer.Enabled = true;
			// Restarts the timeout count and drops the previous request for the new download.
			waitRespSec = 0;
			newReq = null;
		}

		void MenuItemBackClick(object sender, EventArgs e)
		{
			newsProgBarTimer.Enabled = false;
			currNewsDone = true;
			Cursor.Current = Cursors.Default;
			parentForm.Focus();
		}

		void MenuItemCancelClick(object sender, EventArgs e)
		{
			newsProgBarTimer.Enabled = false;
			currNewsDone = true;
			Cursor.Current = Cursors.Default;
			parentForm.Focus();
		}

		void DownloadLongNews()
		{
			if (currNewsDone) {
				if (String.IsNullOrEmpty (address))
					return;
				if (address.Equals ("about:blank"))
					return;
				if (!address.StartsWith ("http://"))
					address = "http://" + address;
				newReq = new HttpRequestClass (WebReqType.LongNews, address);
				currNewsDone = false;
			}
		}

		/// <summary>
		/// Removes each span from startToken through the first endToken after it, both inclusive,
		/// ignoring case. For example, "a&lt;img src=x&gt;b" finds i=1 and end=11, removes 11
		/// chars, and leaves "ab". The search resumes at i, so adjacent tags also go, and it stops
		/// at a start token with no end token.
		/// </summary>
		void FilterTag (string startToken, string endToken)
		{
			int pos = 0;
			int i = 0;
			int end = 0;
			while (true) {
				i = news.IndexOf (startToken, pos, StringComparison.OrdinalIgnoreCase);
				if (i == -1)
					break;
				end = news.IndexOf (endToken, i, StringComparison.OrdinalIgnoreCase);
				if (end == -1)
					break;
				end = end + endToken.Length - 1;
				news = news.Remove (i, end - i + 1);
				pos = i;
			}
		}

		/// <summary>
		/// Removes each &lt;link ...&gt; tag whose brackets surround a "stylesheet" match. Such
		/// tags are dropped whole; other text is left alone. It stops at a link tag that has no
		/// closing bracket.
		/// </summary>
		void FilterCSS()
		{
			int pos = 0;
			int i = 0;
			int k = 0;
			int linkEnd = 0;
			while (true) {
				i = news.IndexOf ("stylesheet", pos, StringComparison.OrdinalIgnoreCase);
				if (i == -1)
					return;
				// Walks forward through link tags until one's brackets enclose the current match.
				for (; ;) {
					k = news.IndexOf ("<link", linkEnd, StringComparison.OrdinalIgnoreCase);
					if (k == -1)
						return;
					linkEnd = news.IndexOf (">", k, StringComparison.OrdinalIgnoreCase);
					if (linkEnd == -1)
						return;
					// A match before this tag lies outside every tag, so the next match is taken.
					if (i < k)
						i = news.IndexOf ("stylesheet", k, StringComparison.OrdinalIgnoreCase);
					if (i == -1)
						return;
					if (k < i && linkEnd > i)
						break;
				}
				news = news.Remove (k, linkEnd - k + 1);
				pos = linkEnd = k;
			}
		}

		void ParseNews()
		{
			// Save original HTML
			string origFilename = workingDir + "orig.htm";
			// Keeps an unfiltered copy, overwritten on each download.
			using (StreamWriter sw = new StreamWriter(origFilename)) {
				sw.Write (news);
				sw.Close();
			}

			// The filter switches are read from the parent form's own parent.
			if (parentForm.parentForm.browserNoPic)
				FilterTag ("<img", ">");
			if (parentForm.parentForm.browserNoScript)
				FilterTag ("<script", "</script>");
			if (parentForm.parentForm.browserNoSpan) {
				// Div tags lose only their markup and keep their content, while each span is cut
				// together with everything up to its closing tag.
				FilterTag ("<div", ">");
				FilterTag ("</div", ">");
				FilterTag ("<span", "</span>");
				FilterCSS();
			}

			string filename = workingDir + "tmp.htm";
			using (StreamWriter sw = new StreamWriter(filename)) {
				sw.Write (news);
				sw.Close();
			}
			webBrowser1.Navigate (new Uri ("file://" + filename));
			Cursor.Current = Cursors.Default;
		}

		void NewsProgBarTimerTick(object sender, EventArgs e)
		{
			Debug.WriteLine ("+NewsBrowser: NewsProgBarTimerTick");

			DownloadLongNews();
			if (newReq == null) {
				newsProgBarTimer.Enabled = false;
				return;
			}
			WebReqStatus reqStatus = newReq.IsDone();
			if (reqStatus == WebReqStatus.Done) {
				currNewsDone = true;
				newReq.GetLongNews (ref news);
				ParseNews();
				newsProgBarTimer.Enabled = false;
			}
			else if (reqStatus == WebReqStatus.Failed) {
				currNewsDone = true;
				newsProgBarTimer.Enabled = false;
			}
			else {
				// Post-increment compares the old count, so with 1000 ms ticks the download gives
				// up on roughly the 122nd pending tick.
				if (waitRespSec++ > 120) {
					Debug.WriteLine ("NewsBrowser: NewsProgBarTimerTick: download failed, 120 sec timeout");
					currNewsDone = true;
					newsProgBarTimer.Enabled = false;
				}
			}

			Debug.WriteLine ("-NewsBrowser: NewsProgBarTimerTick");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			mainMenu1 = new MainMenu();
			menuItemBack = new MenuItem();
			menuItemCancel = new MenuItem();
			newsProgBarTimer = new Timer();
			webBrowser1 = new WebBrowser();
			SuspendLayout();
			// mainMenu1
			mainMenu1.MenuItems.Add (menuItemBack);
			mainMenu1.MenuItems.Add (menuItemCancel);
			// menuItemBack
			menuItemBack.Text = "Back";
			menuItemBack.Click += new EventHandler (MenuItemBackClick);
			// menuItemCancel
			menuItemCancel.Text = "Cancel";
			menuItemCancel.Click += new EventHandler (MenuItemCancelClick);
			// newsProgBarTimer
			newsProgBarTimer.Interval = 1000;
			newsProgBarTimer.Tick += new EventHandler (NewsProgBarTimerTick);
			// webBrowser1
			webBrowser1.Dock = DockStyle.Fill;
			webBrowser1.Location = new Point (0, 0);
			webBrowser1.Name = "webBrowser1";
			webBrowser1.Size = new Size (176, 180);
			// NewsBrowser
			AutoScaleDimensions = new SizeF (96F, 96F);
			AutoScaleMode = AutoScaleMode.Dpi;
			AutoScroll = true;
			ClientSize = new Size (176, 180);
			Controls.Add (webBrowser1);
			Menu = mainMenu1;
			Name = "NewsBrowser";
			Text = "STQ [News Browser]";
			ResumeLayout (false);
		}
	}
}
