// Stand-in for the Android platform (Android.App, Android.Content, Android.OS, Android.Net, ...) so
// that the app can run on plain .NET. Written from what the app calls; the phone (Phone.cs) does the work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Attribute { public const int StateEnabled = 16842910; }
        public static class Animation
        {
            public const int FadeIn = 17432576;
            public const int FadeOut = 17432577;
            public const int SlideInLeft = 17432578;
            public const int SlideOutRight = 17432579;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2, DoNotRegister = 16 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised for an exception that escapes work on the UI thread.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
        internal static void Raise(object sender, RaiseThrowableEventArgs e) => UnhandledExceptionRaiser?.Invoke(sender, e);
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }
    public class AndroidRuntimeException : Java.Lang.RuntimeException { public AndroidRuntimeException(string message) : base(message) { } }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object { }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWirelessSettings = "android.settings.WIRELESS_SETTINGS";
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);
        sealed class StringUri : Uri
        {
            readonly string text;
            public StringUri(string text) { this.text = text; }
            public override string ToString() => text;
        }
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type) { Type = type; }
        public ConnectivityType Type { get; }
        /// <summary>
        /// Always true in this stub, unlike Android, where IsConnected tells whether the network
        /// can pass data. ActiveNetworkInfo here is also always of type Wifi while the phone's
        /// network is on.
        /// </summary>
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>Wifi, or null after the phone's `network off`.</summary>
        public NetworkInfo ActiveNetworkInfo => Phone.Current.NetworkOn ? new NetworkInfo(ConnectivityType.Wifi) : null;
    }
}

namespace Android.OS
{
    public interface IBinder { }

    public enum BuildVersionCodes { Lollipop = 21, P = 28 }

    public static class Build
    {
        /// <summary>
        /// Fixed at P (28) in this stub, unlike a real device, which reports its own API level.
        /// Version checks against Lollipop or P therefore always pass here.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.P; }
    }

    public static class Environment
    {
        /// <summary>The phone's storage folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.Current.Storage);
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v : null;
    }

    /// <summary>
    /// RemoveCallbacksAndMessages ignores its token in this stub and always drops every pending
    /// post of this handler. Android, given a non-null token, drops only the messages whose obj is
    /// that token.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        /// <summary>Runs the action on the UI thread after delayMillis.</summary>
        public bool PostDelayed(Action action, long delayMillis) { Phone.Current.Looper.Enqueue(action, delayMillis, this); return true; }

        /// <summary>With a null token, drops every post of this handler that has not run yet.</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => Phone.Current.Looper.RemoveAll(this);
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum ScreenOrientation { Landscape = 0, Portrait = 1 }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        /// <summary>Reads Assets/fileName beside the app; a missing file throws, as Android does.</summary>
        public Stream Open(string fileName)
        {
            var path = Phone.AppFile("Assets", fileName);
            if (!File.Exists(path)) throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(path);
        }
    }

    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Java.Lang.RuntimeException { public NotFoundException(string message) : base(message) { } }
        public AssetManager Assets { get; } = new AssetManager();
        public string GetString(int id) => Phone.Current.GetString(id);
    }

    public class ColorStateList : Java.Lang.Object
    {
        readonly int[][] states;
        readonly int[] colors;
        public ColorStateList(int[][] states, int[] colors) { this.states = states; this.colors = colors; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(new[] { new int[0] }, new int[] { color });
        public int DefaultColor => colors.Length > 0 ? colors[0] : 0;

        /// <summary>The colour of the first row whose states all match (a negative entry: that state absent).</summary>
        public int GetColorForState(int[] stateSet, int defaultColor)
        {
            for (int i = 0; i < states.Length && i < colors.Length; i++)
                if (states[i].All(s => s >= 0 ? stateSet.Contains(s) : !stateSet.Contains(-s))) return colors[i];
            return defaultColor;
        }
    }
}

