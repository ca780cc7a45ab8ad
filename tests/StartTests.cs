using Xunit;

public class StartTests
{
    [Fact]
    public void StartBuildsTheMainSceneObjects()
    {
        Harness.Start();
        string scene = Harness.Run("frames 2", "scene");

        Assert.Contains("Main Camera [", scene);
        Assert.Contains("CADCameraController", scene);
        Assert.Contains("Sphere [", scene);
        // InfiniteGridRenderer makes its grid quad as a child on enable.
        Assert.Contains("Grid/__InfiniteGrid__", scene);
    }
}
