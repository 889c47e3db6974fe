/*
 * First step of the scan flow: shows the chosen group's name and asks for the Sparta QR code, with
 * only the first of four service-level dots in green. The scan button opens the ZXing camera
 * scanner. A result is stored in clsSystem.TransferSparta.SparatId, and viewScanResult is opened
 * with isSparta set to "true". The result screens and viewScanBattery all lead back here, while
 * this screen's back key clears the selected group and returns to viewGroupsList.
 */
using System;
using Android.App;
using Android.OS;
using Android.Graphics;
using syroNex.Activities;
using x_Android;
using Android.Content.PM;
using ZXing.Mobile;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Util;
using x_commonLanlavia;

namespace syroNex
{
    [Activity(Label = "viewScanSparta", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class viewScanSparta : Activity
    {
        /// <summary>
        /// Created in addControls and used by setFontsAndColors and setLevel, which OnCreate calls
        /// after it.
        /// </summary>
        private ControlsManager _controlManager;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Has to come before SetContentView, since window features cannot be requested once
            // content exists.
            this.Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.viewScanSparta);

            setStatusBarColor();
            addControls();
            setFontsAndColors();
            registerEvents();

            setLevel();
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Clears the selected group, setting GroupId to -1 alongside the empty group name,
            // before going back to the group list.
            clsSystem.GroupName = string.Empty;
            clsSystem.GroupId = -1;
            TransitionManager.StartTransition(this, typeof(viewGroupsList), TransitionManager.eAnimation.Left);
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
            _controlManager.Add(7.3, 5, 8.5, 501, 381, FindViewById<ImageView>(Resource.Id.viewScanSparta_scanImage));
            _controlManager.Add(7, 7.8, 5, 1, ControlsManager.eLayoutOptions.Horizontal, FindViewById<TextView>(Resource.Id.viewScanSparta_txtScanQrCodeHeader),"bold");
            _controlManager.Add(7, 8.5, 10, 1, ControlsManager.eLayoutOptions.Horizontal, FindViewById<TextView>(Resource.Id.viewScanSparta_txtScanQrCodeLine1), "light");
            
            _controlManager.Add(7, 10.75, 5.25, 1, ControlsManager.eLayoutOptions.Horizontal, FindViewById<Button>(Resource.Id.viewScanSparta_btn_ScanBarcode), "light");
            // The group name label is tagged bold, so it gets the bold font and larger size set in
            // setFontsAndColors.
            _controlManager.Add(6.8, 3, 7, 2, ControlsManager.eLayoutOptions.Horizontal, FindViewById<TextView>(Resource.Id.viewScanSparta_GroupName), "bold");

            var groupName = FindViewById<TextView>(Resource.Id.viewScanSparta_GroupName);
            // The group name is read from clsSystem.GroupName once, when the screen is created,
            // and drawn in green.
            groupName.Text =  clsSystem.GroupName;
            groupName.SetTextColor(sColor.talnotec_green);

            _controlManager.Add(6.4, 12, 0.15, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewScanSparta_serviceLevel1));
            _controlManager.Add(6.8, 12, 0.15, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewScanSparta_serviceLevel2));
            _controlManager.Add(7.2, 12, 0.15, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewScanSparta_serviceLevel3));
            _controlManager.Add(7.6, 12, 0.15, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewScanSparta_serviceLevel4));
        }

        private void setFontsAndColors()
        {
            _controlManager.SetFont("light", sTypeface.FontRegular);
            _controlManager.SetFont("bold", sTypeface.FontBold );
            _controlManager.SetFontSizeByTag("bold", sTypeface.SizeHeight050);
            _controlManager.SetFontSizeByTag("light", sTypeface.SizeHeight040);
        }

        private void registerEvents()
        {
            FindViewById<Button>(Resource.Id.viewScanSparta_btn_ScanBarcode).Click += click_scan;
        }
        private void setLevel()
        {
            // Only the first dot is green, marking this as step one of four.
            _controlManager.FrameLayout(Resource.Id.viewScanSparta_serviceLevel1).Background = clsSystem.getOvalBackground(sColor.talnotec_green, sColor.talnotec_green);
            _controlManager.FrameLayout(Resource.Id.viewScanSparta_serviceLevel2).Background = clsSystem.getOvalBackground(sColor.miviza_grey, sColor.miviza_grey);
            _controlManager.FrameLayout(Resource.Id.viewScanSparta_serviceLevel3).Background = clsSystem.getOvalBackground(sColor.miviza_grey, sColor.miviza_grey);
            _controlManager.FrameLayout(Resource.Id.viewScanSparta_serviceLevel4).Background = clsSystem.getOvalBackground(sColor.miviza_grey, sColor.miviza_grey);

        }

        private async void click_scan(object sender, System.EventArgs e)
        {
            // The scanner is initialized with the Application on every click, before a new
            // instance is built.
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);
            var scanner = new ZXing.Mobile.MobileBarcodeScanner();
            // Execution waits until the scanner closes. A null result leaves the screen as it is
            // and stores nothing.
            var result = await scanner.Scan();

            if (result != null)
            {
                // Only the Sparta id is set here. BatteryId is filled later by viewScanBattery.
                clsSystem.TransferSparta.SparatId = result.Text;

                // The extra isSparta="true" makes viewScanResult edit SparatId and lead on to the
                // battery scan.
                TransitionManager.StartTransition(this, typeof(viewScanResult), TransitionManager.eAnimation.Right, "isSparta", "true");
            }
        }
    }
}
