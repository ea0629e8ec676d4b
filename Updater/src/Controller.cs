using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Common;
using FNCClient11Lib;
using Microsoft.Win32;

namespace Updater
{
    /// <summary>
    /// Controller class for Updater.
    /// </summary>
    public class Controller
    {
        private Gui theGui;
        private USAgentClass agent;
        private Settings settings;
        private List<Language> languages;
        private Opco foundOpco;
        private ResourceManager LocRM;
        private ResourceManager MiscRM;
        private string hostUrl;
        private string language;
        private string productCode;
        private string versionCode;

        /// <summary>
        /// GUI locked or not
        /// </summary>
        private bool GuiLocked
        {
            set
            {
                // Every change of the lock state goes straight to the current user's registry and
                // is not cached, so each read of GuiLocked sees the latest write.
                Helper.SetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Locked", Convert.ToString(value));
            }
            get
            {
                // A missing or empty Locked value is reported as locked. That is why Init writes
                // an explicit False through LockGui before it reads this property.
                string locked = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Locked");
                if (string.IsNullOrEmpty(locked))
                {
                    Logger.GetInstance("U").WriteLine("Error: Registry value Locked is not available!");
                    return true;
                }
                // The setter writes this value with Convert.ToString(bool), which gives "True" or
                // "False", and Convert.ToBoolean reads either back without regard to case.
                return Convert.ToBoolean(locked);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Controller()
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            // Load the resource file for localization
            LocRM = new ResourceManager("Updater.Resources.LordeTo", typeof(Gui).Assembly);
            MiscRM = new ResourceManager("Updater.Resources.Misc", typeof(Gui).Assembly);

            // Load configuration
            settings = Helper.LoadSettings(Logger.GetInstance("U"));

            // Dump gathered information to logfile
            Helper.DumpRegistry(Logger.GetInstance("U"), false);

            // Try to create registry keys used by this application, if they don't already exist
            try
            {
                // The current-user key is created up front so that later writes of Locked,
                // Language, LockingCode and Updating go to an existing key. A failure here is only
                // logged.
                if (!Helper.IsRegistryKeyExisting(Registry.CurrentUser, Helper.RegistyPathLordeTo))
                {
                    Helper.CreateRegistryKey(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo);
                }
            }
            catch
            {
                Logger.GetInstance("U").WriteLine("Problems when accessing registry keys for Updater!");
            }

            // read the PLMN Id from LM
            string plmnId = Helper.GetRegistryKeyValue(Logger.GetInstance("U"),
                Registry.LocalMachine, Helper.RegistyPathLordeTo, "VF_PLMN");

            // Get current LRU name from CU
            string currentLruName = Helper.GetRegistryKeyValue(Logger.GetInstance("U"),
                                                               Registry.CurrentUser, Helper.RegistyPathLordeToLru,
                                                               "LruDeviceName");

            // If no value is set in CU, then read from LM_CU_Backup.
            if (string.IsNullOrEmpty(currentLruName))
            {
                Logger.GetInstance("U").WriteLine("Will try to use LruDeviceName from CurrentUserBackup.");
                currentLruName = Helper.GetRegistryKeyValue(Logger.GetInstance("U"),
                                                            Registry.LocalMachine,
                                                            Helper.RegistyPathLordeToLru_CurrentUserBackup,
                                                            "LruDeviceName");
            }

            // If the LRU name is known then check whether this device and opco are available in settings
            if (!string.IsNullOrEmpty(currentLruName))
            {
                // The device is looked up by the LRU name from the current user, or from the LM
                // backup copy when the current user has none.
                Device device = settings.GetDeviceConverted(currentLruName);

                if (device == null)
                {
                    Logger.GetInstance("U").WriteLine("LRU device \"" + currentLruName + "\" is not available in settings.");
                    foundOpco = settings.OpcoDefault;
                    // Returning here skips the "Using OpCo" log line, but foundOpco is already
                    // set.
                    return;
                }

                if (device != null)
                {
                    // The opco is chosen in this order: the entry for the PLMN read from LM, then
                    // the device's "default" entry, then settings.OpcoDefault.
                    foundOpco = device.GetOpco(plmnId);
                    if (foundOpco == null)
                    {
                        foundOpco = device.GetOpco("default");
                        if (foundOpco == null)
                        {
                            foundOpco = settings.OpcoDefault;
                        }
                    }
                }
            }
            else
            {
                // LRU name is not available.
                foundOpco = settings.OpcoDefault;
            }

            Logger.GetInstance("U").WriteLine("Using OpCo: " + foundOpco.ToString());
        }

        /// <summary>
        /// Passes the GUI reference to the controller.
        /// </summary>
        /// <param name="linkToGui">GUI object</param>
        public void SetGuiReference(Gui linkToGui)
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            // Store GUI reference in local variable
            theGui = linkToGui;

            // Failures inside CreateJumplist are caught and logged there, so Init always runs
            // after it.
            CreateJumplist();

            Init();
        }

        /// <summary>Functions to initalize the Custom GUI</summary>
        private void Init()
        {
            Logger.GetInstance("U").WriteLine(string.Empty);

            // Read logo URLs from registry
            string logoAffiliate = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.LocalMachine, Helper.RegistyPathLordeTo, "VFAffiliateLogo");
            string logoPartner = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.LocalMachine, Helper.RegistyPathLordeTo, "VFPartnerLogo");

