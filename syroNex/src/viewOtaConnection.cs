/*
 * Runs a unit configuration sequence through webAPIManager while a loader spins and a label shows
 * progress, then opens the result-ok or result-fail screen. OnCreate builds the screen and, after
 * a 3-second delay, runs configure. configure calls its steps in a fixed order and returns false
 * at the first one that fails. Polling steps go through execute_result, which retries a command
 * and shows the attempt count. If configuration fails after the unit was added and reported as
 * new, a delete command is sent before moving on.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using x_Android;
using x_commonLanlavia;
using Android.Graphics.Drawables;
using Android.Content.PM;
using syroNex.Activities;

namespace syroNex
{
    [Activity(Label = "viewOtaConnection",ScreenOrientation = ScreenOrientation.Portrait)]
    public class viewOtaConnection : Activity
    {
        private ControlsManager _controlManager;
        /// <summary>
        /// Set once the add step succeeds. Together with clsSystem.AddedNewZonUnit, it decides
        /// whether the failure path sends delete_zon_unit.
        /// </summary>
        private bool _addedZonUnit;
        /// <summary>
        /// Instance flag set before the delayed work starts and cleared after the transition, so a
        /// repeated OnCreate on the same instance does not start a second run.
        /// </summary>
        private bool _isInProgress;
        
        #region / Override

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.OtaConnection);

            setStatusBarColor();
            addControls();
            setFontsAndColors();

            // Lights the first three progress dots green and leaves the fourth grey.
            setLevel();
            if (_isInProgress)
                return;
            _isInProgress = true;

            _controlManager.ImageView(Resource.Id.Connection_Loader).StartAnimation(AnimationManager.Rotation);
            Handler handler = new Handler();
            // The Handler is created on the UI thread, so the delayed lambda starts there after
            // 3000 ms. setLabel still posts through RunOnUiThread, because later steps may
            // continue elsewhere.
            handler.PostDelayed(async () =>
            {
                var configureResult = await configure();

                // Example: add succeeds with "Added New Unit", so both flags are true. If the GPS
                // step then fails, delete_zon_unit is sent. If the server message is still "Added
                // New Unit", it is replaced with the failure text shown on the next screen.
                if(!configureResult && _addedZonUnit && clsSystem.AddedNewZonUnit)
                {
                    await webAPIManager.Configure("delete_zon_unit", false);
                    if (clsSystem.ServerMessage == "Added New Unit")
                    {
                        clsSystem.ServerMessage = "Operation failed, unit was not finalized in zon.";
                    }
                }

                var nextActivity = configureResult ? typeof(viewResultOk) : typeof(viewResultFail);
                TransitionManager.StartTransition(this, nextActivity, TransitionManager.eAnimation.slideLeft);
                _isInProgress = false;
            }, 3000);
        }

        /// <summary>
        /// Empty on purpose: back presses are ignored, so the screen cannot be left while the
        /// sequence runs.
        /// </summary>
        public override void OnBackPressed(){}

        protected override void OnPause() { base.OnPause(); }
        protected override void OnResume() { base.OnResume(); }
        #endregion


        #region ⬛ Private Methods  ⬛
        /// <summary>
        /// Steps run in this order: add, validate_connection (up to 50 tries, 2 s apart),
        /// validate_gps (15 tries, 2 s), perform_bit, get_bit_status polling (40 tries, 2.5 s),
        /// sleep, trace. In the worst case the connection step alone waits 50 × 2000 ms = 100 s,
        /// plus request time.
        /// </summary>
        public async Task<bool> configure()
        {
            setLabel("Adding sparta to ZON..");
            var addResponse = await webAPIManager.Configure("add_zon_unit");
            if (!addResponse)
            {
                return false;
            }
            // AddedNewZonUnit is true only when the server message after the add equals "Added New
            // Unit". _addedZonUnit is set whenever the add call succeeded.
            clsSystem.AddedNewZonUnit = clsSystem.ServerMessage == "Added New Unit";
            _addedZonUnit = true;

            var connectionExecute = await execute(50, 2000, "validate_connection", "Validating Connection..");
            if (!connectionExecute)
            {
                return false;
            }

            var gpsSignalExecute = await execute(15, 2000, "validate_gps", "Searching GPS Satellites..");
            if (!gpsSignalExecute)
            {
                return false;
            }

            setLabel("Sparta Built in Test..");
            var bitResponse = await webAPIManager.Configure("perform_bit");
            if (!bitResponse)
            {
                return false;
            }

            var bit_status = await execute_result(40, 2500, "get_bit_status", "Sparta Built in Test..");
            // A reply starting with "true" and containing "passed" counts as a pass. "true"
            // without "passed", "bitfial", or the empty string from exhausted retries all return
            // false.
            if (bit_status.StartsWith("true"))
            {
                if (!bit_status.Contains("passed"))
                {
                    //status is ok, but bit failed
                    return false;
                }
            }
            else
            {
                return false;
            }

            setLabel("Putting Sparta to sleep mode..");
            var sleep = await webAPIManager.Configure("sleep");
            if (!sleep)
            {
                return false;
            }

            //# Recording Unit's "first-seen" date
            setLabel("Adding a trace record..");
            var trace = await webAPIManager.Configure("trace");
            if (!trace)
            {
                return false;
            }
            return true;
        }

        private async Task<bool> execute(int tries, int timeOut, string cmd, string baseMsg)
        {
            var response = await execute_result(tries, timeOut, cmd, baseMsg);
            return response.StartsWith("true");
        }

        /// <summary>
        /// Tries run from 1 to tries, and the label reads, for example, "Validating Connection..
        /// 3#50". The first reply starting with "true" is returned. For get_bit_status, any other
        /// reply not containing "no bit info" stops at once with a marker that fails the "true"
        /// check, while "no bit info" keeps polling. When all tries are used up, or tries ≤ 0, it
        /// returns "".
        /// </summary>
        private async Task<string> execute_result(int tries, int timeOut, string cmd, string baseMsg)
        {
            int tried = 1;
            while (tried <= tries)
            {
                setLabel(baseMsg + " " + tried + "#" + tries);
                var result = await webAPIManager.httpSendAPI(cmd);

                if (cmd == "get_bit_status" && !result.StartsWith("true") && !result.Contains("no bit info"))
                {
                    return "bitfial";
                }

                if (result.StartsWith("true"))
                {
                    return result;
                }
                // The delay also follows the last failed try, so the total wait is tries ×
                // timeOut.
                await Task.Delay(timeOut);
                tried++;
            }
            return "";
        }

        /// <summary>
        /// Posts the update to the UI thread, so it can be called from any continuation in
        /// configure. Exceptions from the lookup or assignment are caught inside the posted action.
        /// </summary>
        private void setLabel(string label)
        {
            RunOnUiThread(() =>
            {
                try
                {
                    FindViewById<TextView>(Resource.Id.Connection_TxtTitle).Text = label;
                }
                catch { }
            });
        }

        private void setStatusBarColor()
        {
            // SetStatusBarColor exists from Lollipop on and needs DrawsSystemBarBackgrounds to
            // take effect.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
            {
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetStatusBarColor(sColor.talnotec_darkGreen);
            }
        }

        private void addControls()
        {
            _controlManager = new ControlsManager(clsSystem.LayoutGrid);
            _controlManager.Add(7, 5, 4, ControlsManager.eLayoutOptions.centerOnScreen, FindViewById(Resource.Id.Connection_Loader));
            _controlManager.Add(7, 7.8, 5, 1, ControlsManager.eLayoutOptions.leftAlligned, FindViewById(Resource.Id.Connection_TxtTitleTag), "bold");
            _controlManager.Add(7, 8.5, 10, 1, ControlsManager.eLayoutOptions.leftAlligned, FindViewById(Resource.Id.Connection_TxtTitle), "light");
            // Four progress dots, 0.4 grid units apart, centred on row 12.
            _controlManager.Add(6.4, 12, 0.15, ControlsManager.eLayoutOptions.centerOnScreen, FindViewById(Resource.Id.Connection_Level_1));
            _controlManager.Add(6.8, 12, 0.15, ControlsManager.eLayoutOptions.centerOnScreen, FindViewById(Resource.Id.Connection_Level_2));
            _controlManager.Add(7.2, 12, 0.15, ControlsManager.eLayoutOptions.centerOnScreen, FindViewById(Resource.Id.Connection_Level_3));
            _controlManager.Add(7.6, 12, 0.15, ControlsManager.eLayoutOptions.centerOnScreen, FindViewById(Resource.Id.Connection_Level_4));
        }

        private void setFontsAndColors()
        {
            _controlManager.SetFont("light", sTypeface.FontRegular);
            _controlManager.SetFont("bold", sTypeface.FontBold);

            _controlManager.SetFontSizeByTag("bold", sTypeface.SizeHeight050);
            _controlManager.SetFontSizeByTag("light", sTypeface.SizeHeight040);
        }

        private void setLevel()
        {
            _controlManager.FrameLayout(Resource.Id.Connection_Level_1).Background = clsSystem.getOvalBackground(sColor.talnotec_green, sColor.talnotec_green);
            _controlManager.FrameLayout(Resource.Id.Connection_Level_2).Background = clsSystem.getOvalBackground(sColor.talnotec_green, sColor.talnotec_green);
            _controlManager.FrameLayout(Resource.Id.Connection_Level_3).Background = clsSystem.getOvalBackground(sColor.talnotec_green, sColor.talnotec_green);
            _controlManager.FrameLayout(Resource.Id.Connection_Level_4).Background = clsSystem.getOvalBackground(sColor.miviza_grey, sColor.miviza_grey);
        }
        #endregion
    }
}
