// Stand-in for the game engine (headless): Screen size and settings, SleepTimeout, Cursor.
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 in this stub, unlike Unity, which reports the real window or
        /// display size.
        /// </summary>
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        /// <summary>
        /// This stub always gives the whole screen, whereas Unity gives a smaller rectangle on
        /// devices with a notch or cutout.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static bool fullScreen { get; set; } = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.AutoRotation;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        internal static void ResetInternal()
        {
            width = 1280; height = 720; fullScreen = true;
            orientation = ScreenOrientation.AutoRotation;
            autorotateToLandscapeLeft = autorotateToLandscapeRight = autorotateToPortrait = autorotateToPortraitUpsideDown = true;
            sleepTimeout = SleepTimeout.SystemSetting;
            Cursor.ResetInternal();
        }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;

        internal static void ResetInternal()
        {
            lockState = CursorLockMode.None;
            visible = true;
        }
    }
}
