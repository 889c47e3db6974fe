/*
 * Starts the app's data layer when the Android application is created. Unless the
 * write-external-storage permission is denied, it installs a new database manager in clsSystem,
 * loads the user state, caches the key-value property table and starts crash logging in a folder
 * on external storage. OnCreate blocks until that work is done. getValueForKey then answers
 * lookups from the cached table, which clsSystem.Load reads for its persisted settings.
 */
using System;
using Android.App;
using Android.Runtime;
using syroNex.Classes.System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Org.Json;
using System.Net.Http;
using Android;
using Android.Content.PM;
using x_AndroidViews;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using x_Android;
using x_commonDatabaseLayerAndroidSQLite;


namespace syroNex
{
    [Application]
    public class clsApplication : Application
    {
        private static clsApplication _appContext;
        public static clsApplication AppContext { get => _appContext; }

        /// <summary>
        /// Cached key-value table. It stays null while the database returns null, so every later
        /// lookup tries the load again.
        /// </summary>
        static Dictionary<string,string> _dict;

        private static Dictionary<string, string> getDict()
        {
            if (_dict != null) return _dict;

            _dict = clsSystem.DBManager.getKVPropertyDictionary();

            return _dict;

        }

        private static bool InitDict()
        {
            var dict = getDict();

            if (dict != null) return true;

            return false;

        }

        /// <summary>
        /// Crash logs are written under the external storage root, in Talnotec/SCANNER.
        /// </summary>
        private static string TALNOTEC_FOLDER = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Talnotec");
        private static string DB_FOLDER =       System.IO.Path.Combine(TALNOTEC_FOLDER, "SCANNER");
        
        /// <summary>
        /// Returns the empty string when the table cannot be loaded or has no entry for the key, so
        /// callers never get null back.
        /// </summary>
        public static async Task<string> getValueForKey(string key)
        {
            string val;

            if (_dict == null)
            {
                if (!InitDict()) return string.Empty;
            }


            _dict.TryGetValue(key, out val);

            if (val == null) val = string.Empty;

            return val;

        }


        /// <summary>
        /// Runtime constructor for the Java-side object; it records the instance before OnCreate
        /// runs.
        /// </summary>
        public clsApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            _appContext = this;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            _appContext = this;

            // Blocks the main thread until setupData finishes, so the database manager and the
            // state exist before any activity starts.
            Task.Run(() =>
            {
                setupData();

            }).Wait();
            
        }


        public void setupData()
        {
            Task.Run(async () =>
            {
                // With the permission denied, no setup happens here. clsSystem.DBManager is then
                // created lazily by its getter, and the crash logger is not started.
                if (CheckSelfPermission(Manifest.Permission.WriteExternalStorage) == Permission.Denied)
                {
                    return;
                }


                // The manager is created first because updateStateFromDb and InitDict both read
                // through clsSystem.DBManager.
                clsSystem.DBManager = new DbManager();
                updateStateFromDb();
  
                InitDict();

                clsAppCrashLogger.InitAppCrashLogger(DB_FOLDER);

            }).Wait();
        }


        public string GetFolderPath()
        {
            return DB_FOLDER;
        }

        private void updateStateFromDb()
        {
            clsSystem.State = clsSystem.DBManager.getState();

        }

        public override void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {

            base.OnTrimMemory(level);
        }

        public override void OnLowMemory()
        {

        }

    }
}
