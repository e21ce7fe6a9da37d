/*
 * Shows a list of news headlines for the stock selected on the parent form, beneath a 24-pixel
 * painted title strip. UpdateForm, the Update menu item and the "More headlines..." link each
 * clear the list and build a new HttpRequestClass. A one-second timer then polls that request
 * until it finishes, fails or times out. On success, ParseNews turns each tab-separated line of
 * the response into a NewsItem stacked in a scrolling panel. The Left and Right keys switch to the
 * parent's sdf and sc forms. GradientFill and Win32Helper wrap the native GradientFill call from
 * coredll.dll to paint a two-colour rectangle on a Graphics surface.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace ticker_app {
    /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/Base/*' />
    public class NewsHeadlines : System.Windows.Forms.Form {
        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/MAX_NEWS_ITEMS/*' />
        private const int MAX_NEWS_ITEMS = 20;
        /// <summary>
        /// Height in pixels of the title strip that OnPaintBackground draws; newsPanel starts this
        /// far down and the download link is offset by it.
        /// </summary>
        private const int nhTitleHeight = 24;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItemBack;
        private System.Windows.Forms.MenuItem menuItemMenu;

        /// <summary>
        /// Polls the pending download once a second (Interval 1000 in InitializeComponent) instead
        /// of blocking the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer newsProgBarTimer;

        private System.Windows.Forms.MenuItem menuItemUpdate;
        private System.Windows.Forms.MenuItem menuItemView;
        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/parentForm/*' />
        public Main parentForm;
        /// <summary>
        /// Raw response text; filled by GetShortNews on success, consumed by ParseNews, then reset
        /// to null.
        /// </summary>
        private string news;
        private HttpRequestClass newReq;
        /// <summary>
        /// Item whose title the View menu item opens; null until FocusedNewsItem is first called.
        /// </summary>
        private NewsItem fni;
        private System.Collections.ArrayList newsItems;
        /// <summary>
        /// Headline count to request; starts at 10 and grows by 10 per "More headlines..." click,
        /// so the link disappears once it reaches MAX_NEWS_ITEMS.
        /// </summary>
        private int numOfNews = 10;

        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/newsPanel/*' />
        public System.Windows.Forms.Panel newsPanel;
        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/linkLabelDownload/*' />
        public System.Windows.Forms.LinkLabel linkLabelDownload;
        private System.Windows.Forms.LinkLabel linkLabelFake;
        private bool visited;

        /// <summary>
        /// Counts pending timer ticks, roughly seconds, since the last download started; used for
        /// the timeout in NewsProgBarTimerTick.
        /// </summary>
        private int waitRespSec;
        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/myClientSize/*' />
        public OverrideClientSize myClientSize;

        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/Dispose/*' />
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/InitializeComponent/*' />
        private void InitializeComponent() {
            mainMenu1 = new System.Windows.Forms.MainMenu();
            menuItemBack = new System.Windows.Forms.MenuItem();
            menuItemMenu = new System.Windows.Forms.MenuItem();

            newsProgBarTimer = new System.Windows.Forms.Timer();
            menuItemUpdate = new System.Windows.Forms.MenuItem();
            menuItemView = new System.Windows.Forms.MenuItem();
            SuspendLayout();
            //
            // mainMenu1
            //
            mainMenu1.MenuItems.Add(menuItemBack);
            mainMenu1.MenuItems.Add(menuItemMenu);
            //
            // menuItemBack
            //
            menuItemBack.Text = "Back";
            menuItemBack.Click +=
                new System.EventHandler(this.MenuItemBackClick);
            //
            // menuItemMenu
            //
            menuItemMenu.MenuItems.Add(menuItemView);
            menuItemMenu.MenuItems.Add(menuItemUpdate);
            menuItemMenu.Text = "Menu";
            //
            // menuItemView
            //
            menuItemView.Text = "View";
            menuItemView.Click +=
                new System.EventHandler(MenuItemViewClick);
            //
            // menuItemUpdate
            //
            menuItemUpdate.Text = "Update";
            menuItemUpdate.Click +=
                new System.EventHandler(MenuItemUpdateClick);
            newsProgBarTimer.Interval = 1000;
            newsProgBarTimer.Tick +=
                new System.EventHandler(NewsProgBarTimerTick);
            //
            // NewsHeadlines
            //
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            BackColor = System.Drawing.Color.Beige;
            AutoScroll = true;
            ClientSize = new System.Drawing.Size(176, 180);
            Menu = mainMenu1;
            Name = "NewsHeadlines";
            Text = "STQ [Stock Detail]";
            ResumeLayout(false);
        }

        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/NewsHeadlines/*' />
        public NewsHeadlines(Main inParentForm) {
            parentForm			= inParentForm;
            news				= null;

            InitializeComponent();
            myClientSize		= new OverrideClientSize();

            KeyPreview = true;
            KeyUp += NhKeyUpHandler;

            // InitializeComponent turned form scrolling on; it is turned off here so only
            // newsPanel scrolls and the title strip stays fixed.
            AutoScroll			= false;
            newsPanel			= new Panel();
            newsPanel.Location	= new Point(0, nhTitleHeight);
            // The panel fills the client area below the title strip, e.g. a height of 180 gives
            // 180 - 24 = 156.
            newsPanel.Size		= new Size(myClientSize.Width, myClientSize.Height - nhTitleHeight);
            newsPanel.AutoScroll = true;
            Controls.Add(newsPanel);

            linkLabelDownload		= new LinkLabel();
            linkLabelDownload.Name	= "linkLabelDownload";
            linkLabelDownload.Text	= "More headlines...";
            linkLabelDownload.TextAlign	= ContentAlignment.TopCenter;
            linkLabelDownload.Visible = true;

            // fake link label to catch focus when all showing news items are without a focus
            linkLabelFake			= new LinkLabel();
            linkLabelFake.Name		= "fake"; linkLabelFake.Text		= "";
            linkLabelFake.Visible	= true;
            linkLabelFake.Location	= new Point(0, 0);
            linkLabelFake.Size		= new Size(1, 1);
            // Focus changes on the hidden label trigger a repaint, because OnPaintBackground picks
            // its title image from whether this label is focused.
            linkLabelFake.GotFocus	+= FakeFocus;
            linkLabelFake.LostFocus	+= FakeDeFocus;
            newsPanel.Controls.Add(linkLabelFake);

            // empty ArrayList of news items
            newsItems				= new System.Collections.ArrayList();
        }

        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/Visited/*' />
        public bool Visited {
            // Set to true after a successful download and cleared by the Update menu item.
            set {
                visited = value;
            }
            get {
                return visited;
            }

        }

        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/UpdateForm/*' />
        public void UpdateForm() {
            // create new instance of NewsBrowser if necessary
            if (parentForm.nb == null) {
                // The parent's NewsBrowser is created here on first use and reused afterwards.
                parentForm.nb		= new NewsBrowser();
            }
            // empty ArrayList of news items
            newsItems.Clear();
            // clean newsPanel
            newsPanel.Controls.Clear();
            // Controls.Clear also removed the focus-catching label, so it is added back before it
            // takes focus.
            newsPanel.Controls.Add(linkLabelFake);
            // fake link label to catch focus when all showing news items are without a focus
            linkLabelFake.Focus();
            // A fresh load always restarts at 10 headlines, discarding any count raised by the
            // "More headlines..." link.
            numOfNews			= 10;	// download 10 items
            DownloadShortNews();
            // start timer
            newsProgBarTimer.Enabled = true;
            // The Forms timer ticks on the UI thread, so this reset happens before the first tick
            // can read the counter.
            waitRespSec			= 0;
        }

        private void DownloadShortNews() {
            // get instance from main
            stockInfo si;
            // Reads the stock at the detail form's stockIndex, so sdf must exist and point at a
            // valid entry of stocksArray.
            si					= (stockInfo) parentForm.stocksArray[parentForm.sdf.stockIndex];
            Text				= "STQ [" + si.symbol + " news]";
            // Replaces any earlier request object; the timer polls only this newest one.
            newReq				= new HttpRequestClass(WebReqType.ShortNews, si.symbol, numOfNews);
        }

        private void MenuItemBackClick(object sender, EventArgs e) {
            Cursor.Current		= Cursors.Default;
            // Stops polling so a pending download no longer updates this form after leaving it.
            newsProgBarTimer.Enabled = false;
            parentForm.Focus();
        }

        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/FocusedNewsItem/*' />
        public void FocusedNewsItem(NewsItem ni) {
            // Remembers the item passed in; MenuItemViewClick acts on the last one stored.
            fni					= ni;
        }

        private void MenuItemViewClick(object sender, EventArgs e) {
            if (fni != null) {
                fni.NewsTitleClick();
            }
        }

        private void ParseNews() {
            Debug.WriteLine("+NewsHeadlines: ParseNews: begin parsing");
            // Reads the response line by line and stops at the end of the text or at the first
            // empty line.
            StringReader sr		= new StringReader(news);
            string line;
            int y				= 0;
            int index			= 1;

            // line example:
            // Sun May 29 04:22:00 2005	FBIAF	*FBI		News articles from the Federal Reserve Board (FBIAF)	Top Rs News on Bond Sale,Stocks,the World Bank : KULALUMPUR: The Malaysianringgit and local shares closed slightly higher Thursday following the country's first global bond issue in nine years.  The issuance of the 1.63 billion ringgit ($428 million)- or about $7 billion - ten-year bond - had been well-received with demand in excess of  21.3 billion ringgit, according to Reuters.   The sell out  on the offshore market indicates international investors' confidence in the Malaysianeconomy and will ultimately reduce the country's cost of borrowing, say analysts.  Reuters also noted that government officials have already hinted at a second issue sometime soon.
            while ((line = sr.ReadLine()) != null && line.Length > 0) {
                string[] parts	= line.Split('\t');
                // Fields are date text, link, title, timestamp and source; lines with fewer than
                // five fields are skipped without adding an item.
                if (parts.Length >= 5) {
                    string dt	= parts[0];
                    string link	= parts[1];
                    string title = parts[2];
                    string ts	= parts[3];
                    string source = parts[4];
                    string[] linkparts = link.Split('*');
                    // A link like "*http://..." keeps only the part after the '*'. A link without
                    // '*' is kept unchanged.
                    if (linkparts.Length >= 2) { link = linkparts[1]; }

                    Int64 l;
                    try {
                        // The timestamp is read as whole seconds and scaled to DateTime ticks of
                        // 100 ns each, e.g. "60" gives 600,000,000 ticks.
                        l	= (Convert.ToInt64(ts) * 10000000L);
                    } catch {
                        Debug.WriteLine("NewsHeadlines: ParseNews: error -- cannot convert timestamp");
                        // A non-numeric timestamp falls back to 0 ticks, the DateTime minimum, so
                        // the line still produces an item.
                        l	= 0;
                    }
                    DateTime utcDatetime = new DateTime(l, DateTimeKind.Utc);
                    DateTime localDatetime = utcDatetime.ToLocalTime();
                    // Builds a label like "5/29, 04:22": month and day unpadded, hour and minute
                    // padded to two digits.
                    ts	= localDatetime.Month + "/" + localDatetime.Day + ", " +
                        String.Format("{0:D2}", localDatetime.Hour) + ":" +
                        String.Format("{0:D2}", localDatetime.Minute);
                    // y starts at 0 and is passed by reference to each item; whatever value it
                    // holds after the loop places the link below the list. index numbers the items
                    // from 1.
                    newsItems.Add(new NewsItem(this, ts + " " + source, title, link, ref y, index++));
                }
            }

            // At 10 requested items the link is added; after one click the count is 20, which is
            // not below MAX_NEWS_ITEMS, so it is left out.
            if (numOfNews < MAX_NEWS_ITEMS) {
                linkLabelDownload.Location = new Point(0, (y + nhTitleHeight));
                linkLabelDownload.Size	= new Size((myClientSize.Width - 6 - 2), 20);
                // Removing the handler before adding it keeps a single subscription, although
                // ParseNews runs after every download and reuses the same label.
                linkLabelDownload.Click -= new System.EventHandler(LinkLabelDownloadClick);
                linkLabelDownload.Click += new System.EventHandler(LinkLabelDownloadClick);
                // A large tab index puts the link after the news items in keyboard order.
                linkLabelDownload.TabIndex = 500;
                newsPanel.Controls.Add(linkLabelDownload);
            }
            news				= null;
            Debug.WriteLine("-NewsHeadlines: ParseNews: end parsing");
            return;
        }

        private void NewsProgBarTimerTick(object sender, EventArgs e) {
            Debug.WriteLine("+NewsHeadlines: NewsProgBarTimerTick");
            // Three outcomes per tick: Done parses and stops, Failed shows a TransientMB and
            // stops, anything else counts toward the timeout.
            WebReqStatus status = newReq.IsDone();
            if (status == WebReqStatus.Done) {
                Debug.WriteLine("NewsHeadlines: news headlines downloaded");
                // visited is set before parsing, so it is true even if the response yields no
                // items.
                newReq.GetShortNews(ref news);
                visited			= true;
                ParseNews();
                newsProgBarTimer.Enabled = false;
            } else {
                if (status == WebReqStatus.Failed) {
                    Debug.WriteLine("NewsHeadlines: news headlines download failed");
                    newsProgBarTimer.Enabled = false;
                    TransientMB mbw = new TransientMB();
                    mbw.Show();
                } else {
                    // Post-increment: the check passes when the counter was already 120, i.e. on
                    // the 121st pending tick, about two minutes.
                    if (waitRespSec++ >= 120) {
                        Debug.WriteLine("NewsHeadlines: news headlines download failed, 120 sec timeout");
                        newsProgBarTimer.Enabled = false;
                        TransientMB mbw = new TransientMB();
                        mbw.Show();
                    }
                }
            }
            Debug.WriteLine("-NewsHeadlines: NewsProgBarTimerTick");
        }

        public void FakeFocus(object sender, EventArgs e) {
            // Repaints so the title strip switches to the focused image.
            Invalidate();
        }

        public void FakeDeFocus(object sender, EventArgs e) {
            Invalidate();
        }

        private void LinkLabelDownloadClick(object sender, EventArgs e) {
            // empty ArrayList of news items
            newsItems.Clear();
            // clean newsPanel
            newsPanel.Controls.Clear();
            newsPanel.Controls.Add(linkLabelFake);
            // fake link label to catch focus when all showing news items are without a focus
            linkLabelFake.Focus();
            // Widens the request by 10 instead of fetching only the next page, so the list is
            // rebuilt from the start.
            numOfNews			= numOfNews + 10;
            DownloadShortNews();
            // start timer
            newsProgBarTimer.Enabled = true;
            waitRespSec			= 0;
        }

        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/OnPaintBackground/*' />
        protected override void OnPaintBackground(PaintEventArgs e) {
            // The title strip is composed off-screen at full client width and 24 px high, then
            // drawn in one call.
            Bitmap buffer		= new Bitmap(ClientRectangle.Width, nhTitleHeight);
            Graphics drawingSurface = Graphics.FromImage(buffer);

            Assembly assem		= Assembly.GetExecutingAssembly();
            AssemblyName nameOfAssem = assem.GetName();

            Bitmap backgroundImage;
            // The plain title image is used when the hidden label holds focus; the "_dh" variant
            // is used otherwise.
            if (linkLabelFake.Focused) {
                backgroundImage	= new Bitmap(Assembly.GetExecutingAssembly().
                    GetManifestResourceStream(nameOfAssem.Name + ".glass_title_news.png"));
            } else {
                backgroundImage	= new Bitmap(Assembly.GetExecutingAssembly().
                    GetManifestResourceStream(nameOfAssem.Name + ".glass_title_news_dh.png"));
            }
            // The image is stretched to the width from myClientSize and the strip height, whatever
            // its own pixel size.
            Rectangle ImgDest	= new Rectangle(0, 0, myClientSize.Width, nhTitleHeight);
            Rectangle ImgSrc	= new Rectangle(0, 0, backgroundImage.Width, backgroundImage.Height);
            drawingSurface.DrawImage(backgroundImage, ImgDest, ImgSrc, GraphicsUnit.Pixel);

            // Only the title strip is painted; the rest of the client area is covered by
            // newsPanel.
            e.Graphics.DrawImage(buffer, 0, 0);
            drawingSurface.Dispose();
            buffer.Dispose();
            backgroundImage.Dispose();
        }

        /// <include file='doc/NewsHeadlines.xml' path='NewsHeadlines/NhKeyUpHandler/*' />
        protected void NhKeyUpHandler(object sender, System.Windows.Forms.KeyEventArgs e) {
            // 'left' key or 'right' key
            if (e.KeyCode == System.Windows.Forms.Keys.Left) {
                Cursor.Current = Cursors.Default;
                newsProgBarTimer.Enabled = false;
                // The detail form reloads only if it has never loaded; otherwise it is shown with
                // its existing content.
                if (parentForm.sdf.Visited == false) { parentForm.sdf.UpdateForm(false); }
                parentForm.sdf.Show();
            } else if (e.KeyCode == System.Windows.Forms.Keys.Right) {
                Cursor.Current = Cursors.Default;
                newsProgBarTimer.Enabled = false;
                // Same pattern for sc: reload only if not visited, then show.
                if (parentForm.sc.Visited == false) { parentForm.sc.UpdateForm(); }
                parentForm.sc.Show();
            }
        }
        
        private void MenuItemUpdateClick(object sender, EventArgs e) {
            // Clearing Visited before UpdateForm makes the form count as unloaded until the next
            // successful download.
            Visited = false;
            UpdateForm();
        }

    }


    /// <include file='doc/GradientFill.xml' path='GradientFill/Base/*' />
    public sealed class GradientFill {
        public GradientFill() { }

        /// <include file='doc/GradientFill.xml' path='GradientFill/FillDirection/*' />
        public enum FillDirection { LeftToRight = 0, TopToBottom = 1 };

        /// <include file='doc/GradientFill.xml' path='GradientFill/Fill/*' />
        public static bool Fill(Graphics gr, Rectangle rc, Color startColor,
            Color endColor, FillDirection fillDir) {
            // setup the end points that are to be 
            // filled.
            Win32Helper.TRIVERTEX[] tVertexArray = new Win32Helper.TRIVERTEX[2];
            // One vertex at the top-left corner with the start colour and one at the bottom-right
            // corner with the end colour.
            tVertexArray[0] = new Win32Helper.TRIVERTEX(rc.X, rc.Y, startColor);
            tVertexArray[1] = new Win32Helper.TRIVERTEX(rc.Right, rc.Bottom, endColor);
            // A single rectangle joining vertex 0 and vertex 1; fillDir, 0 or 1, picks horizontal
            // or vertical shading.
            Win32Helper.GRADIENT_RECT[] gRect = new Win32Helper.GRADIENT_RECT[1] {
                new Win32Helper.GRADIENT_RECT(0, 1)
            };

            // The native call draws on the raw device context, which must be released through
            // ReleaseHdc before gr is used again.
            IntPtr hdc = gr.GetHdc();
            bool retVal = Win32Helper.GradientFill(hdc, tVertexArray, (uint)tVertexArray.Length,
                gRect, (uint)gRect.Length, (uint)fillDir);
            // The assertion only fires in debug builds; in release the result is simply returned.
            System.Diagnostics.Debug.Assert(retVal, String.Format("GradientFill failed: {0}",
                System.Runtime.InteropServices.Marshal.GetLastWin32Error()));
            gr.ReleaseHdc(hdc);

            return retVal;
        }
    }

    /// <summary>
    /// The Win32 gradient fill that GradientFill calls, from coredll.dll.
    /// </summary>
    public sealed class Win32Helper {
        public struct TRIVERTEX {
            public int x;
            public int y;
            public ushort Red;
            public ushort Green;
            public ushort Blue;
            public ushort Alpha;
            // Colour channels are 16 bits wide, the 8-bit value in the high byte.
            public TRIVERTEX(int x, int y, Color color) {
                this.x = x;
                this.y = y;
                // For example R = 255 becomes 0xFF00 (65280) and R = 0 stays 0.
                Red = (ushort)(color.R << 8);
                Green = (ushort)(color.G << 8);
                Blue = (ushort)(color.B << 8);
                Alpha = (ushort)(color.A << 8);
            }
        }

        public struct GRADIENT_RECT {
            public uint UpperLeft;
            public uint LowerRight;
            public GRADIENT_RECT(uint upperLeft, uint lowerRight) {
                UpperLeft = upperLeft;
                LowerRight = lowerRight;
            }
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the native error in the assertion
        /// message.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
        public static extern bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex,
            GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);
    }
}
