// Stand-in for UnityEngine.SystemInfo (Unity engine): a fixed description of the device.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int systemMemorySize => 4096;
        public static string deviceModel => "Stand-in device";
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
    }
}
