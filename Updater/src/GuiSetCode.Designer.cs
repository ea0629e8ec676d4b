namespace Updater
{
    partial class GuiSetCode
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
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
        	this.panelUpper = new System.Windows.Forms.Panel();
        	this.checkBoxDisplayCode = new System.Windows.Forms.CheckBox();
        	this.textBoxConfirm = new System.Windows.Forms.TextBox();
        	this.textBoxLocking = new System.Windows.Forms.TextBox();
        	this.labelConfirm = new System.Windows.Forms.Label();
        	this.labelLocking = new System.Windows.Forms.Label();
        	this.labelIntro = new System.Windows.Forms.Label();
        	this.panelLower = new System.Windows.Forms.Panel();
        	this.btnOk = new System.Windows.Forms.Button();
        	this.btnCancel = new System.Windows.Forms.Button();
        	this.panelUpper.SuspendLayout();
        	this.panelLower.SuspendLayout();
        	this.SuspendLayout();
        	// 
        	// panelUpper
        	// 
        	this.panelUpper.Controls.Add(this.checkBoxDisplayCode);
        	this.panelUpper.Controls.Add(this.textBoxConfirm);
        	this.panelUpper.Controls.Add(this.textBoxLocking);
        	this.panelUpper.Controls.Add(this.labelConfirm);
        	this.panelUpper.Controls.Add(this.labelLocking);
        	this.panelUpper.Controls.Add(this.labelIntro);
        	this.panelUpper.Location = new System.Drawing.Point(1, 2);
        	this.panelUpper.Name = "panelUpper";
        	this.panelUpper.Size = new System.Drawing.Size(272, 140);
        	this.panelUpper.TabIndex = 0;
        	// 
        	// checkBoxDisplayCode
        	// 
        	this.checkBoxDisplayCode.AutoSize = true;
        	this.checkBoxDisplayCode.Location = new System.Drawing.Point(109, 98);
        	this.checkBoxDisplayCode.Name = "checkBoxDisplayCode";
        	this.checkBoxDisplayCode.Size = new System.Drawing.Size(93, 17);
        	this.checkBoxDisplayCode.TabIndex = 2;
        	this.checkBoxDisplayCode.Text = "Display code_";
        	this.checkBoxDisplayCode.UseVisualStyleBackColor = true;
        	this.checkBoxDisplayCode.CheckedChanged += new System.EventHandler(this.checkBoxDisplayCode_CheckedChanged);
        	// 
        	// textBoxConfirm
        	// 
        	this.textBoxConfirm.Location = new System.Drawing.Point(109, 72);
        	this.textBoxConfirm.Name = "textBoxConfirm";
        	this.textBoxConfirm.Size = new System.Drawing.Size(130, 20);
        	this.textBoxConfirm.TabIndex = 1;
        	this.textBoxConfirm.UseSystemPasswordChar = true;
        	// 
        	// textBoxLocking
        	// 
        	this.textBoxLocking.Location = new System.Drawing.Point(109, 45);
        	this.textBoxLocking.Name = "textBoxLocking";
        	this.textBoxLocking.Size = new System.Drawing.Size(130, 20);
        	this.textBoxLocking.TabIndex = 0;
        	this.textBoxLocking.UseSystemPasswordChar = true;
        	// 
        	// labelConfirm
        	// 
        	this.labelConfirm.AutoSize = true;
        	this.labelConfirm.Location = new System.Drawing.Point(28, 75);
        	this.labelConfirm.Name = "labelConfirm";
        	this.labelConfirm.Size = new System.Drawing.Size(78, 13);
        	this.labelConfirm.TabIndex = 2;
        	this.labelConfirm.Text = "Confirm code:_";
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
        	this.labelIntro.Size = new System.Drawing.Size(143, 13);
        	this.labelIntro.TabIndex = 0;
        	this.labelIntro.Text = "Set your locking code here:_";
        	// 
        	// panelLower
        	// 
        	this.panelLower.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        	this.panelLower.Controls.Add(this.btnOk);
        	this.panelLower.Controls.Add(this.btnCancel);
        	this.panelLower.Location = new System.Drawing.Point(-2, 141);
        	this.panelLower.Name = "panelLower";
        	this.panelLower.Size = new System.Drawing.Size(278, 49);
        	this.panelLower.TabIndex = 1;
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
        	// GuiSetCode
        	// 
        	this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        	this.ClientSize = new System.Drawing.Size(274, 188);
        	this.Controls.Add(this.panelLower);
        	this.Controls.Add(this.panelUpper);
        	this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
        	this.Name = "GuiSetCode";
        	this.ShowIcon = false;
        	this.ShowInTaskbar = false;
        	this.Text = "LordeTo Updater_";
        	this.panelUpper.ResumeLayout(false);
        	this.panelUpper.PerformLayout();
        	this.panelLower.ResumeLayout(false);
        	this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel panelUpper;
        private System.Windows.Forms.Label labelLocking;
        private System.Windows.Forms.Label labelIntro;
        private System.Windows.Forms.Panel panelLower;
        private System.Windows.Forms.TextBox textBoxLocking;
        private System.Windows.Forms.Label labelConfirm;
        private System.Windows.Forms.CheckBox checkBoxDisplayCode;
        private System.Windows.Forms.TextBox textBoxConfirm;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
    }
}
