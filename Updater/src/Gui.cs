/*
 * Settings window with three tab pages whose events are forwarded to a Controller set through
 * SetControllerReference; its public setters let that controller change titles, text, visibility,
 * enabled state, pictures and languages. Most setters check InvokeRequired and, when called off
 * the UI thread, re-enter themselves through Invoke with a matching private delegate, so the
 * change runs on the thread that owns the form. Controls addressed by name are looked up with
 * FindControl, which searches only the direct children of the tab pages. The tab strip is
 * owner-drawn in tabControl_DrawItem, and the Updates tab controls are realigned whenever the form
 * is shown or that tab is selected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using Common;

namespace Updater
{
    public partial class Gui : System.Windows.Forms.Form
    {
        /// <summary>
        /// Fill of unselected tab headers in tabControl_DrawItem.
        /// </summary>
        private Color backColorTabPage = Color.FromArgb(246, 246, 246);
        /// <summary>
        /// Fill of the selected tab header, also applied to all three tab page bodies on every
        /// draw.
        /// </summary>
        private Color backColorTabPageSelected = Color.FromArgb(232, 232, 232);
        /// <summary>
        /// Background given to the three buttons on each tab draw.
        /// </summary>
        private Color backColorButtons = Color.FromArgb(225, 225, 225);
		
        public Gui()
        {
            InitializeComponent();

            // Centres the form on screen and repeats the fixed border and disabled maximize box
            // after the resource-driven setup.
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;

            // Needed because the designer sets DrawMode to OwnerDrawFixed, so tab headers are
            // painted only by this handler.
            tabControl.DrawItem += new DrawItemEventHandler(tabControl_DrawItem);
        }

		#region Common methods
        public void SetControllerReference(Controller linkToController)
        {
            // Must be called before any control event fires, because every handler dereferences
            // theController.
            theController = linkToController;

        }

        public void  SetApplicationName(string name)
        {
            if (InvokeRequired)
            {
                StringCallback d = new StringCallback(SetApplicationName);

                // It's on a different thread, so use Invoke.
                Invoke(d, new object[] { name });
            }

            else
            {
                // Sets the window title bar text.
                Text = name;
            }

        }

        public void SetLanguages(List<Language> languages)
        {
            // Detached while the list is rebuilt so that filling and preselecting the combo box
            // does not report a language switch to the controller.
            comboBoxLanguage.SelectedIndexChanged -= comboBoxLanguage_SelectedIndexChanged;

            // Stored before the radio buttons are touched, since
            // radioBtnSystemLanguage_CheckedChanged iterates this list whenever that button
            // becomes checked.
            this.languages = languages;
            CultureInfo c = Thread.CurrentThread.CurrentUICulture;
            string en = null;
            comboBoxLanguage.Items.Clear();

            CultureInfo sys = CultureInfo.InstalledUICulture;
            // The system option counts as active when the UI culture matches the installed one, or
            // when the installed culture is en-US and the UI runs in en-GB.
            if (c.Name.Equals(sys.Name) || (sys.Name.Equals("en-US") && c.Name.Equals("en-GB")))
            {
                radioBtnSystemLanguage.Checked = true;
            }
            else
            {
                radioBtnDifferentLanguage.Checked = true;
            }

            foreach (Language l in languages)
            {
                comboBoxLanguage.Items.Add(l.Name);

                // CultureInfo.ToString returns the culture name, so this matches entries whose
                // Code equals the current UI culture.
                if (l.Code.Equals(c.ToString()))
                {
                    comboBoxLanguage.SelectedItem = l.Name;
                }
                if (l.Code.Equals("en-GB"))
                {
                    en = l.Name;
                }
            }

            // select the fallback language "en-GB"
            if (comboBoxLanguage.SelectedItem == null)
            {
                // If the list has no en-GB entry, en stays null and the combo box is left without
                // a selection.
                comboBoxLanguage.SelectedItem = en;
            }

            // Reattached after the first -= so repeated calls keep a single subscription and only
            // later selections reach the controller.
            comboBoxLanguage.SelectedIndexChanged += comboBoxLanguage_SelectedIndexChanged;
        }

		public void SetTabPageText(int index, string text)
        {
            if (InvokeRequired)
            {
                IntStringCallback d = new IntStringCallback(SetTabPageText);
                // It's on a different thread, so use Invoke.
                Invoke(d, new object[] { index, text });
            }
            else
            {
                // The index must be a valid tab page position (0 to 2 here), otherwise the
                // TabPages indexer throws.
                tabControl.TabPages[index].Text = text;
            }
        }

        public void EnableTabPage1(bool enabled)
        {
            // This control, or a parent can have been marshaled to a different
            // thread.
            if (tabPage1.InvokeRequired)
            {
                BoolCallback d = new BoolCallback(EnableTabPage1);
                // It's on a different thread, so use Invoke.
                Invoke(d, new object[] { enabled });
            }
            else
            {
                tabPage1.Enabled = enabled;
            }
        }

        public void EnableTabPage2(bool enabled)
        {
            // This control, or a parent can have been marshaled to a different
            // thread.
            if (tabPage1.InvokeRequired)
            {
                BoolCallback d = new BoolCallback(EnableTabPage2);
                // It's on a different thread, so use Invoke.
                Invoke(d, new object[] { enabled });
            }
            else
            {
                tabPage2.Enabled = enabled;
            }
        }

        /// <summary>
        /// Unknown or empty control names are silently ignored, as in the following visibility,
        /// enabled and checked setters.
        /// </summary>
        public void SetControlText(string controlName, string text)
        {
            Control c = FindControl(controlName);

            if (c == null)
                return;

            if (c.InvokeRequired)
            {
                StringStringCallback d = new StringStringCallback(SetControlText);
                // Invoke runs the delegate synchronously on the UI thread, where this method
                // re-enters with InvokeRequired false.
                Invoke(d, new object[] { controlName, text });
            }
            else
            {
                c.Text = text;
            }
        }

        public void SetControlVisibility(string controlName, bool visibility)
        {
            Control c = FindControl(controlName);

            if (c == null)
                return;

            if (c.InvokeRequired)
            {
                StringBoolCallback d = new StringBoolCallback(SetControlVisibility);
                Invoke(d, new object[] { controlName, visibility });
            }
            else
            {
                c.Visible = visibility;
            }
        }

        public void SetControlEnabled(string controlName, bool enabled)
        {
            Control c = FindControl(controlName);

            if (c == null)
                return;

            if (c.InvokeRequired)
            {
                StringBoolCallback d = new StringBoolCallback(SetControlEnabled);
                Invoke(d, new object[] { controlName, enabled });
            }
            else
            {
                c.Enabled = enabled;
            }
        }

        public void SetRadioBtnChecked(string controlName, bool chcked)
        {
            Control c = FindControl(controlName);

            if (c == null)
                return;

            if (c.InvokeRequired)
            {
                StringBoolCallback d = new StringBoolCallback(SetRadioBtnChecked);
                Invoke(d, new object[] { controlName, chcked });
            }
            else
            {
                // A name that resolves to a control other than a RadioButton makes the cast throw;
                // the exception is swallowed and nothing changes.
                try
                {
                    RadioButton rb = (RadioButton)c;
                    // Setting Checked programmatically still raises CheckedChanged, so checking an
                    // update period here also calls SetUpdatePeriode on the controller.
                    rb.Checked = chcked;
                }
                catch
                {}
            }
        }

        public void SetPicture(HorizontalAlignment alignment, string filePath)
        {

            if (pictureLeft.InvokeRequired)
            {
                HorizontalAlignmentStringCallback d = new HorizontalAlignmentStringCallback(SetPicture);
                Invoke(d, new object[] { alignment, filePath });
            }
            else
            {
                PictureBox pb = null;
                if (alignment == HorizontalAlignment.Left)
                {
                    pb = pictureLeft;
                }
                else if (alignment == HorizontalAlignment.Right)
                {
                    pb = pictureRight;
                }
                else
                {
                    // Only Left and Right are handled; Center returns without changing either
                    // picture box.
                    return;
                }
                FillPictureBox(alignment, filePath, pb);
            }
        }
	    #endregion Common methods

		#region private methods
        /// <summary>
        /// Does nothing when the file does not exist, leaving the current image and bounds
        /// unchanged.
        /// </summary>
        private void FillPictureBox(HorizontalAlignment alignment, string filePath, PictureBox pictureBox)
        {
            if (System.IO.File.Exists(filePath))
            {
                // The image is built from an in-memory copy of the file so the file on disk is not
                // kept open by the image.
                Image picture = Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(filePath)));

                Point pt = pictureBox.Location;
                Size size = pictureBox.Size;
                Point newpt;
                Size newSize;

                if (alignment == HorizontalAlignment.Left)
                {
                    newpt = pt;
                    newSize = new Size(picture.Size.Width, picture.Size.Height);
                }
                else if (alignment == HorizontalAlignment.Right)
                {
                    // Keeps the right edge fixed: a box at X=300 with width 200 and a picture 120
                    // wide moves to X=380, still ending at 500.
                    newpt = new Point(pt.X + size.Width - picture.Size.Width, pt.Y);
                    newSize = new Size(picture.Size.Width, picture.Size.Height);
                }
                else
                {
                    return;
                }

                pictureBox.Location = newpt;
                pictureBox.Size = newSize;
                if (pictureBox.Image != null)
                {
                    // The previous image is disposed before being replaced so its GDI resources
                    // are released.
                    pictureBox.Image.Dispose();
                }
                pictureBox.Image = picture;
            }
        }

        private Control FindControl(string name)
        {
            Control[] controls = null;
            
            // Empty name returns null without searching.
            if (name.Equals(string.Empty))
                return null;

            foreach (TabPage tab in tabControl.TabPages)
            {
                // Searches only the direct children of each tab page, so controls outside the tab
                // pages, such as the two picture boxes, are never found.
                controls = tab.Controls.Find(name, false);
                if (controls.Length == 1)
                    break;
            }
            if (controls == null || controls.Length == 0)
                return null;
            // Returns the first match.
            return controls[0];
        }

		#endregion private methods
		
		
        #region events
        private void btnQuit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void btnUpdatesCheckNow_Click(object sender, EventArgs e)
        {
			// Disabled before the controller is called so further clicks cannot start another
			// check while one is in progress.
			btnUpdatesCheckNow.Enabled = false;
			
            theController.CheckNowButtonPressed();
        }

        private void radioBtnUpdatesMonthly_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires both for the button losing and the one gaining the check; this
            // guard reports only the newly selected period, as in the two handlers below.
            if (radioBtnUpdatesMonthly.Checked)
            {
                theController.SetUpdatePeriode(UpdatePeriode.Monthly);
            }
        }

        private void radioBtnUpdatesWeekly_CheckedChanged(object sender, EventArgs e)
        {
            if (radioBtnUpdatesWeekly.Checked)
            {
                theController.SetUpdatePeriode(UpdatePeriode.Weekly);
            }
        }

        private void radioBtnUpdatesNever_CheckedChanged(object sender, EventArgs e)
        {
            if (radioBtnUpdatesNever.Checked)
            {
                theController.SetUpdatePeriode(UpdatePeriode.Never);
            }
        }

        private void radioBtnSystemLanguage_CheckedChanged(object sender, EventArgs e)
        {
            if (radioBtnSystemLanguage.Checked)
            {
                // The combo box is disabled while the system language is chosen; the handler
                // returns early when the button is unchecked.
                comboBoxLanguage.Enabled = false;
            }
            else
            {
                return;
            }

            // Looks up the Key of the language whose Code equals the installed UI culture name.
            string culture = CultureInfo.InstalledUICulture.Name;
            string key = string.Empty;
            foreach (Language l in languages)
            {
                if (l.Code.Equals(culture))
                {
                    key = l.Key;
                    break;
                }
            }
            // fallback if language is undefined
            if (string.IsNullOrEmpty(key))
            {
                key = "0x0809"; // hex for en-GB
            }

            // Key is parsed as hexadecimal and sent as a decimal string, e.g. "0x1A" becomes "26".
            string languageSwitchedByUser = Convert.ToInt32(key, 16).ToString();
            theController.LanguageSwitchedByUser(languageSwitchedByUser);
        }

        private void radioBtnDifferentLanguage_CheckedChanged(object sender, EventArgs e)
        {
            if (radioBtnDifferentLanguage.Checked)
            {
                comboBoxLanguage.Enabled = true;
            }
        }

        private void tabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Draws one tab header per call, using e.Index to pick the page.
            TabPage t = tabControl.TabPages[e.Index];
            Rectangle r = tabControl.GetTabRect(e.Index);
            SolidBrush br = new SolidBrush(backColorTabPage);
            SolidBrush brText = new SolidBrush(Color.Black);
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            
            // Page and button colours are reapplied on every header draw.
            tabPage1.BackColor = backColorTabPageSelected;
            tabPage2.BackColor = backColorTabPageSelected;
            tabPage3.BackColor = backColorTabPageSelected;
            btnUpdatesCheckNow.BackColor = backColorButtons;
            btnLock.BackColor = backColorButtons;
            btnChange.BackColor = backColorButtons;

            if (Convert.ToBoolean(e.State & DrawItemState.Selected))
            {
                br.Color = backColorTabPageSelected;
                brText.Color = Color.Black;
                // The selected header gets the darker fill and a rectangle grown by 3 pixels on
                // each side.
                r.Inflate(3, 3);
            }

            if (tabControl.Alignment == TabAlignment.Left || tabControl.Alignment == TabAlignment.Right)
            {
                float RotateAngle = 90;

                if (tabControl.Alignment == TabAlignment.Left)
                    RotateAngle = 270;
                // For vertical tabs the origin is moved to the header centre and rotated (270
                // degrees for Left, 90 for Right), then the rectangle is rebuilt around the origin
                // with width and height swapped so the text runs along the header.
                PointF cp = new PointF(r.Left + (r.Width / 2), r.Top + (r.Height / 2));
                e.Graphics.TranslateTransform(cp.X, cp.Y);
                e.Graphics.RotateTransform(RotateAngle);
                r = new Rectangle(-(r.Height / 2), -(r.Width / 2), r.Height, r.Width);
            }
            e.Graphics.FillRectangle(br, r);
            e.Graphics.DrawString(t.Text, e.Font, brText, r, sf);

            // Reset so the strip painted next is in untransformed coordinates.
            e.Graphics.ResetTransform();
            //fill area next to the tabs
            Rectangle tabRect0 = tabControl.GetTabRect(0);
            Rectangle tabRect1 = tabControl.GetTabRect(1);
            Rectangle tabRect2 = tabControl.GetTabRect(2);

            SolidBrush bckgnd = new SolidBrush(Color.White);
            Point locationUpdatesTabPage = tabControl.Location;
            Size sizeTabControl = new Size(tabControl.Width, tabControl.Height);
            // Width is whatever the three headers leave free plus 2, height 20: a 400-pixel
            // control with headers of 100, 90 and 110 gives a 102-by-20 strip placed 298 pixels
            // right of the control's X.
            Size size = new Size(tabControl.Width - tabRect0.Width - tabRect1.Width - tabRect2.Width+2, 20);
            Point p = new Point(locationUpdatesTabPage.X + sizeTabControl.Width - size.Width, 0);

            Rectangle rect = new Rectangle(p, size);
            // Paints the area to the right of the tabs white.
            e.Graphics.FillRectangle(bckgnd, rect);

            br.Dispose();
            brText.Dispose();
            sf.Dispose();
            bckgnd.Dispose();
        }

        private void Gui_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Application.Exit ends the message loop, so closing this window ends the program's
            // UI.
            Application.Exit();
        }

        private void btnLock_Click(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from the controller are logged instead of reaching the Windows Forms
                // event loop.
                theController.LockButtonPressed();
            }
            catch (Exception ex)
            {
                Logger.GetInstance("U").WriteLine("Controller can't handle pressed button: " + ex.ToString());
            }
        }

        private void btnChangeCode_Click(object sender, EventArgs e)
        {
            theController.ChangeButtonPressed();
        }

        private void comboBoxLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            string key = null;

            // The combo box holds language names, so the selection is mapped back to its Key
            // through the languages list.
            string selectedLanguage = (string)comboBoxLanguage.SelectedItem;
            foreach (Language l in languages)
            {
                if (l.Name.Equals(selectedLanguage))
                {
                    key = l.Key;
                    break;
                }
            }
            // No matching entry or an empty key returns without notifying the controller.
            if (string.IsNullOrEmpty(key))
                return;
            
            // Same hexadecimal-to-decimal conversion as in radioBtnSystemLanguage_CheckedChanged.
            string languageSwitchedByUser = Convert.ToInt32(key, 16).ToString();
            theController.LanguageSwitchedByUser(languageSwitchedByUser);
        }
		
        //automatically triggered when the form is shown by a call to Show() or ShowDialog().
        private void Gui_Shown(object sender, EventArgs e)
        {
            AdjustUpdatesTabPageControls();
        }
		
        //automatically triggered when the user selects a different tab page.
        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl.SelectedIndex== 0)
            {
                // Index 0 is the Updates tab.
                AdjustUpdatesTabPageControls();
            }
        }
        /// <summary>
        /// Adjust the position of the controls on the TabPage "Updates"
        /// if the text on one or more of the controls has 
        /// changed. 
        /// 
        /// Position all controls next to their corresponding label 
        /// (labelUpdates).
        /// </summary>
        private void AdjustUpdatesTabPageControls()
        {
            // Example: a label at X=20 with width 100 puts the radio buttons and button at X=130.
            int x = labelUpdates.Location.X;
            int width = labelUpdates.Size.Width;
            radioBtnUpdatesMonthly.Location = new Point(x + width + 10, radioBtnUpdatesMonthly.Location.Y);
            radioBtnUpdatesWeekly.Location = new Point(x + width + 10, radioBtnUpdatesWeekly.Location.Y);
            radioBtnUpdatesNever.Location = new Point(x + width + 10, radioBtnUpdatesNever.Location.Y);
            btnUpdatesCheckNow.Location = new Point(x + width + 10, btnUpdatesCheckNow.Location.Y);
            Graphics g = btnUpdatesCheckNow.CreateGraphics();
            // The button width is derived from its current text, e.g. text measuring 80 pixels
            // gives a width of 110.
            int width_new_text = (int) g.MeasureString(btnUpdatesCheckNow.Text, btnUpdatesCheckNow.Font).Width;
            g.Dispose();
            btnUpdatesCheckNow.Size = new Size(width_new_text + 30, btnUpdatesCheckNow.Size.Height);
        }
		
        internal void BringToFrontWrapper()
        {
            if (this.InvokeRequired)
            {
                VoidCallback d = new VoidCallback(BringToFrontWrapper);
                Invoke(d);
            }
            else
            {
                Logger.GetInstance("U").WriteLine(string.Empty);
                // Restores a minimized window before raising it.
                WindowState = FormWindowState.Normal;
                // Turning TopMost on and then off puts the window above others without leaving it
                // permanently on top.
                TopMost = true;
                Focus();
                BringToFront();
                TopMost = false;
            }
        }
        #endregion events

        #region Member variables
        /// <summary>
        /// Null until SetControllerReference is called.
        /// </summary>
        private Controller theController;
        /// <summary>
        /// Null until SetLanguages is called; the language handlers iterate it.
        /// </summary>
        private List<Language> languages;
        #endregion Member variables
		
        #region delegates
        /// <summary>
        /// Delegate signatures matching the public setters that re-enter themselves through Invoke.
        /// </summary>
        private delegate void HorizontalAlignmentStringCallback(HorizontalAlignment alignment, string str);
        private delegate void IntStringCallback(int index, string str);
        private delegate void BoolCallback(bool flag);
        private delegate void StringCallback(string str);
        private delegate void StringStringCallback(string str1, string str2);
        private delegate void StringBoolCallback(string str, bool flag);
        private delegate void VoidCallback();
        #endregion delegates
    }
}
