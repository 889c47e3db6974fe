// Stand-in for the Android platform (Java.*, Android.Text, Android.Graphics, Org.Json) so that the
// app can run on plain .NET. Written from what the app calls; it stores values and draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { Handle = handle; }
        public IntPtr Handle { get; }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }

    public interface ICharSequence
    {
        char CharAt(int index);
        int Length();
        string ToString();
    }

    public class Throwable : System.Exception { public Throwable(string message = null) : base(message) { } }
    public class Exception : Throwable { public Exception(string message = null) : base(message) { } }
    public class RuntimeException : Exception { public RuntimeException(string message = null) : base(message) { } }
    public class IllegalArgumentException : RuntimeException { public IllegalArgumentException(string message = null) : base(message) { } }
    public class IndexOutOfBoundsException : RuntimeException { public IndexOutOfBoundsException(string message = null) : base(message) { } }

    public sealed class Class : Object
    {
        Class(Type type) { Type = type; }
        internal Type Type { get; }
        public static Class FromType(Type type) => new Class(type);
    }

    public sealed class Runtime : Object
    {
        static readonly Runtime runtime = new Runtime();
        public static Runtime GetRuntime() => runtime;
        /// <summary>Ends the process, as Java's Runtime.exit does.</summary>
        public void Exit(int status) => System.Environment.Exit(status);
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public static Locale Default => new Locale();
        public string ISO3Language
        {
            get
            {
                var name = CultureInfo.CurrentCulture.ThreeLetterISOLanguageName;
                return name == "ivl" ? "eng" : name;
            }
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
    }

    public class FileNotFoundException : Java.Lang.Exception { public FileNotFoundException(string message) : base(message) { } }
}

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object { }
}

namespace Android.Text
{
    using Java.Lang;

    public enum SpanTypes { InclusiveExclusive = 17, InclusiveInclusive = 18, ExclusiveExclusive = 33, ExclusiveInclusive = 34 }

    /// <summary>Text with spans (style objects over character ranges).</summary>
    public class SpannableString : Java.Lang.Object, ICharSequence
    {
        readonly string text;
        readonly List<(Java.Lang.Object what, int start, int end, SpanTypes flags)> spans = new List<(Java.Lang.Object, int, int, SpanTypes)>();

