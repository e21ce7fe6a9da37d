/*
 * An options dialog that edits three settings stored on the Main form: the update interval in
 * milliseconds (-1 means manual), whether the US or world market is used, and the streaming flag.
 * The constructor first writes defaults when told this is a new install. It then selects the combo
 * items that match the current values. The OK handler maps the selected items back to values and
 * closes the form. The item strings must match exactly across InitializeComponent, the constructor
 * and the OK handler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Data;
using System.Windows.Forms;

namespace ticker_app {
	public class Config1Form : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// The form that owns the settings; this dialog reads and writes its fields directly.
		/// </summary>
		private Main mainForm;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemOK;
		private System.Windows.Forms.Label labelMarketOpen;
		private System.Windows.Forms.ComboBox comboBoxMarketOpen;
		private System.Windows.Forms.CheckBox checkBoxStreamOn;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Read only in the constructor to decide whether defaults overwrite the parent's values.
		/// </summary>
		private bool newInstall;
		private System.Windows.Forms.ComboBox comboBoxMarket;
		private System.Windows.Forms.TextBox textBoxNote;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.LinkLabel linkLabel2;
		
		private OverrideClientSize myClientSize;
		
		

		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be
		/// disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Config1Form));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemOK = new System.Windows.Forms.MenuItem();
			this.labelMarketOpen = new System.Windows.Forms.Label();
			this.comboBoxMarketOpen = new System.Windows.Forms.ComboBox();
			this.checkBoxStreamOn = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxMarket = new System.Windows.Forms.ComboBox();
			this.textBoxNote = new System.Windows.Forms.TextBox();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.linkLabel2 = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			
			this.mainMenu1.MenuItems.Add(this.menuItemOK);
			
			this.menuItemOK.Text = "OK";
			this.menuItemOK.Click += new System.EventHandler(this.MenuItemOKClick);
			
			this.labelMarketOpen.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Bold);
			this.labelMarketOpen.Location = new System.Drawing.Point(3, 48);
			this.labelMarketOpen.Name = "labelMarketOpen";
			this.labelMarketOpen.Size = new System.Drawing.Size(60, 22);
			this.labelMarketOpen.Text = "When";
			
			this.comboBoxMarketOpen.BackColor = System.Drawing.Color.Beige;
			this.comboBoxMarketOpen.DisplayMember = "Every 30 minutes";
			this.comboBoxMarketOpen.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
			this.comboBoxMarketOpen.Items.Add("Manual update");
			this.comboBoxMarketOpen.Items.Add("Every 15 minutes");
			this.comboBoxMarketOpen.Items.Add("Every 30 minutes");
			this.comboBoxMarketOpen.Items.Add("Every 1 hour");
			this.comboBoxMarketOpen.Items.Add("Every 2 hours");
			this.comboBoxMarketOpen.Items.Add("Every 4 hours");
			this.comboBoxMarketOpen.Location = new System.Drawing.Point(3, 22);
			this.comboBoxMarketOpen.Name = "comboBoxMarketOpen";
			this.comboBoxMarketOpen.Size = new System.Drawing.Size(158, 22);
			this.comboBoxMarketOpen.TabIndex = 2;
			
			this.checkBoxStreamOn.Enabled = false;
			this.checkBoxStreamOn.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
			this.checkBoxStreamOn.Location = new System.Drawing.Point(3, 154);
			this.checkBoxStreamOn.Name = "checkBoxStreamOn";
			this.checkBoxStreamOn.Size = new System.Drawing.Size(158, 22);
			this.checkBoxStreamOn.TabIndex = 33;
			this.checkBoxStreamOn.Text = "Enable streaming quotes when LCD ON";
			this.checkBoxStreamOn.Visible = false;
			
			this.label1.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(3, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(217, 22);
			this.label1.Text = "Update Frequency";
			
			this.comboBoxMarket.BackColor = System.Drawing.Color.Beige;
			this.comboBoxMarket.DisplayMember = "US Markets Open";
			this.comboBoxMarket.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
			this.comboBoxMarket.Items.Add("US Markets Open");
			this.comboBoxMarket.Items.Add("World Markets Open");
			this.comboBoxMarket.Location = new System.Drawing.Point(3, 70);
			this.comboBoxMarket.Name = "comboBoxMarket";
			this.comboBoxMarket.Size = new System.Drawing.Size(158, 22);
			this.comboBoxMarket.TabIndex = 3;
			
			this.textBoxNote.BackColor = System.Drawing.Color.Beige;
			this.textBoxNote.Location = new System.Drawing.Point(3, 102);
			this.textBoxNote.Multiline = true;
			this.textBoxNote.Name = "textBoxNote";
			this.textBoxNote.Size = new System.Drawing.Size(176, 141);
			this.textBoxNote.TabIndex = 40;
			this.textBoxNote.Text = resources.GetString("textBoxNote.Text");
			
			this.linkLabel1.Location = new System.Drawing.Point(0, 235);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(1, 1);
			this.linkLabel1.TabIndex = 4;
			
			this.linkLabel2.Location = new System.Drawing.Point(0, 0);
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.Size = new System.Drawing.Size(1, 1);
			this.linkLabel2.TabIndex = 1;
			
			
			// need this line to override the autoscaling problems seen by pocketpc2002
			// I think this is they key line that alleviates the issue of a white gap appearing across the spb
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			// and these 2 lines seem to be neccesary too
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Beige;
			this.ClientSize = new System.Drawing.Size(306, 288);
			this.Controls.Add(this.linkLabel2);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.textBoxNote);
			this.Controls.Add(this.comboBoxMarket);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.checkBoxStreamOn);
			this.Controls.Add(this.comboBoxMarketOpen);
			this.Controls.Add(this.labelMarketOpen);
			this.Menu = this.mainMenu1;
			this.Name = "Config1Form";
			this.Text = "STQ [Setup]";
			this.ResumeLayout(false);

		}
		
		public Config1Form(Main inParentForm, bool ni)
		{
			mainForm = inParentForm;
			newInstall = ni;
			// Must run before the selection code below, because it creates the combo boxes and
			// their items.
			InitializeComponent();
			myClientSize = new OverrideClientSize();
			
			
			if (newInstall) {
				// This is a new install!!!
				mainForm.updateIntervalMarketOpen = 1800000;	// Default update interval = 30 minutes
				mainForm.usMarket = true;						// Default is US Market Open
				mainForm.streamOn = false;						// Default is block streaming even if LCD on
			}
			
			// Replaces the "STQ [Setup]" title set in InitializeComponent.
			this.Text = "STQ [Options]";
			
			
			checkBoxStreamOn.Checked = mainForm.streamOn;
			// An interval that matches none of these values leaves the combo with no selection.
			if (mainForm.updateIntervalMarketOpen == -1) {
				comboBoxMarketOpen.SelectedItem = "Manual update";
			} else if (mainForm.updateIntervalMarketOpen == 900000) {
				comboBoxMarketOpen.SelectedItem = "Every 15 minutes";
			} else if (mainForm.updateIntervalMarketOpen == 1800000) {
				comboBoxMarketOpen.SelectedItem = "Every 30 minutes";
			} else if (mainForm.updateIntervalMarketOpen == 3600000) {
				comboBoxMarketOpen.SelectedItem = "Every 1 hour";
			} else if (mainForm.updateIntervalMarketOpen == 7200000) {
				comboBoxMarketOpen.SelectedItem = "Every 2 hours";
			} else if (mainForm.updateIntervalMarketOpen == 14400000) {
				comboBoxMarketOpen.SelectedItem = "Every 4 hours";
			}
			if (mainForm.usMarket) {
				comboBoxMarket.SelectedItem = "US Markets Open";
			} else {
				comboBoxMarket.SelectedItem = "World Markets Open";
			}
		}
		

		
		
		void MenuItemOKClick(object sender, EventArgs e)
		{
			// The box is hidden and disabled, so this writes back the value loaded in the
			// constructor.
			mainForm.streamOn = checkBoxStreamOn.Checked;

			// Example: "Every 2 hours" gives 2 × 3600000 = 7200000 ms, the reverse of the
			// constructor's mapping.
			if (comboBoxMarketOpen.SelectedItem.Equals("Manual update")) {
				mainForm.updateIntervalMarketOpen = -1;	// Manual update
			} else if (comboBoxMarketOpen.SelectedItem.Equals("Every 15 minutes")) {
				mainForm.updateIntervalMarketOpen = 900000;	// 15 minutes
			} else if (comboBoxMarketOpen.SelectedItem.Equals("Every 30 minutes")) {
				mainForm.updateIntervalMarketOpen = 1800000;	// 30 minutes
			} else if (comboBoxMarketOpen.SelectedItem.Equals("Every 1 hour")) {
				mainForm.updateIntervalMarketOpen = 3600000;	// 1 hour
			} else if (comboBoxMarketOpen.SelectedItem.Equals("Every 2 hours")) {
				mainForm.updateIntervalMarketOpen = 7200000;	// 2 hours
			} else if (comboBoxMarketOpen.SelectedItem.Equals("Every 4 hours")) {
				mainForm.updateIntervalMarketOpen = 14400000;	// 4 hours
			}

			// Any item other than "US Markets Open", including "World Markets Open", clears the
			// flag.
			if (comboBoxMarket.SelectedItem.Equals("US Markets Open")) {
				mainForm.usMarket = true;
			} else {
				mainForm.usMarket = false;
			}
			
			Close();
		}
		

		
				
	
	}
}
