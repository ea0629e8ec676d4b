using System;
using System.Windows.Forms;

namespace Updater
{
    /// <summary>
    /// This form allows the user to set he locking password.
    /// </summary>
    public partial class GuiSetCode : Form
    {
        /// <summary>
        /// Create a new code change dialog.
        /// </summary>
        public GuiSetCode() {
            InitializeComponent();
        }

        /// <summary>
        /// The dialog header.
        /// </summary>
        public string HeaderText {
            // Replaces the title set in the designer. Like the other text properties here, it is
            // write-only.
            set { this.Text = value; }
        }

        /// <summary>
        /// The displayed message.
        /// </summary>
        public string MessageText {
            set { this.labelIntro.Text = value; }
        }

        /// <summary>
        /// The label text for setting the locking password.
        /// </summary>
        public string LockingCodeLabel {
            // The label auto-sizes from x 28 and the box starts at x 109, leaving about 81 pixels.
            // The default text already takes 81.
            set { this.labelLocking.Text = value; }
        }

        /// <summary>
        /// The label text for confirming the password.
        /// </summary>
        public string ConfirmCodeLabel {
            set { this.labelConfirm.Text = value; }
        }

        /// <summary>
        /// The password entered by the user.
        /// </summary>
        public string LockingCode {
            get { return this.textBoxLocking.Text; }
        }
  
        /// <summary>
        /// The password confirmed by the user.
        /// </summary>
        public string ConfirmationCode {
            // Returns the raw text, empty when nothing was typed. Nothing here compares it with
            // LockingCode, so OK still closes with OK when they differ.
            get { return this.textBoxConfirm.Text; }
        }

        /// <summary>
        /// The checkbox text for displaying passwords.
        /// </summary>
        public string CheckboxDisplayText {
            set { this.checkBoxDisplayCode.Text = value; }
        }

        /// <summary>
        /// The text for the left button.
        /// </summary>
        public string ButtonLeftText {
            set { this.btnOk.Text = value; }
        }

        /// <summary>
        /// The text for the right button.
        /// </summary>
        public string ButtonRightText {
            set { this.btnCancel.Text = value; }
        }
  
        /// <summary>
        /// Close the form with an ok result.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e) {
            // Under ShowDialog, setting DialogResult closes the form and returns this value. The
            // button has no DialogResult of its own.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Close the form with a cancel result.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Change password textbox masking.
        /// </summary>
        private void checkBoxDisplayCode_CheckedChanged(object sender, EventArgs e) {
            // Both boxes switch together. The designer starts them masked, which matches the
            // unchecked box.
            if(checkBoxDisplayCode.Checked) {
            	this.textBoxLocking.UseSystemPasswordChar = false;
            	this.textBoxConfirm.UseSystemPasswordChar = false;
            } else {
            	this.textBoxLocking.UseSystemPasswordChar = true;
            	this.textBoxConfirm.UseSystemPasswordChar = true;
            }
        }
    }
}
