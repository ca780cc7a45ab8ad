// Drives the program in process as a user would: the start's scene, then input-script commands.
using System;
using System.IO;
using UnityEngine.StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class Harness
{
    /// <summary>A fresh start: empty persistent data folder, the start's scene, the player's first frame.</summary>
    public static string Start()
    {
        Player.Reset();
        string data = Path.Combine(Path.GetTempPath(), "standin-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Environment.SetEnvironmentVariable("STANDIN_DATA", data);
        return Capture(() =>
        {
            Program.CreateScene();
            Player.Start();
        });
    }

    /// <summary>Runs input-script lines; returns what the program printed meanwhile.</summary>
    public static string Run(params string[] lines) => Capture(() =>
    {
        foreach (string line in lines)
            Player.Execute(line);
    });

    static string Capture(Action action)
    {
        var output = new StringWriter();
        TextWriter old = Player.Out;
        Player.Out = output;
        try { action(); }
        finally { Player.Out = old; }
        return output.ToString();
    }
}
