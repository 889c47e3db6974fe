/*
 * Drives the whole app with scripts of newline-separated phone commands, each test in its own
 * PhoneLab with fresh storage. Afterwards it reads back the printed output, the server's request
 * log and the SQLite database the app wrote. Scripts are built from the constants, each extending
 * the one before, so a test can start booted, typed in, logged in, at the unit scan, scanned or
 * registered. screens splits the output into per-screen dumps, and view picks one control's line
 * from a dump. That line ends with its text, its position and size, and flags such as hidden,
 * disabled or checked.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SQLite;
using Xunit;

namespace syroNex.Tests
{
    /// <summary>
    /// Each job as a technician does it: a script typed into the stand-in phone, against the
    /// stand-in server, read back from what the phone prints.
    /// </summary>
    public class PhoneJobTests
    {
        /// <summary>
        /// Taps past the permission explanation, allows the storage prompt and waits for the login
        /// screen.
        /// </summary>
        const string Boot = "tap BtnGotIt\nallow\nwait viewLogin\n";
        const string Credentials = Boot + "type Login_TxtUsername tech\ntype Login_TxtPassword secret\n";
        /// <summary>
        /// Continue is tapped only after both fields are typed, because it stays disabled while
        /// either is empty.
        /// </summary>
        const string LogIn = Credentials + "tap Login_BtnContinue\nwait viewFleetsList\n";
        /// <summary>
        /// Picks the first fleet, then the second group in it, Trucks, to reach the unit scan.
        /// </summary>
        const string ToUnitScan = LogIn + "item listView 0\nwait viewGroupsList\nitem listView 1\nwait viewScanSparta\n";
        /// <summary>
        /// string.Format fills {0} with the unit code to scan, and the review screen opens on that
        /// code.
        /// </summary>
        const string ScanUnit = ToUnitScan + "tap viewScanSparta_btn_ScanBarcode\nscan {0}\nwait viewScanResult\n";
        /// <summary>
        /// Confirms the unit, scans battery BAT-7 and confirms again, which starts the
        /// registration. Tests then wait for the OK or the fail screen.
        /// </summary>
        const string Register = ScanUnit + "tap viewScanResult_btn_confirm\nwait viewScanBattery\n"
            + "tap viewScanBattery_btn_ScanBarcode\nscan BAT-7\nwait viewScanResult\ntap viewScanResult_btn_confirm\n";

        #region helpers
        /// <summary>
        /// A timeout fails the test, so a wait for a screen that never opens cannot pass silently.
        /// </summary>
        private static string run(PhoneLab lab, string script, string options = "")
        {
            var output = lab.Run(script, options);
            Assert.DoesNotContain("[phone] timeout", output);
            return output;
        }

        /// <summary>
        /// The screens that the output printed, each from its activity's name on.
        /// </summary>
        private static List<string> screens(string output)
        {
            // Skip(1) drops the text before the first screen marker. Each remaining piece runs to
            // the next marker, so prompt and device lines printed after a screen fall into that
            // screen's piece.
            return output.Split("[screen] ").Skip(1).ToList();
        }

        private static string view(string screen, string id)
        {
            // Control lines are indented two spaces and start with the id plus a space. This keeps
            // ids that share a prefix apart, such as Login_TxtUsername and
            // Login_TxtUsernamePrefilled. A missing control gives an empty string.
            return screen.Split('\n').FirstOrDefault(l => l.StartsWith($"  {id} ")) ?? "";
        }

        private static string stored(PhoneLab lab, string query)
        {
            // Opens the database the app wrote into the lab storage and returns the first column
            // of the query's first row.
            using var db = new SQLiteConnection(Path.Combine(lab.Storage, "Talnotec/SCANNER/SCANNER_001.db"));
            return db.ExecuteScalar<string>(query);
        }

        /// <summary>
        /// The unit commands the server received, in their order.
        /// </summary>
        private static string unitCommands(PhoneLab lab)
        {
            // Only the word after /api/unit/ is kept, so a request to /api/unit/trace adds
            // "trace".
            return string.Join(" ", Regex.Matches(lab.ServerLog, @"/api/unit/(\w+)").Select(m => m.Groups[1].Value));
        }
        #endregion

        [Fact]
        public void StartSetsUpStorageAndLaysTheLoginOutOnTheScreensGrid()
        {
            using var lab = new PhoneLab();
            // --size sets the screen in pixels, and the layout expectations below are for
            // 720x1280.
            var login = screens(run(lab, Boot + "screen", "--size 720x1280")).Single();

            Assert.StartsWith("viewLogin", login);
            // Bounds read as @x,y followed by widthxheight. The username field is 600 px wide and
            // starts 60 px in, leaving 60 px on each side of 720.
            Assert.EndsWith("@60,426 600x106", view(login, "Login_TxtUsername"));
            Assert.EndsWith("@210,245 300x138", view(login, "Login_Image"));
            Assert.EndsWith("disabled", view(login, "Login_BtnContinue"));
            // On start, the screen width and the layout grid are saved in the key-value table.
            Assert.Equal("720", stored(lab, "select Value from clsTableKeyValueDictionary where Property = 'ScreenWidth'"));
            Assert.Contains("\"Height\":1280", stored(lab, "select Value from clsTableKeyValueDictionary where Property = 'LayoutGrid'"));
        }

        [Fact]
        public void StoragePermissionIsExplainedThenAskedAndADenialLeavesTheSplashWaiting()
        {
            using var lab = new PhoneLab();
            // The screens print in this order: the explanation, the system prompt, then the splash
            // after the denial.
            var shown = screens(run(lab, "screen\ntap BtnGotIt\nscreen\ndeny\nscreen"));

            Assert.StartsWith("viewPermissions", shown[0]);
            Assert.Contains("[prompt] permissions: android.permission.WRITE_EXTERNAL_STORAGE", shown[1]);
            Assert.StartsWith("viewSplash", shown[2]);
            Assert.DoesNotContain("[prompt]", shown[2]);
            // No app folder exists after the denial, so storage is set up only once permission is
            // granted.
            Assert.False(Directory.Exists(Path.Combine(lab.Storage, "Talnotec")));
        }

        [Fact]
        public void WithoutNetworkTheSplashOffersSettingsOrQuit()
        {
            using var lab = new PhoneLab();
            // The network is switched off before allowing, so the splash shows its dialog. Network
            // Settings opens the wireless settings, and the app then reaches login.
            var output = run(lab, "tap BtnGotIt\nnetwork off\nallow\nscreen\ndialog Network Settings\nwait viewLogin");
            Assert.Contains("buttons: Quit | Network Settings", screens(output)[0]);
            Assert.Contains("[device] opened android.settings.WIRELESS_SETTINGS", output);

            // A second script in the same lab: Quit ends the app with exit code 0, so no second
            // screen prints.
            output = run(lab, "network off\nscreen\ndialog Quit\nscreen");
            Assert.Single(screens(output));
            Assert.Equal(0, lab.ExitCode);

            // Back cancels the dialog as Quit does.
            output = run(lab, "network off\nscreen\nback\nscreen");
            Assert.Single(screens(output));
            Assert.Equal(0, lab.ExitCode);
        }

        [Fact]
        public void ContinueNeedsBothFieldsAndEnterLogsInAndSavesTheState()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            // Enter on the password field logs in just as Continue does.
            var shown = screens(run(lab, Boot + "type Login_TxtUsername tech\nscreen\ntype Login_TxtPassword secret\nscreen\n"
                + "key Login_TxtPassword enter\nwait viewFleetsList"));

            Assert.EndsWith("disabled", view(shown[0], "Login_BtnContinue"));
            Assert.DoesNotContain("disabled", view(shown[1], "Login_BtnContinue"));
            Assert.Equal("tech", stored(lab, "select Username from clsTableState where ID = 1"));
            // The password is stored empty even though the login succeeded.
            Assert.Equal("", stored(lab, "select Password from clsTableState where ID = 1"));
        }

        [Fact]
        public void AWrongLoginTurnsToWrongInputModeUntilTheUserTypesAgain()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            // A wrong password hides the plain fields and shows the prefilled ones. Typing into
            // the prefilled password switches back to the plain fields.
            var shown = screens(run(lab, Boot + "type Login_TxtUsername tech\ntype Login_TxtPassword wrong\ntap Login_BtnContinue\nscreen\n"
                + "type Login_TxtPasswordPrefilled secret\nscreen"));

            Assert.StartsWith("viewLogin", shown[0]);
            Assert.EndsWith("hidden", view(shown[0], "Login_TxtUsername"));
            Assert.DoesNotContain("hidden", view(shown[0], "Login_TxtUsernamePrefilled"));
            Assert.DoesNotContain("hidden", view(shown[1], "Login_TxtUsername"));
            Assert.EndsWith("hidden", view(shown[1], "Login_TxtPasswordPrefilled"));
        }

        [Fact]
        public void AnExpiredPasswordAlertsAndRecoverOrTheLinkOpensTheResetPage()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            // The "expired" user gets the Password expired dialog. Its Recover button and the
            // save-password label each open the reset page, so the page opens twice.
            var output = run(lab, Boot + "type Login_TxtUsername expired\ntype Login_TxtPassword secret\ntap Login_BtnContinue\nscreen\n"
                + "dialog Recover\ntap Login_TxtSavePass");

            Assert.Contains("[dialog] title=\"Password expired\"", screens(output)[0]);
            Assert.Equal(2, Regex.Matches(output, @"\[device\] opened android.intent.action.VIEW https://login.example/\w\w/UserAuthentication/Default_UserAuthentication\?issuer=lanlavia").Count);
        }

        [Fact]
        public void AnUnsupportedVersionOffersTheStorePageOrEndsTheApp()
        {
            using var lab = new PhoneLab();
            // Raises the server's lowest supported version so the login leads to the force-upgrade
            // screen.
            lab.StartServer(data => data.Replace("\"LowestSupportedVersion\": \"1.00\"", "\"LowestSupportedVersion\": \"9.00\""));
            var output = run(lab, Credentials + "tap Login_BtnContinue\nwait viewForceUpgrade\ntap ForceUpgrade_BtnUpdate\n"
                + "tap ForceUpgrade_BtnDismiss\nscreen");

            Assert.Contains("[device] opened android.intent.action.VIEW market://details?id=com.talnotec.syronex", output);
            // No screens print because Dismiss ends the app, with exit code 0, before the screen
            // command runs.
            Assert.Empty(screens(output));
            Assert.Equal(0, lab.ExitCode);
        }

        [Fact]
        public void BackOnLoginAsksBeforeQuitting()
        {
            using var lab = new PhoneLab();
            // Continue in the quit dialog keeps the login screen open. The second back followed by
            // Quit ends the app, so only two screens print.
            var shown = screens(run(lab, Boot + "back\nscreen\ndialog Continue\nscreen\nback\ndialog Quit\nscreen"));

            Assert.Contains("[dialog] message=\"Are you sure you want to quit?\" buttons: Continue | Quit", shown[0]);
            Assert.Equal(2, shown.Count);
            Assert.DoesNotContain("[dialog]", shown[1]);
        }

        [Fact]
        public void ALaunchWithAutoLoginLogsInFromTheSplashOrOpensLoginInWrongInputMode()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            // Login_Switch turns auto-login on. After a wrong password, a launch opens login in
            // wrong input mode; after the right one, a launch goes straight to the unit scan.
            var shown = screens(run(lab, Credentials + "tap Login_Switch\ntap Login_BtnContinue\nwait viewFleetsList\nback\nwait viewLogin\n"
                + "type Login_TxtPassword wrong\nlaunch\nwait viewLogin\nscreen\n"
                + "type Login_TxtPasswordPrefilled secret\nlaunch\nwait viewScanSparta\nscreen"));

            Assert.DoesNotContain("hidden", view(shown[0], "Login_TxtUsernamePrefilled"));
            Assert.StartsWith("viewScanSparta", shown[1]);
        }

        [Fact]
        public void FleetsListsTheUsersFleetsAndBackReturnsToLogin()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            // After back, Continue works without retyping because the fields stay filled. The
            // second fleet's name then heads the groups screen.
            var shown = screens(run(lab, LogIn + "screen\nback\nwait viewLogin\ntap Login_BtnContinue\nwait viewFleetsList\n"
                + "item listView 1\nwait viewGroupsList\nscreen"));

            Assert.EndsWith("rows: \"North Fleet\" | \"South Fleet\"", view(shown[0], "listView"));
            Assert.Contains("\"South Fleet\"", view(shown[1], "txtFleetpBack"));
        }

        [Fact]
        public void GroupsListsTheFleetsGroupsAndOpensTheUnitScanForOne()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            // Back goes one screen at a time: from the unit scan to groups, then from groups to
            // fleets.
            var shown = screens(run(lab, LogIn + "item listView 0\nwait viewGroupsList\nscreen\nitem listView 1\nwait viewScanSparta\nscreen\n"
                + "back\nwait viewGroupsList\nback\nwait viewFleetsList"));

            Assert.Contains("\"North Fleet\"", view(shown[0], "txtFleetpBack"));
            Assert.EndsWith("rows: \"Buses\" | \"Trucks\"", view(shown[0], "listView"));
            Assert.Contains("\"Trucks\"", view(shown[1], "viewScanSparta_GroupName"));
        }

        [Fact]
        public void TheUnitsCodeOpensTheReviewAndACancelStays()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            // A scan with no code acts as a cancel: the camera closes and the unit scan stays. The
            // rest of ScanUnit then scans SP-1001 from that same screen.
            var shown = screens(run(lab, ToUnitScan + "tap viewScanSparta_btn_ScanBarcode\nscreen\nscan\nscreen\n"
                + string.Format(ScanUnit.Substring(ToUnitScan.Length), "SP-1001") + "screen\nback\nwait viewScanSparta\nback\nwait viewGroupsList"));

            Assert.Contains("[camera] open", shown[0]);
            Assert.StartsWith("viewScanSparta", shown[1]);
            Assert.DoesNotContain("[camera]", shown[1]);
            Assert.Contains("\"SP-1001\"", view(shown[2], "viewScanResult_result"));
        }

        [Fact]
        public void TheReviewRescansKeepsEditsAndEnterGoesOn()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            // Try again replaces the code with the rescanned one. The codes edited on the review
            // screen are the ones the trace uses, and back from the battery review returns to the
            // battery scan.
            var output = run(lab, string.Format(ScanUnit, "SP-1001") + "tap viewScanResult_btn_tryAgain\nscan SP-2001\nscreen\n"
                + "type viewScanResult_result SP-1002\nkey viewScanResult_result enter\nwait viewScanBattery\n"
                + "tap viewScanBattery_btn_ScanBarcode\nscan BAT-7\nwait viewScanResult\nback\nwait viewScanBattery\n"
                + "tap viewScanBattery_btn_ScanBarcode\nscan BAT-7\nwait viewScanResult\ntype viewScanResult_result BAT-8\n"
                + "tap viewScanResult_btn_confirm\nwait viewResultOk\nscreen");

            Assert.Contains("\"SP-2001\"", view(screens(output)[0], "viewScanResult_result"));
            Assert.Contains("\"Trace record added for unit SP-1002 with battery BAT-8\"", view(screens(output)[1], "viewResultOk_txtSucsses"));
        }

        [Fact]
        public void TheBatterysCodeOpensTheReviewInBatteryMode()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            var shown = screens(run(lab, string.Format(ScanUnit, "SP-1001") + "tap viewScanResult_btn_confirm\nwait viewScanBattery\n"
                + "tap viewScanBattery_btn_ScanBarcode\nscan BAT-7\nwait viewScanResult\nscreen\nback\nwait viewScanBattery\nback\nwait viewScanSparta"));

            Assert.Contains("\"BAT-7\"", view(shown[0], "viewScanResult_result"));
        }

        [Fact]
        public void RegistrationRunsItsStepsInOrderAndShowsTheServersMessage()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            // The server log must show these unit commands in exactly this order.
            var shown = screens(run(lab, string.Format(Register, "SP-1001") + "wait viewResultOk\nscreen\ntap viewResultOk_btn_ok\nwait viewScanSparta"));

            Assert.Contains("\"Trace record added for unit SP-1001 with battery BAT-7\"", view(shown[0], "viewResultOk_txtSucsses"));
            Assert.Equal("add_zon_unit validate_connection validate_gps perform_bit get_bit_status sleep trace", unitCommands(lab));
        }

        [Fact]
        public void AFailedRegistrationDeletesTheAddedUnitAndReplacesItsMessage()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            // For SP-4001, validate_gps is the last command before the delete, and the app shows
            // its own fail text instead of the server's message.
            var shown = screens(run(lab, string.Format(Register, "SP-4001") + "wait viewResultFail\nscreen"));

            Assert.Contains("\"Operation failed, unit was not finalized in zon.\"", view(shown[0], "viewResultFail_txtFail"));
            Assert.EndsWith("validate_gps delete_zon_unit", unitCommands(lab));
        }

        [Fact]
        public void RegistrationStopsAtTheFirstFailureAndDeletesOnlyAUnitItAdded()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            // again drops the navigation prefix, so the second registration starts from the unit
            // scan that the fail screen returns to.
            var again = Register.Substring(ToUnitScan.Length);
            var shown = screens(run(lab, string.Format(Register, "SP-2001") + "wait viewResultFail\nscreen\ntap viewResultFail_btn_ok\nwait viewScanSparta\n"
                + string.Format(again, "SP-9999") + "wait viewResultFail\nscreen"));

            Assert.Contains("\"Built in test started for unit SP-2001\"", view(shown[0], "viewResultFail_txtFail"));
            Assert.Contains("\"Unit SP-9999 is not known\"", view(shown[1], "viewResultFail_txtFail"));
            // SP-2001 stops after get_bit_status and its unit is deleted. SP-9999 fails at
            // add_zon_unit, so nothing is deleted for it.
            Assert.Equal("add_zon_unit validate_connection validate_gps perform_bit get_bit_status delete_zon_unit add_zon_unit", unitCommands(lab));
        }

        [Fact]
        public void WithTheServerDownLoginIsRefused()
        {
            using var lab = new PhoneLab();
            // No server is started, so the login is refused and the screen stays on login with the
            // prefilled fields still showing.
            var shown = screens(run(lab, Credentials + "tap Login_BtnContinue\nscreen"));

            Assert.StartsWith("viewLogin", shown[0]);
            Assert.DoesNotContain("hidden", view(shown[0], "Login_TxtUsernamePrefilled"));
        }

        [Fact]
        public void TheSavedStateAndTheGridSurviveARestart()
        {
            using var lab = new PhoneLab();
            lab.StartServer();
            run(lab, Credentials + "tap Login_Switch\ntap Login_BtnContinue\nwait viewFleetsList");
            // The second run reuses the same storage at 720x1280. The username field is 900 px
            // wide on a 720 px screen, so it follows the grid saved in the first run, not the new
            // size.
            var login = screens(run(lab, "wait viewLogin\nscreen", "--size 720x1280")).Single();

            Assert.EndsWith("\"tech\" @90,640 900x160", view(login, "Login_TxtUsername"));
            Assert.Contains("\"\"", view(login, "Login_TxtPassword"));
            Assert.EndsWith("checked", view(login, "Login_Switch"));
        }
    }
}
