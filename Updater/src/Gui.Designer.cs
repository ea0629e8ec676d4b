namespace Updater
{
    partial class Gui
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Gui));
            this.radioBtnUpdatesMonthly = new System.Windows.Forms.RadioButton();
            this.radioBtnUpdatesWeekly = new System.Windows.Forms.RadioButton();
            this.radioBtnUpdatesNever = new System.Windows.Forms.RadioButton();
            this.labelUpdates = new System.Windows.Forms.Label();
            this.btnUpdatesCheckNow = new System.Windows.Forms.Button();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.comboBoxLanguage = new System.Windows.Forms.ComboBox();
            this.radioBtnDifferentLanguage = new System.Windows.Forms.RadioButton();
            this.radioBtnSystemLanguage = new System.Windows.Forms.RadioButton();
            this.labelLanguage = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.labelChangeButton = new System.Windows.Forms.Label();
            this.btnLock = new System.Windows.Forms.Button();
            this.btnChange = new System.Windows.Forms.Button();
            this.labelLockButton = new System.Windows.Forms.Label();
            this.pictureLeft = new System.Windows.Forms.PictureBox();
            this.pictureRight = new System.Windows.Forms.PictureBox();
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureRight)).BeginInit();
            this.SuspendLayout();
            // 
            // radioBtnUpdatesMonthly
            // 
            resources.ApplyResources(this.radioBtnUpdatesMonthly, "radioBtnUpdatesMonthly");
            this.radioBtnUpdatesMonthly.Name = "radioBtnUpdatesMonthly";
            this.radioBtnUpdatesMonthly.TabStop = true;
            this.radioBtnUpdatesMonthly.UseVisualStyleBackColor = true;
            this.radioBtnUpdatesMonthly.CheckedChanged += new System.EventHandler(this.radioBtnUpdatesMonthly_CheckedChanged);
            // 
            // radioBtnUpdatesWeekly
            // 
            resources.ApplyResources(this.radioBtnUpdatesWeekly, "radioBtnUpdatesWeekly");
            this.radioBtnUpdatesWeekly.Checked = true;
            this.radioBtnUpdatesWeekly.Name = "radioBtnUpdatesWeekly";
            this.radioBtnUpdatesWeekly.TabStop = true;
            this.radioBtnUpdatesWeekly.UseVisualStyleBackColor = true;
            this.radioBtnUpdatesWeekly.CheckedChanged += new System.EventHandler(this.radioBtnUpdatesWeekly_CheckedChanged);
            // 
            // radioBtnUpdatesNever
            // 
            resources.ApplyResources(this.radioBtnUpdatesNever, "radioBtnUpdatesNever");
            this.radioBtnUpdatesNever.Name = "radioBtnUpdatesNever";
            this.radioBtnUpdatesNever.TabStop = true;
            this.radioBtnUpdatesNever.UseVisualStyleBackColor = true;
            this.radioBtnUpdatesNever.CheckedChanged += new System.EventHandler(this.radioBtnUpdatesNever_CheckedChanged);
            // 
            // labelUpdates
            // 
            resources.ApplyResources(this.labelUpdates, "labelUpdates");
            this.labelUpdates.Name = "labelUpdates";
            // 
            // btnUpdatesCheckNow
            // 
            resources.ApplyResources(this.btnUpdatesCheckNow, "btnUpdatesCheckNow");
            this.btnUpdatesCheckNow.Name = "btnUpdatesCheckNow";
            this.btnUpdatesCheckNow.UseVisualStyleBackColor = true;
            this.btnUpdatesCheckNow.Click += new System.EventHandler(this.btnUpdatesCheckNow_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.Color.White;
            this.tabPage1.Controls.Add(this.btnUpdatesCheckNow);
            this.tabPage1.Controls.Add(this.radioBtnUpdatesMonthly);
            this.tabPage1.Controls.Add(this.labelUpdates);
            this.tabPage1.Controls.Add(this.radioBtnUpdatesWeekly);
            this.tabPage1.Controls.Add(this.radioBtnUpdatesNever);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.Color.White;
            this.tabPage2.Controls.Add(this.comboBoxLanguage);
            this.tabPage2.Controls.Add(this.radioBtnDifferentLanguage);
            this.tabPage2.Controls.Add(this.radioBtnSystemLanguage);
            this.tabPage2.Controls.Add(this.labelLanguage);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            // 
            // comboBoxLanguage
            // 
            resources.ApplyResources(this.comboBoxLanguage, "comboBoxLanguage");
            this.comboBoxLanguage.FormattingEnabled = true;
            this.comboBoxLanguage.Name = "comboBoxLanguage";
            // 
            // radioBtnDifferentLanguage
            // 
            resources.ApplyResources(this.radioBtnDifferentLanguage, "radioBtnDifferentLanguage");
            this.radioBtnDifferentLanguage.Name = "radioBtnDifferentLanguage";
            this.radioBtnDifferentLanguage.UseVisualStyleBackColor = true;
            this.radioBtnDifferentLanguage.CheckedChanged += new System.EventHandler(this.radioBtnDifferentLanguage_CheckedChanged);
            // 
            // radioBtnSystemLanguage
            // 
            resources.ApplyResources(this.radioBtnSystemLanguage, "radioBtnSystemLanguage");
            this.radioBtnSystemLanguage.Checked = true;
            this.radioBtnSystemLanguage.Name = "radioBtnSystemLanguage";
            this.radioBtnSystemLanguage.TabStop = true;
            this.radioBtnSystemLanguage.UseVisualStyleBackColor = true;
            this.radioBtnSystemLanguage.CheckedChanged += new System.EventHandler(this.radioBtnSystemLanguage_CheckedChanged);
            // 
            // labelLanguage
            // 
            resources.ApplyResources(this.labelLanguage, "labelLanguage");
            this.labelLanguage.Name = "labelLanguage";
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = System.Drawing.Color.White;
            this.tabPage3.Controls.Add(this.labelChangeButton);
            this.tabPage3.Controls.Add(this.btnLock);
            this.tabPage3.Controls.Add(this.btnChange);
            this.tabPage3.Controls.Add(this.labelLockButton);
            resources.ApplyResources(this.tabPage3, "tabPage3");
            this.tabPage3.Name = "tabPage3";
            // 
            // labelChangeButton
            // 
            resources.ApplyResources(this.labelChangeButton, "labelChangeButton");
            this.labelChangeButton.Name = "labelChangeButton";
            // 
            // btnLock
            // 
            resources.ApplyResources(this.btnLock, "btnLock");
            this.btnLock.Name = "btnLock";
            this.btnLock.UseVisualStyleBackColor = true;
            this.btnLock.Click += new System.EventHandler(this.btnLock_Click);
            // 
            // btnChange
            // 
            resources.ApplyResources(this.btnChange, "btnChange");
            this.btnChange.Name = "btnChange";
            this.btnChange.UseVisualStyleBackColor = true;
            this.btnChange.Click += new System.EventHandler(this.btnChangeCode_Click);
            // 
            // labelLockButton
            // 
            resources.ApplyResources(this.labelLockButton, "labelLockButton");
            this.labelLockButton.Name = "labelLockButton";
            // 
            // pictureLeft
            // 
            resources.ApplyResources(this.pictureLeft, "pictureLeft");
            this.pictureLeft.Name = "pictureLeft";
            this.pictureLeft.TabStop = false;
            // 
            // pictureRight
            // 
            resources.ApplyResources(this.pictureRight, "pictureRight");
            this.pictureRight.Name = "pictureRight";
            this.pictureRight.TabStop = false;
            // 
            // Gui
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pictureRight);
            this.Controls.Add(this.pictureLeft);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Gui";
            this.Shown += new System.EventHandler(this.Gui_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Gui_FormClosed);
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureRight)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RadioButton radioBtnUpdatesMonthly;
        private System.Windows.Forms.RadioButton radioBtnUpdatesWeekly;
        private System.Windows.Forms.RadioButton radioBtnUpdatesNever;
        private System.Windows.Forms.Label labelUpdates;
        private System.Windows.Forms.Button btnUpdatesCheckNow;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.PictureBox pictureLeft;
        private System.Windows.Forms.PictureBox pictureRight;
        private System.Windows.Forms.Label labelLanguage;
        private System.Windows.Forms.RadioButton radioBtnDifferentLanguage;
        private System.Windows.Forms.RadioButton radioBtnSystemLanguage;
        private System.Windows.Forms.ComboBox comboBoxLanguage;
        private System.Windows.Forms.Label labelLockButton;
        private System.Windows.Forms.Button btnChange;
        private System.Windows.Forms.Button btnLock;
        private System.Windows.Forms.Label labelChangeButton;
    }
}
