using System;
using Android.App;
using Android.Content;

namespace x_Android
{
    /// <summary>
    /// Moves from one screen to the next: the new screen starts and the current one finishes, so
    /// each Back handler starts its previous screen itself.
    /// </summary>
    public static class TransitionManager
    {
        public enum eAnimation
        {
            slideToRight,
            Left,
            Right,
            slideLeft,
            slideRight
        }

        /// <summary>
        /// The optional key and value go to the new screen as a string extra.
        /// </summary>
        public static void StartTransition(Activity activity, Type type, eAnimation animation, string key = null, string value = null)
        {
            var intent = new Intent(activity, type);
            if (key != null)
            {
                intent.PutExtra(key, value);
            }
            activity.StartActivity(intent);

            // Android ships slide-in-left and slide-out-right only, so the other direction fades.
            var toRight = animation == eAnimation.slideToRight || animation == eAnimation.Right || animation == eAnimation.slideRight;
            activity.OverridePendingTransition(toRight ? Android.Resource.Animation.SlideInLeft : Android.Resource.Animation.FadeIn,
                toRight ? Android.Resource.Animation.SlideOutRight : Android.Resource.Animation.FadeOut);
            activity.Finish();
        }
    }
}
