namespace Updater
{
    partial class GuiChangeCode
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
        	this.panelLower = new System.Windows.Forms.Panel();
        	this.btnOk = new System.Windows.Forms.Button();
        	this.btnCancel = new System.Windows.Forms.Button();
        	this.panelUpper = new System.Windows.Forms.Panel();
        	this.textBoxNewCode = new System.Windows.Forms.TextBox();
        	this.labelNewCode = new System.Windows.Forms.Label();
        	this.checkBoxDisplayCode = new System.Windows.Forms.CheckBox();
        	this.textBoxConfirm = new System.Windows.Forms.TextBox();
        	this.textBoxOldCode = new System.Windows.Forms.TextBox();
        	this.labelConfirm = new System.Windows.Forms.Label();
        	this.labelOldCode = new System.Windows.Forms.Label();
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
        	this.panelLower.Location = new System.Drawing.Point(-2, 158);
        	this.panelLower.Name = "panelLower";
        	this.panelLower.Size = new System.Drawing.Size(277, 47);
        	this.panelLower.TabIndex = 3;
        	// 
        	// btnOk
        	// 
        	this.btnOk.Location = new System.Drawing.Point(76, 10);
        	this.btnOk.Name = "btnOk";
        	this.btnOk.Size = new System.Drawing.Size(89, 24);
        	this.btnOk.TabIndex = 4;
        	this.btnOk.Text = "OK_";
        	this.btnOk.UseVisualStyleBackColor = true;
        	this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
        	// 
        	// btnCancel
        	// 
        	this.btnCancel.Location = new System.Drawing.Point(171, 10);
        	this.btnCancel.Name = "btnCancel";
        	this.btnCancel.Size = new System.Drawing.Size(89, 24);
        	this.btnCancel.TabIndex = 5;
        	this.btnCancel.Text = "Cancel_";
        	this.btnCancel.UseVisualStyleBackColor = true;
        	this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        	// 
        	// panelUpper
        	// 
        	this.panelUpper.Controls.Add(this.textBoxNewCode);
        	this.panelUpper.Controls.Add(this.labelNewCode);
        	this.panelUpper.Controls.Add(this.checkBoxDisplayCode);
        	this.panelUpper.Controls.Add(this.textBoxConfirm);
        	this.panelUpper.Controls.Add(this.textBoxOldCode);
        	this.panelUpper.Controls.Add(this.labelConfirm);
        	this.panelUpper.Controls.Add(this.labelOldCode);
        	this.panelUpper.Controls.Add(this.labelIntro);
        	this.panelUpper.Location = new System.Drawing.Point(0, 3);
        	this.panelUpper.Name = "panelUpper";
        	this.panelUpper.Size = new System.Drawing.Size(272, 160);
        	this.panelUpper.TabIndex = 2;
        	// 
        	// textBoxNewCode
        	// 
        	this.textBoxNewCode.Location = new System.Drawing.Point(109, 71);
        	this.textBoxNewCode.Name = "textBoxNewCode";
        	this.textBoxNewCode.Size = new System.Drawing.Size(130, 20);
        	this.textBoxNewCode.TabIndex = 1;
        	this.textBoxNewCode.UseSystemPasswordChar = true;
        	// 
        	// labelNewCode
        	// 
        	this.labelNewCode.AutoSize = true;
        	this.labelNewCode.Location = new System.Drawing.Point(28, 74);
        	this.labelNewCode.Name = "labelNewCode";
        	this.labelNewCode.Size = new System.Drawing.Size(65, 13);
        	this.labelNewCode.TabIndex = 6;
        	this.labelNewCode.Text = "New code:_";
        	// 
        	// checkBoxDisplayCode
        	// 
        	this.checkBoxDisplayCode.AutoSize = true;
        	this.checkBoxDisplayCode.Location = new System.Drawing.Point(109, 123);
        	this.checkBoxDisplayCode.Name = "checkBoxDisplayCode";
        	this.checkBoxDisplayCode.Size = new System.Drawing.Size(93, 17);
        	this.checkBoxDisplayCode.TabIndex = 3;
        	this.checkBoxDisplayCode.Text = "Display code_";
        	this.checkBoxDisplayCode.UseVisualStyleBackColor = true;
        	this.checkBoxDisplayCode.CheckedChanged += new System.EventHandler(this.checkBoxDisplayCode_CheckedChanged);
        	// 
        	// textBoxConfirm
        	// 
        	this.textBoxConfirm.Location = new System.Drawing.Point(109, 97);
        	this.textBoxConfirm.Name = "textBoxConfirm";
        	this.textBoxConfirm.Size = new System.Drawing.Size(130, 20);
        	this.textBoxConfirm.TabIndex = 2;
        	this.textBoxConfirm.UseSystemPasswordChar = true;
        	// 
        	// textBoxOldCode
        	// 
        	this.textBoxOldCode.Location = new System.Drawing.Point(109, 45);
        	this.textBoxOldCode.Name = "textBoxOldCode";
        	this.textBoxOldCode.Size = new System.Drawing.Size(130, 20);
        	this.textBoxOldCode.TabIndex = 0;
        	this.textBoxOldCode.UseSystemPasswordChar = true;
        	// 
        	// labelConfirm
        	// 
        	this.labelConfirm.AutoSize = true;
        	this.labelConfirm.Location = new System.Drawing.Point(28, 100);
        	this.labelConfirm.Name = "labelConfirm";
        	this.labelConfirm.Size = new System.Drawing.Size(78, 13);
        	this.labelConfirm.TabIndex = 2;
        	this.labelConfirm.Text = "Confirm code:_";
        	// 
        	// labelOldCode
        	// 
        	this.labelOldCode.AutoSize = true;
        	this.labelOldCode.Location = new System.Drawing.Point(28, 48);
        	this.labelOldCode.Name = "labelOldCode";
        	this.labelOldCode.Size = new System.Drawing.Size(59, 13);
        	this.labelOldCode.TabIndex = 1;
        	this.labelOldCode.Text = "Old code:_";
        	// 
        	// labelIntro
        	// 
        	this.labelIntro.AutoSize = true;
        	this.labelIntro.Location = new System.Drawing.Point(28, 19);
        	this.labelIntro.Name = "labelIntro";
        	this.labelIntro.Size = new System.Drawing.Size(164, 13);
        	this.labelIntro.TabIndex = 0;
        	this.labelIntro.Text = "Change your locking code here:_";
        	// 
        	// GuiChangeCode
        	// 
        	this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        	this.ClientSize = new System.Drawing.Size(274, 204);
        	this.Controls.Add(this.panelLower);
        	this.Controls.Add(this.panelUpper);
        	this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
        	this.Name = "GuiChangeCode";
        	this.ShowIcon = false;
        	this.ShowInTaskbar = false;
        	this.Text = "LordeTo Updater_";
        	this.panelLower.ResumeLayout(false);
        	this.panelUpper.ResumeLayout(false);
        	this.panelUpper.PerformLayout();
        	this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel panelLower;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panelUpper;
        private System.Windows.Forms.CheckBox checkBoxDisplayCode;
        private System.Windows.Forms.TextBox textBoxConfirm;
        private System.Windows.Forms.TextBox textBoxOldCode;
        private System.Windows.Forms.Label labelConfirm;
        private System.Windows.Forms.Label labelOldCode;
        private System.Windows.Forms.Label labelIntro;
        private System.Windows.Forms.TextBox textBoxNewCode;
        private System.Windows.Forms.Label labelNewCode;
    }
}
