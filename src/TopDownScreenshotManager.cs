/*
 * Renders one frame from a dedicated camera into an off-screen texture of screenshotWidth ×
 * screenshotHeight and reads it back. The result is stored as JPEG bytes and Base64 text in public
 * fields for other code to collect. CaptureScreenshot returns the coroutine so a caller can yield
 * on it and read the results once it ends. The camera is switched on only for the capture and
 * switched off one frame after encoding.
 */
using System.Collections;
using System;
using UnityEngine;

public class TopDownScreenshotManager : SingletonMonoBehaviour<TopDownScreenshotManager>
{
    public int screenshotWidth = 1920;
    public int screenshotHeight = 1080;
    public string screenshotFilename = "Screenshot.png";
    public byte[] screenshotBytes;   // Store screenshot as bytes
    public string imageBase64;       // Store screenshot as Base64 string
    public Camera camera;
    /// <summary>
    /// screenshotBytes and imageBase64 keep the previous capture until this coroutine overwrites
    /// them, so reading them before it finishes gives old or null data.
    /// </summary>
    public Coroutine CaptureScreenshot()
    {
        // Start the coroutine for capturing the screenshot
        return StartCoroutine(CaptureScreenshotCoroutine());
    }

    /// <summary>
    /// Coroutine to capture the screenshot and store it as JPG bytes and a Base64 string.
    /// </summary>
    private IEnumerator CaptureScreenshotCoroutine()
    {
        // camera must be assigned, and its object is activated so that it can render.
        camera.gameObject.SetActive(true);
        // Create a temporary RenderTexture to capture the screenshot
        RenderTexture renderTexture = new RenderTexture(screenshotWidth, screenshotHeight, 24, RenderTextureFormat.Default);
        camera.targetTexture = renderTexture;
        camera.Render();

        // Wait until the camera renders the frame
        yield return new WaitForEndOfFrame();

        // Create a Texture2D to store the rendered image
        RenderTexture.active = renderTexture;
        // RGB24 drops alpha, which JPEG cannot store anyway.
        Texture2D screenshotTexture = new Texture2D(screenshotWidth, screenshotHeight, TextureFormat.RGB24, false);

        // Read the RenderTexture content into the Texture2D
        screenshotTexture.ReadPixels(new Rect(0, 0, screenshotWidth, screenshotHeight), 0, 0);
        screenshotTexture.Apply();

        // Cleanup the RenderTexture
        camera.targetTexture = null;
        RenderTexture.active = null;
        // The render texture can be released here because its pixels are already copied into
        // screenshotTexture.
        Destroy(renderTexture);

        // Convert the Texture2D to JPG bytes with 85% quality
        screenshotBytes = screenshotTexture.EncodeToJPG(85);  // 85 is the JPEG quality level

        // Convert screenshot to Base64 string for easy transfer
        imageBase64 = Convert.ToBase64String(screenshotBytes);

        // Cleanup the Texture2D to free memory
        Destroy(screenshotTexture);

        yield return null;  // Wait one frame before hiding the camera again
        camera.gameObject.SetActive(false);

    }
}
