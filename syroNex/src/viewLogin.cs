/*
 * Login screen that collects a username and password, keeps them and the auto-login switch in the
 * shared clsSystem.State, and starts a login through webAPIManager. Each input exists twice, a
 * normal field and a "prefilled" twin at the same grid spot. The text-changed handlers mirror text
 * between the twins, and validateControls shows one pair or the other, hides the continue button
 * while a login runs, and enables it only when both normal fields have text. The static Login can
 * be called from other activities. On success it sets the bearer token, may restore the selected
 * fleet, and saves the state.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Widget;
using System;
using x_Android;
using x_AndroidViews;
using x_commonDatabaseLayerAndroidSQLite;
using x_commonLanlavia;
using syroNex.Activities;
using Android.Graphics;
using Android.Content.Res;
using System.Collections.Generic;
using Android.Views.InputMethods;
using Android.Views;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using Android.Content.PM;

namespace syroNex
{
    /// <summary>
    /// Implements View.IOnKeyListener so that Enter in the normal username or password field
    /// submits the form.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", Icon = "@mipmap/icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class viewLogin : Activity, View.IOnKeyListener
    {
        private ControlsManager _controlManager;
        /// <summary>
        /// Prefix of the password-reset link built in click_forgotPassword.
        /// </summary>
        private string LOGIN_BASE_URL_PRODUCTION = "https://login.example/";
        private string LOGIN_BASE_URL_STAGING = "https://staging-login.example/";
        /// <summary>
        /// Appended after the two-letter language code. The reset link is this base, then a code
        /// such as "en", then this path with its query string.
        /// </summary>
        private string PASSWORD_RESET_URI = "/UserAuthentication/Default_UserAuthentication?issuer=lanlavia";
        /// <summary>
        /// True after a failed attempt, or when the intent carries Login_failed="true". While it is
        /// set, the prefilled twins are shown instead of the normal fields. Any edit in a username
        /// or password field clears it.
        /// </summary>
        private bool _flaggedWrongInput;
        /// <summary>
        /// True from a continue press until the login call returns unsuccessfully. While set, the
        /// continue button is hidden, the inputs are disabled and the loader keeps spinning.
        /// </summary>
        private bool _flaggedContinueButtonPressed;

        /// <summary>
        /// Returns the result of webAPIManager.AttemptLogin unchanged. The auth header, the fleet
        /// selection and the stored state are only touched when that result is true.
        /// </summary>
        public static async Task<bool> Login(Activity activity)
        {
            var currentState = clsSystem.GetState();

            // The snapshot is taken before the await, so the saved state holds the values current
            // at call time. The seventh argument is always true, whatever the current state holds.
            clsUserState state = new clsUserState(currentState.Username, currentState.Password, currentState.Host, currentState.Organization, currentState.Language, currentState.ShouldAutoLogin, true, currentState.SelectedFleet);
            bool result = await webAPIManager.AttemptLogin();
            if (result)
            {
                // From here on, every request on the shared client carries the token as a bearer
                // credential.
                clsSystem.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", clsSystem.Token);

                // These locals only reach clsSystem when the checks below pass. Otherwise
                // SelectedObjectType and SelectedObjectId keep whatever values they already had.
                String selObType = "f";
                String selObId = "-1";

                // there is a SelectedFleet
                if (!string.IsNullOrEmpty(clsSystem.State.SelectedFleet))
                {
                    // If States are different (other user is signed now) - use the value as is
                    var oldState = clsSystem.DBManager.getState();
                    if( state.Organization == oldState.Organization ||
                        state.Username == oldState.Username )
                    {                        
                        // The selection is one type letter followed by a numeric id, so "g42"
                        // splits into "g" and "42". The length check guarantees both parts exist.
                        if (currentState.SelectedFleet.Length >= 2)
                        {
                            selObType = currentState.SelectedFleet.Substring(0, 1);
                            selObId = currentState.SelectedFleet.Substring(1);
                            var checkParse = 0;
                            // TryParse leaves 0 on failure. A non-numeric id such as "gx" and a
                            // literal "g0" are therefore both rejected. "u7" is accepted, and so
                            // is "f-1", because -1 is not 0. "x7" fails on the type letter.
                            int.TryParse(selObId, out checkParse);
                            if ((selObType == "f" || selObType == "g" || selObType == "u") && checkParse != 0)
                            {
                                clsSystem.SelectedObjectType = selObType;
                                clsSystem.SelectedObjectId = selObId;
                            }
                            else
                            {
                                selObType = "f";
                                selObId = "-1";
                            }
                        }
                    }
                }
                // Saved only after a successful login, whether or not the selection was restored.
                await clsSystem.DBManager.updateState(state);
                clsSystem.CurrentMainPage = clsEnums.eCurrentMainPage.live;
            }

            return result;
        }

        #region / Overrides

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A window feature must be requested before SetContentView adds content, so this order
            // is fixed.
            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.Login);
            // addControls must run first, because the styling, event wiring and database fill that
            // follow all look up views through _controlManager.
            addControls();
            adjustAppearance();
            registerControlsToEvents();
            setTextFromDB();

            // A missing extra gives null, which is not "true", so the flag is only set by that
            // exact string. The flag is read after setTextFromDB. Filling the fields raises the
            // already-wired text-changed handlers, which clear it, so reading it earlier would
            // lose it.
            string flag = Intent.GetStringExtra("Login_failed");

            if (flag == "true")
            {
                _flaggedWrongInput = true;
            }
            else
            {
                _flaggedWrongInput = false;
            }

            // Also copies the switch state into State.ShouldAutoLogin and picks which twin pair is
            // visible.
            validateControls();
            // showPasswordExpirationAlert clears this flag, so the alert appears once per time the
            // flag is set.
            if(clsSystem.IsPasswordExpired)
            {
                showPasswordExpirationAlert();
            }
        }

        /// <summary>
        /// Each normal field and its prefilled twin get identical grid rectangles, so they overlap
        /// exactly and validateControls keeps one of them visible. The "light", "regular" and
        /// "semiBold" tags select the typefaces in adjustAppearance.
        /// </summary>
        private void addControls()
        {
            _controlManager = new ControlsManager(clsSystem.LayoutGrid);

            _controlManager.Add(FindViewById(Resource.Id.Login_parent));
            _controlManager.Add(7, 3.3, 5, 1.3, ControlsManager.eLayoutOptions.leftAlligned_VerticalCenter, FindViewById(Resource.Id.Login_Image));

            _controlManager.Add(2, 4.8, 3, 0.5, ControlsManager.eLayoutOptions.leftAlligned, FindViewById(Resource.Id.Login_TxtTag_username), "light");
            _controlManager.Add(2, 5, 10, 1, ControlsManager.eLayoutOptions.leftAlligned, FindViewById(Resource.Id.Login_TxtUsername), "regular");
            _controlManager.Add(2, 5, 10, 1, ControlsManager.eLayoutOptions.leftAlligned, FindViewById(Resource.Id.Login_TxtUsernamePrefilled), "regular");
            _controlManager.Add(2, 7.25, 3, 0.5, ControlsManager.eLayoutOptions.leftAlligned, FindViewById(Resource.Id.Login_TxtTag_password), "light");
            _controlManager.Add(2, 7.45, 10, 1, ControlsManager.eLayoutOptions.leftAlligned, FindViewById(Resource.Id.Login_TxtPassword), "regular");
            _controlManager.Add(2, 7.45, 10, 1, ControlsManager.eLayoutOptions.leftAlligned, FindViewById(Resource.Id.Login_TxtPasswordPrefilled), "regular");

            // Takes the first two letters of the ISO 639-2 code and lowercases them, so "heb"
            // becomes "he" and "eng" becomes "en". For "he" the save-password text starts at x
            // 4.845 instead of 2.0.
            var language = Java.Util.Locale.Default.ISO3Language.Remove(2).ToLower();
            var offset = language == "he" ? 4.845 : 2.0;
            _controlManager.Add(offset, 8.4, 7, 0.5, ControlsManager.eLayoutOptions.leftAlligned, FindViewById(Resource.Id.Login_TxtSavePass), "semiBold");

            _controlManager.Add(6, 10.4, 2, 1, ControlsManager.eLayoutOptions.leftAlligned_VerticalCenter, FindViewById(Resource.Id.Login_TxtSwitch), "light");
            _controlManager.Add(8, 10.4, 2, 0.5, ControlsManager.eLayoutOptions.leftAlligned_VerticalCenter, FindViewById(Resource.Id.Login_Switch));
            _controlManager.Add(4, 11.05, 6, 0.9, ControlsManager.eLayoutOptions.leftAlligned, FindViewById(Resource.Id.Login_BtnContinue), "regular");
            _controlManager.Add(7, 11.5, 6, 0.8, ControlsManager.eLayoutOptions.leftAlligned_VerticalCenter, FindViewById(Resource.Id.Login_ImageLoader));            
        }

        private void adjustAppearance()
        {
            _controlManager[Resource.Id.Login_parent].SetBackgroundColor(sColor.my_white);
            _controlManager.ImageView(Resource.Id.Login_Image).SetImageBitmap(sBitmap.img_lanlavia_logo);

            _controlManager.SetFont("light", sTypeface.Light);
            _controlManager.SetFont("regular", sTypeface.FontRegular);
            _controlManager.SetFont("semiBold", sTypeface.FontSemiBold);

            // A ColorStateList uses the first row that matches. Enabled buttons resolve to green
            // and disabled ones to light grey.
            int[][] states = {
                             new int[] { Android.Resource.Attribute.StateEnabled },  // enabled
                             new int[] {-Android.Resource.Attribute.StateEnabled },  // disabled
                             };

            int[] buttonColors = new int[] {
                                            (int) sColor.talnotec_green,
                                            (int) sColor.talnotec_lightGrey
                                        };

            ColorStateList buttonColorState = new ColorStateList(states, buttonColors);


            // Pairs a raw attribute id with its negation, so every switch matches exactly one row:
            // green when the state is set, light grey when it is not.
            int[][] states2 = {
                             new int[] { 16843818 },
                             new int[] {-16843818 },
                             };

            int[] switchColors = new int[] {
                                            (int) sColor.talnotec_green,
                                            (int) sColor.talnotec_lightGrey
                                        };

            ColorStateList switch_ColorState = new ColorStateList(states2, switchColors);


            // Rows are matched in order, and the first two cover both enabled and disabled. Text
            // in these fields therefore resolves to black.
            int[][] states3 = {
                             new int[] { Android.Resource.Attribute.StateEnabled },
                             new int[] {-Android.Resource.Attribute.StateEnabled },
                             new int[] { 16842914 },
                             new int[] {-16842914 },
                             new int[] { 16843088 },
                             };

            int[] textStateColors = new int[] {
                                            (int) sColor.talnotec_black,
                                            (int) sColor.talnotec_black,
                                            (int) sColor.talnotec_black,
                                            (int) sColor.talnotec_black,
                                            (int) sColor.talnotec_darkGrey
                                        };

            ColorStateList textStateColorState = new ColorStateList(states3, textStateColors);


            // Order matters. The plain dark-grey TextView colour is applied after the state lists,
            // and the save-password overrides below come last, so they win for that view.
            applyStyleState(typeof(Switch), switch_ColorState);
            applyStyleState(typeof(Button), buttonColorState);
            applyStyleState(typeof(EditText), textStateColorState);
            applyStyleColor(typeof(TextView), sColor.talnotec_darkGrey);
                        
            _controlManager.TextView(Resource.Id.Login_TxtSavePass).SetTextColor(sColor.talnotec_green);           
            // TextSize is in scaled pixels, so these three labels scale with the user's font
            // setting.
            _controlManager.TextView(Resource.Id.Login_TxtSavePass).TextSize = 15;
            _controlManager.TextView(Resource.Id.Login_TxtTag_password).TextSize = 15;
            _controlManager.TextView(Resource.Id.Login_TxtTag_username).TextSize = 15;
        }

        /// <summary>
        /// Tints the background of every registered control of the given type. EditTexts other than
        /// the two prefilled twins also take the list as their text colour at 0.7 alpha, so the
        /// twins keep their own text colour. A null list changes nothing.
        /// </summary>
        private void applyStyleState (Type type, ColorStateList stateList)
        {
            if (stateList == null)
                return;

            List<TextView> tvs = _controlManager.GetControls(type);
            foreach(TextView tv in tvs)
            {
                tv.BackgroundTintList = stateList;
                if (tv is EditText)
                {
                    if (tv.Id != Resource.Id.Login_TxtUsernamePrefilled && tv.Id != Resource.Id.Login_TxtPasswordPrefilled)
                    {
                        tv.SetTextColor(stateList);
                        tv.Alpha = 0.7f;
                    }
                }
            }
        }

        /// <summary>
        /// Sets one fixed text colour on every registered control of the given type, with no
        /// enabled or disabled variation.
        /// </summary>
        private void applyStyleColor (Type type, Android.Graphics.Color color)
        {
            List<TextView> tvs = _controlManager.GetControls(type);
            foreach (TextView tv in tvs)
            {
                tv.SetTextColor(color);
            }
        }

        /// <summary>
        /// Both twins of each field raise the same handlers, so the mirroring works whichever one
        /// the user types into. Username edits run two handlers: ViewLogin_TextChanged and
        /// username_TextChanged.
        /// </summary>
        private void registerControlsToEvents()
        {
            _controlManager.EditText(Resource.Id.Login_TxtUsername).TextChanged += ViewLogin_TextChanged;
            _controlManager.EditText(Resource.Id.Login_TxtUsernamePrefilled).TextChanged += ViewLogin_TextChanged;
            _controlManager.EditText(Resource.Id.Login_TxtUsername).TextChanged += username_TextChanged;
            _controlManager.EditText(Resource.Id.Login_TxtUsernamePrefilled).TextChanged += username_TextChanged;
            _controlManager.EditText(Resource.Id.Login_TxtPassword).TextChanged += password_TextChanged;
            _controlManager.EditText(Resource.Id.Login_TxtPasswordPrefilled).TextChanged += password_TextChanged;

            // The key listener is set only on the normal fields, so Enter in a prefilled twin does
            // not submit.
            _controlManager.EditText(Resource.Id.Login_TxtUsername).SetOnKeyListener(this);
            _controlManager.EditText(Resource.Id.Login_TxtPassword).SetOnKeyListener(this);

            _controlManager.Button(Resource.Id.Login_BtnContinue).Click += click_btnContinue;
            // Tapping the save-password text opens the password-reset page in a browser.
            _controlManager.TextView(Resource.Id.Login_TxtSavePass).Click += click_forgotPassword;
        }

        /// <summary>
        /// Both twins get the same stored values, so they start equal. Each assignment raises the
        /// text-changed handlers, which write the value back into State and revalidate.
        /// </summary>
        private void setTextFromDB()
        {
            _controlManager.Switch(Resource.Id.Login_Switch).Checked = clsSystem.State.ShouldAutoLogin;
            _controlManager.EditText(Resource.Id.Login_TxtUsername).Text = clsSystem.State.Username;
            _controlManager.EditText(Resource.Id.Login_TxtUsernamePrefilled).Text = clsSystem.State.Username;
            _controlManager.EditText(Resource.Id.Login_TxtPassword).Text = clsSystem.State.Password;
            _controlManager.EditText(Resource.Id.Login_TxtPasswordPrefilled).Text = clsSystem.State.Password;
        }

        /// <summary>
        /// Replaces the default back action with a dialog. The neutral button leaves the user on
        /// this screen, and the negative button ends the process with exit code 0.
        /// </summary>
        public override void OnBackPressed()
        {
            var userInputDialog = new AlertDialog.Builder(this);
            userInputDialog.SetMessage(clsApplication.AppContext.GetString(Resource.String.closeappdialog));
            userInputDialog.SetNeutralButton(clsApplication.AppContext.GetString(Resource.String.btncontinue), delegate {
                userInputDialog.Dispose();
            });
            userInputDialog.SetNegativeButton(clsApplication.AppContext.GetString(Resource.String.btnquit), delegate {
                System.Environment.Exit(0);
            });

            userInputDialog.Show();
        }

        /// <summary>
        /// Trace: if _flaggedWrongInput is true, the normal fields are hidden and the twins shown.
        /// If _flaggedContinueButtonPressed is true, the button is hidden, five inputs are
        /// disabled, and the loader keeps its animation. Continue is enabled only when both normal
        /// fields are non-empty. Because the twins are mirrored, this also covers text typed into a
        /// prefilled field.
        /// </summary>
        private void validateControls()
        {
            // The switch has no change handler of its own, so its value reaches State only when
            // this method runs.
            clsSystem.State.ShouldAutoLogin = _controlManager.Switch(Resource.Id.Login_Switch).Checked;

            var viewState_1 = _flaggedWrongInput ? ViewStates.Invisible : ViewStates.Visible;
            var viewState_2 = !_flaggedWrongInput ? ViewStates.Invisible : ViewStates.Visible;

            _controlManager[Resource.Id.Login_TxtUsername].Visibility = viewState_1;
            _controlManager[Resource.Id.Login_TxtUsernamePrefilled].Visibility = viewState_2;
            _controlManager[Resource.Id.Login_TxtPassword].Visibility = viewState_1;
            _controlManager[Resource.Id.Login_TxtPasswordPrefilled].Visibility = viewState_2;

            var viewState_3 = _flaggedContinueButtonPressed ? ViewStates.Invisible : ViewStates.Visible;
            _controlManager[Resource.Id.Login_BtnContinue].Visibility = viewState_3;
            _controlManager.EnableDisableControls(!_flaggedContinueButtonPressed, Resource.Id.Login_TxtUsername, Resource.Id.Login_TxtUsernamePrefilled, Resource.Id.Login_TxtPassword, Resource.Id.Login_TxtPasswordPrefilled, Resource.Id.Login_Switch);
            if (!_flaggedContinueButtonPressed)
            {
                var imageLoader = _controlManager.ImageView(Resource.Id.Login_ImageLoader);
                // The loader is stopped and hidden only when no login is running. While one is in
                // progress, it is left as startLoginProcess set it.
                imageLoader.ClearAnimation();
                imageLoader.Visibility = ViewStates.Invisible;
            }

            var enabled = true;
            if (string.IsNullOrEmpty(_controlManager.EditText(Resource.Id.Login_TxtUsername).Text) || 
                string.IsNullOrEmpty(_controlManager.EditText(Resource.Id.Login_TxtPassword).Text))
            {
                enabled = false;
            }
            _controlManager.Button(Resource.Id.Login_BtnContinue).Enabled = enabled;
        }

        private async void startLoginProcess()
        {
            // The flag is cleared only once the login call returns, so the inputs stay disabled and
            // the button hidden until then.
            _controlManager.ImageView(Resource.Id.Login_ImageLoader).StartAnimation(AnimationManager.Rotation);

            #region Login Success
            // On success the pressed flag is left set, so the inputs stay locked while the fleets
            // list opens.
            if (await Login(this))
            {
                TransitionManager.StartTransition(this, typeof(viewFleetsList), TransitionManager.eAnimation.slideLeft);
                return;
            }
            #endregion

            // Failure cases are checked in this order: an unsupported version opens the
            // force-upgrade screen, an expired password shows the alert, and anything else marks
            // the input as wrong so the twins appear. validateControls then runs in all three
            // cases to unlock the form.
            _flaggedContinueButtonPressed = false;
            if (!clsSystem.IsVersionSupported)
            {
                TransitionManager.StartTransition(this, typeof(viewForceUpgrade), TransitionManager.eAnimation.slideLeft);
            }
            else if(clsSystem.IsPasswordExpired)
            {
                showPasswordExpirationAlert();
            }
            else
            {
                _flaggedWrongInput = true;
            }
            validateControls();
        }

        private void showPasswordExpirationAlert()
        {
            // Cleared before showing, so neither OnCreate nor a later failure repeats the alert
            // until the flag is set again.
            clsSystem.IsPasswordExpired = false;
            AlertDialog.Builder alert = new AlertDialog.Builder(this, Resource.Style.AlertDialogTheme);
            alert.SetTitle(clsApplication.AppContext.GetString(Resource.String.passwordExpired));
            alert.SetMessage(clsApplication.AppContext.GetString(Resource.String.passwordExpiredMessage));
            alert.SetPositiveButton(clsApplication.AppContext.GetString(Resource.String.passwordExpiredRecover), (senderAlert, args) =>
            {
                // click_forgotPassword does not read its arguments, so nulls are passed.
                click_forgotPassword(null, null);
            });
            alert.Create().Show();
        }

        #endregion

        #region / Events

        private void click_forgotPassword(object sender, EventArgs e)
        {
            // The first two letters of the locale's three-letter code form the path segment. The
            // link is always built from the production base.
            var language = Java.Util.Locale.Default.ISO3Language.Remove(2);
            var resetUrl = LOGIN_BASE_URL_PRODUCTION + language + PASSWORD_RESET_URI;
            Android.Net.Uri uri = Android.Net.Uri.Parse(resetUrl);
            Intent intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        /// <summary>
        /// Setting a twin's Text re-enters this handler for that twin. The inequality checks end
        /// the recursion. Typing "a" sets State.Username to "a" and copies "a" into the other
        /// field. The nested call then finds both fields equal and changes nothing. The outer
        /// RequestFocus runs last, so focus returns to the field that was typed in.
        /// </summary>
        private void username_TextChanged(object sender, TextChangedEventArgs e)
        {
            _flaggedWrongInput = false;
            var textView = (EditText)sender;
            clsSystem.State.Username = textView.Text;

            if (_controlManager.EditText(Resource.Id.Login_TxtUsernamePrefilled).Text != textView.Text)
            {
                _controlManager.EditText(Resource.Id.Login_TxtUsernamePrefilled).Text = textView.Text;
            }
            if (_controlManager.EditText(Resource.Id.Login_TxtUsername).Text != textView.Text)
            {
                _controlManager.EditText(Resource.Id.Login_TxtUsername).Text = textView.Text;
            }
            validateControls();
            textView.RequestFocus();
        }

        /// <summary>
        /// Same mirroring and re-entry guard as username_TextChanged, for the password pair and
        /// State.Password.
        /// </summary>
        private void password_TextChanged(object sender, TextChangedEventArgs e)
        {
            _flaggedWrongInput = false;
            var textView = (EditText)sender;
            clsSystem.State.Password = textView.Text;

            if (_controlManager.EditText(Resource.Id.Login_TxtPasswordPrefilled).Text != textView.Text)
            {
                _controlManager.EditText(Resource.Id.Login_TxtPasswordPrefilled).Text = textView.Text;
            }
            if (_controlManager.EditText(Resource.Id.Login_TxtPassword).Text != textView.Text)
            {
                _controlManager.EditText(Resource.Id.Login_TxtPassword).Text = textView.Text;
            }

            validateControls();
            textView.RequestFocus();
        }

        /// <summary>
        /// The flag is set and the form revalidated before the network call starts, so the button
        /// disappears at once and a second press cannot start a second login.
        /// </summary>
        private void click_btnContinue(object sender, EventArgs e)
        {           
            _flaggedContinueButtonPressed = true;
            validateControls();

            startLoginProcess();
        }

        /// <summary>
        /// Public entry that marks the attempt as failed. validateControls is posted to the UI
        /// thread, so this can be called from a background thread.
        /// </summary>
        public void FlagFailed()
        {
            _flaggedWrongInput = true;
            RunOnUiThread(() => validateControls());
        }

        #endregion

        private void ViewLogin_TextChanged(object sender, TextChangedEventArgs e)
        {
            validateControls();
        }

        /// <summary>
        /// Handles only the key-down event of Enter or D-pad centre, running the same path as the
        /// continue button. Returning true consumes that event. Every other key and action returns
        /// false, so default handling continues.
        /// </summary>
        public bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (e.Action == KeyEventActions.Down)
            {
                if (keyCode == Keycode.DpadCenter ||
                    keyCode == Keycode.Enter)
                {
                    click_btnContinue(this, new System.EventArgs());
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Receives touches that no child view consumed. It hides the soft keyboard for all four
        /// input fields, then falls back to default handling.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(_controlManager.EditText(Resource.Id.Login_TxtUsername).WindowToken, 0);
            imm.HideSoftInputFromWindow(_controlManager.EditText(Resource.Id.Login_TxtUsernamePrefilled).WindowToken, 0);
            imm.HideSoftInputFromWindow(_controlManager.EditText(Resource.Id.Login_TxtPassword).WindowToken, 0);
            imm.HideSoftInputFromWindow(_controlManager.EditText(Resource.Id.Login_TxtPasswordPrefilled).WindowToken, 0);

            return base.OnTouchEvent(e);
        }
    }
}
