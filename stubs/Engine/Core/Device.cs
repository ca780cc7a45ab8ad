// Stand-in for Unity's UnityEngine.Device namespace (the device-simulator-aware twins of Application,
// Screen ...); src only aliases UnityEngine.Device.Application and calls nothing on it.
namespace UnityEngine.Device
{
    public static class Application
    {
    }
}
