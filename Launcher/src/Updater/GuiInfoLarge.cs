/*
 * A small fixed-size tool window that shows an icon, a header line, a message and one button, and
 * closes when that button is clicked. Each write-only property writes straight into the form or
 * one of its controls, replacing the designer's text, so values can also be changed while the
 * window is visible.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Updater
{
    public partial class GuiInfoLarge : Form
    {

        //##################
        //----Constructor---
        //##################

        #region CONSTRUCTOR

        public GuiInfoLarge()
        {
            InitializeComponent();
        }

        #endregion CONSTRUCTOR


        //#################
        //----Properties---
        //#################

        #region PROPERTIES

        public string HeaderText
        {
            // HeaderText sets the window title; the header label inside the form is filled through
            // MessageHeaderText.
            set { this.Text = value; }
        }

        public string MessageHeaderText
        {
            set { this.labelMessageHeader.Text = value; }
        }

        public string MessageText
        {
            set { this.labelMessage.Text = value; }
        }

        public string ButtonText
        {
            set { this.button.Text = value; }
        }

        public Image Picture
        {
            set { this.pictureBox.Image = value; }
        }

        #endregion PROPERTIES

        
        //###########################
        //----Handler, Events---
        //###########################

        #region HANDLER EVENTS

        private void button_Click(object sender, EventArgs e)
        {
            // Close ends a form shown with Show and disposes it; a form shown with ShowDialog is
            // hidden instead and returns to its caller.
            this.Close();
        }


        #endregion HANDLER EVENTS


    }
}
