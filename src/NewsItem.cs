/*
 * Builds one news headline row: a numbered link-style title with a source line below it. Both rows
 * are placed on the parent headlines form's newsPanel rather than inside this control. The
 * constructor measures the text to give the title as many lines as it needs, and advances the
 * caller's running y offset sh past both rows. Clicking the title recolors it and passes its link
 * to the nb member of the form above the headlines form, then shows that member; focusing the
 * title reports this item to the headlines form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ticker_app
{
	/// <summary>
	/// Description of NewsItem.
	/// </summary>
	public class NewsItem : Control
	{
		private Label newsSource;
		public LinkLabel newsTitle;
		private string newsLink;
		
		NewsHeadlines parentForm;
		
		private int lineWidth;
		private int titleFontHeight;
        private int sourceFontHeight;
		private int titleWidth ,titleHeight;
		
		private int sbWidth = 6;
		
		/// <summary>
		/// On entry sh is the y position for this item; on return it is the position for the next
		/// item. num is the number shown before the title.
		/// </summary>
		public NewsItem (NewsHeadlines inParentForm, string source, string title, string link, ref int sh, int num)
		{
			parentForm = inParentForm;
			lineWidth = parentForm.myClientSize.Width - sbWidth - 2;
			
			Graphics formGraphics = this.CreateGraphics();
            Font smallTitleFont = new Font ("Segoe Condensed", 10.0f, FontStyle.Bold | FontStyle.Underline);
            Font smallSystemFont = new Font ("Segoe Condensed", 8.0f, FontStyle.Italic);
			titleFontHeight = (int)(formGraphics.MeasureString("A", smallTitleFont).Height*1.1);
            sourceFontHeight = (int)(formGraphics.MeasureString("A", smallSystemFont).Height*1.1);
            
            newsTitle = new LinkLabel();
            newsTitle.Font = smallTitleFont;
            newsTitle.Text = num.ToString() + ". " + title;
            titleWidth = (int)formGraphics.MeasureString (newsTitle.Text, newsTitle.Font).Width;
            // The line count is the measured width divided by lineWidth, plus one. A 400-pixel
            // title on a 232-pixel line gives 400/232 = 1, so 2 lines, which with 22-pixel lines
            // makes a 44-pixel title.
            titleHeight = (titleWidth/lineWidth+1)*titleFontHeight;
            newsTitle.Location = new Point (0, sh);
            newsTitle.Size = new Size (lineWidth, titleHeight);
            newsTitle.Click += new EventHandler (NewsTitleClick);
			newsTitle.GotFocus += new EventHandler (NewsTitleFocus);
			newsTitle.LostFocus += new EventHandler (NewsTitleDeFocus);
            parentForm.newsPanel.Controls.Add (newsTitle);
            sh += titleHeight;
            
            newsSource = new Label();
            newsSource.Font = smallSystemFont;
            newsSource.Text = source;
            newsSource.Location = new Point (0, sh);
            newsSource.Size = new Size (lineWidth, sourceFontHeight);
            parentForm.newsPanel.Controls.Add (newsSource);
            sh += sourceFontHeight;
            
            newsLink = link;
			formGraphics.Dispose();
		}
		
		// This function handles internal view news
		public void ViewNews()
		{
            // The recolor marks the headline as already opened.
            newsTitle.ForeColor = Color.DarkOrange;
            parentForm.parentForm.nb.NewsBrowserNavigate(parentForm, newsLink);
            parentForm.parentForm.nb.Show();
		}
		/// <summary>
		/// A parameterless overload, so ViewNews can also be triggered without an event.
		/// </summary>
		public void NewsTitleClick ()
		{
            ViewNews();		
		}
		// NewsTitleClick handles news clicks
        public void NewsTitleClick(object sender, EventArgs e)
        {
			ViewNews();
        }
        // NewsTitleFocus handles news focus
        public void NewsTitleFocus(object sender, EventArgs e)
        {
        	parentForm.FocusedNewsItem (this);
        }
        // NewsTitleDeFocus handles news defocus
        public void NewsTitleDeFocus(object sender, EventArgs e)
        {
        }
	}
}
