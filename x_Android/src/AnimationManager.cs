using Android.Views.Animations;

namespace x_Android
{
    public static class AnimationManager
    {
        /// <summary>
        /// A new endless turn about the view's centre, one a second: the spinning loader.
        /// </summary>
        public static Animation Rotation => new RotateAnimation(0f, 360f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f)
        {
            Duration = 1000,
            RepeatCount = Animation.Infinite
        };
    }
}
