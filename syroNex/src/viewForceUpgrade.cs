/*
 * Shows a screen saying an upgrade is needed, with one button that opens this app's store listing
 * and another that closes the screen and ends the process. OnCreate inflates the layout, registers
 * four views with a ControlsManager on the shared layout grid, and styles them. The click handlers
 * are attached last because they look up the buttons through the manager, which only exists once
 * addControls has run.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using x_Android;
using x_commonLanlavia;
using syroNex.Activities;
using Android.Content.PM;

namespace syroNex
{
    [Activity(Label = "viewForceUpgrade", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class viewForceUpgrade : Activity
    {
        /// <summary>
        /// Created in addControls. Every view lookup by resource id goes through it, so it must be
        /// set before styling or wiring any handler.
        /// </summary>
        private ControlsManager _controlManager;

        #region / Overrides

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ForceUpgrade);
            addControls();
            setFontsAndColors();

            // Must follow addControls, because before that the manager is null and the button
            // lookup would fail.
            _controlManager.Button(Resource.Id.ForceUpgrade_BtnUpdate).Click += ViewForceUpgrade_ClickUpdate;
            _controlManager.Button(Resource.Id.ForceUpgrade_BtnDismiss).Click += ViewForceUpgrade_ClickDismiss;
        }

        #endregion

        #region ⬛ Private Methods ⬛        
        private void ViewForceUpgrade_ClickDismiss(object sender, EventArgs e)
        {
            Finish();

            // Finish alone only closes this activity. Exiting the runtime with status 0 ends the
            // whole process, so no earlier screen is shown again.
            Java.Lang.Runtime.GetRuntime().Exit(0);
        }
        private void ViewForceUpgrade_ClickUpdate(object sender, EventArgs e)
        {
            string appPackageName = ApplicationContext.PackageName;
            try
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse("market://details?id=" + appPackageName);
                StartActivity(new Intent(Intent.ActionView,uri));
            }
            catch (Exception) {}
        }

        private void addControls()
        {
            _controlManager = new ControlsManager(clsSystem.LayoutGrid);

            // Positions are in layout-grid units. Three of the four views carry the "label" tag,
            // which setFontsAndColors uses to size their text. The content view has no tag, so it
            // keeps its layout font size.
            _controlManager.Add(7, 3.25, 10, 2, ControlsManager.eLayoutOptions.leftAlligned_VerticalCenter, FindViewById(Resource.Id.ForceUpgrade_TxtWhatsNewTitle), "label");
            _controlManager.Add(7, 6.25, 2.75, 89, 93, FindViewById(Resource.Id.ForceUpgrade_TxtWhatsNewContent));
            _controlManager.Add(7, 9.25, 6, 1, ControlsManager.eLayoutOptions.leftAlligned_VerticalCenter, FindViewById(Resource.Id.ForceUpgrade_BtnUpdate), "label");
            _controlManager.Add(7, 10.375, 6, 0.75, ControlsManager.eLayoutOptions.leftAlligned_VerticalCenter, FindViewById(Resource.Id.ForceUpgrade_BtnDismiss), "label");
        }

        private void setFontsAndColors()
        {
            // Every registered control gets the regular typeface. The tag-based size call sits
            // inside the loop, so it runs once per control with the same arguments.
            foreach (var item in _controlManager.Controls)
            {
                _controlManager.SetFont(item.Value, sTypeface.FontRegular);
                _controlManager.SetFontSizeByTag("label", sTypeface.SizeHeight040);
            }

            // These colours are applied after the font pass. The update button gets white text on
            // a green fill, and the dismiss button gets green text on its default background.
            _controlManager.TextView(Resource.Id.ForceUpgrade_TxtWhatsNewTitle).SetTextColor(sColor.talnotec_green);
            _controlManager.Button(Resource.Id.ForceUpgrade_BtnUpdate).SetTextColor(sColor.my_white);
            _controlManager.Button(Resource.Id.ForceUpgrade_BtnUpdate).SetBackgroundColor(sColor.talnotec_green);
            _controlManager.Button(Resource.Id.ForceUpgrade_BtnDismiss).SetTextColor(sColor.talnotec_green);
        }
        #endregion
    }
}
