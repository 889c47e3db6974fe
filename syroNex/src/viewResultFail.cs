/*
 * Shows the failure screen at the end of the scan flow. It draws a white disc with a red disc and
 * a symbol over it, the text held in clsSystem.ServerMessage, and four service-level dots that are
 * all painted red. OnCreate builds the screen in a fixed order: controls are laid out through one
 * ControlsManager, then fonts, the click handler and the dot colors are applied through that same
 * manager. Both the OK button and the back key lead to viewScanSparta, so the user starts again
 * from the first scan.
 */
using System;

using Android.App;
using Android.OS;
using Android.Widget;
using syroNex.Activities;
using x_Android;
using x_commonLanlavia;


namespace syroNex
{
    [Activity(Label = "viewResultFail", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class viewResultFail : Activity
    {
        /// <summary>
        /// Created in addControls. setFontsAndColors and setLevel both use it, so they must run
        /// after addControls or they dereference null.
        /// </summary>
        private ControlsManager _controlManager;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // RequestFeature must come before SetContentView, because Android throws if a window
            // feature is requested after content has been added.
            this.Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.viewResultFail);

            setStatusBarColor();
            addControls();
            setFontsAndColors();
            registerControlToEvents();

            // Runs last because it repaints the dot FrameLayouts that addControls registered with
            // the manager.
            setLevel();


        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Uses the Left animation for going back. click_ok reaches the same screen with Right.
            TransitionManager.StartTransition(this, typeof(viewScanSparta), TransitionManager.eAnimation.Left);
        }

        private void setStatusBarColor()
        {
            // SetStatusBarColor only exists from API 21 (Lollipop), and the window only paints
            // that color once DrawsSystemBarBackgrounds is set.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.AddFlags(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetStatusBarColor(sColor.talnotec_darkGreen);
            }
        }

        private void addControls()
        {
            _controlManager = new ControlsManager(clsSystem.LayoutGrid);

            _controlManager.Add(7, 4, 4, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewResultFail_progress_circle_white));
            // Each disc gets its oval background right after it is registered, looked up again
            // through the manager by resource id.
            _controlManager.FrameLayout(Resource.Id.viewResultFail_progress_circle_white).Background = clsSystem.getOvalBackground(sColor.my_white, sColor.my_white);

            _controlManager.Add(7, 4, 3.5, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewResultFail_progress_circle_red));
            _controlManager.FrameLayout(Resource.Id.viewResultFail_progress_circle_red).Background = clsSystem.getOvalBackground(sColor.miviza_red, sColor.miviza_red);

            _controlManager.Add(7, 4, 2.1, ControlsManager.eLayoutOptions.FitY, FindViewById(Resource.Id.viewResultFail_symbol));

            _controlManager.Add(2, 4.5, 10, 5.5, ControlsManager.eLayoutOptions.Vertical, FindViewById<TextView>(Resource.Id.viewResultFail_txtFail), "light");
            // Reads whatever clsSystem.ServerMessage holds when the screen is created. The text is
            // not refreshed later if the value changes.
            FindViewById<TextView>(Resource.Id.viewResultFail_txtFail).Text = clsSystem.ServerMessage;

            _controlManager.Add(7, 10.75, 5.25, 1, ControlsManager.eLayoutOptions.Horizontal, FindViewById<Button>(Resource.Id.viewResultFail_btn_ok), "light");


            //SERVICE LEVELS BACKGROUND
            _controlManager.Add(6.4, 12, 0.15, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewResultFail_serviceLevel1));
            _controlManager.Add(6.8, 12, 0.15, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewResultFail_serviceLevel2));
            _controlManager.Add(7.2, 12, 0.15, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewResultFail_serviceLevel3));
            _controlManager.Add(7.6, 12, 0.15, ControlsManager.eLayoutOptions.FitY, FindViewById<FrameLayout>(Resource.Id.viewResultFail_serviceLevel4));
        }

        private void setFontsAndColors()
        {
            _controlManager.SetFont("light", sTypeface.FontRegular);
            _controlManager.SetFont("bold", sTypeface.FontBold);

            _controlManager.SetFontSizeByTag("bold", sTypeface.SizeHeight050);
            _controlManager.SetFontSizeByTag("light", sTypeface.SizeHeight040);
        }

        private void registerControlToEvents()
        {
            FindViewById<Button>(Resource.Id.viewResultFail_btn_ok).Click += click_ok;
        }

        private void setLevel()
        {
            // All four dots turn red. The scan screens instead mark steps already reached in green
            // and the rest in grey.
            _controlManager.FrameLayout(Resource.Id.viewResultFail_serviceLevel1).Background = clsSystem.getOvalBackground(sColor.miviza_red, sColor.miviza_red);
            _controlManager.FrameLayout(Resource.Id.viewResultFail_serviceLevel2).Background = clsSystem.getOvalBackground(sColor.miviza_red, sColor.miviza_red);
            _controlManager.FrameLayout(Resource.Id.viewResultFail_serviceLevel3).Background = clsSystem.getOvalBackground(sColor.miviza_red, sColor.miviza_red);
            _controlManager.FrameLayout(Resource.Id.viewResultFail_serviceLevel4).Background = clsSystem.getOvalBackground(sColor.miviza_red, sColor.miviza_red);

        }

        private void click_ok(object sender, System.EventArgs e)
        {
            // Goes to the same screen as the back key, but with the forward animation.
            TransitionManager.StartTransition(this, typeof(viewScanSparta), TransitionManager.eAnimation.Right);
        }

    }
}
