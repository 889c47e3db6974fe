/*
 * Decodes one drawable into a Bitmap the first time the property is read, then hands back that
 * same cached instance on every later read.
 */
using Android.App;
using Android.Graphics;

namespace syroNex
{
    /// <summary>
    /// Bitmaps decoded from the app's drawables on first use.
    /// </summary>
    public static class sBitmap
    {
        private static Bitmap _img_lanlavia_logo;

        public static Bitmap img_lanlavia_logo
        {
            get
            {
                // Null means not yet decoded. Once the field is set it is never cleared, so later
                // reads skip the decode.
                if (_img_lanlavia_logo == null)
                {
                    _img_lanlavia_logo = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.img_lanlavia_logo);
                }

                return _img_lanlavia_logo;
            }
        }
    }
}
