/*
 * Keeps app-wide state in static properties and offers shared UI helpers. Most properties are
 * created on first read: the database manager, user state, HTTP client and transfer object are
 * built or fetched while still null. A few settings persist as JSON: Load reads them through
 * clsApplication.getValueForKey and Save writes them with DBManager.setKVPair, so a setter stores
 * its value right away and a getter reads storage only while its field is null. Logout clears
 * login-related state, persists it and moves to the login screen. The dialog helpers wait for the
 * user by polling a flag in 50 ms steps.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Android.Locations;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Threading;
using x_Android;
using x_AndroidViews;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace syroNex
{ 
    public static class clsSystem
    {
        //let the OS point to the latest Application
        private static Context _context;

        private static GridManager _layoutGrid;

        private static string _token;
        /// <summary>
        /// Never returns null: a null value, including one set explicitly, reads back as the empty
        /// string.
        /// </summary>
        public static string Token {

            get
            {
                if(_token == null)
                {
                    _token = string.Empty;
                }

                return _token;
            }
            set => _token = value;
        }

        private static DbManager _dbManager;

        /// <summary>
        /// Created on first read if no manager was set; clsApplication.setupData replaces it with a
        /// fresh instance at startup.
        /// </summary>
        public static DbManager DBManager { 

            get
            {
                if(_dbManager == null)
                {
                    _dbManager = new DbManager();
                }

                return _dbManager;
            } 
            set => _dbManager = value;

        }


        private static clsUserState _state;

        /// <summary>
        /// Fetched from the database on first read. GetState shares the same field, so both return
        /// the same object.
        /// </summary>
        public static clsUserState State { 
            
            get
            {
                if (_state == null)
                {
                   _state = DBManager.getState();
                }

                return _state;
            }
            set => _state = value;
        }


        public static bool IsVersionSupported { get; set; } = true;

        public static Context Context
        {
            get
            {
                // falls back to the latest Application when no context was set
                if (_context == null)
                    _context = Android.App.Application.Context;

                return _context;
            }
            set => _context = value;
        }

        private static HttpClient _client;

        /// <summary>
        /// One shared client, created on first read with a 360-second timeout (TimeSpan(0, 0, 360)
        /// is six minutes). There is no setter, so it is never replaced.
        /// </summary>
        public static HttpClient Client
        {
            get
            {
                if (_client == null)
                {
                    _client = new HttpClient();
                    _client.Timeout = new TimeSpan(0, 0, 360);
                }

                return _client;
            }
        }

   
        /// <summary>
        /// Blocks on Load with .Result. A missing or unparsable entry yields a new GridManager,
        /// which is cached but stored only when the setter runs.
        /// </summary>
        public static GridManager LayoutGrid
        {
            get
            {
                if (_layoutGrid == null)
                {
                    _layoutGrid = Load<GridManager>(KEY_LAYOUT_GRID, new GridManager()).Result;
                }

                return _layoutGrid;
            }


            set
            {
                _layoutGrid = value;
                Save(_layoutGrid, KEY_LAYOUT_GRID);
            }

        }

        public static bool IsPasswordExpired { get ; set; } = false;

        public static bool UserCommandsAuthorizationEnabled { get; set; } = false;

        public static string SelectedUnitId { get; set; } = string.Empty;

        public static int FleetId { get; set;  } = -1;

        public static int GroupId { get; set; } = -1;

        public static string FleetName { get; set;  } = string.Empty;

        public static bool HasActiveInternetConnection { get; set; } = true;

        /// <summary>
        /// Loaded once while the field is null. An empty string from storage is not null, so it is
        /// not reread. The setter persists every assignment.
        /// </summary>
        public static string SelectedItemName
        {
            get
            {

                if (_selectedItemName == null)
                {

                    _selectedItemName = Load<string>(KEY_SELECTED_ITEM_NAME, string.Empty).Result;
                }

                return _selectedItemName;
            }
            set
            {

                _selectedItemName = value;

                Save(_selectedItemName, KEY_SELECTED_ITEM_NAME);
            }
        }

        private static string _selectedItemName;

        /// <summary>
        /// Held only in memory; null reads as "u", the same value Logout assigns.
        /// </summary>
        public static string SelectedObjectType
        {
            get
            {
                if (_selectedObjectType == null)
                {
                    _selectedObjectType = "u";
                }

                return _selectedObjectType;

            }
            set
            {
                _selectedObjectType = value;
            }

        }

        /// <summary>
        /// Persisted under KEY_SELECTED_OBJECT_ID, whose stored key text is "SelectedItemID". It
        /// loads once, like SelectedItemName.
        /// </summary>
        public static string SelectedObjectId
        {
            get
            {

                if (_selectedObjectId == null)
                {

                    _selectedObjectId = Load<string>(KEY_SELECTED_OBJECT_ID, string.Empty).Result;
                }

                return _selectedObjectId;
            }
            set
            {

                _selectedObjectId = value;
                Save(_selectedObjectId, KEY_SELECTED_OBJECT_ID);

            }
        }

        private static string _selectedObjectType;

        private static string _selectedObjectId;



        /// <summary>
        /// A missing key comes back as an empty string, which deserializes to null and so yields
        /// defaultVal. Any parse error also yields defaultVal.
        /// </summary>
        public static async Task<T> Load<T>(string key, T defaultVal)
        {
            try
            {
                var json = await clsApplication.getValueForKey(key);
                // Values are JSON as written by Save, so a stored string keeps its quotes. The
                // text abc wrapped in quotes parses to abc, while abc without quotes throws and
                // yields defaultVal.
                var value = JsonConvert.DeserializeObject<T>(json);

                if (value == null)
                    return defaultVal;

                return value;
            }
            catch
            {
                return defaultVal;
            }
        }

        /// <summary>
        /// Returns the result of setKVPair and lets storage exceptions reach the caller, unlike
        /// Save.
        /// </summary>
        public static bool SaveSynchronously(object obj, string key)
        {

            var json = JsonConvert.SerializeObject(obj);
            return DBManager.setKVPair(key, json);
        }


        /// <summary>
        /// Serialization runs outside the try, so its errors reach the caller. Storage errors and
        /// the setKVPair result are discarded.
        /// </summary>
        public static void Save(object obj, string key)
        {

            var json = JsonConvert.SerializeObject(obj);

            try
            {  
                DBManager.setKVPair(key, json);
            }
            catch
            {
            }
        }



        public static clsUserState GetState()
        {


            if (_state == null)
            {
                _state = DBManager.getState();
            }

            return _state;

        }


        private static x_commonLanlavia.transferSparta _transferSparta;

        public static bool AddedNewZonUnit { get; internal set; } = true;

        public static x_commonLanlavia.transferSparta TransferSparta
        {
            get
            {
                if (_transferSparta == null)
                {
                    _transferSparta = new x_commonLanlavia.transferSparta();
                }

                return  _transferSparta;
            }
            set => _transferSparta = value;
        }


        public static Activity _currentActivity;
        private static clsEnums.eCurrentFragmentInViewPager _currentPage;


        public static string ServerMessage { get; internal set;} = string.Empty;

        public static string GroupName { get; set; }

        
        public static clsEnums.eCurrentMainPage CurrentMainPage {get;set;}

        public static clsEnums.eCurrentFragmentInViewPager CurrentPage 
        {
            get =>_currentPage; 

            set
            {

                if (value == _currentPage) return;

                _currentPage = value;

            }
        }

        /// <summary>
        /// async void, so callers cannot await it. With deletePassword false, the stored password
        /// is kept. The fields are cleared on the State object before updateState persists it, and
        /// navigation happens only after that write completes. With a null activity the state is
        /// still cleared, but no screen changes.
        /// </summary>
        public static async void Logout(Activity currentActivity, bool deletePassword)
        {



            if (deletePassword)
            {

                State.Password = string.Empty;
            }

            Token = string.Empty;
            State.Host = string.Empty;
            State.Organization = string.Empty;
            State.SelectedFleet = string.Empty;
            // These setters also persist: SelectedObjectId saves "-1" and SelectedItemName the
            // empty string. SelectedObjectType is set only in memory.
            clsSystem.SelectedObjectType = "u";
            clsSystem.SelectedObjectId = "-1";
            clsSystem.SelectedItemName = string.Empty;
            SelectedUnitId = string.Empty;
            CurrentMainPage = clsEnums.eCurrentMainPage.live;

            await DBManager.updateState(GetState());



            if (currentActivity != null)
                TransitionManager.StartTransition(currentActivity, typeof(viewLogin), TransitionManager.eAnimation.slideToRight);
        }

       

        /// <summary>
        /// Stroke width is 1 pixel; getOvalBackground differs only in its oval shape.
        /// </summary>
        public static GradientDrawable getRectangleBackground(Android.Graphics.Color stroke, Android.Graphics.Color fill)
        {
            GradientDrawable shapeDrawable = new GradientDrawable();
            shapeDrawable.SetShape(ShapeType.Rectangle);
            shapeDrawable.SetColor(fill);
            shapeDrawable.SetStroke(1, stroke);
            return shapeDrawable;

        }

        public static GradientDrawable getOvalBackground(Android.Graphics.Color stroke, Android.Graphics.Color fill)
        {
            GradientDrawable shapeDrawable = new GradientDrawable();
            shapeDrawable.SetShape(ShapeType.Oval);
            shapeDrawable.SetColor(fill);
            shapeDrawable.SetStroke(1, stroke);
            return shapeDrawable;

        }

        /// <summary>
        /// Maps the active network to mobile or wifi. A null context, no connectivity manager, no
        /// active network or any other network type all give none.
        /// </summary>
        public static clsEnums.eConnectivityType GetConnectivityStatic(Context context)
        {
            clsEnums.eConnectivityType connectivityType = clsEnums.eConnectivityType.none;

            if (context == null) return connectivityType;

            var connectivityManager = (ConnectivityManager)context.GetSystemService(Android.Content.Context.ConnectivityService);

            if (connectivityManager != null)
            {
                NetworkInfo activeConnection = connectivityManager.ActiveNetworkInfo;

                if (activeConnection != null)
                {
                    switch (activeConnection.Type)
                    {
                        case ConnectivityType.Mobile:
                            connectivityType = clsEnums.eConnectivityType.mobile;
                            break;
                        case ConnectivityType.Wifi:
                            connectivityType = clsEnums.eConnectivityType.wifi;
                            break;
                    }
                }
            }


            return connectivityType;
        }

        /// <summary>
        /// Opens the system wireless settings screen from the given activity.
        /// </summary>
        public static void goToConnectionSettings(Android.App.Activity context)
        {

            //go to connection settings
            context.StartActivity(new Intent(Android.Provider.Settings.ActionWirelessSettings));
        }


        /// <summary>
        /// Shows the dialog on the UI thread and polls a shared flag in roughly 50 ms steps until a
        /// button or a cancel clears it. The cancel caption goes on the neutral button and yields
        /// false; the done caption goes on the negative button and yields true.
        /// </summary>
        public static async Task<bool> showDialogWithMessageAsync(Activity context, string msg, string cancelCaption, string doneCaption)
        {
            AlertDialog.Builder userInputDialog = new AlertDialog.Builder(context, Resource.Style.AppCompatAlertDialogStyle);
            bool result = false;
            bool should_wait = true;

            userInputDialog.SetMessage(msg);




            userInputDialog.SetNeutralButton(cancelCaption, (e, v) =>
            {
                result = false;
                userInputDialog.Dispose();
                should_wait = false;
            });

            // With an empty done caption only the cancel button appears. A null caption is not
            // equal to String.Empty, so that button is still added.
            if (doneCaption != String.Empty)
            {
                userInputDialog.SetNegativeButton(doneCaption, (e, v) =>
                {
                    result = true;
                    userInputDialog.Dispose();
                    should_wait = false;
                });
            }

            // Back or a touch outside cancels the dialog, which gives false like the cancel button.
            context.RunOnUiThread(() =>
            {
                userInputDialog.Show().CancelEvent += (e, v) => should_wait = false;
            });

            while (should_wait)
            {
                await wait_result(0.05);
            }

            return result;
        }

        /// <summary>
        /// Shows the message, waits about 0.5 s (10 delays of 50 ms), then dismisses the shown
        /// dialog on the UI thread. The loop body runs once.
        /// </summary>
        public static async void showBriefMessage(Activity context, string msg)
        {
            AlertDialog.Builder userInputDialog = new AlertDialog.Builder(context, Resource.Style.AppCompatAlertDialogStyle);
            AlertDialog shownDialog = null;
            bool should_wait = true;

            userInputDialog.SetMessage(msg);


            context.RunOnUiThread(() =>
            {
                shownDialog = userInputDialog.Show();
            });

            while (should_wait)
            {
                await wait_result(0.5);
                // Dismisses the dialog captured by the earlier Show action, which was also posted
                // to the UI thread.
                context.RunOnUiThread(() =>
                {
                    shownDialog.Dismiss();
                });

                should_wait = false;
            }
        }

        /// <summary>
        /// Prefixes the local time with milliseconds: "Sync" gives "Sync: 14:03:07.125, ". The
        /// trailing comma and space suit appending several stamps.
        /// </summary>
        public static string GetDate(string actionDescription)
        {
            var date = DateTime.Now.ToString("HH:mm:ss.fff");

            return actionDescription + ": " + date + ", ";

        }


        /// <summary>
        /// Waits in 50 ms steps until the milliseconds run out: 0.5 gives 500, which takes ten
        /// delays. The loop ends only when the remainder is zero or less, so the result is always
        /// false.
        /// </summary>
        private static async Task<bool> wait_result(double timeout_Seconds)
        {
            timeout_Seconds *= 1000;
            while (timeout_Seconds > 0)
            {
                await Task.Delay(50);
                timeout_Seconds -= 50;
            }

            return (timeout_Seconds > 0);
        }

        public const string APP_VERSION = "1.02";

        public const double MAX_SPEED_LEVEL = 150;
        public const double MAX_FUEL_LEVEL = 100;
        public const double MAX_BATTERY_VOLTAGE_LEVEL_VEHICLE = 18;
        public const double MAX_BATTERY_VOLTAGE_LEVEL_TRUCK = 36;
        public const double MAX_RPM_LEVEL = 5000;

        /// <summary>
        /// Keys into the key-value table read by Load and written by Save.
        /// </summary>
        public const string KEY_SCREEN_WIDTH = "ScreenWidth";
        public const string KEY_SCREEN_HEIGHT = "ScreenHeight";
        public const string KEY_TOKEN = "Token";
        public const string KEY_LAYOUT_GRID = "LayoutGrid";
        public const string KEY_SELECTED_ITEM_NAME = "SelectedItemName";
        public const string KEY_SELECTED_OBJECT_TYPE = "SelectedObjectType";
        public const string KEY_SELECTED_OBJECT_ID = "SelectedItemID";
        public const string KEY_THIRTY_DAYS_SUMMARY = "ThirtyDaysSummary";
        public const string KEY_SEVEN_DAYS_SUMMARY = "SevenDaysSummary";
        public const string KEY_ANALYTICS_HINTS = "AnalyticsHints";
        public const string KEY_LIVE_UNITS = "LiveUnits";
        public const string KEY_LIVE_TRIPS = "LiveTrips";
        public const string KEY_ALERTS_LOG = "AlertsLog";
        public const string KEY_TRANSFER_LIVE = "TransferLive";
        public const string KEY_ANALYTICS_GRAPH_RAW_DATA_SET = "GraphRawDataSet";
        public const string KEY_WELCOME_ANALYTICS_E_SCORE = "WelcomeAnalyticsEScore";
        public const string KEY_CUSTOMER_SUCCESS = "CustomerSuccess";
    }


}
