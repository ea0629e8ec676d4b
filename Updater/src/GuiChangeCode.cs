using System;
using System.Windows.Forms;

namespace Updater
{
    /// <summary>
    /// This form allows the user to change his current locking code.
    /// </summary>
    public partial class GuiChangeCode : Form
    {
       /// <summary>
        /// Create a new code change dialog.
        /// </summary>
        public GuiChangeCode() {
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
        /// The label text for loading the current code.
        /// </summary>
        public string OldCodeLabel {
            // The label auto-sizes from x 28 while its text box starts at x 109, so label text
            // wider than about 81 pixels runs under the box.
            set { this.labelOldCode.Text = value; }
        }

        /// <summary>
        /// The label text for setting the new code.
        /// </summary>
        public string NewCodeLabel {
            set { this.labelNewCode.Text = value; }
        }

        /// <summary>
        /// The label text for confirming the new password.
        /// </summary>
        public string ConfirmCodeLabel {
            set { this.labelConfirm.Text = value; }
        }

        /// <summary>
        /// The old password entered by the user.
        /// </summary>
        public string OldCode {
            // Returns the raw text, an empty string when nothing was typed. This form does no
            // checks on it.
            get { return this.textBoxOldCode.Text; }
        }

        /// <summary>
        /// The new password entered by the user.
        /// </summary>
        public string NewCode {
            get { return this.textBoxNewCode.Text; }
        }

        /// <summary>
        /// The confirmed new password entered by the user.
        /// </summary>
        public string ConfirmCode {
            // Nothing in this form compares this with NewCode, so OK still returns OK when the two
            // differ.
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
        /// Close the dialog with an ok result.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e) {
            // Under ShowDialog, setting DialogResult closes the form and returns this value. The
            // button has no DialogResult of its own, so this handler is what closes the dialog.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Close the dialog with a cancel result.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Change password textbox masking.
        /// </summary>
        private void checkBoxDisplayCode_CheckedChanged(object sender, EventArgs e) {
            // All three boxes switch together. The designer starts them masked, which matches the
            // unchecked box.
            if(checkBoxDisplayCode.Checked) {
            	this.textBoxOldCode.UseSystemPasswordChar = false;
                this.textBoxNewCode.UseSystemPasswordChar = false;
            	this.textBoxConfirm.UseSystemPasswordChar = false;
            } else {
            	this.textBoxOldCode.UseSystemPasswordChar = true;
                this.textBoxNewCode.UseSystemPasswordChar = true;
            	this.textBoxConfirm.UseSystemPasswordChar = true;
            }
        }
    }
}
