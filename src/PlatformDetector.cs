/*
 * Sets isCurrentPlatformMobile once, on Awake, from the operating system string and Unity's
 * mobile-platform flag. Both must agree for either result, and every other case falls back to
 * non-mobile.
 */
using UnityEngine;

public class PlatformDetector : SingletonMonoBehaviour<PlatformDetector>
{
    public bool isCurrentPlatformMobile = false;

    protected override void Awake()
    {
        base.Awake();
        DetectPlatform();
    }

    public void DetectPlatform()
    {
        if (SystemInfo.operatingSystem.Contains("Windows") || SystemInfo.operatingSystem.Contains("Mac") || SystemInfo.operatingSystem.Contains("Linux"))
        {
            // A desktop OS name on a mobile runtime does not return here and falls through to the
            // mobile checks.
            if (Application.isMobilePlatform == false)
            {
                isCurrentPlatformMobile = false;
                return;
            }
        }

        if ((SystemInfo.operatingSystem.Contains("iPhone") ||
             SystemInfo.operatingSystem.Contains("iPad") ||
             SystemInfo.operatingSystem.Contains("Android") ||
             SystemInfo.operatingSystem.Contains("Mobile")))
        {
            if (Application.isMobilePlatform)
            {
                isCurrentPlatformMobile = true;
                return;
            }
        }

        isCurrentPlatformMobile = false;
    }
}
