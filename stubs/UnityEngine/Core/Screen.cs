// Stand-in for UnityEngine.Screen: a fixed 1080x1920 portrait phone screen, with ScreenOrientation and DeviceOrientation.
namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }

    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public static class Screen
    {
        // Width and height stay at the device's size: SetResolution only records the requested render size.
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 420f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool fullScreen { get; set; } = true;
        public static Rect safeArea => new Rect(0, 0, width, height);

        internal static int requestedWidth = 1080, requestedHeight = 1920;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            requestedWidth = width;
            requestedHeight = height;
            fullScreen = fullscreen;
        }
    }
}
