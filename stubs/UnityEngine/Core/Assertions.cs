// Stand-in for UnityEngine.Assertions.Assert: failed checks are logged as errors.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Debug.LogError("Assertion failed. Value was False. " + message); }
        public static void IsNotNull(Object value) => IsNotNull(value, null);
        public static void IsNotNull(Object value, string message) { if (value == null) Debug.LogError("Assertion failed. Value was Null. " + message); }
        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class
        {
            if (value == null || (value is Object o && o == null)) Debug.LogError("Assertion failed. Value was Null. " + message);
        }
    }
}