namespace Android.Content
{
    public enum TrimMemory { UiHidden = 20, Complete = 80 }

    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";

        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Resources Resources => Phone.Current.Resources;
        public AssetManager Assets => Phone.Current.Resources.Assets;
        public string PackageName => Phone.Current.PackageName;
        public Context ApplicationContext => Phone.Current.App;
        public string GetString(int resId) => Phone.Current.GetString(resId);

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                default: return null;
            }
        }

        public Permission CheckSelfPermission(string permission) => Phone.Current.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>Explicit intent: the activity starts (on the UI thread, after the caller returns). Implicit: printed.</summary>
        public virtual void StartActivity(Intent intent) => Phone.Current.StartActivity(intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        /// <summary>
        /// The package context is ignored in this stub and only the activity type is kept as the
        /// component, whereas Android also takes the package name from the context.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        internal Type Component { get; }
        public Bundle Extras { get; } = new Bundle();

        public Intent PutExtra(string name, string value) { Extras.PutString(name, value); return this; }
        public string GetStringExtra(string name) => Extras.GetString(name);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.App
{
    using Android.Widget;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application() { }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }
        public virtual void OnLowMemory() { }
        public virtual void OnTrimMemory([GeneratedEnum] TrimMemory level) { }
    }

    public class ActionBar : Java.Lang.Object
    {
        public bool IsShowing { get; private set; } = true;
        public void Hide() => IsShowing = false;
    }

    public class Activity : ContextWrapper
    {
        View content;
        ActionBar actionBar;

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public Application Application => Phone.Current.App;
        public bool IsFinishing { get; internal set; }

        /// <summary>Null when the NoTitle feature was requested, as on Android.</summary>
        public ActionBar ActionBar => Window.NoTitle ? null : actionBar ??= new ActionBar();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        /// <summary>
        /// OnCreate always receives a null bundle in this stub, unlike Android, which passes the
        /// saved state when an activity is recreated.
        /// </summary>
        internal void CallCreate() => OnCreate(null);
        internal void CallResume() => OnResume();
        internal void CallPause() => OnPause();
        internal View Content => content;

        /// <summary>Inflates Resources/layout/NAME.xml; the root gets the screen's size.</summary>
        public void SetContentView(int layoutResID)
        {
            content = Phone.Current.Inflate(layoutResID, this);
            Window.ContentSet = true;
        }

        public View FindViewById(int id) => content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RequestPermissions(string[] permissions, int requestCode) => Phone.Current.RequestPermissions(this, permissions, requestCode);
        public void Finish() => Phone.Current.Finish(this);
        public void FinishAffinity() => Phone.Current.FinishAffinity(this);
        /// <summary>
        /// Empty in this stub, so no transition animation is played, unlike Android.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        /// <summary>Runs now when called on the UI thread, else queues it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Phone.Current.Looper.OnThread) action();
            else Phone.Current.Looper.Enqueue(action);
        }
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public bool IsShowing => Phone.Current.Dialogs.Contains(this);
        public void Show() { if (!IsShowing) Phone.Current.Dialogs.Add(this); }
        public void Dismiss() => Phone.Current.Dialogs.Remove(this);
        /// <summary>Back: closes the dialog, then raises CancelEvent.</summary>
        public void Cancel() { Dismiss(); CancelEvent?.Invoke(this, EventArgs.Empty); }
        public event EventHandler CancelEvent;
    }

    public class AlertDialog : Dialog
    {
        AlertDialog(Context context) : base(context) { }
        public string Title { get; private set; }
        public string Message { get; private set; }
        internal SortedDictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> Buttons { get; private set; }

        /// <summary>Runs the button's handler, then closes the dialog.</summary>
        internal void Press(int which)
        {
            Buttons[which].handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            string title, message;
            readonly SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)> buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

            public Builder(Context context) { this.context = context; }
            /// <summary>
            /// The theme is ignored in this stub, unlike Android, which styles the dialog with it.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[-1] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[-2] = (text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[-3] = (text, handler); return this; }

            public AlertDialog Create() => new AlertDialog(context)
            {
                Title = title, Message = message,
                Buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>(buttons)
            };

            public AlertDialog Show() { var d = Create(); d.Show(); return d; }
        }
    }
}
