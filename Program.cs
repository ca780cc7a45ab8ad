// The start: does the Unity player's part for the main scene (the camera, the origin marker and the
// ground grid that the shell looks for), then hands over to the stand-in player loop, which calls every
// [RuntimeInitializeOnLoadMethod] (ToolKeyboardShortcuts, and through it AppShell) and reads the input script.
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        CreateScene();
        using (TextReader script = args.Length > 0 ? File.OpenText(args[0]) : System.Console.In)
            Player.Run(script);
        return 0;
    }

    /// <summary>The main scene's objects, as the Unity scene held them.</summary>
    public static void CreateScene()
    {
        var cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        // The scene's camera looks straight down on the origin (the pose CADCameraController's Home gives in 2D).
        cameraObject.transform.SetPositionAndRotation(new Vector3(0f, 50f, 0f), Quaternion.Euler(90f, 0f, 0f));
        cameraObject.AddComponent<Camera>().orthographicSize = 20f;
        cameraObject.AddComponent<CADCameraController>();

        GameObject.CreatePrimitive(PrimitiveType.Sphere).name = "Sphere";

        new GameObject("Grid").AddComponent<InfiniteGridRenderer>();
    }
}
