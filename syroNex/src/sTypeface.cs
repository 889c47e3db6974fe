/*
 * Supplies the app's four asset fonts, a fixed set of text sizes derived from the layout grid
 * height, and helpers that build styled character sequences. Fonts and sizes share one lazy
 * initializer. The first read of any of them that finds its field unset calls InitFonts, which
 * loads all fonts and computes all sizes together, so later reads come from the cache. The
 * sequence builders attach size, colour, background and typeface spans, the last through
 * CustomTypefaceSpan, which applies a Typeface object rather than a family name.
 */
using System;

using Android.Content;
using Android.OS;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Style;

namespace syroNex
{
    public static class sTypeface
    {

        private static Android.Graphics.Typeface _fontLight;
        private static Android.Graphics.Typeface _fontRegular;
        private static Android.Graphics.Typeface _fontBold;
        private static Android.Graphics.Typeface _fontSemiBold;

        /// <summary>
        /// Each size's suffix is its grid span times 100, so _SizeHeight025 holds
        /// heightBySpan(0.25). Zero means not yet computed, so a size that computes to zero makes
        /// every read of it call InitFonts again.
        /// </summary>
        static float _SizeHeight008;
        static float _SizeHeight010;
        static float _SizeHeight012;
        static float _SizeHeight015;
        static float _SizeHeight020;
        static float _SizeHeight025;
        static float _SizeHeight027;
        static float _SizeHeight030;
        static float _SizeHeight034;
        static float _SizeHeight040;
        static float _SizeHeight050;
        static float _SizeHeight060;
        static float _SizeHeight070;


        /// <summary>
        /// Reading any font first runs InitFonts, which fills the other fonts and all sizes too.
        /// </summary>
        public static Android.Graphics.Typeface Light
        {
            get
            {
                if (_fontLight == null)
                {
                    InitFonts();
                }

                return _fontLight;
            }

        }

        public static Android.Graphics.Typeface FontRegular
        {

            get
            {
                if (_fontRegular == null)
                {
                    InitFonts();
                }

                return _fontRegular;
            }
        }

        public static Android.Graphics.Typeface FontBold
        {
            get
            {
                if (_fontBold == null)
                {
                    InitFonts();
                }

                return _fontBold;
            }
        }

        public static Android.Graphics.Typeface FontSemiBold
        {
            get
            {
                if (_fontSemiBold == null)
                {
                    InitFonts();
                }

                return _fontSemiBold;
            }
        }

