/*
 * Launcher screen that runs the app's startup sequence. Each OnResume first checks the
 * external-storage permissions and, while any is denied, shows either the permission screen or the
 * system prompt and stops there. With permissions in place it posts a delayed callback on a
 * Handler. The callback checks network connectivity, sets up the layout grid on a first run, then
 * either attempts an automatic login and routes on its outcome or opens viewLogin. OnPause removes
 * a callback that has not run yet, so only one startup flow is pending at a time.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views.Animations;
using Android.Widget;
using syroNex.Activities;
using x_Android;
using x_AndroidViews;
using Android.Content.PM;
using Android.Views;
using System.Threading.Tasks;

namespace syroNex
{
    [Activity(MainLauncher = true, Icon = "@mipmap/icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class viewSplash : Activity
    {
        TextView _txtConnecting;
        ImageView _progressBar;
        Animation _progressBarAnim;
        /// <summary>
        /// Created on each OnResume that gets past the permission check. It holds the pending
        /// startup callback that OnPause removes.
        /// </summary>
        Handler _handler;
        /// <summary>
        /// Static and shared by every instance. While false, denied permissions lead to
        /// viewPermissions instead of the system prompt.
        /// </summary>
        public static bool UserGotTheAlert = false;

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // 111 must match the request code passed to RequestPermissions in
            // getPermissionIfRequired.
            if (requestCode == 111)
            {
                // Only the first result is checked. On a grant, data setup runs and OnResume is
                // called directly to restart the startup flow; on a denial nothing more happens
                // here.
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    clsApplication.AppContext.setupData();
                    OnResume();
                }
            }
        }

        /// <summary>
        /// The permissions that checkIfPermissionsAreDenied tests and that the system prompt
        /// requests.
        /// </summary>
        public string[] _permissions = { Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage };


        private bool checkIfPermissionsAreDenied()
        {
            bool ifPermissionsAreDenied = false;
            foreach (string permission in _permissions)
            {
                // The |= keeps the flag true once any permission is denied. With an empty list the
                // method returns false.
                ifPermissionsAreDenied |= CheckSelfPermission(permission) == Permission.Denied;
            }
            return ifPermissionsAreDenied;
        }

        private async Task<bool> getPermissionIfRequired(Activity activity)
        {
            if (checkIfPermissionsAreDenied())
            {
                // The first time, the user sees the viewPermissions screen rather than the system
                // prompt.
                if (!UserGotTheAlert)
                {
                    TransitionManager.StartTransition(this, typeof(viewPermissions), TransitionManager.eAnimation.Left);
                    return false;
                }
                else
                {
                    // The answer arrives in OnRequestPermissionsResult under request code 111.
                    activity.RequestPermissions(_permissions, 111);
                    return false;
                }
            }
            // Returns true only when no listed permission is denied. Both other paths return
            // false, so OnResume stops.
            return true;
        }




        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.viewSplash);

            //INIT FONTS

            var tv_appName = FindViewById<TextView>(Resource.Id.viewSplash_tv_appName);
            // The light font is loaded from the app's assets and set on the name and connecting
            // labels.
            var tf_light = Typeface.CreateFromAsset(Android.App.Application.Context.Resources.Assets, "font_light.ttf");
            tv_appName.SetTypeface(tf_light, TypefaceStyle.Normal);

            _txtConnecting = FindViewById<TextView>(Resource.Id.viewSplash_txtConnecting);
            _txtConnecting.SetTypeface(tf_light, TypefaceStyle.Normal);

            _progressBarAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.rotate_anim);
            _progressBar = FindViewById<ImageView>(Resource.Id.viewSplash_progressImage);

            clsSystem.CurrentMainPage = clsEnums.eCurrentMainPage.live;
        }

        protected override async void OnResume()
        {
            base.OnResume();

            // Stops the startup flow while permissions are missing. A granted prompt restarts it
            // through OnRequestPermissionsResult.
            var permissionsGot = await getPermissionIfRequired(this);
            if (!permissionsGot) { return; }
            validateControls();
            var clsState = clsSystem.GetState();
            // For example, on a first run with uninitialized state the callback waits 3000 ms on
            // the splash screen; once the state is initialized it is posted with no delay.
            var timer = clsState.IsInitialized ? 0 : 3000;

            _handler = new Handler();
            _handler.PostDelayed(async () =>
            {
                // With no connection, a dialog offers to quit or to open the network settings.
                if (clsSystem.GetConnectivityStatic(this) == clsEnums.eConnectivityType.none)
                {
                    var openSettings = await clsSystem.showDialogWithMessageAsync(this, "We have encounterd a problem while attempting to connect to the cloud, please make sure you are connected to the internet and try again later.", "Quit", "Network Settings");
                    if (!openSettings)
                    {
                        RunOnUiThread(() =>
                        {
                            // Quitting ends the whole process, on the UI thread.
                            System.Environment.Exit(0);
                        });
                        return;

                    }
                    // After the settings are opened, execution continues with the checks below.
                    clsSystem.goToConnectionSettings(this);
                }

                var clsState1 = clsSystem.GetState();

                // The grid is only built when the state is not yet initialized.
                if (!clsSystem.State.IsInitialized)
                {
                    InitGridManager();


                }

                // Auto-login runs only when it is enabled and the stored state validates.
                // Otherwise the plain login screen opens.
                if (clsState1.ShouldAutoLogin && clsState1.ValidateState())
                {
                    var isLoginSuccess = await viewLogin.Login(this);
                    if (isLoginSuccess)
                    {
                        TransitionManager.StartTransition(this, typeof(viewScanSparta), TransitionManager.eAnimation.Right);


                        return;
                    }

                    // A failed login with an unsupported app version goes to the forced upgrade
                    // screen. Any other failure opens viewLogin with Login_failed="true".
                    if (!clsSystem.IsVersionSupported)
                    {

                        TransitionManager.StartTransition(this, typeof(viewForceUpgrade), TransitionManager.eAnimation.Right);
                        return;
                    }
                    TransitionManager.StartTransition(this, typeof(viewLogin), TransitionManager.eAnimation.Right,"Login_failed","true");
                    return;

                }

                else
                {
                    try
                    {

                        var intent = new Intent(this, typeof(viewLogin));
                        StartActivity(intent);
                        // FinishAffinity closes this activity and those below it in the task, so
                        // back from login does not return to the splash.
                        FinishAffinity();
                    }
                    catch (Exception e) { }
                    return;
                }

            }, timer);
        }

        /// <summary>
        /// Drops a startup flow that has not run yet, so a pause and resume posts it only once.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            _handler?.RemoveCallbacksAndMessages(null);
        }

        private void InitGridManager()
        {
            var root = FindViewById(Resource.Id.viewSplash_root);
            // The root's Width and Height are 0 until it has been laid out. Calling this from the
            // posted callback rather than OnCreate lets layout run first, and the sizes are also
            // saved in the key-value store.
            clsSystem.LayoutGrid = new GridManager(12, 12, root.Width, root.Height);
            clsSystem.DBManager.setKVPair(clsSystem.KEY_SCREEN_WIDTH, root.Width.ToString());
            clsSystem.DBManager.setKVPair(clsSystem.KEY_SCREEN_HEIGHT, root.Height.ToString());
        }

        private void validateControls()
        {
            // The spinner runs only when auto-login will be tried. Otherwise the connecting text
            // and the spinner are hidden.
            if (clsSystem.State.ShouldAutoLogin && clsSystem.State.ValidateState())
            {
                _progressBarAnim.RepeatMode = RepeatMode.Restart;
                _progressBar.StartAnimation(_progressBarAnim);
            }
            else
            {
                _txtConnecting.Visibility = ViewStates.Invisible;
                _progressBar.Visibility = ViewStates.Invisible;
            }
        }
    }
}