        public SpannableString(string source) { text = source ?? string.Empty; }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end < start || end > text.Length)
                throw new IndexOutOfBoundsException($"setSpan ({start} ... {end}) ends beyond length {text.Length}");
            if (flags == SpanTypes.ExclusiveExclusive && start == end)
                throw new IllegalArgumentException("SPAN_EXCLUSIVE_EXCLUSIVE spans cannot have a zero length");
            // Setting a span that is already attached removes it and appends it again, so it moves
            // to the end of the order GetSpans returns; Android updates such a span in place and
            // keeps its position.
            RemoveSpan(what);
            spans.Add((what, start, end, flags));
        }

        public void RemoveSpan(Java.Lang.Object what) => spans.RemoveAll(s => ReferenceEquals(s.what, what));

        public Java.Lang.Object[] GetSpans(int start, int end, Class type) => spans
            .Where(s => s.start <= end && s.end >= start
                        && !(s.start != s.end && start != end && (s.start == end || s.end == start)))
            .Where(s => type == null || type.Type.IsInstanceOfType(s.what))
            .Select(s => s.what).ToArray();

        public int GetSpanStart(Java.Lang.Object what) => spans.Where(s => ReferenceEquals(s.what, what)).Select(s => s.start).DefaultIfEmpty(-1).First();
        public int GetSpanEnd(Java.Lang.Object what) => spans.Where(s => ReferenceEquals(s.what, what)).Select(s => s.end).DefaultIfEmpty(-1).First();
        public SpanTypes GetSpanFlags(Java.Lang.Object what) => spans.Where(s => ReferenceEquals(s.what, what)).Select(s => s.flags).FirstOrDefault();

        internal IEnumerable<(Java.Lang.Object what, int start, int end, SpanTypes flags)> Spans => spans;

        public char CharAt(int index) => text[index];
        public int Length() => text.Length;
        public override string ToString() => text;
    }

    public static class TextUtils
    {
        /// <summary>Joins the pieces; spans of each piece are kept, moved to the piece's place.</summary>
        public static ICharSequence ConcatFormatted(params ICharSequence[] text)
        {
            if (text.Length == 1) return text[0];
            var result = new SpannableString(string.Concat(text.Select(t => t.ToString())));
            int offset = 0;
            foreach (var piece in text)
            {
                if (piece is SpannableString s)
                    foreach (var span in s.Spans.ToList())
                        result.SetSpan(span.what, span.start + offset, span.end + offset, span.flags);
                offset += piece.Length();
            }
            return result;
        }
    }

    public class TextPaint : Android.Graphics.Paint
    {
        public int BgColor { get; set; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text; Start = start; BeforeCount = before; AfterCount = after;
        }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Text.Style
{
    using Android.Graphics;

    public abstract class CharacterStyle : Java.Lang.Object
    {
        public abstract void UpdateDrawState(TextPaint tp);
    }

    public abstract class MetricAffectingSpan : CharacterStyle
    {
        public abstract void UpdateMeasureState(TextPaint textPaint);
    }

    public class AbsoluteSizeSpan : MetricAffectingSpan
    {
        public AbsoluteSizeSpan(int size, bool dip) { Size = size; Dip = dip; }
        public int Size { get; }
        public bool Dip { get; }
        /// <summary>
        /// Dip is stored but never read: the size is applied as given, whereas Android multiplies
        /// it by the screen density when dip is true.
        /// </summary>
        public override void UpdateDrawState(TextPaint tp) => tp.TextSize = Size;
        public override void UpdateMeasureState(TextPaint tp) => tp.TextSize = Size;
    }

    public class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(Color color) { ForegroundColor = color; }
        public int ForegroundColor { get; }
        public override void UpdateDrawState(TextPaint tp) => tp.Color = (Color)ForegroundColor;
    }

    public class BackgroundColorSpan : CharacterStyle
    {
        public BackgroundColorSpan(Color color) { BackgroundColor = color; }
        public int BackgroundColor { get; }
        public override void UpdateDrawState(TextPaint tp) => tp.BgColor = BackgroundColor;
    }

    public class TypefaceSpan : MetricAffectingSpan
    {
        public TypefaceSpan(string family) { Family = family; }
        public string Family { get; }
        /// <summary>
        /// Both methods leave the paint unchanged, so the family is never applied; Android sets the
        /// paint's typeface from the family.
        /// </summary>
        public override void UpdateDrawState(TextPaint tp) { }
        public override void UpdateMeasureState(TextPaint tp) { }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        static readonly LinkMovementMethod instance = new LinkMovementMethod();
        public static IMovementMethod Instance => instance;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(byte r, byte g, byte b, byte a = 255) { argb = (a << 24) | (r << 16) | (g << 8) | b; }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));

        /// <summary>#RRGGBB or #AARRGGBB; anything else throws, as on Android.</summary>
        public static Color ParseColor(string colorString)
        {
            var s = colorString ?? "";
            // Only the hex forms pass; color names such as "red" throw here, though Android's
            // parseColor accepts a fixed set of names.
            if (s.StartsWith("#") && (s.Length == 7 || s.Length == 9)
                && uint.TryParse(s.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                return new Color(unchecked((int)(s.Length == 7 ? v | 0xFF000000 : v)));
            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public static implicit operator int(Color color) => color.argb;
        public static explicit operator Color(int argb) => new Color(argb);
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        Typeface(string name) { Name = name; }
        internal string Name { get; }

        /// <summary>Throws when the font file is missing from Assets, as Android does.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            if (!File.Exists(Android.Phone.AppFile("Assets", path)))
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface(path);
        }

        public override string ToString() => Name;
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public float TextSize { get; set; }
        public Typeface Typeface { get; private set; }
        public Typeface SetTypeface(Typeface typeface) { Typeface = typeface; return typeface; }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>Reads Resources/drawable (or mipmap) file of that id; size from the PNG header; null when missing.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            var file = Android.Phone.ResourceFile(id, "Drawable", "drawable") ?? Android.Phone.ResourceFile(id, "Mipmap", "mipmap");
            if (file == null) return null;
            var b = File.ReadAllBytes(file);
            // Width and height are the big-endian ints at bytes 16 and 20, where a PNG stores
            // them; a file shorter than that gives 0, other image formats give numbers that are
            // not the size, and nothing is scaled by screen density as Android does for drawable
            // resources.
            int Be(int at) => b.Length >= at + 4 ? (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3] : 0;
            return new Bitmap(Be(16), Be(20));
        }
    }
}

namespace Android.Graphics.Drawables
{
    using Android.Content.Res;

    public class Drawable : Java.Lang.Object { }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public enum ShapeType { Rectangle = 0, Oval = 1, Line = 2, Ring = 3 }

    public class GradientDrawable : Drawable
    {
        public ShapeType Shape { get; private set; }
        public ColorStateList Color { get; private set; }
        public void SetShape(ShapeType shape) => Shape = shape;
        public void SetColor(int argb) => Color = ColorStateList.ValueOf(new Color(argb));
        /// <summary>
        /// The stroke's width and color are dropped; Android draws an outline with them.
        /// </summary>
        public void SetStroke(int width, Color color) { }
    }
}
