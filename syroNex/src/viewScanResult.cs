/*
 * Shows a scanned value so the user can check it, correct it by typing, rescan it, or confirm it.
 * The intent extra "isSparta" chooses which field of clsSystem.TransferSparta the screen works on:
 * SparatId when it is "true", BatteryId otherwise. The EditText is filled from that field, and
 * every edit, typed or rescanned, is written straight back to it. Confirming, either with the
 * button or with Enter, moves on to the battery scan in Sparta mode or to viewOtaConnection in
 * battery mode. The back key returns to the matching scan screen.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using ZXing;
using ZXing.Mobile;
using x_Android;

namespace syroNex
{
    [Activity(Label = "viewScanResult", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/CursorGreen")]
    public class viewScanResult : Activity, View.IOnKeyListener
    {
        private ControlsManager _controlManager;
        /// <summary>
        /// True only when the launching intent carries isSparta="true". A missing extra or any
        /// other value gives false, so the screen works on BatteryId.
        /// </summary>
        bool _isSparta;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Must be called before SetContentView, which locks the window's features.
            this.Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.viewScanResult);

            setStatusBarColor();
            addControls();
            setFontsAndColors();
            // Handlers are attached before setTextResult runs, so filling the field raises
            // TextChanged, which writes the same value back to TransferSparta.
            registerEvents();

            _isSparta = Intent.GetStringExtra("isSparta") == "true";
            // setTextResult and the TextChanged handler both branch on _isSparta, so the flag has
            // to be set before the field is filled.
            setTextResult();

            EditTextSetAttributes();

        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();

            // Returns to the scan screen for the value being edited: the Sparta scan for the
            // Sparta id, the battery scan otherwise.
            if (_isSparta)
            {
                TransitionManager.StartTransition(this, typeof(viewScanSparta), TransitionManager.eAnimation.Left);
            }
            else
            {
                TransitionManager.StartTransition(this, typeof(viewScanBattery), TransitionManager.eAnimation.Left);
            }
        }

        private void setStatusBarColor()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.AddFlags(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetStatusBarColor(sColor.talnotec_darkGreen);
            }
        }

        private void addControls()
        {
            _controlManager = new ControlsManager(clsSystem.LayoutGrid);
            _controlManager.Add(3, 3, 8, 4, ControlsManager.eLayoutOptions.Vertical, FindViewById<FrameLayout>(Resource.Id.viewScanResult_header));
            // The result field has its own tag, so it can take its own font and size, separate
            // from the buttons.
            _controlManager.Add(4, 4, 6, 2, ControlsManager.eLayoutOptions.Vertical, FindViewById<EditText>(Resource.Id.viewScanResult_result), "result");
            _controlManager.Add(7, 10.75, 5.25, 1, ControlsManager.eLayoutOptions.Horizontal, FindViewById<Button>(Resource.Id.viewScanResult_btn_confirm), "bold");
            _controlManager.Add(7, 11.75, 5.25, 1, ControlsManager.eLayoutOptions.Horizontal, FindViewById<Button>(Resource.Id.viewScanResult_btn_tryAgain), "light");
        }

        private void setFontsAndColors()
        {
            _controlManager.SetFont("light", sTypeface.Light);
            _controlManager.SetFont("bold", sTypeface.FontBold);
            _controlManager.SetFont("result", sTypeface.FontBold);
            
            _controlManager.SetFontSizeByTag("bold", sTypeface.SizeHeight040);
            _controlManager.SetFontSizeByTag("light", sTypeface.SizeHeight040);
            _controlManager.SetFontSizeByTag("result", sTypeface.SizeHeight050);
        }

        private void registerEvents()
        {
            FindViewById<Button>(Resource.Id.viewScanResult_btn_confirm).Click += click_continue;
            FindViewById<Button>(Resource.Id.viewScanResult_btn_tryAgain).Click += click_tryAgainAsync;
            // The activity itself is the key listener, so Enter is handled in OnKey.
            _controlManager.EditText(Resource.Id.viewScanResult_result).SetOnKeyListener(this);
            _controlManager.EditText(Resource.Id.viewScanResult_result).TextChanged += ViewScanResult_TextChanged;
        }

        private void setTextResult()
        {
            // Reads TransferSparta according to the mode, which is why OnCreate calls this only
            // after _isSparta is set.
            _controlManager.EditText(Resource.Id.viewScanResult_result).Text = _isSparta ? clsSystem.TransferSparta.SparatId : clsSystem.TransferSparta.BatteryId;
        }

        private void EditTextSetAttributes()
        {
            // With horizontal scrolling off, long ids wrap instead of scrolling, SetLines(3) keeps
            // the field three lines tall, and ImeAction.Done sets the soft keyboard's action key.
            _controlManager.EditText(Resource.Id.viewScanResult_result).SetHorizontallyScrolling(false);
            _controlManager.EditText(Resource.Id.viewScanResult_result).SetLines(3);
            _controlManager.EditText(Resource.Id.viewScanResult_result).ImeOptions = Android.Views.InputMethods.ImeAction.Done;
        }

        private void click_continue(object sender, System.EventArgs e)
        {
            // In Sparta mode, confirming moves on to the battery scan. In battery mode it goes to
            // viewOtaConnection, and both ids stay in TransferSparta.
            if (_isSparta)
            {
                TransitionManager.StartTransition(this, typeof(viewScanBattery), TransitionManager.eAnimation.Right);
            }
            else
            {
                TransitionManager.StartTransition(this, typeof(viewOtaConnection), TransitionManager.eAnimation.Right);
            }
        }

        private async void click_tryAgainAsync(object sender, System.EventArgs e)
        {
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);
            var scanner = new ZXing.Mobile.MobileBarcodeScanner();
            // Rescans the value, using the same scanner setup as the scan screens.
            var result = await scanner.Scan();

            if (result == null)
            {
                // A null result keeps both the stored id and the field unchanged.
                return;
            }

            if (_isSparta)
            {
                clsSystem.TransferSparta.SparatId = result.Text;
            }
            else
            {
                clsSystem.TransferSparta.BatteryId = result.Text;
            }
            // Refreshing the field raises TextChanged, which stores the same text again.
            setTextResult();
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Touches that reach the activity hide the soft keyboard opened for the result field,
            // and the event still goes to the base handler.
            InputMethodManager mgr = (InputMethodManager)GetSystemService(Android.Content.Context.InputMethodService);
            mgr.HideSoftInputFromWindow(_controlManager.EditText(Resource.Id.viewScanResult_result).WindowToken, 0);
            return base.OnTouchEvent(e);
        }

        // if user use the enter button
        public bool OnKey(View v, Keycode keyCode, KeyEvent e)
        {
            // Only the key-down action is handled, so one press of Enter or D-pad center confirms
            // once, not once for down and again for up.
            if (e.Action == KeyEventActions.Down)
            {
                if (keyCode == Keycode.DpadCenter || keyCode == Keycode.Enter)
                {
                    click_continue(this, new System.EventArgs());
                    // Returning true consumes the key, so the EditText does not also handle it.
                    return true;
                }
            }
            // Other keys return false so the EditText processes them as usual.
            return false;
        }

       
        private void ViewScanResult_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Copying every edit into TransferSparta at once means click_continue passes on a
            // typed correction with no further step.
            var text = _controlManager.EditText(Resource.Id.viewScanResult_result).Text;

            if (_isSparta)
            {
                clsSystem.TransferSparta.SparatId = text;
            }
            else
            {
                clsSystem.TransferSparta.BatteryId = text;
            }
        }
    }
}
