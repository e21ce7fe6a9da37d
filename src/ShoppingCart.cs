/*
 * Shows the store's purchase page in a browser that fills the form, loading it as soon as the form
 * is built. Done hands focus back to the opening form and closes this one; nothing is read back
 * from the page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ticker_app
{
	/// <summary>
	/// The store's purchase page for STQ, opened from RegisterForm's Secure Buy. The key comes
	/// from the store, not from this form.
	/// </summary>
	public class ShoppingCart : Form
	{
		public const string StoreUrl = "http://www.handango.com/buy?product=STQ";

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemDone;
		private System.Windows.Forms.WebBrowser webBrowser1;

		private Form parentForm;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemDone = new System.Windows.Forms.MenuItem();
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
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
			// webBrowser1
			// 
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.Location = new System.Drawing.Point(0, 0);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.Size = new System.Drawing.Size(176, 180);
			// 
			// ShoppingCart
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.webBrowser1);
			this.Menu = this.mainMenu1;
			this.Name = "ShoppingCart";
			this.Text = "STQ [Secure Buy]";
			this.ResumeLayout(false);
		}

		public ShoppingCart(Form inParentForm)
		{
			parentForm = inParentForm;
			InitializeComponent();
			webBrowser1.Navigate(StoreUrl);
		}

		private void MenuItemDoneClick(object sender, EventArgs e)
		{
			// Focus goes back to the opener before this form closes.
			parentForm.Focus();
			Close();
		}
	}
}
