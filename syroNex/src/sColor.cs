/*
 * Holds the app's fixed colours as static readonly fields. Each is parsed from a hex string by
 * Color.ParseColor once, when the class is first used, so callers share and compare the same
 * values.
 */
using Android.Graphics;

namespace syroNex
{
    /// <summary>
    /// The app's colours.
    /// </summary>
    public static class sColor
    {
        /// <summary>
        /// Tests compare control text colours against these fields. For example, the login username
        /// must match the black field and its label the dark grey one.
        /// </summary>
        public static readonly Color my_white = Color.ParseColor("#FFFFFF");
        public static readonly Color talnotec_green = Color.ParseColor("#3FAE49");
        public static readonly Color talnotec_lightGrey = Color.ParseColor("#CBCBCB");
        public static readonly Color talnotec_black = Color.ParseColor("#000000");
        public static readonly Color talnotec_darkGrey = Color.ParseColor("#595959");
        public static readonly Color talnotec_darkGreen = Color.ParseColor("#1F5D60");
        public static readonly Color miviza_grey = Color.ParseColor("#9E9E9E");
        public static readonly Color miviza_red = Color.ParseColor("#E53935");
    }
}
