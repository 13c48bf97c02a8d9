// Stand-in for UnityEngine.Screen: a fixed 1080x1920 portrait phone screen, with ScreenOrientation and DeviceOrientation.
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, AutoRotation = 5 }

    public enum DeviceOrientation { Unknown, Portrait, LandscapeLeft }

    public static class Screen
    {
        // Width and height stay at the device's size: SetResolution only records the requested render size.
        public static int width => 1080;
        public static int height => 1920;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool fullScreen { get; set; } = true;

        internal static int requestedWidth = 1080, requestedHeight = 1920;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            requestedWidth = width;
            requestedHeight = height;
            fullScreen = fullscreen;
        }
    }
}
