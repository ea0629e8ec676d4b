using System;

namespace Updater
{
    partial class GuiInfoLarge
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
            // components is never filled by InitializeComponent; the child controls are disposed
            // by base.Dispose through the Controls collection.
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
            this.button = new System.Windows.Forms.Button();
            this.panelUpper = new System.Windows.Forms.Panel();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.labelMessage = new System.Windows.Forms.Label();
            this.labelMessageHeader = new System.Windows.Forms.Label();
            this.panelLower.SuspendLayout();
            this.panelUpper.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            //
            // panelLower
            //
            this.panelLower.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelLower.Controls.Add(this.button);
            this.panelLower.Location = new System.Drawing.Point(-2, 149);
            this.panelLower.Name = "panelLower";
            this.panelLower.Size = new System.Drawing.Size(347, 49);
            this.panelLower.TabIndex = 5;
            //
            // button
            //
            this.button.Location = new System.Drawing.Point(242, 10);
            this.button.Name = "button";
            this.button.Size = new System.Drawing.Size(89, 24);
            this.button.TabIndex = 0;
            this.button.Text = "Ok_";
            this.button.UseVisualStyleBackColor = true;
            this.button.Click += new System.EventHandler(this.button_Click);
            //
            // panelUpper
            //
            this.panelUpper.Controls.Add(this.pictureBox);
            this.panelUpper.Controls.Add(this.labelMessage);
            this.panelUpper.Controls.Add(this.labelMessageHeader);
            this.panelUpper.Location = new System.Drawing.Point(0, 1);
            this.panelUpper.Name = "panelUpper";
            this.panelUpper.Size = new System.Drawing.Size(344, 153);
            this.panelUpper.TabIndex = 4;
            //
            // pictureBox
            //
            this.pictureBox.Location = new System.Drawing.Point(16, 19);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(38, 35);
            this.pictureBox.TabIndex = 2;
            this.pictureBox.TabStop = false;
            //
            // labelMessage
            //
            this.labelMessage.AutoSize = true;
            this.labelMessage.Location = new System.Drawing.Point(62, 41);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(49, 13);
            this.labelMessage.TabIndex = 1;
            this.labelMessage.Text = "message";
            //
            // labelMessageHeader
            //
            this.labelMessageHeader.AutoSize = true;
            this.labelMessageHeader.Location = new System.Drawing.Point(62, 19);
            this.labelMessageHeader.Name = "labelMessageHeader";
            this.labelMessageHeader.Size = new System.Drawing.Size(27, 13);
            this.labelMessageHeader.TabIndex = 0;
            this.labelMessageHeader.Text = "intro";
            //
            // GuiInfoLarge
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 196);
            this.Controls.Add(this.panelLower);
            this.Controls.Add(this.panelUpper);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "GuiInfoLarge";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "GuiInfoLarge_";
            this.panelLower.ResumeLayout(false);
            this.panelUpper.ResumeLayout(false);
            this.panelUpper.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region DECLARATIONS

        /// <summary>
        /// The labels auto-size without a maximum width, so long text can run past the 344-pixel
        /// upper panel and be cut off.
        /// </summary>
        private System.Windows.Forms.Panel panelLower;
        private System.Windows.Forms.Button button;
        private System.Windows.Forms.Panel panelUpper;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Label labelMessageHeader;

        #endregion
    }
}