            // Read region info from registry
            string loc = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.LocalMachine, Helper.RegistyPathLordeTo, "Language");

            // Try to read the language from CU. If not available, then leave the value read from LM unchanged.
            string currentLanguage = Helper.GetRegistryKeyValue(Logger.GetInstance("U"),
                Registry.CurrentUser, Helper.RegistyPathLordeTo, "Language");

            // The current-user language, which LanguageSwitch writes, takes precedence over the LM
            // value.
            if (!string.IsNullOrEmpty(currentLanguage))
            {
                loc = currentLanguage;
            }

            // Switch the user's application language first
            LanguageSwitch(loc);

            // Now do conversion from decimal to symbol here (possible that language was switched)
            string regionInfo = Helper.ConvertLanguageCode(loc);

            // Use this object to build first part of target file name
            string languageAbbreviation = "Languages_" + regionInfo + ".xml";

            // Build filename as the full path + file
            // Beside Updater.exe: the folder of this assembly, also when another process hosts it
            string languageFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages" + Path.DirectorySeparatorChar + languageAbbreviation);

            // Load languages file
            languages = Helper.LoadLanguages(languageFile, Logger.GetInstance("U"));

            // Now pass the language to the GUI to build the drop down menu
            if (languages != null && languages.Count > 0)
            {
                // SetLanguages is skipped when the list is null or empty; only the log records
                // that case.
                theGui.SetLanguages(languages);
            }
            else
            {
                Logger.GetInstance("U").WriteLine("Loaded languages are empty.");
            }

            // For common screen things, set the application name to the registry value
            theGui.SetApplicationName(Helper.ReplacePlaceholder(Logger.GetInstance("U"), foundOpco.AppName) + " " + LocRM.GetString("strAppNameUpdater"));

            // Set general application labels
            theGui.SetTabPageText(0, LocRM.GetString("strUpdates"));
            theGui.SetTabPageText(1, LocRM.GetString("strLanguage"));
            theGui.SetTabPageText(2, LocRM.GetString("strLocking"));

            // tab 1
            theGui.SetControlText("labelUpdates", LocRM.GetString("strTabUpdates"));
            theGui.SetControlText("radioBtnUpdatesMonthly", LocRM.GetString("strMonthly"));
            theGui.SetControlText("radioBtnUpdatesWeekly", LocRM.GetString("strWeekly"));
            theGui.SetControlText("radioBtnUpdatesNever", LocRM.GetString("strNever"));
            theGui.SetControlText("btnUpdatesCheckNow", LocRM.GetString("strBtnCheckNow"));
            // Read value from registry to show current setting
            string settingUpdating = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Updating");
            // The LM backup is used only when the current-user value is missing or empty, matching
            // the two writes in SetUpdatePeriode.
            if (string.IsNullOrEmpty(settingUpdating))
            {
                settingUpdating = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "Updating");
            }
            // The comparison is case-sensitive. Any value other than the three lower-case strings
            // leaves no radio button checked.
            if (settingUpdating.Equals("weekly"))
            {
                theGui.SetRadioBtnChecked("radioBtnUpdatesWeekly", true);
            }
            else if (settingUpdating.Equals("monthly"))
            {
                theGui.SetRadioBtnChecked("radioBtnUpdatesMonthly", true);
            }
            else if (settingUpdating.Equals("never"))
            {
                theGui.SetRadioBtnChecked("radioBtnUpdatesNever", true);
            }

            // tab 2
            theGui.SetControlText("labelLanguage", LocRM.GetString("strTabLanguage"));
            theGui.SetControlText("radioBtnSystemLanguage", LocRM.GetString("strUseSystemLanguage"));
            theGui.SetControlText("radioBtnDifferentLanguage", LocRM.GetString("strChooseDifferentLanguage"));

            // tab 3
            if (string.IsNullOrEmpty(Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Locked")))
            {
                Logger.GetInstance("U").WriteLine("There was no Locked key in registry. Will create key and set GUI to unlocked.");
                // Writing False here creates the Locked value. Without it, the GuiLocked getter
                // would report the missing value as locked.
                LockGui(false);
            }
            theGui.SetPicture(HorizontalAlignment.Left, logoAffiliate);
            theGui.SetPicture(HorizontalAlignment.Right, logoPartner);

            // At first, check whether a locking code is set in registry
            if (string.IsNullOrEmpty(Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LockingCode")))
            {
                Logger.GetInstance("U").WriteLine("No locking code set, GUI is unlocked.");
                // With no code set, Init always shows the GUI unlocked whatever Locked holds. A
                // leftover Locked=True therefore cannot keep the tabs disabled with no code to
                // unlock them.
                LockGui(false);
                theGui.SetControlText("labelLockButton", LocRM.GetString("strTabLockingLockBtn"));
                theGui.SetControlText("btnLock", LocRM.GetString("strBtnLock"));
                theGui.SetControlVisibility("labelChangeButton", false);
                theGui.SetControlVisibility("btnChange", false);
            }
            else // Locking code is set
            {
                // Check whether the GUI is locked
                if (GuiLocked)
                {
                    Logger.GetInstance("U").WriteLine("Locking code set, GUI is locked.");
                    LockGui(true);
                    theGui.SetControlText("labelLockButton", LocRM.GetString("strTabLockingUnlockBtn"));
                    theGui.SetControlText("btnLock", LocRM.GetString("strBtnUnlock"));
                    theGui.SetControlText("labelChangeButton", LocRM.GetString("strTabLockingChangeBtn"));
                    theGui.SetControlText("btnChange", LocRM.GetString("strBtnChange"));
                    theGui.SetControlVisibility("labelChangeButton", true);
                    theGui.SetControlVisibility("btnChange", true);
                }
                else
                {
                    Logger.GetInstance("U").WriteLine("Locking code set, GUI is unlocked.");
                    LockGui(false);
                    theGui.SetControlText("labelLockButton", LocRM.GetString("strTabLockingLockBtn"));
                    theGui.SetControlText("btnLock", LocRM.GetString("strBtnLock"));
                    theGui.SetControlText("labelChangeButton", LocRM.GetString("strTabLockingChangeBtn"));
                    theGui.SetControlText("btnChange", LocRM.GetString("strBtnChange"));
                    theGui.SetControlVisibility("labelChangeButton", true);
                    theGui.SetControlVisibility("btnChange", true);
                }
            }
        }

        /// <summary>
        /// Run invisible without GUI.
        /// </summary>
        public void RunInvisible()
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            // Only exceptions thrown while starting the worker are caught here. Failures on the
            // worker thread are logged in CallUpdateServer.
            try
            {
                StartUpdate();
            }
            catch (Exception ex)
            {
                // Log something
                Logger.GetInstance("U").WriteLine("Update failed: " + ex.ToString());
            }
        }

        /// <summary>
        /// Event handler for pressing "Check now" button
        /// </summary>
        public void CheckNowButtonPressed()
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            // There is no try/catch here, unlike RunInvisible, so an exception thrown while
            // starting the worker reaches the caller of this handler.
            StartUpdate();
        }

        /// <summary>
        /// Event handler for pressing Lock button on Tab Locking.
        /// </summary>
        public void LockButtonPressed()
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            // The button stays disabled through every dialog and retry below, including the
            // recursive calls. Each call enables it again either at its end or on cancel.
            theGui.SetControlEnabled("btnLock", false);

            // Is the GUI currently locked?
            if (GuiLocked)
            {
                Logger.GetInstance("U").WriteLine("GUI is locked. Enter code to unlock...");

                // Unlocking keeps the stored code. The Change button therefore stays visible, and
                // the next Lock press asks for that same code rather than a new one.
                if (ShowEnterCodeWindow())
                {
                    Logger.GetInstance("U").WriteLine("Unlocking was successful.");
                    theGui.SetControlText("labelLockButton", LocRM.GetString("strTabLockingLockBtn"));
                    theGui.SetControlText("btnLock", LocRM.GetString("strBtnLock"));
                    theGui.SetControlText("labelChangeButton", LocRM.GetString("strTabLockingChangeBtn"));
                    theGui.SetControlVisibility("labelChangeButton", true);
                    theGui.SetControlVisibility("btnChange", true);

                    LockGui(false);
                }
            }
            else // GUI is not locked
            {
                // If we don't have a code yet, we need to set one
                if (string.IsNullOrEmpty(Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LockingCode")))
                {
                    Logger.GetInstance("U").WriteLine("GUI is unlocked. Now opening Set Code window...");

                    GuiSetCode fGuiSetCode = new GuiSetCode();
                    fGuiSetCode.HeaderText = Helper.ReplacePlaceholder(Logger.GetInstance("U"), foundOpco.AppName);
                    fGuiSetCode.MessageText = LocRM.GetString("strSetLockingCode");
                    fGuiSetCode.LockingCodeLabel = LocRM.GetString("strLockingCode");
                    fGuiSetCode.ConfirmCodeLabel = LocRM.GetString("strConfirmCode");
                    fGuiSetCode.CheckboxDisplayText = LocRM.GetString("strDisplayCode");
                    fGuiSetCode.ButtonLeftText = LocRM.GetString("strBtnOk");
                    fGuiSetCode.ButtonRightText = LocRM.GetString("strBtnCancel");
                    fGuiSetCode.StartPosition = FormStartPosition.CenterScreen;
                    DialogResult result = fGuiSetCode.ShowDialog();

                    // Check if pressed cancel / close button
                    if (result == DialogResult.OK)
                    {
                        // Did the user enter two empty codes?
                        if ((fGuiSetCode.LockingCode.Equals(string.Empty)) && (fGuiSetCode.ConfirmationCode.Equals(string.Empty)))
                        {
                            Logger.GetInstance("U").WriteLine("Entered new code and confirmation code are empty.");
                            fGuiSetCode.Dispose();

                            // Show again for locking code entering
                            LockButtonPressed();

                            return;
                        }

                        // Are the entered codes the same?
                        if (fGuiSetCode.LockingCode.Equals(fGuiSetCode.ConfirmationCode))
                        {
                            // Store the entered Security Code (new locking code) now as a MD5 hash in the registry
                            string strCodeHash = GetMD5Hash(fGuiSetCode.LockingCode);
                            fGuiSetCode.Dispose();
                            // Only the hash is written to the registry; the plain code is not kept
                            // in any field of this class.
                            Helper.SetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LockingCode", strCodeHash);

                            // Change button labels
                            theGui.SetControlText("labelLockButton", LocRM.GetString("strTabLockingUnlockBtn"));
                            theGui.SetControlText("btnLock", LocRM.GetString("strBtnUnlock"));
                            theGui.SetControlText("labelChangeButton", LocRM.GetString("strTabLockingChangeBtn"));
                            theGui.SetControlText("btnChange", LocRM.GetString("strBtnChange"));
                            theGui.SetControlVisibility("labelChangeButton", true);
                            theGui.SetControlVisibility("btnChange", true);

                            // The hash is written before the lock state, so Locked is set to True
                            // only after a code has been stored.
                            LockGui(true);

                            Logger.GetInstance("U").WriteLine("GUI is locked.");
                        }
                        else
                        {
                            // They are not the same, show conformation error message box
                            fGuiSetCode.Dispose();
                            this.ShowLockingCodeConfirmationError();

                            // Show again for locking code entering
                            LockButtonPressed();
                        }
                    }
                    else
                    {
                        // If cancel button is pressed return back to main window, reset variables
                        fGuiSetCode.Dispose();
                        theGui.SetControlEnabled("btnLock", true);
                        return;
                    }
                }
                else
                {
                    // A code already exists but the GUI is unlocked, so locking requires entering
                    // the existing code instead of setting a new one.
                    if (ShowEnterCodeWindow())
                    {
                        Logger.GetInstance("U").WriteLine("Locking was successful.");
                        theGui.SetControlText("labelLockButton", LocRM.GetString("strTabLockingUnlockBtn"));
                        theGui.SetControlText("btnLock", LocRM.GetString("strBtnUnlock"));
                        theGui.SetControlText("labelChangeButton", LocRM.GetString("strTabLockingChangeBtn"));
                        theGui.SetControlText("btnChange", LocRM.GetString("strBtnChange"));
                        theGui.SetControlVisibility("labelChangeButton", true);
                        theGui.SetControlVisibility("btnChange", true);

                        LockGui(true);
                    }
                }
            }

            theGui.SetControlEnabled("btnLock", true);
        }

        /// <summary>
        /// Shows the Enter Code window.
        /// Returns whether the locking code entered by the user is valid.
        /// </summary>
        private bool ShowEnterCodeWindow()
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            // Instanciate GuiEnterCode class
            GuiEnterCode guiEnterCode = new GuiEnterCode();

            // Fill the members of GuiEnterCode
            guiEnterCode.HeaderText = Helper.ReplacePlaceholder(Logger.GetInstance("U"), foundOpco.AppName);
            guiEnterCode.MessageText = LocRM.GetString("strEnterLockingCode");
            guiEnterCode.LockingCodeLabel = LocRM.GetString("strLockingCode");
            guiEnterCode.CheckboxDisplayText = LocRM.GetString("strDisplayCode");
            guiEnterCode.ButtonLeftText = LocRM.GetString("strBtnOk");
            guiEnterCode.ButtonRightText = LocRM.GetString("strBtnCancel");
            guiEnterCode.StartPosition = FormStartPosition.CenterScreen;
            DialogResult result = guiEnterCode.ShowDialog();

            // Check if pressed Ok button
            if (result == DialogResult.OK)
            {
                // Calculate a MD5 hash out of the entered locking code
                string strCodeHash = GetMD5Hash(guiEnterCode.LockingCode);
                guiEnterCode.Dispose();
                // Read the locking code from registry
                string strSavedCode = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LockingCode");

                // An empty stored value leaves nothing to compare against. An empty entry would
                // also hash to an empty string, so returning false here keeps it from counting as
                // a match.
                if (string.IsNullOrEmpty(strSavedCode))
                {
                    Logger.GetInstance("U").WriteLine("Stored hash code is empty!");
                    return false;
                }

                // Check if code entered is the same as stored in registry
                if (strCodeHash.Equals(strSavedCode))
                {
                    Logger.GetInstance("U").WriteLine("Entered code is valid.");
                    return true; // We return back as the locking code is valid
                }
                else
                {
                    Logger.GetInstance("U").WriteLine("Entered code is not valid.");

                    // It is a wrong code, tell that him/her.. and try again
                    this.ShowWrongLockingCodeError();

                    // Each wrong entry opens a fresh dialog by recursion. A true from any nested
                    // call is passed up, and Cancel in any of them ends the whole chain with
                    // false.
                    if (ShowEnterCodeWindow())
                    {
                        return true;
                    }
                }
            }

            guiEnterCode.Dispose();
            return false;
        }

        /// <summary>
        /// Shows error message box when security code entered is wrong.
        /// </summary>
        private void ShowWrongLockingCodeError()
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            GuiInfoSmall fGuiInfoSmall = new GuiInfoSmall();
            fGuiInfoSmall.StartPosition = FormStartPosition.CenterScreen;
            fGuiInfoSmall.Picture = (Image)MiscRM.GetObject("Error");
            string s = Helper.ReplacePlaceholder(Logger.GetInstance("U"), foundOpco.AppName);
            // Any {TM} left after ReplacePlaceholder becomes the ™ sign here; the other dialogs in
            // this class skip this step.
            s = s.Replace("{TM}", "™"); // Here we display the ™ symbol as well.
            fGuiInfoSmall.HeaderText = s;
            fGuiInfoSmall.MessageHeaderText = LocRM.GetString("strIncorrectCodeEntered");
            fGuiInfoSmall.MessageText = LocRM.GetString("strIncorrectCodeEnteredMsg");
            fGuiInfoSmall.ButtonText = LocRM.GetString("strBtnClose");
            fGuiInfoSmall.MessageHeaderText = LocRM.GetString("strIncorrectCodeEntered");
            fGuiInfoSmall.MessageText = LocRM.GetString("strIncorrectCodeEnteredMsg");
            fGuiInfoSmall.ShowDialog();
            fGuiInfoSmall.Dispose();
        }

        /// <summary>
        /// Shows confirmation error message box when no match between entered security code
        /// and confirmation code happens.
        /// </summary>
        private void ShowLockingCodeConfirmationError()
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            GuiInfoLarge fGuiInfoLarge = new GuiInfoLarge();
            fGuiInfoLarge.StartPosition = FormStartPosition.CenterScreen;
            fGuiInfoLarge.Picture = (Image)MiscRM.GetObject("Error");
            fGuiInfoLarge.HeaderText = Helper.ReplacePlaceholder(Logger.GetInstance("U"), foundOpco.AppName);
            fGuiInfoLarge.MessageHeaderText = LocRM.GetString("strCodeNotConfirmed");
            fGuiInfoLarge.MessageText = LocRM.GetString("strCodeNotConfirmedMsg");
            fGuiInfoLarge.ButtonText = LocRM.GetString("strBtnClose");
            fGuiInfoLarge.ShowDialog();
            fGuiInfoLarge.Dispose();
        }

        /// <summary>
        /// Event handler for pressing Change button on Tab Locking
        /// </summary>
        /// <returns>True if change was successful, false if it failed</returns>
        public bool ChangeButtonPressed()
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            // Did the user already set a locking code?
            if (string.IsNullOrEmpty(Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LockingCode")))
            {
                // Without a stored code there is nothing to change, so the caller gets false and
                // no dialog is shown.
                return false;
            }
            else
            {
                // Get the new and old code and eventually set the new code in the registry (and maybe delete the old one as well)
                GuiChangeCode fGuiChangeCode = new GuiChangeCode();
                fGuiChangeCode.HeaderText = Helper.ReplacePlaceholder(Logger.GetInstance("U"), foundOpco.AppName);
                fGuiChangeCode.MessageText = LocRM.GetString("strChangeCode");
                fGuiChangeCode.OldCodeLabel = LocRM.GetString("strOldCode");
                fGuiChangeCode.NewCodeLabel = LocRM.GetString("strNewCode");
                fGuiChangeCode.ConfirmCodeLabel = LocRM.GetString("strConfirmCode");
                fGuiChangeCode.CheckboxDisplayText = LocRM.GetString("strDisplayCode");
                fGuiChangeCode.ButtonLeftText = LocRM.GetString("strBtnOk");
                fGuiChangeCode.ButtonRightText = LocRM.GetString("strBtnCancel");
                fGuiChangeCode.StartPosition = FormStartPosition.CenterScreen;
                DialogResult result = fGuiChangeCode.ShowDialog();

                // Check if pressed Ok button or pressed Cancel button
                if (result == DialogResult.OK)
                {
                    // Calculate a MD5 hash out of the entered locking code
                    string CodeHashOld = GetMD5Hash(fGuiChangeCode.OldCode);
                    string CodeHashNew = GetMD5Hash(fGuiChangeCode.NewCode);

                    // Read the old locking code from registry
                    string strOldCode = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LockingCode");

                    // Check if code entered is the same as stored in registry
                    if (CodeHashOld.Equals(strOldCode))
                    {
                        Logger.GetInstance("U").WriteLine("Entered old code is valid.");

                        // Check if new code and confirmation code match
                        if (fGuiChangeCode.NewCode.Equals(fGuiChangeCode.ConfirmCode))
                        {
                            // If the entered new code and confirm code are both empty, we want to remove the lock code
                            if (fGuiChangeCode.NewCode.Equals(string.Empty))
                            {
                                // Set locking code to empty string
                                Helper.SetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LockingCode", string.Empty);

                                Logger.GetInstance("U").WriteLine("Removed code from registry.");

                                // The GUI needs to be unlocked
                                theGui.SetControlVisibility("labelChangeButton", false);
                                theGui.SetControlVisibility("btnChange", false);
                                theGui.SetControlText("labelLockButton", LocRM.GetString("strTabLockingLockBtn"));
                                theGui.SetControlText("btnLock", LocRM.GetString("strBtnLock"));
                                LockGui(false);

                                Logger.GetInstance("U").WriteLine("GUI is unlocked.");
                            }
                            else
                            {
                                // Store new locking code as MD5 hash in registry
                                Helper.SetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LockingCode", CodeHashNew);

                                Logger.GetInstance("U").WriteLine("Stored new code in registry.");
                            }
                            fGuiChangeCode.Dispose();
                            return true;
                        }
                        else
                        {
                            Logger.GetInstance("U").WriteLine("Entered new code and confirmation code are different.");
                            fGuiChangeCode.Dispose();

                            this.ShowLockingCodeConfirmationError();

                            // Show again for change new code entering
                            return this.ChangeButtonPressed();
                        }
                    }
                    else
                    {
                        Logger.GetInstance("U").WriteLine("Entered old code is not valid.");
                        fGuiChangeCode.Dispose();

                        // It is a wrong code, tell that him/her.. and try again
                        this.ShowWrongLockingCodeError();

                        if (ChangeButtonPressed())
                        {
                            return true;
                        }
                    }
                } // result was "Cancel"
                fGuiChangeCode.Dispose();
            }

            return false;
        }

        /// <summary>
        /// Set Update period/periodicity.
        /// </summary>
        /// <param name="updatePeriode">Update periode/periodicuty</param>
        public void SetUpdatePeriode(UpdatePeriode updatePeriode)
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            // The value is stored lower-cased so it matches the "weekly", "monthly" and "never"
            // strings that Init compares against. The same value also goes to the LM backup, which
            // Init falls back to when the current-user value is empty.
            Helper.SetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Updating", updatePeriode.ToString().ToLower());
            Helper.SetRegistryKeyValue(Logger.GetInstance("U"), Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "Updating", updatePeriode.ToString().ToLower());
        }

        private void StartUpdate()
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            // Needed values from registry
            try
            {
                // If reading fails, the four fields keep the values from an earlier call, or null
                // on the first call, and the update still goes ahead with them.
                hostUrl = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.LocalMachine, Helper.RegistyPathLordeTo, "GalrotroUpdateServer");
                language = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Language");
                productCode = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.LocalMachine, Helper.RegistyPathLordeTo, "GalrotroProductCode");
                versionCode = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.LocalMachine, Helper.RegistyPathLordeTo, "GalrotroUpdateVersion");
            }
            catch (Exception ex)
            {
                // Log
                Logger.GetInstance("U").WriteLine("Can't access registry key. " + ex.ToString());
            }

            // Log
            Logger.GetInstance("U").WriteLine("Registry entries used to establish update server connection:");
            Logger.GetInstance("U").WriteLine("GalrotroUpdateServer : " + hostUrl);
            Logger.GetInstance("U").WriteLine("Language             : " + language);
            Logger.GetInstance("U").WriteLine("GalrotroProductCode  : " + productCode);
            Logger.GetInstance("U").WriteLine("GalrotroUpdateVersion: " + versionCode);

            // Limit network accesses to a new thread. GUI will stay responsive this way.
            // Set current UI culture to start a new thread
            Thread loadProfileThread = new Thread(CallUpdateServer);
            // A new thread does not start with the UI culture that LanguageSwitch set on this
            // thread. Copying it here makes LocRM.GetString in the worker's message box use the
            // user's chosen language.
            loadProfileThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            // StartUpdate returns at once. CallUpdateServer and everything it calls run on this
            // thread and read the hostUrl, language, productCode and versionCode fields filled
            // just above.
            loadProfileThread.Start();
        }

        /// <summary>
        /// Calls the update server and fetches a list of available updates
        /// </summary>
        private void CallUpdateServer()
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            try
            {
                // Waiting for DHCP lease
                // Windows 7 can have huge periods between Ethernet connection and DHCP lease
                // request / getting an IP address. The value can't be changed with registry
                // modifications (although hinted in some posts in internet forums).
                // Unfortunately there is no event / event handler to check whether a DHCP
                // lease is available. So here we sleep for 10 seconds which was seen high
                // enough. Loop in case no connection at all is available.
                if (theGui == null)
                {
                    // indefinitely wait to establish an Internet connection
                    Helper.WaitForInternetConnection(Logger.GetInstance("U"), -1);
                }
                else
                {
                    // try for 10 seconds to establish Internet connection
                    if (!Helper.WaitForInternetConnection(Logger.GetInstance("U"), 10))
                    {
                        // Info Message:
                        // - Language code for string: strNotPossibleCheckUpdates
                        // - Default:                  Not possible to check for updates!

                        // Log something
                        Logger.GetInstance("U").WriteLine("Show message box: Not possible to check for updates!");

                        // Show message box
                        GuiInfoSmall fGuiInfoSmall = new GuiInfoSmall();
                        fGuiInfoSmall.StartPosition = FormStartPosition.CenterScreen;
                        fGuiInfoSmall.Picture = (Image)MiscRM.GetObject("Info");
                        fGuiInfoSmall.HeaderText = Helper.ReplacePlaceholder(Logger.GetInstance("U"), foundOpco.AppName);
                        fGuiInfoSmall.MessageHeaderText = LocRM.GetString("strNotPossibleCheckUpdates");
                        fGuiInfoSmall.MessageText = LocRM.GetString("strNotPossibleCheckUpdatesMsg");
                        fGuiInfoSmall.ButtonText = LocRM.GetString("strBtnClose");
                        fGuiInfoSmall.ShowDialog();
                        fGuiInfoSmall.BringToFront();
                        theGui.SetControlEnabled("btnUpdatesCheckNow", true);
                        // Returning here skips both the profile upload and the notification check,
                        // so the Check now button is re-enabled first.
                        return;
                    }
                }

                // Send profile data
                SendProfileDataAsync(null);

                // Check for updates
                GetNotificationsAsync(null);
            }
            catch (Exception ex)
            {
                // Log something
                Logger.GetInstance("U").WriteLine("Can't call update server: " + ex.ToString());

                if (theGui != null)
                {
                    theGui.SetControlEnabled("btnUpdatesCheckNow", true);
                }
            }
        }

        /// <summary>
        /// Sends collected profile data to the update server.
        /// </summary>
        /// <param name="obj"></param>
        private void SendProfileDataAsync(object obj)
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            // Collect the data to send
            try
            {
                // Send the profile data only
                string group = "GalrotroProfileData";
                string plmn = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.LocalMachine, Helper.RegistyPathLordeTo, "VF_PLMN");
                string userAccount = string.Empty; // no more needed, never filled with meaningful data
                string productVfprodEntry = string.Empty;
                string osVersion = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.LocalMachine, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName");
                string deviceName = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "CurrentDeviceName");
                if (string.IsNullOrEmpty(deviceName))
                {
                    deviceName = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "CurrentDeviceName");
                }
                string deviceManufacturer = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "CurrentDeviceManufacturer");
                if (string.IsNullOrEmpty(deviceManufacturer))
                {
                    deviceManufacturer = Helper.GetRegistryKeyValue(Logger.GetInstance("U"), Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "CurrentDeviceManufacturer");
                }
                string AccessPoint = string.Empty;
                string PackageName = string.Empty;

                // Log it
                Logger.GetInstance("U").WriteLine("Group               : " + group);
                Logger.GetInstance("U").WriteLine("PLMN                : " + plmn);
                Logger.GetInstance("U").WriteLine("User account        : " + userAccount);
                Logger.GetInstance("U").WriteLine("VF_PROD             : " + productVfprodEntry);
                Logger.GetInstance("U").WriteLine("Windows version     : " + osVersion);
                Logger.GetInstance("U").WriteLine("Current device      : " + deviceName);
                Logger.GetInstance("U").WriteLine("Current manufacturer: " + deviceManufacturer);
                Logger.GetInstance("U").WriteLine("Access Point Name   : " + AccessPoint);
                Logger.GetInstance("U").WriteLine("Package name        : " + PackageName);

                // Send profile data
                ProfileMgrClass myProfileManager = new ProfileMgrClass();
                // The group is cleared before it is refilled, so the uploaded collection holds
                // only the values set below.
                myProfileManager.DeleteGroup(productCode, group);
                myProfileManager.SetValue(productCode, group, "VF_PLMN", plmn);
                myProfileManager.SetValue(productCode, group, "UserAccount", userAccount);
                myProfileManager.SetValue(productCode, group, "VF_PROD", productVfprodEntry);
                myProfileManager.SetValue(productCode, group, "Windows", osVersion);
                myProfileManager.SetValue(productCode, group, "Model", deviceName);
                myProfileManager.SetValue(productCode, group, "Manufacturer", deviceManufacturer);
                myProfileManager.SetValue(productCode, group, "AccessPointName", AccessPoint);
                myProfileManager.SetValue(productCode, group, "GalrotroPackageName", PackageName);
                // productCode is the field StartUpdate filled; this method depends on StartUpdate
                // having run first.
                myProfileManager.UploadCollection(productCode);
            }
            catch (Exception ex)
            {
                // Any failure while collecting or uploading is only logged, so CallUpdateServer
                // still goes on to the notification check.
                Logger.GetInstance("U").WriteLine(ex.ToString());
            }

            Logger.GetInstance("U").WriteLine("Done...");
        }

        /// <summary>
        /// Worker thread is communicating with the update server.
        /// </summary>
        /// <param name="obj"></param>
        private void GetNotificationsAsync(object obj)
        {
            // Write something without function name in Updater.log
            Logger.GetInstance("U").WriteLine(string.Empty);

            // Create Agent.exe process
            agent = new USAgentClass();

            // Unregister other notification server
            agent.Unregister(productCode, "Default", true);

            // language is the current-user value StartUpdate read. An empty, null or unknown value
            // registers as US English.
            LanguageCode languageCode = GetLanguageCode(language);

            // Register own update server
            agent.Register(productCode, versionCode, languageCode, hostUrl, "Default", true, string.Empty);

            // Set it, if we just registered our specific notification server
            agent.SetNotificationServerURL(productCode, hostUrl);

            // check, if we are connected to the notification server
            bool status = agent.IsConnectedToNotificationServer(productCode);
            if (status)
            {
                Logger.GetInstance("U").WriteLine("Agent.exe is connected to notification server.");

                // Initialize flag for pending notifications
                int iPendingNotifications = 0;

                // Use our product code to get our collection
                NotificationCollection collection = agent.GetNotificationCollection(productCode);

                // Check all notifications if they have been downloaded (status = 0)
                for (int i = 1; i <= collection.Count; i++)
                {
                    Notification notification = (Notification)collection[i];

                    // Check status field
                    string strCurrentNotificationStatus = notification.GetProperty(NotificationProperty.npNS_STATUS);
                    if (strCurrentNotificationStatus.Equals("0")) // First case: downloaded (status = 0)
                    {
                        // This works as a flag. One notification with status "0" is enough to show
                        // notifications, and later entries cannot clear it.
                        iPendingNotifications = 1;
                    }
                }

                // First case: No notifications available from server
                if (collection.Count == 0)
                {
                    Logger.GetInstance("U").WriteLine("No updates available.");
                }
                // third case: Available notifications (downloaded)
                else if (iPendingNotifications == 1)
                {
                    Logger.GetInstance("U").WriteLine("Agent.exe -> ShowNotifications()");

                    // Call Agent to show client notifications
                    agent.ShowNotifications(productCode, ApplicationContext.acVisible);
                }
            }
            else
            {
                Logger.GetInstance("U").WriteLine("Agent.exe is not connected to notification server.");

                if (theGui != null)
                {
                    theGui.SetControlEnabled("btnUpdatesCheckNow", true);
                }
            }

            // Both the connected and the not-connected paths reach this point, so the button is
            // re-enabled here either way. Exceptions thrown from this method are handled in
            // CallUpdateServer, which also re-enables it.
            if (theGui != null)
            {
                // Reenables the "Check now" button
                theGui.SetControlEnabled("btnUpdatesCheckNow", true);
            }
        }

        /// <summary>
        /// Enables or disables the settings tabs and stores the lock state.
        /// </summary>
        /// <param name="locked">True to lock the GUI</param>
        private void LockGui(bool locked)
        {
            theGui.EnableTabPage1(!locked);
            theGui.EnableTabPage2(!locked);
            // The tab pages and the registry value are set in the same call, so the enabled tabs
            // and the Locked value change together.
            GuiLocked = locked;
        }

        /// <summary>
        /// Returns a language code to be used for the update server registration
        /// </summary>
        /// <param name="languageStr">Language as string</param>
        private LanguageCode GetLanguageCode(string languageStr)
        {
            LanguageCode code = LanguageCode.lcEngUS;
            // In a C# switch a null string matches no case and falls to default, so null, empty
            // and unmatched keys all give lcEngUS.
            switch (languageStr)
            {
                case "1069":
                    code = LanguageCode.lcBas;
                    break;

                case "1026":
                    code = LanguageCode.lcBgBg;
                    break;

                case "1027":
                    code = LanguageCode.lcCaES;
                    break;

                case "2052":
                    code = LanguageCode.lcZhtCN;
                    break;

                // Two keys map to lcZhtTW here, and two keys each map to lcNlNL and lcFrFR below.
                // The mapping is many-to-one and cannot be reversed.
                case "3076":
                case "1028":
                    code = LanguageCode.lcZhtTW;
                    break;

                case "1050":
                    code = LanguageCode.lcHrHR;
                    break;

                case "1029":
                    code = LanguageCode.lcCsCZ;
                    break;

                case "1030":
                    code = LanguageCode.lcDaDK;
                    break;

                case "2067":
                case "1043":
                    code = LanguageCode.lcNlNL;
                    break;

                case "1035":
                    code = LanguageCode.lcFiFI;
                    break;

                case "3084":
                    code = LanguageCode.lcFrCA;
                    break;

                // Belgian French is mapped to French
                case "2060":
                case "1036":
                    code = LanguageCode.lcFrFR;
                    break;

                case "1031":
                    code = LanguageCode.lcDeDE;
                    break;

                case "1032":
                    code = LanguageCode.lcElGR;
                    break;

                case "1038":
                    code = LanguageCode.lcHuHU;
                    break;

                case "1057":
                    code = LanguageCode.lcIdID;
                    break;

                case "1040":
                    code = LanguageCode.lcItIT;
                    break;

                case "1041":
                    code = LanguageCode.lcJaJP;
                    break;

                case "1042":
                    code = LanguageCode.lcKoKR;
                    break;

                case "1044":
                    code = LanguageCode.lcNbNO;
                    break;

                case "1045":
                    code = LanguageCode.lcPlPL;
                    break;

                case "1046":
                    code = LanguageCode.lcPtBR;
                    break;

                case "2070":
                    code = LanguageCode.lcPtPT;
                    break;

                case "1048":
                    code = LanguageCode.lcRoRO;
                    break;

                case "1049":
                    code = LanguageCode.lcRuRU;
                    break;

                // Serbian
                case "3098":
                    code = LanguageCode.lcSrLatnCS;
                    break;

                case "1051":
                    code = LanguageCode.lcSkSK;
                    break;

                case "1060":
                    code = LanguageCode.lcSlSI;
                    break;

                case "1034":
                    code = LanguageCode.lcEsES;
                    break;

                case "1053":
                    code = LanguageCode.lcSvSE;
                    break;

                case "1054":
                    code = LanguageCode.lcThTH;
                    break;

                case "1055":
                    code = LanguageCode.lcTrTR;
                    break;

                // In all "default" cases we use English
                default:
                    code = LanguageCode.lcEngUS;
                    break;
            }

            return code;
        }

        /// <summary>
        /// Calculates a MD5 hash string out of the input and returns it for displaying.
        /// </summary>
        private string GetMD5Hash(string textToHash)
        {
            // Check for null and empty
            if (textToHash == null || textToHash.Length == 0)
            {
                // A null or empty code hashes to an empty string, and callers treat an empty
                // string as "no code". ShowEnterCodeWindow refuses an empty stored value, so an
                // empty entry can never unlock.
                return string.Empty;
            }

            // First we need to convert the string into bytes,
            // which means using a text encoder.
            MD5 md5 = new MD5CryptoServiceProvider();
            // Encoding.Default is the system ANSI code page. The same code typed on machines with
            // different code pages can therefore give different bytes, and so a different hash
            // from the one stored in LockingCode.
            byte[] originalBytes = Encoding.Default.GetBytes(textToHash);

            // Compute MD5 hash
            byte[] encodedBytes = md5.ComputeHash(originalBytes);

            // Convert encoded bytes back to a "readable" string
            return BitConverter.ToString(encodedBytes);
        }

        /// <summary>
        /// Event handler for language switched by user by changing a value in combobox.
        /// </summary>
        internal void LanguageSwitchedByUser(string newLanguageKeyDecimal)
        {
            // Switch language as described by parameter (value like "1031")
            LanguageSwitch(newLanguageKeyDecimal);

            // Re-init GUI to get correct languages for strings
            Init();
        }

        /// <summary>
        /// Switch the language
        /// </summary>
        /// <param name="newLanguageKeyDecimal"></param>
        private void LanguageSwitch(string newLanguageKeyDecimal)
        {
            Logger.GetInstance("U").WriteLine("New language key: " + newLanguageKeyDecimal);

            string languageCode = Helper.ConvertLanguageCode(newLanguageKeyDecimal);
            // When the key cannot be converted, neither the UI culture nor the stored Language
            // changes, so the previous language stays in effect.
            if (string.IsNullOrEmpty(languageCode))
            {
                return;
            }

            // LocRM.GetString reads CurrentUICulture, so this has to happen before Init fetches
            // any string. It affects only the calling thread, which is why StartUpdate copies the
            // culture to the worker.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(languageCode);

            if (!string.IsNullOrEmpty(newLanguageKeyDecimal))
            {
                // Storing the decimal key under the current user makes it win over the LM value on
                // the next Init. It is also the value StartUpdate reads as language.
                Helper.SetRegistryKeyValue(Logger.GetInstance("U"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Language", newLanguageKeyDecimal);
            }
        }

        /// <summary>
        /// Dynamically loads and creates a Windows 7 jumplist.
        /// </summary>
        private void CreateJumplist()
        {
            // Only Windows 7 is supporting jumplists
            if (Helper.GetOsInfo().Contains("Windows 7"))
            {
                // Read the setup path from registry
                string setupDir = Helper.GetRegistryKeyValue(Logger.GetInstance("U"),
                                                            Registry.LocalMachine,
                                                            Helper.RegistyPathLordeTo,
                                                            "SetupDirectory");

                // Wrap this part here in a try/catch scope...

                try
                {
                    // Load the JumplistPresenter sub-project
                    Assembly jumplist = Assembly.LoadFile(setupDir + Path.DirectorySeparatorChar + "JumplistPresenter.dll");
                    // The type is looked up by its bare name, without a namespace. If it is not
                    // found, GetType returns null and CreateInstance throws, which the catch below
                    // logs.
                    Type type = jumplist.GetType("JumplistPresenter");

                    // Create an instance
                    Activator.CreateInstance(type);

                    // The constructor does all the things we want here

                    Logger.GetInstance("U").WriteLine("Jump List created.");
                }
                catch (Exception ex)
                {
                    Logger.GetInstance("U").WriteLine("Can't create Jump List: " + ex.ToString());
                }
            }
        }
    }
}
