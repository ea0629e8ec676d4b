/*
 * Shows an information window with a caption, a header line, a message line, a 64 by 64 picture
 * and one button that closes it. Callers construct it, set the text and picture through the
 * write-only properties, then display it. The properties only forward their values to controls
 * built in InitializeComponent.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace Updater
{
    /// <summary>
    /// Small information dialog to display different kinds of information
    /// </summary>
    public class GuiInfoSmall : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelLower;
        private System.Windows.Forms.Button button;
        private System.Windows.Forms.Panel panelUpper;
        private System.Windows.Forms.Label labelMessageHeader;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.Label labelMessage;

        /// <summary>
        /// Constructor
        /// </summary>
        public GuiInfoSmall()
        {
            // Creates the controls that the property setters write to, so it has to run before any
            // setter is used.
            InitializeComponent();
        }


        ///
        /// PUBLIC
        ///


        /// <summary>
        /// Public setter for headline
        /// </summary>
        public String HeaderText
        {
            set { this.Text = value; }
        }

        /// <summary>
        /// Public setter for headline of the message area
        /// </summary>
        public String MessageHeaderText
        {
            set { this.labelMessageHeader.Text = value; }
        }

        /// <summary>
        /// Public setter for message text
        /// </summary>
        public String MessageText
        {
            set { this.labelMessage.Text = value; }
        }

        /// <summary>
        /// Public setter for the display text of a button
        /// </summary>
        public String ButtonText
        {
            set { this.button.Text = value; }
        }

        /// <summary>
        /// Public setter to replace picture
        /// </summary>
        public Image Picture
        {
            // The picture box keeps its default size mode, so an image larger than 64 by 64 is
            // clipped rather than scaled.
            set { pictureBox.Image = value; }
        }


        /// <summary>
        /// Closes the form without setting DialogResult, so the single button gives the caller no
        /// OK or Cancel choice to tell apart.
        /// </summary>
        private void button_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false, the components container is left alone and only the base
            // cleanup runs.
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
            this.panelLower.Location = new System.Drawing.Point(-2, 116);
            this.panelLower.Name = "panelLower";
            this.panelLower.Size = new System.Drawing.Size(348, 48);
            this.panelLower.TabIndex = 3;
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
            this.panelUpper.Location = new System.Drawing.Point(0, 2);
            this.panelUpper.Name = "panelUpper";
            this.panelUpper.Size = new System.Drawing.Size(344, 116);
            this.panelUpper.TabIndex = 2;
            //
            // pictureBox
            //
            this.pictureBox.Location = new System.Drawing.Point(11, 9);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(64, 64);
            this.pictureBox.TabIndex = 2;
            this.pictureBox.TabStop = false;
            //
            // labelMessage
            //
            this.labelMessage.AutoSize = true;
            this.labelMessage.Location = new System.Drawing.Point(100, 44);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(49, 13);
            this.labelMessage.TabIndex = 1;
            this.labelMessage.Text = "message";
            //
            // labelMessageHeader
            //
            this.labelMessageHeader.AutoSize = true;
            this.labelMessageHeader.Location = new System.Drawing.Point(100, 19);
            this.labelMessageHeader.Name = "labelMessageHeader";
            this.labelMessageHeader.Size = new System.Drawing.Size(27, 13);
            this.labelMessageHeader.TabIndex = 0;
            this.labelMessageHeader.Text = "intro";
            //
            // GuiInfoSmall
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 162);
            this.Controls.Add(this.panelLower);
            this.Controls.Add(this.panelUpper);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "GuiInfoSmall";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "LordeTo_";
            this.panelLower.ResumeLayout(false);
            this.panelUpper.ResumeLayout(false);
            this.panelUpper.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
