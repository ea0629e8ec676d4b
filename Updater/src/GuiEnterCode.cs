using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace Updater
{
    /// <summary>
    /// Dialog asking the user for a locking code
    /// </summary>
    public class GuiEnterCode : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelLower;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panelUpper;
        private System.Windows.Forms.CheckBox checkBoxDisplayCode;
        private System.Windows.Forms.TextBox textBoxLocking;
        private System.Windows.Forms.Label labelLocking;
        private System.Windows.Forms.Label labelIntro;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelLower = new System.Windows.Forms.Panel();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panelUpper = new System.Windows.Forms.Panel();
            this.checkBoxDisplayCode = new System.Windows.Forms.CheckBox();
            this.textBoxLocking = new System.Windows.Forms.TextBox();
            this.labelLocking = new System.Windows.Forms.Label();
            this.labelIntro = new System.Windows.Forms.Label();
            this.panelLower.SuspendLayout();
            this.panelUpper.SuspendLayout();
            this.SuspendLayout();

            //
            // panelLower
            //
            this.panelLower.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelLower.Controls.Add(this.btnOk);
            this.panelLower.Controls.Add(this.btnCancel);
            this.panelLower.Location = new System.Drawing.Point(-3, 100);
            this.panelLower.Name = "panelLower";
            this.panelLower.Size = new System.Drawing.Size(278, 47);
            this.panelLower.TabIndex = 3;
            //
            // btnOk
            //
            this.btnOk.Location = new System.Drawing.Point(76, 10);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(89, 24);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK_";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            //
            // btnCancel
            //
            this.btnCancel.Location = new System.Drawing.Point(171, 10);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(89, 24);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel_";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            // panelUpper
            //
            this.panelUpper.Controls.Add(this.checkBoxDisplayCode);
            this.panelUpper.Controls.Add(this.textBoxLocking);
            this.panelUpper.Controls.Add(this.labelLocking);
            this.panelUpper.Controls.Add(this.labelIntro);
            this.panelUpper.Location = new System.Drawing.Point(0, 3);
            this.panelUpper.Name = "panelUpper";
            this.panelUpper.Size = new System.Drawing.Size(272, 102);
            this.panelUpper.TabIndex = 2;
            //
            // checkBoxDisplayCode
            //
            this.checkBoxDisplayCode.AutoSize = true;
            this.checkBoxDisplayCode.Location = new System.Drawing.Point(109, 71);
            this.checkBoxDisplayCode.Name = "checkBoxDisplayCode";
            this.checkBoxDisplayCode.Size = new System.Drawing.Size(93, 17);
            this.checkBoxDisplayCode.TabIndex = 2;
            this.checkBoxDisplayCode.Text = "Display code_";
            this.checkBoxDisplayCode.UseVisualStyleBackColor = true;
            this.checkBoxDisplayCode.CheckedChanged += new System.EventHandler(this.checkBoxDisplayCode_CheckedChanged);
            //
            // textBoxLocking
            //
            this.textBoxLocking.Location = new System.Drawing.Point(109, 45);
            this.textBoxLocking.Name = "textBoxLocking";
            this.textBoxLocking.Size = new System.Drawing.Size(130, 20);
            this.textBoxLocking.TabIndex = 1;
            this.textBoxLocking.UseSystemPasswordChar = true;
            //
            // labelLocking
            //
            this.labelLocking.AutoSize = true;
            this.labelLocking.Location = new System.Drawing.Point(28, 48);
            this.labelLocking.Name = "labelLocking";
            this.labelLocking.Size = new System.Drawing.Size(81, 13);
            this.labelLocking.TabIndex = 1;
            this.labelLocking.Text = "Locking code:_";
            //
            // labelIntro
            //
            this.labelIntro.AutoSize = true;
            this.labelIntro.Location = new System.Drawing.Point(28, 19);
            this.labelIntro.Name = "labelIntro";
            this.labelIntro.Size = new System.Drawing.Size(152, 13);
            this.labelIntro.TabIndex = 0;
            this.labelIntro.Text = "Enter your locking code here:_";
            //
            // GuiEnterCode
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(274, 146);
            this.Controls.Add(this.panelLower);
            this.Controls.Add(this.panelUpper);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "GuiEnterCode";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "LordeTo Updater_";
            this.panelLower.ResumeLayout(false);
            this.panelUpper.ResumeLayout(false);
            this.panelUpper.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Constructor to setup the UI
        /// </summary>
        public GuiEnterCode()
        {
            // InitializeComponent must run first, because every setter below writes straight to
            // controls that it creates.
            InitializeComponent();
        }


        ///
        /// PUBLIC
        ///


        /// <summary>
        /// Setter for the headline of this dialog
        /// </summary>
        public String HeaderText
        {
            // Replaces the window caption set in InitializeComponent.
            set { this.Text = value; }
        }

        /// <summary>
        /// Setter for the message describing what one should do with this dialog
        /// </summary>
        public String MessageText
        {
            set { this.labelIntro.Text = value; }
        }

        /// <summary>
        /// Setter for the label for the input box containing the locking key
        /// </summary>
        public String LockingCodeLabel
        {
            set { this.labelLocking.Text = value; }
        }

        /// <summary>
        /// Setter for the display text for the checkbox allowing unmasked locking key
        /// </summary>
        public String CheckboxDisplayText
        {
            set { this.checkBoxDisplayCode.Text = value; }
        }

        /// <summary>
        /// Setter for label of the first button (left)
        /// </summary>
        public String ButtonLeftText
        {
            set { this.btnOk.Text = value; }
        }

        /// <summary>
        /// Setter for label of the second button (right)
        /// </summary>
        public String ButtonRightText
        {
            set { this.btnCancel.Text = value; }
        }

        /// <summary>
        /// Getter for the content of the locking key inputbox
        /// </summary>
        public String LockingCode
        {
            // Returns the typed text however the dialog was closed, and even while it is masked,
            // so callers should check DialogResult before using it. If nothing was typed this is
            // an empty string, not null.
            get { return this.textBoxLocking.Text; }
        }


        /// <summary>
        /// Eventhandler to catch click of button one
        /// </summary>
        /// <param name="sender">Object.</param>
        /// <param name="e">Event arguments.</param>
        private void btnOk_Click(object sender, System.EventArgs e)
        {
            // When shown with ShowDialog, setting DialogResult closes the form and ShowDialog
            // returns OK.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Eventhandler to catch click of button two
        /// </summary>
        /// <param name="sender">Object.</param>
        /// <param name="e">Event arguments.</param>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Closing through the title bar also gives Cancel on a modal form, so callers can
            // treat anything but OK as cancelled.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Eventhandler to catch click of checkbox
        /// </summary>
        /// <param name="sender">Object.</param>
        /// <param name="e">Event arguments.</param>
        private void checkBoxDisplayCode_CheckedChanged(object sender, System.EventArgs e)
        {
            // The box starts unchecked and the text box starts masked, so the checkbox state and
            // the masking stay in step.
            if (this.checkBoxDisplayCode.Checked == true)
            {
                // Switching the mask only changes how the text is drawn; the typed code is kept.
                this.textBoxLocking.UseSystemPasswordChar = false;
            }
            else
            {
                this.textBoxLocking.UseSystemPasswordChar = true;
            }
        }
    }
}