        /// <summary>
        /// Zero stands for unset here, since the float fields start at zero.
        /// </summary>
        public static float SizeHeight008
        {
            get
            {
                if (_SizeHeight008 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight008;
            }

        }

        public static float SizeHeight010
        {
            get
            {
                if (_SizeHeight010 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight010;
            }

        }

        public static float SizeHeight012
        {
            get
            {
                if (_SizeHeight012 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight012;
            }

        }

        public static float SizeHeight015
        {
            get
            {
                if (_SizeHeight015 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight015;
            }

        }

        public static float SizeHeight020
        {
            get
            {
                if (_SizeHeight020 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight020;
            }

        }

        public static float SizeHeight025
        {
            get
            {
                if (_SizeHeight025 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight025;
            }

        }
        public static float SizeHeight027
        {
            get
            {
                if (_SizeHeight027 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight027;
            }

        }

        public static float SizeHeight030
        {
            get
            {
                if (_SizeHeight030 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight030;
            }

        }
        public static float SizeHeight034
        {
            get
            {
                if (_SizeHeight034 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight034;
            }

        }

        public static float SizeHeight040
        {
            get
            {
                if (_SizeHeight040 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight040;
            }

        }

        public static float SizeHeight050
        {
            get
            {
                if (_SizeHeight050 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight050;
            }

        }

        public static float SizeHeight060
        {
            get
            {
                if (_SizeHeight060 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight060;
            }

        }

        public static float SizeHeight070
        {
            get
            {
                if (_SizeHeight070 == 0)
                {
                    InitFonts();
                }

                return _SizeHeight070;
            }

        }


        /// <summary>
        /// Loads each font from assets through the application context and computes every size from
        /// clsSystem.LayoutGrid. On first use, that grid loads from storage or falls back to a new
        /// GridManager. Each call creates new Typeface instances and overwrites every cached field.
        /// </summary>
        public static void InitFonts()
        {
            _fontRegular = Android.Graphics.Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "font_regular.ttf");
            _fontLight = Android.Graphics.Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "font_light.ttf");
            _fontBold = Android.Graphics.Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "font_bold.ttf");
            _fontSemiBold = Android.Graphics.Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "font_semibold.ttf");


            // The sizes are independent of each other, so the order of these assignments (060
            // before 050) does not matter.
            _SizeHeight008 = clsSystem.LayoutGrid.heightBySpan(0.08);
            _SizeHeight010 = clsSystem.LayoutGrid.heightBySpan(0.10);
            _SizeHeight012 = clsSystem.LayoutGrid.heightBySpan(0.12);
            _SizeHeight015 = clsSystem.LayoutGrid.heightBySpan(0.15);
            _SizeHeight020 = clsSystem.LayoutGrid.heightBySpan(0.20);
            _SizeHeight025 = clsSystem.LayoutGrid.heightBySpan(0.25);
            _SizeHeight027 = clsSystem.LayoutGrid.heightBySpan(0.27);
            _SizeHeight030 = clsSystem.LayoutGrid.heightBySpan(0.30);
            _SizeHeight034 = clsSystem.LayoutGrid.heightBySpan(0.34);
            _SizeHeight040 = clsSystem.LayoutGrid.heightBySpan(0.40);
            _SizeHeight060 = clsSystem.LayoutGrid.heightBySpan(0.60);
            _SizeHeight050 = clsSystem.LayoutGrid.heightBySpan(0.50);
            _SizeHeight070 = clsSystem.LayoutGrid.heightBySpan(0.70);


        }


        /// <summary>
        /// pxSize is cut to an int (17.8 becomes 17). Because the size span is created with dip
        /// true, it is read as density-independent pixels. Size, colour and font spans all cover
        /// the whole string.
        /// </summary>
        public static Java.Lang.ICharSequence getColoredCharSequence(string str, float pxSize, Android.Graphics.Color color, Android.Graphics.Typeface font)
        {
            SpannableString spannable = new SpannableString(str);

            spannable.SetSpan(new AbsoluteSizeSpan((int)pxSize, true), 0, str.Length, SpanTypes.InclusiveInclusive);
            spannable.SetSpan(new ForegroundColorSpan(color), 0, str.Length, SpanTypes.InclusiveInclusive);
            // ExclusiveInclusive lets text inserted at the end take this font, but not text
            // inserted at the start.
            spannable.SetSpan(new CustomTypefaceSpan(font), 0, str.Length, SpanTypes.ExclusiveInclusive);

            return TextUtils.ConcatFormatted(spannable);
        }

        public static Java.Lang.ICharSequence getHighlightedSubString(string str, string subString)
        {
            SpannableString spannable = new SpannableString(str);
            // Only str is lowercased, so matching ignores case only when subString is already
            // lowercase. In "Truck 12", "tru" highlights the first three characters, while "Tru"
            // finds nothing. Only the first match is highlighted.
            var index = str.ToLower().IndexOf(subString);
            if (index != -1)
                spannable.SetSpan(new BackgroundColorSpan(Android.Graphics.Color.Yellow), index, index + subString.Length, SpanTypes.ExclusiveInclusive);


            return TextUtils.ConcatFormatted(spannable);
        }

        /// <summary>
        /// Sizes here are in physical pixels (dip false). The separator takes the first string's
        /// size, and no font is applied.
        /// </summary>
        public static Java.Lang.ICharSequence getConcatStringsWithSize(string firstString, int firstStringSize, string secondString, int secondStringSize, string separator)
        {
            SpannableString spannableFirst = new SpannableString(firstString);

            spannableFirst.SetSpan(new AbsoluteSizeSpan(firstStringSize, false), 0, firstString.Length, SpanTypes.InclusiveInclusive);
            
            SpannableString spannableSeparator = new SpannableString(separator);

            spannableSeparator.SetSpan(new AbsoluteSizeSpan(firstStringSize, false), 0, separator.Length, SpanTypes.InclusiveInclusive);

            SpannableString spannableSecond = new SpannableString(secondString);
            spannableSecond.SetSpan(new AbsoluteSizeSpan(secondStringSize, false), 0, secondString.Length, SpanTypes.InclusiveInclusive);

            return TextUtils.ConcatFormatted(spannableFirst, spannableSeparator, spannableSecond);
        }

        /// <summary>
        /// Unlike the overload above, sizes are density-independent pixels (dip true) and each
        /// string gets its own font. The separator keeps the first size and the default font.
        /// </summary>
        public static Java.Lang.ICharSequence getConcatStringsWithSize(string firstString, int firstStringSize, string secondString, int secondStringSize, string separator, Android.Graphics.Typeface firstStringFont, Android.Graphics.Typeface secondStringFont)
        {
            SpannableString spannableFirst = new SpannableString(firstString);
            spannableFirst.SetSpan(new AbsoluteSizeSpan(firstStringSize, true), 0, firstString.Length, SpanTypes.InclusiveInclusive);
            spannableFirst.SetSpan(new CustomTypefaceSpan(firstStringFont), 0, firstString.Length, SpanTypes.ExclusiveInclusive);

            SpannableString spannableSeparator = new SpannableString(separator);
            spannableSeparator.SetSpan(new AbsoluteSizeSpan(firstStringSize, true), 0, separator.Length, SpanTypes.InclusiveInclusive);

            SpannableString spannableSecond = new SpannableString(secondString);
            spannableSecond.SetSpan(new AbsoluteSizeSpan(secondStringSize, true), 0, secondString.Length, SpanTypes.InclusiveInclusive);
            spannableSecond.SetSpan(new CustomTypefaceSpan(secondStringFont), 0, secondString.Length, SpanTypes.ExclusiveInclusive);

            return TextUtils.ConcatFormatted(spannableFirst, spannableSeparator, spannableSecond);
        }


    }

    /// <summary>
    /// The family string given to the base span is not used, because UpdateDrawState and
    /// UpdateMeasureState set the typeface directly.
    /// </summary>
    public class CustomTypefaceSpan : TypefaceSpan
    {
        private Typeface _font;
        /// <summary>
        /// Passing a null font to SetTypeface clears the paint's typeface, so a span built with
        /// null draws in the default face.
        /// </summary>
        private static void applyTypeFace(Paint paint, Typeface font)
        {
            paint.SetTypeface(font);
        }

        public CustomTypefaceSpan(Typeface font) : base(" ")
        {
            _font = font;
        }

        /// <summary>
        /// Setting the typeface for measuring as well as drawing keeps line widths and wrapping
        /// consistent with the rendered glyphs.
        /// </summary>
        public override void UpdateDrawState(TextPaint ds)
        {
            applyTypeFace(ds, _font);
        }

        public override void UpdateMeasureState(TextPaint paint)
        {
            applyTypeFace(paint, _font);
        }
    }

}
