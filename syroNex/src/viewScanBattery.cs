/*
 * Second step of the scan flow: asks for the battery barcode and shows the first two of four
 * service-level dots in green and the last two in grey. The scan button opens the ZXing camera
 * scanner. A result is stored in clsSystem.TransferSparta.BatteryId, and viewScanResult is opened
 * with isSparta set to "false" so it shows and edits the battery value. The back key clears the
 * Sparta id collected in the first step and returns to viewScanSparta.
 */
using System;

using Android.App;
using Android.OS;
using Android.Graphics;
using syroNex.Activities;
using x_Android;
using Android.Views;
using Android.Views.InputMethods;
using Android.Content.PM;
using x_commonLanlavia;
using Android.Widget;
using Android.Graphics.Drawables;
using ZXing.Mobile;


namespace syroNex
{
    [Activity(Label = "viewScanBattery", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class viewScanBattery : Activity
    {
        /// <summary>
        /// Built in addControls. setFontsAndColors and setLevel read it afterwards.
        /// </summary>
        private ControlsManager _controlManager;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Has to run before SetContentView, because Android rejects window features requested
            // after content is added.
            this.Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.viewScanBattery);

            setStatusBarColor();
            addControls();
            setFontsAndColors();
            registerEvents();


            setLevel();
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Clearing SparatId means viewScanSparta starts without the id scanned earlier.
            clsSystem.TransferSparta.SparatId = string.Empty;

            TransitionManager.StartTransition(this, typeof(viewScanSparta), TransitionManager.eAnimation.Left);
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
            // The image uses the overload with two numbers in place of a layout option, as the
            // Sparta scan screen does for its image.
            _controlManager.Add(7.3, 5, 8.5, 501, 381, FindViewById<ImageView>(Resource.Id.viewScanBattery_scanImage));
            _controlManager.Add(7, 7.8, 5, 1, ControlsManager.eLayoutOptions.Horizontal, FindViewById<TextView>(Resource.Id.viewScanBattery_txtScanBatteryHeader), "bold");
            _controlManager.Add(7, 8.5, 10, 1, ControlsManager.eLayoutOptions.Horizontal, FindViewById<TextView>(Resource.Id.viewScanBattery_txtScanBatteryLine1), "light");
            
            _controlManager.Add(7, 10.75, 5.25, 1, ControlsManager.eLayoutOptions.Horizontal, FindViewById<Button>(Resource.Id.viewScanBattery_btn_ScanBarcode), "light");

            _controlManager.Add(6.4, 12, 0.15, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewScanBattery_serviceLevel1));
            _controlManager.Add(6.8, 12, 0.15, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewScanBattery_serviceLevel2));
            _controlManager.Add(7.2, 12, 0.15, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewScanBattery_serviceLevel3));
            _controlManager.Add(7.6, 12, 0.15, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewScanBattery_serviceLevel4));
        }

        private void setFontsAndColors()
        {
            _controlManager.SetFont("light", sTypeface.FontRegular);
            _controlManager.SetFont("bold", sTypeface.FontBold);
            _controlManager.SetFontSizeByTag("bold", sTypeface.SizeHeight050);
            _controlManager.SetFontSizeByTag("light", sTypeface.SizeHeight040);
        }

        private void registerEvents()
        {
            FindViewById<Button>(Resource.Id.viewScanBattery_btn_ScanBarcode).Click += click_scan;
        }
        private void setLevel()
        {
            // Two green dots and two grey ones mark this as step two of four.
            _controlManager.FrameLayout(Resource.Id.viewScanBattery_serviceLevel1).Background = clsSystem.getOvalBackground(sColor.talnotec_green, sColor.talnotec_green);
            _controlManager.FrameLayout(Resource.Id.viewScanBattery_serviceLevel2).Background = clsSystem.getOvalBackground(sColor.talnotec_green, sColor.talnotec_green);
            _controlManager.FrameLayout(Resource.Id.viewScanBattery_serviceLevel3).Background = clsSystem.getOvalBackground(sColor.miviza_grey, sColor.miviza_grey);
            _controlManager.FrameLayout(Resource.Id.viewScanBattery_serviceLevel4).Background = clsSystem.getOvalBackground(sColor.miviza_grey, sColor.miviza_grey);

        }

        private async void click_scan(object sender, System.EventArgs e)
        {
            // Initialize is given the Application and is called again on every click, before a new
            // scanner is built.
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);
            var scanner = new ZXing.Mobile.MobileBarcodeScanner();
            // Execution waits here until the scanner closes. A null result stores nothing and
            // leaves this screen as it is.
            var result = await scanner.Scan();

            if (result != null)
            {
                clsSystem.TransferSparta.BatteryId = result.Text;
                // The extra isSparta="false" makes viewScanResult work on BatteryId, and its
                // confirm button then leads to viewOtaConnection.
                TransitionManager.StartTransition(this, typeof(viewScanResult), TransitionManager.eAnimation.Right,"isSparta","false");
            }
        }
    }
}
