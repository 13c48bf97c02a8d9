// Stand-in for UnityEngine.Handheld: the device's vibration is logged.
namespace UnityEngine
{
    public static class Handheld
    {
        public static void Vibrate()
        {
            Debug.Log("Handheld: Vibrate");
        }
    }
}
