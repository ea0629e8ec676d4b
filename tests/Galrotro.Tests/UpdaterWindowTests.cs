/*
 * Builds the Updater's Controller and Gui on a fresh STA thread after preparing the registry, then
 * drives the window through its own controls: radio buttons, the language combo box and buttons on
 * the Locking tab. Modal dialogs are answered by a WinForms timer on the same thread, which picks
 * up each new visible form and applies the next queued answer. Answer returns the dialog type
 * names in the order they were seen, and the tests compare that sequence. Stored results are read
 * back from the user key and the machine backup key. Failures on the UI thread are rethrown on the
 * test's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Common;
using Updater;
using Xunit;

namespace Galrotro.Tests
{
    /// <summary>
    /// The Updater's window, joined as Program.Main joins Controller and Gui. Each test runs on a
    /// thread of its own (the forms and the UI culture stay there); the modal dialogs are answered
    /// through their own controls from a timer on that thread.
    /// </summary>
    public class UpdaterWindowTests
    {
        /// <summary>MD5 of "1234" as Controller stores it.</summary>
        private const string Hash1234 = "81-DC-9B-DB-52-D0-4D-C2-00-36-DB-D8-31-3E-D0-55";

        [Fact]
        public void WindowOpensWithTextsPeriodAndJumpList()
        {
            // This test opens the window itself rather than through InWindow, because it captures
            // the console output during Open and starts with the period "never".
            OnUiThread(() =>
            {
                // SetupDirectory has its trailing separator trimmed; the jump-list line checked
                // below must show a path ending in Updater.exe.
                TestSupport.Install("SetupDirectory=" + AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar),
                    "ProductName=Windows 7 Professional", "Language=2057");
                SetUser("Updating", "never");
                StringWriter output = new StringWriter();
                TextWriter console = Console.Out;
                // Console output is redirected only while Open runs and is restored in finally,
                // even when Open throws.
                Console.SetOut(output);
                Gui gui;
                try
                {
                    gui = Open();
                }
                finally
                {
                    Console.SetOut(console);
                }
                try
                {
                    Assert.Equal(new[] { "Updates", "Language", "Locking" }, TabTexts(gui));
                    Assert.True(Find<RadioButton>(gui, "radioBtnUpdatesNever").Checked);
                    Assert.Equal("Check now", Find<Button>(gui, "btnUpdatesCheckNow").Text);
                    // The jump-list line reads name | path | arguments, and the window's task
                    // passes -ju.
                    Assert.Matches(@"Jump list task: Check for updates \| .*Updater\.exe \| -ju", output.ToString());
                }
                finally
                {
                    gui.Close();
                }
            });
        }

        [Fact]
        public void ChosenPeriodIsSavedForUserAndBackup()
        {
            InWindow(gui =>
            {
                // Starting from weekly (set in InWindow), each name becomes a radio button name by
                // capitalising its first letter, e.g. "monthly" gives radioBtnUpdatesMonthly.
                foreach (string period in new[] { "monthly", "weekly", "never" })
                {
                    Find<RadioButton>(gui, "radioBtnUpdates" + char.ToUpper(period[0]) + period.Substring(1)).PerformClick();
                    Assert.Equal(period, TestSupport.UserValue(Helper.RegistyPathLordeTo, "Updating"));
                    // Every choice must be written to both the user's key and the machine backup
                    // key.
                    Assert.Equal(period, TestSupport.MachineValue(Helper.RegistyPathLordeTo_CurrentUserBackup, "Updating"));
                }
            });
        }

        [Fact]
        public void ChosenLanguageSwitchesTextsAndIsSaved()
        {
            InWindow(gui =>
            {
                // The language combo box is on the second tab, which is brought to front first.
                ShowTab(gui, 1);
                Find<ComboBox>(gui, "comboBoxLanguage").SelectedItem = "German";

                // The tab texts change at once, without reopening the window.
                Assert.Equal(new[] { "Aktualisierungen", "Sprache", "Sperre" }, TabTexts(gui));
                Assert.Equal("1031", TestSupport.UserValue(Helper.RegistyPathLordeTo, "Language"));
            });
        }

        [Fact]
        public void EqualCodesLockTheWindow()
        {
            InWindow(gui =>
            {
                // A single GuiSetCode dialog with matching codes is enough: the hash is stored,
                // Locked becomes "True" and both tab pages are disabled.
                Assert.Equal(new[] { "GuiSetCode" },
                    Answer(gui, "btnLock", Ok("textBoxLocking=1234", "textBoxConfirm=1234")));

                Assert.Equal(Hash1234, TestSupport.UserValue(Helper.RegistyPathLordeTo, "LockingCode"));
                Assert.Equal("True", TestSupport.UserValue(Helper.RegistyPathLordeTo, "Locked"));
                Assert.False(Find<TabPage>(gui, "tabPage1").Enabled);
                Assert.False(Find<TabPage>(gui, "tabPage2").Enabled);
            });
        }

        [Fact]
        public void DifferentOrEmptyCodesAskAgainAndCancelStoresNothing()
        {
            InWindow(gui =>
            {
                // Mismatched codes bring GuiInfoLarge, closed with its "button"; an empty OK opens
                // GuiSetCode again; Cancel ends the sequence without storing anything.
                Assert.Equal(new[] { "GuiSetCode", "GuiInfoLarge", "GuiSetCode", "GuiSetCode" },
                    Answer(gui, "btnLock", Ok("textBoxLocking=1234", "textBoxConfirm=5678"), Click("button"),
                        Ok(), Click("btnCancel")));

                Assert.Equal(string.Empty, TestSupport.UserValue(Helper.RegistyPathLordeTo, "LockingCode"));
                Assert.Equal("False", TestSupport.UserValue(Helper.RegistyPathLordeTo, "Locked"));
                Assert.True(Find<TabPage>(gui, "tabPage1").Enabled);
            });
        }

        [Fact]
        public void WrongCodeAsksAgainAndRightCodeUnlocks()
        {
            InWindow(gui =>
            {
                // Started with the hash and Locked=True as user values, the window opens locked.
                Assert.False(Find<TabPage>(gui, "tabPage1").Enabled);

                // A wrong code brings GuiInfoSmall and then another GuiEnterCode; the right code
                // unlocks both pages.
                Assert.Equal(new[] { "GuiEnterCode", "GuiInfoSmall", "GuiEnterCode" },
                    Answer(gui, "btnLock", Ok("textBoxLocking=9999"), Click("button"), Ok("textBoxLocking=1234")));

                Assert.Equal("False", TestSupport.UserValue(Helper.RegistyPathLordeTo, "Locked"));
                Assert.True(Find<TabPage>(gui, "tabPage1").Enabled);
                Assert.True(Find<TabPage>(gui, "tabPage2").Enabled);
            }, "LockingCode=" + Hash1234, "Locked=True");
        }

        [Fact]
        public void ChangeRejectsWrongOldCodeAndUnconfirmedNewCodeAndEmptyNewCodeRemovesIt()
        {
            InWindow(gui =>
            {
                // A wrong old code brings GuiInfoSmall, and an unconfirmed new code brings
                // GuiInfoLarge. The right old code with an empty new code removes the code,
                // unlocks the window and hides btnChange.
                Assert.Equal(new[] { "GuiChangeCode", "GuiInfoSmall", "GuiChangeCode", "GuiInfoLarge", "GuiChangeCode" },
                    Answer(gui, "btnChange",
                        Ok("textBoxOldCode=0000", "textBoxNewCode=5678", "textBoxConfirm=5678"), Click("button"),
                        Ok("textBoxOldCode=1234", "textBoxNewCode=5678", "textBoxConfirm=9999"), Click("button"),
                        Ok("textBoxOldCode=1234")));

                Assert.Equal(string.Empty, TestSupport.UserValue(Helper.RegistyPathLordeTo, "LockingCode"));
                Assert.Equal("False", TestSupport.UserValue(Helper.RegistyPathLordeTo, "Locked"));
                Assert.True(Find<TabPage>(gui, "tabPage1").Enabled);
                Assert.False(Find<Button>(gui, "btnChange").Visible);
            }, "LockingCode=" + Hash1234, "Locked=True");
        }

        [Fact]
        public void CheckNowWithoutServerEndsNotConnectedAndIsEnabledAgain()
        {
            // Nothing listens on this port, so the check started by Check now cannot connect.
            int port = TestSupport.FreePort();

            InWindow(gui =>
            {
                string log = Logger.GetInstance("U").FilePathName;
                // Only log text written after this length counts.
                long start = new FileInfo(log).Length;
                Button checkNow = Find<Button>(gui, "btnUpdatesCheckNow");

                checkNow.PerformClick();

                // The button is disabled as soon as the check starts and must become enabled again
                // once it fails.
                Assert.False(checkNow.Enabled);
                Assert.True(TestSupport.WaitFor(() =>
                {
                    // Polling blocks the thread that owns the window, so each poll calls DoEvents
                    // to let queued window messages run before Enabled is read.
                    Application.DoEvents();
                    return checkNow.Enabled;
                }, 30000));
                Assert.Contains("Agent.exe is not connected to notification server.", TestSupport.ReadLog(log, start));
            }, "GalrotroUpdateServer=http://127.0.0.1:" + port + "/", "GalrotroProductCode=GalrotroMW", "GalrotroUpdateVersion=2.1");
        }

        #region Helpers

        /// <summary>
        /// Installs the values (Name=Value; LockingCode and Locked go to the user's key), opens the
        /// window in English with a weekly period, runs the steps and closes it.
        /// </summary>
        private static void InWindow(Action<Gui> steps, params string[] values)
        {
            OnUiThread(() =>
            {
                // Language=2057 is put in front of the given values, and LockingCode and Locked
                // are held back. With values {"LockingCode=h", "Locked=True"}, Install gets only
                // Language=2057, and SetUser later writes LockingCode=h and Locked=True.
                TestSupport.Install(new[] { "Language=2057" }.Concat(values.Where(v => !IsUserValue(v))).ToArray());
                // User values are written after Install, because Install deletes the user's
                // Software\Galrotro key.
                SetUser("Updating", "weekly");
                foreach (string value in values.Where(IsUserValue))
                {
                    // The value is split at its first '=', so anything after it, including further
                    // '=' signs, stays in the value.
                    SetUser(value.Substring(0, value.IndexOf('=')), value.Substring(value.IndexOf('=') + 1));
                }
                Gui gui = Open();
                try
                {
                    steps(gui);
                }
                finally
                {
                    // The window is closed in finally, so a failing step does not leave it open on
                    // the thread.
                    gui.Close();
                }
            });
        }

        private static bool IsUserValue(string value)
        {
            return value.StartsWith("LockingCode=") || value.StartsWith("Locked=");
        }

        private static void SetUser(string name, string value)
        {
            Helper.SetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, name, value);
        }

        /// <summary>
        /// As Program.Main does for a window start.
        /// </summary>
        private static Gui Open()
        {
            Controller controller = new Controller();
            Gui gui = new Gui();
            // Both references are set before Show, and the two must stay paired.
            gui.SetControllerReference(controller);
            controller.SetGuiReference(gui);
            gui.Show();
            // Runs the messages queued by Show, so the window is laid out before any test step
            // reads it.
            Application.DoEvents();
            return gui;
        }

        private static void OnUiThread(Action body)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    body();
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            // WinForms needs a single-threaded apartment, and the forms and UI culture then stay
            // on this one thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                // Rethrowing through ExceptionDispatchInfo keeps the exception's original stack
                // trace, so assertion failures on the UI thread reach xUnit as they were thrown.
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // The search covers all nested controls, and Single throws when no control or more
            // than one control has the name.
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Brings the tab page to front, as a click on its header does.
        /// </summary>
        private static void ShowTab(Gui gui, int index)
        {
            Find<TabControl>(gui, "tabControl").SelectedIndex = index;
            Application.DoEvents();
        }

        private static string[] TabTexts(Gui gui)
        {
            return Find<TabControl>(gui, "tabControl").TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
        }

        /// <summary>
        /// Fills the dialog's text boxes (name=text) and clicks its OK button.
        /// </summary>
        private static Action<Form> Ok(params string[] fields)
        {
            return form =>
            {
                foreach (string field in fields)
                {
                    // Each field is split at its first '=': "textBoxLocking=1234" puts "1234" into
                    // textBoxLocking. With no fields, OK is clicked on whatever text the boxes
                    // already hold.
                    int pos = field.IndexOf('=');
                    Find<TextBox>(form, field.Substring(0, pos)).Text = field.Substring(pos + 1);
                }
                Find<Button>(form, "btnOk").PerformClick();
            };
        }

        private static Action<Form> Click(string button)
        {
            return form => Find<Button>(form, button).PerformClick();
        }

        /// <summary>
        /// Clicks the window's button and answers the dialogs it opens, in turn; returns the types
        /// of the dialogs shown.
        /// </summary>
        private static string[] Answer(Gui gui, string button, params Action<Form>[] answers)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            // A dialog stays in OpenForms while it closes, so the forms already handled are
            // recorded to keep a form from being answered twice.
            List<Form> answered = new List<Form>();
            // Ticks of a WinForms timer still arrive while ShowDialog runs its own message loop
            // inside PerformClick, which is how the dialogs get answered at all.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != gui && f.Visible && !answered.Contains(f));
                    if (dialog != null)
                    {
                        // A dialog beyond the expected ones is closed, so that the test fails
                        // rather than waits.
                        answered.Add(dialog);
                        (queue.Count > 0 ? queue.Dequeue() : f => f.Close())(dialog);
                    }
                };
                timer.Start();
                // btnLock and btnChange are on the third tab, Locking.
                ShowTab(gui, 2);
                // PerformClick returns only after every dialog that the click opens has closed.
                Find<Button>(gui, button).PerformClick();
            }
            // Unused answers mean fewer dialogs than expected; extra dialogs show up as additional
            // names in the returned sequence.
            Assert.Empty(queue);
            return answered.Select(f => f.GetType().Name).ToArray();
        }

        #endregion
    }
}
