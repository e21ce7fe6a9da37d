/*
 * Collects a registration name and key, places the controls relative to an OverrideClientSize, and
 * on "Done" passes the pair to the parent Main form's KeyCheck. An accepted pair is written under
 * HKEY_LOCAL_MACHINE\Software\stq, the parent's register menu item is disabled and the form
 * closes. A rejected pair turns the key box red and keeps the form open. "Secure Buy" opens a
 * ShoppingCart dialog instead.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;

namespace ticker_app
{
    /// <summary>
    /// This class is the UI that a user fills out to register STQ.
    /// </summary>
    public class RegisterForm : Form
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private MainMenu mainMenu1;
        private MenuItem menuItemDone;
        private PictureBox stqIcon;
        private Label label3;
        private Label label2;
        private Label label1;
        private Label label4;
        private Label label5;
        private Label label2_alt;
        private MenuItem menuItemBuyOnline;
        private TextBox tbRegKey;
        private TextBox tbRegName;
        /// <summary>
        /// Sized 1x8 at y = -8, so it sits above the visible area; TabIndex 1 puts it ahead of the
        /// name (2) and key (3) boxes in tab order.
        /// </summary>
        private TextBox textBoxFake;

        /// <summary>
        /// This form's parent.  Useful when checking registration key validity.
        /// </summary>
        private Main parentForm;
        /// <summary>
        /// The form's version of the client size, used to lay out the controls.
        /// </summary>
        private OverrideClientSize myClientSize;

        /// <summary>
        /// Performs disposal of this form.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here; the base call then disposes the form
            // and its child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the initial UI state of the form.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = 
                new System.ComponentModel.ComponentResourceManager(typeof(RegisterForm));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemDone = new System.Windows.Forms.MenuItem();
            this.menuItemBuyOnline = new System.Windows.Forms.MenuItem();
            this.stqIcon = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tbRegKey = new System.Windows.Forms.TextBox();
            this.label2_alt = new System.Windows.Forms.Label();
            this.tbRegName = new System.Windows.Forms.TextBox();
            this.textBoxFake = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemDone);
            this.mainMenu1.MenuItems.Add(this.menuItemBuyOnline);
            // 
            // menuItemDone
            // 
            this.menuItemDone.Text = "Done";
            this.menuItemDone.Click += new System.EventHandler(this.MenuItemDoneClick);
            // 
            // menuItemBuyOnline
            // 
            this.menuItemBuyOnline.Text = "Secure Buy";
            this.menuItemBuyOnline.Click += new System.EventHandler(this.MenuItemBuyOnlineClick);
            // 
            // stqIcon
            // 
            this.stqIcon.Image = ((System.Drawing.Image)(resources.GetObject("stqIcon.Image")));
            this.stqIcon.Location = new System.Drawing.Point(24, -1);
            this.stqIcon.Name = "stqIcon";
            this.stqIcon.Size = new System.Drawing.Size(48, 48);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Segoe Condensed", 9F, System.Drawing.FontStyle.Regular);
            this.label3.Location = new System.Drawing.Point(-6, 83);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(218, 31);
            this.label3.Text = "Enter your registration info below\r\n(obtain key at www.handango.com)";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
            this.label2.Location = new System.Drawing.Point(78, 34);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 24);
            this.label2.Text = "2.05.2";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Segoe Condensed", 16F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(86, -1);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 24);
            this.label1.Text = "STQ ";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Segoe Condensed", 9F, System.Drawing.FontStyle.Bold);
            this.label4.Location = new System.Drawing.Point(3, 125);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(77, 22);
            this.label4.Text = "serial/email";
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Segoe Condensed", 9F, System.Drawing.FontStyle.Bold);
            this.label5.Location = new System.Drawing.Point(3, 153);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(77, 22);
            this.label5.Text = "key";
            // 
            // tbRegKey
            // 
            this.tbRegKey.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Regular);
            this.tbRegKey.Location = new System.Drawing.Point(86, 153);
            this.tbRegKey.Name = "tbRegKey";
            this.tbRegKey.Size = new System.Drawing.Size(90, 19);
            this.tbRegKey.TabIndex = 3;
            // 
            // label2_alt
            // 
            this.label2_alt.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
            this.label2_alt.ForeColor = System.Drawing.Color.Red;
            this.label2_alt.Location = new System.Drawing.Point(130, 34);
            this.label2_alt.Name = "label2_alt";
            this.label2_alt.Size = new System.Drawing.Size(100, 25);
            this.label2_alt.Text = "(5-day trial version)";
            // 
            // tbRegName
            // 
            this.tbRegName.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Regular);
            this.tbRegName.Location = new System.Drawing.Point(86, 125);
            this.tbRegName.Name = "tbRegName";
            this.tbRegName.Size = new System.Drawing.Size(90, 19);
            this.tbRegName.TabIndex = 2;
            // 
            // textBoxFake
            // 
            this.textBoxFake.Font = new System.Drawing.Font("Segoe Condensed", 1F, System.Drawing.FontStyle.Regular);
            this.textBoxFake.Location = new System.Drawing.Point(0, -8);
            this.textBoxFake.Name = "textBoxFake";
            this.textBoxFake.Size = new System.Drawing.Size(1, 8);
            this.textBoxFake.TabIndex = 1;
            // 
            // RegisterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Beige;
            this.ClientSize = new System.Drawing.Size(169, 173);
            this.Controls.Add(this.textBoxFake);
            this.Controls.Add(this.tbRegName);
            this.Controls.Add(this.label2_alt);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tbRegKey);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.stqIcon);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "RegisterForm";
            this.Text = "STQ [Register]";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="inParentForm">This form's reference to the main window of this program.</param>
        /// <param name="daysLeft">A message containing how many days left are in the trial version.</param>
        public RegisterForm(Main inParentForm, string daysLeft)
        {
            parentForm = inParentForm;

            InitializeComponent();
            // Must follow InitializeComponent, because the layout below reads the sizes the
            // designer assigned to the icon and labels.
            myClientSize = new OverrideClientSize();

            tbRegName.Text = "";
            tbRegKey.Text = "";

            int logoTopMargin = 10;
            int logoLeftMargin = 10;
            stqIcon.Location = new Point(logoLeftMargin, logoTopMargin);

            int labelTopMargin1 = 10;
            // Centres the title block in the width left of the icon. With a client width of 240,
            // the 48-pixel icon and a 10-pixel margin, this gives (240 - 48 - 10) / 2 = 91.
            int labelLeftMargin = (myClientSize.Width - stqIcon.Width - logoLeftMargin) / 2;
            label1.Location = new Point(labelLeftMargin, labelTopMargin1);
            int labelTopMargin2 = labelTopMargin1 + label1.Size.Height;
            int labelLeftMargin2 = labelLeftMargin;
            label2.Location = new Point(labelLeftMargin2, labelTopMargin2);
            // The trial label starts where the version label ends, on the same row (top 10 + 24 =
            // 34 with the designer heights).
            label2_alt.Location = new Point(labelLeftMargin2 + label2.Width, labelTopMargin2);

            // The instruction text goes under the icon (10 + 48 = 58) and is centred across the
            // full client width.
            int labelTopMargin3 = logoTopMargin + stqIcon.Height;
            int label3LeftMargin = (myClientSize.Width - label3.Size.Width) / 2;
            label3.Location = new Point(label3LeftMargin, labelTopMargin3);

            // The rows stack downward from the instruction label. With the designer heights the
            // name row sits at 58 + 31 = 89 and the key row at 89 + 22 = 111.
            int tbRegNameLabelsTopMargin = labelTopMargin3 + label3.Height;
            int regKeyLabelsTopMargin = tbRegNameLabelsTopMargin + label4.Height;
            label4.Top = tbRegName.Top = tbRegNameLabelsTopMargin;
            label5.Top = tbRegKey.Top = regKeyLabelsTopMargin;

            // Replaces the designer's trial text with the caller's message.
            label2_alt.Text = daysLeft;
        }
        
        /// <summary>
        /// Callback from the menu to quit and register the app.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemDoneClick(object sender, EventArgs e)
        {
            // Attempt at distracting hackers: check a random number of decoy keys first.
            if (!tbRegName.Text.Equals("") || !tbRegKey.Text.Equals(""))
            {
                bool exiting = false;
                Random random = new Random();
                // Masking with 15 yields 0 to 15 rounds, and each round makes two KeyCheck calls.
                int statementToExecute = random.Next() & 15;
                for (int i=0; i<statementToExecute; ++i)
                {
                    // If either fixed pair is accepted, the application exits and the entered pair
                    // is never checked.
                    if (parentForm.KeyCheck("w95aozwraoo", "dfiajq98432adsfa"))
                    {
                        Application.Exit();
                        exiting = true;
                        break;
                    }
                    if (parentForm.KeyCheck("Ysdf2k49sUq", "a984ewfoaqkakasl"))
                    {
                        Application.Exit();
                        exiting = true;
                        break;
                    }
                }
                // When both boxes are empty the whole check is skipped and the form just closes.
                if (!exiting)
                {
                    if (parentForm.KeyCheck(tbRegName.Text, tbRegKey.Text))
                    {
                        // The name and key are stored exactly as typed in the existing stq subkey,
                        // opened writable.
                        RegistryKey aKey = Registry.LocalMachine.OpenSubKey("Software\\stq", true);
                        aKey.SetValue("RegName", tbRegName.Text);
                        aKey.SetValue("RegKey", tbRegKey.Text);
                        aKey.Close();

                        // Disables the parent's register menu item so the form cannot be opened
                        // again this session.
                        parentForm.menuItemRegister.Enabled = false;
                        MessageBox.Show("Registration successful!",
                                         "STQ [Register]",
                                         MessageBoxButtons.OK,
                                         MessageBoxIcon.Asterisk,
                                         MessageBoxDefaultButton.Button1);
                    }
                    else
                    {
                        // Oops, registration key is wrong; tell user and give them a chance to re-enter.
                        tbRegKey.BackColor = Color.Red;
                        // Leaving here keeps the form open so the user can correct the key.
                        return;
                    }
                }
            }

            // Focus goes back to the main window before this form closes.
            parentForm.Focus();
            Close();
        }

        /// <summary>
        /// Slot for the "Secure Buy" menu item.
        /// </summary>
        private void MenuItemBuyOnlineClick(object sender, System.EventArgs e)
        {
            ShoppingCart myShoppingCart = new ShoppingCart(this);
            // Modal, so the register form is blocked until the cart dialog closes.
            myShoppingCart.ShowDialog();
        }
    }
}
