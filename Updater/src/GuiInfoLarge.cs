/*
 * Small message dialog with a window title, a header line, a message line, a picture and one
 * button that closes it. Callers set the write-only properties before showing the form; each
 * writes straight to its control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Updater
{
    public partial class GuiInfoLarge : Form
    {
        public GuiInfoLarge()
        {
            InitializeComponent();
        }

        public string HeaderText
        {
            set
            {
                // Sets the window title bar text.
                Text = value;
            }
        }

        public string MessageHeaderText
        {
            set
            {
                labelMessageHeader.Text = value;
            }
        }

        public string MessageText
        {
            set
            {
                labelMessage.Text = value;
            }
        }

        public string ButtonText
        {
            set
            {
                button.Text = value;
            }
        }

        public Image Picture
        {
            set
            {
                // Assigns the image directly; no resizing is done here.
                pictureBox.Image = value;
            }
        }

        private void button_Click(object sender, EventArgs e)
        {
            // Closing is the only action of the single button.
            Close();
        }
    }
}
