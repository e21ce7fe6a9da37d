/*
 * Windows Forms dialog that collects a name, a security type and a market, then opens a
 * SymbolLookUpResult dialog modally with those values. When that dialog returns a non-null result,
 * the result is kept in LookUpResults, focus goes back to the parent Main form and this form
 * closes. A null result leaves this form open for another search. Cancel only returns focus and
 * closes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ticker_app
{
    public class SymbolLookUp : System.Windows.Forms.Form
    {
        #region Tick Ticker Code
        private System.ComponentModel.IContainer components;
        //main menu
        private MainMenu mainMenu1;
        private MenuItem menuItemLU;
        private MenuItem menuItemCancel;
        //look up items
        private Label labelName;
        private TextBox textBoxName;
        private Label labelType;
        private ComboBox comboBoxType;
        private Label labelMarket;
        private ComboBox comboBoxMarket;
        #endregion //tick ticker code

        #region Tick Ticker Code
        Main parentForm;
        private string results;

        public string LookUpResults
        {
            get { return results; }
            set { results = value; }
        }

        public SymbolLookUp(Main inParentForm)
        {
            parentForm = inParentForm;
            InitializeComponent();
            // Runs after InitializeComponent, because the combo boxes and their items are created
            // there.
            comboBoxMarket.SelectedItem = "US & Canada";
            comboBoxType.SelectedItem = "Stock";
        }
        #endregion // Tick Ticker Code


        #region Tick Ticker Code
        private void menuItemLU_Click(object sender, EventArgs e)
        {
            // Each selected item is cast to string; if nothing is selected, the cast passes null.
            SymbolLookUpResult resultsForm = new SymbolLookUpResult(this, textBoxName.Text, (string)comboBoxType.SelectedItem, (string)comboBoxMarket.SelectedItem);
            resultsForm.ShowDialog();
            LookUpResults = resultsForm.GetResults();
            resultsForm.Dispose();

            if (LookUpResults != null)
            {
                parentForm.Focus();
                this.Close();
            }
        }

        private void menuItemCancel_Click(object sender, EventArgs e)
        {
            parentForm.Focus();
            this.Close();
        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            mainMenu1 = new MainMenu();
            menuItemLU = new MenuItem();
            menuItemCancel = new MenuItem();
            //look up items
            labelName = new Label();
            this.textBoxName = new TextBox();
            this.labelType = new Label();
            this.comboBoxType = new ComboBox();
            this.labelMarket = new Label();
            this.comboBoxMarket = new ComboBox();
            this.SuspendLayout();
            this.mainMenu1.MenuItems.Add(this.menuItemLU);
            this.mainMenu1.MenuItems.Add(this.menuItemCancel);
            this.menuItemLU.Text = "LookUp";
            //add handler for menu selection
            this.menuItemLU.Click += new System.EventHandler(this.menuItemLU_Click);
            this.menuItemCancel.Text = "Cancel";
            this.menuItemCancel.Click += new System.EventHandler(this.menuItemCancel_Click);

            this.labelName.Location = new System.Drawing.Point(3, 10);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(152, 22);
            this.labelName.Text = "Name";

            this.textBoxName.Location = new System.Drawing.Point(3, 26);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(152, 22);
            this.textBoxName.TabIndex = 1;

            this.labelType.Location = new System.Drawing.Point(3, 51);
            this.labelType.Name = "labelType";
            this.labelType.Size = new System.Drawing.Size(152, 22);
            this.labelType.Text = "Type";

            this.comboBoxType.DisplayMember = "Stock";
            this.comboBoxType.Items.Add("Stock");
            this.comboBoxType.Items.Add("ETF");
            this.comboBoxType.Items.Add("Index");
            this.comboBoxType.Items.Add("Mutual Fund");
            this.comboBoxType.Items.Add("Future");
            this.comboBoxType.Location = new System.Drawing.Point(3, 66);
            this.comboBoxType.Name = "comboBoxType";
            this.comboBoxType.TabIndex = 3;

            this.labelMarket.Location = new System.Drawing.Point(3, 91);
            this.labelMarket.Name = "labelMarket";
            this.labelMarket.Size = new System.Drawing.Size(152, 22);
            this.labelMarket.Text = "Market";

            this.comboBoxMarket.DisplayMember = "US & Canada";
            this.comboBoxMarket.Items.Add("US & Canada");
            this.comboBoxMarket.Items.Add("World Market");
            this.comboBoxMarket.Location = new System.Drawing.Point(3, 105);
            this.comboBoxMarket.Name = "comboBoxMarket";
            this.comboBoxMarket.TabIndex = 5;

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Beige;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.comboBoxMarket);
            this.Controls.Add(this.labelMarket);
            this.Controls.Add(this.comboBoxType);
            this.Controls.Add(this.labelType);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelName);
            this.Menu = this.mainMenu1;
            this.Name = "SymbolLookUp";
            this.Text = "STQ [Symbol LookUp]";
            this.ResumeLayout(false);
        }
    }
}
