// Stand-in for the Android platform (Android.Views, Android.Views.Animations, Android.Views.InputMethods,
// Android.Widget) so that the app can run on plain .NET. Views store what the app sets; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum Keycode { Back = 4, DpadCenter = 23, Enter = 66 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum MotionEventActions { Down = 0, Up = 1 }
    public enum WindowFeatures { NoTitle = 1 }
    [Flags] public enum WindowManagerFlags { DrawsSystemBarBackgrounds = int.MinValue }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action) { Action = action; }
        public MotionEventActions Action { get; }
    }

    public class Window : Java.Lang.Object
    {
        internal bool NoTitle, ContentSet;

        /// <summary>Throws after SetContentView, as Android does.</summary>
        public bool RequestFeature(WindowFeatures featureId)
        {
            if (ContentSet) throw new AndroidRuntimeException("requestFeature() must be called before adding content");
            if (featureId == WindowFeatures.NoTitle) NoTitle = true;
            return true;
        }
        /// <summary>
        /// Both calls ignore their arguments and store nothing, so neither the flag nor the status
        /// bar color can be read back, unlike on Android.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }
        public void SetStatusBarColor(Color color) { }
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        sealed class Token : Java.Lang.Object, IBinder { }
        static readonly Token token = new Token();

        internal ViewGroup parent;
        internal bool isRoot;
        internal string idName;
        IOnKeyListener keyListener;

        public View(Context context) { Context = context; }

        public interface IOnKeyListener
        {
            bool OnKey(View v, Keycode keyCode, KeyEvent e);
        }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1f;
        public Drawable Background { get; set; }
        public ColorStateList BackgroundTintList { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public Animation Animation { get; private set; }
        public IBinder WindowToken => token;

        /// <summary>The screen's size for a screen's root; otherwise the size in LayoutParameters (match_parent: the parent's).</summary>
        public int Width => isRoot ? Phone.Current.Width : Size(LayoutParameters?.Width, parent?.Width);
        public int Height => isRoot ? Phone.Current.Height : Size(LayoutParameters?.Height, parent?.Height);
        /// <summary>
        /// WrapContent and any other negative size other than MatchParent come out as 0, since
        /// nothing is measured; on Android, Width and Height are the sizes from the last layout
        /// pass.
        /// </summary>
        static int Size(int? own, int? parentSize) => own >= 0 ? own.Value : own == ViewGroup.LayoutParams.MatchParent ? parentSize ?? 0 : 0;

        public event EventHandler Click;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        /// <summary>
        /// Padding is dropped; Android stores it and reports it through PaddingLeft and the other
        /// padding properties.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void StartAnimation(Animation animation) => Animation = animation;
        public void ClearAnimation() => Animation = null;
        /// <summary>
        /// Always reports success; Android returns false when the view cannot take focus, for
        /// example when it is not focusable or not visible.
        /// </summary>
        public bool RequestFocus() => true;
        public void SetOnKeyListener(IOnKeyListener l) => keyListener = l;
        internal IOnKeyListener KeyListener => keyListener;

        public void BringToFront()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Add(this);
        }

        /// <summary>Raises Click; true when a handler ran.</summary>
        public virtual bool PerformClick()
        {
            var click = Click;
            click?.Invoke(this, EventArgs.Empty);
            return click != null;
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
    }

    public interface IViewParent { }

    public abstract class ViewGroup : View, IViewParent
    {
        internal readonly List<View> children = new List<View>();
        protected ViewGroup(Context context) : base(context) { }

        /// <summary>
        /// A child that already has a parent is silently moved here from its old parent; Android
        /// throws IllegalStateException for such a child unless it is removed first.
        /// </summary>
        public void AddView(View child) { child.parent?.children.Remove(child); child.parent = this; children.Add(child); }

        public override View FindViewById(int id) => base.FindViewById(id) ?? children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
        }
    }
}

namespace Android.Views.Animations
{
    public enum Dimension { Absolute = 0, RelativeToSelf = 1, RelativeToParent = 2 }
    public enum RepeatMode { Restart = 1, Reverse = 2 }

    public class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;
        public long Duration { get; set; }
        public int RepeatCount { get; set; }
        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;
    }

    public class RotateAnimation : Animation
    {
        /// <summary>
        /// All arguments are ignored, so the animation keeps no angles or pivot.
        /// </summary>
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) { }
    }

    public static class AnimationUtils
    {
        /// <summary>Needs Resources/anim/NAME.xml; a missing file throws, as on Android.</summary>
        public static Animation LoadAnimation(Context context, int id) => Phone.ResourceFile(id, "Animation", "anim") != null
            ? new Animation() : throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Unspecified = 0, Done = 6 }
    [Flags] public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.Widget
{
    using Android.Text;
    using Android.Text.Method;
    using Android.Views;
    using Android.Views.InputMethods;

    public class TextView : View
    {
        string text = string.Empty;
        public TextView(Context context) : base(context) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>Every set raises TextChanged, as Android does.</summary>
        public string Text
        {
            get => text;
            set
            {
                var old = text;
                text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
            }
        }

        public ColorStateList TextColors { get; private set; } = ColorStateList.ValueOf(Color.Black);
        public int CurrentTextColor => TextColors.GetColorForState(Enabled ? new[] { Android.Resource.Attribute.StateEnabled } : new int[0], TextColors.DefaultColor);
        public float TextSize { get; set; } = 14;
        public Typeface Typeface { get; private set; }
        public IMovementMethod MovementMethod { get; set; }
        public ImeAction ImeOptions { get; set; }

        public void SetTextColor(Color color) => TextColors = ColorStateList.ValueOf(color);
        public void SetTextColor(ColorStateList colors) => TextColors = colors;
        /// <summary>
        /// The unit is ignored, so TextSize holds the number as given; Android converts it to
        /// pixels according to the unit and reports pixels.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        /// <summary>
        /// The style is dropped and only the typeface is kept; Android adds synthetic bold or skew
        /// when the typeface lacks the requested style.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public void SetLines(int lines) { }
        public void SetHorizontallyScrolling(bool whether) { }
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }
    public class Button : TextView { public Button(Context context) : base(context) { } }

    public class Switch : Button
    {
        public Switch(Context context) : base(context) { }
        public bool Checked { get; set; }
        /// <summary>A click toggles Checked, then raises Click.</summary>
        public override bool PerformClick() { Checked = !Checked; base.PerformClick(); return true; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Bitmap Bitmap { get; private set; }
        public void SetImageBitmap(Bitmap bm) => Bitmap = bm;
    }

    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }
    public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
    }

    public interface IListAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => null;
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public bool PerformItemClick(View view, int position, long id)
        {
            var h = ItemClick;
            h?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return h != null;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public IListAdapter Adapter { get; set; }
        public Drawable Divider { get; set; }
        public int DividerHeight { get; set; }
    }
}
