/*
 * Shows a permissions notice whose privacy text has tappable links. The button sets
 * viewSplash.UserGotTheAlert, opens the splash screen and finishes this task's activities.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using x_Android;
using Android.Content.PM;
using Android.Text;
using Android.Text.Method;

namespace syroNex
{
    [Activity]
    public class viewPermissions : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.Permissions);

            Button btnGotIt = FindViewById<Button>(Resource.Id.BtnGotIt);
            btnGotIt.Click += BtnGotIt_Click;

            var privacyTextView = FindViewById<TextView>(Resource.Id.TxtPerPrivacy);
            // LinkMovementMethod makes the links inside the privacy text respond to taps.
            privacyTextView.MovementMethod = LinkMovementMethod.Instance;
        }

        private void BtnGotIt_Click(object sender, EventArgs e)
        {
            viewSplash.UserGotTheAlert = true;
            TransitionManager.StartTransition(this, typeof(viewSplash), TransitionManager.eAnimation.slideLeft);
            // FinishAffinity closes this activity and those below it with the same affinity, so
            // back from the splash screen does not return here.
            FinishAffinity();
        }
    }
}
