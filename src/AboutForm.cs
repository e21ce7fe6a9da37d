/*
 * An about box that shows an icon, a bold title, a release label and a centred text block on a
 * beige background, with a single Done menu command. The constructor builds the designer layout,
 * then moves each control relative to the icon and to the client width reported by a separate
 * OverrideClientSize form. Done gives focus back to the Main form passed in and closes this one.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ticker_app
{
	/// <summary>
	/// About box showing the version and publisher.
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItemDone;

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox stqIcon;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;


        // parent form
        private Main parentForm;
        private OverrideClientSize myClientSize;

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemDone = new System.Windows.Forms.MenuItem();
            this.label3 = new System.Windows.Forms.Label();
            this.stqIcon = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemDone);
            // 
            // menuItemDone
            // 
            this.menuItemDone.Text = "Done";
            this.menuItemDone.Click += new System.EventHandler(this.MenuItemDoneClick);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
            this.label3.Location = new System.Drawing.Point(78, 34);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 24);
            this.label3.Text = "2.05.2";
            // 
            // stqIcon
            // 
            this.stqIcon.Image = ((System.Drawing.Image)(resources.GetObject("stqIcon.Image")));
            this.stqIcon.Location = new System.Drawing.Point(24, -1);
            this.stqIcon.Name = "stqIcon";
            this.stqIcon.Size = new System.Drawing.Size(48, 48);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
            this.label2.Location = new System.Drawing.Point(-6, 83);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(181, 80);
            this.label2.Text = "Stock Ticker Quotes On-The-Go\r\nCalvebex Inc\r\nCopyright 2007\r\nhttp://www.calvebex.example";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Segoe Condensed", 16F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(86, -1);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 24);
            this.label1.Text = "STQ ";
            // 
            // AboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Beige;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.stqIcon);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "AboutForm";
            this.Text = "STQ [About]";
            this.ResumeLayout(false);
		}


		/// <summary>
		/// Each position depends on an earlier one, so the steps must stay in this order. If the
		/// measured width is 240, the 48-pixel icon sits at (10,10). The title goes to x
		/// (240-48-10)/2 = 91, y 10. The release label goes below it at y 10+24 = 34. The 181-wide
		/// text goes to x (240-181)/2 = 29, y 10+48 = 58.
		/// </summary>
		public AboutForm(Main inParentForm)
		{
            parentForm = inParentForm;
            InitializeComponent();
            // The width comes from this new, unshown form, not from the about box itself, whose
            // designer client size is 176 by 180.
            myClientSize = new OverrideClientSize();

            // First Position STQ Icon
            int stqIconTop = 10;
            int stqIconLeft = 10;
            this.stqIcon.Location = new System.Drawing.Point(stqIconLeft, stqIconTop);

            // keep STQ title vertically near STQ icon
            int stqTitleTop = 10;
            // keep it in middle of screen
            int stqTitleLeft = (myClientSize.Width - this.stqIcon.Width - 10) / 2;
            this.label1.Location = new System.Drawing.Point(stqTitleLeft, stqTitleTop);

            // keep release near STQ Title
            int releaseTop = stqTitleTop + this.label1.Size.Height;
            int releaseLeft = stqTitleLeft;
            this.label3.Location = new System.Drawing.Point(releaseLeft, releaseTop);

            // keep text below STQ icon
            int textTop = stqIconTop + this.stqIcon.Height;
            // keep it centered
            int textLeft = (myClientSize.Width - this.label2.Size.Width) / 2;
            this.label2.Location = new System.Drawing.Point(textLeft, textTop);
		}
		#endregion

        private void MenuItemDoneClick(object sender, EventArgs e)
        {
            parentForm.Focus();
            this.Close();
        }
	}
}
