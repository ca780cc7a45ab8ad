// Drives the program in process as a user would: the start's scene, then input-script commands.
using System;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class Harness
{
    static string s_server;

    /// <summary>The stand-in server, in process on a free loopback port; started once.</summary>
    public static string Server
    {
        get
        {
            if (s_server == null)
            {
                string state = Path.Combine(Path.GetTempPath(), "standin-tests", "server-" + Guid.NewGuid().ToString("N"));
                var app = StandInServer.ServerApp.Create(
                    new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" }, stateDir: state);
                app.StartAsync().GetAwaiter().GetResult();
                s_server = app.Urls.First();
            }
            return s_server;
        }
    }

    /// <summary>A fresh start: empty persistent data folder, the start's scene, the player's first frame.</summary>
    static bool s_started;

    public static string Start(bool server = true, string data = null)
    {
        // Let the previous test's requests and model loads finish, so none lands in this one.
        if (s_started)
            Capture(() => Player.Execute("wait 0.5"));
        s_started = true;
        Player.Reset();
        Environment.SetEnvironmentVariable("STANDIN_SERVER", server ? Server : null);
        data ??= Path.Combine(Path.GetTempPath(), "standin-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Environment.SetEnvironmentVariable("STANDIN_DATA", data);
        return Capture(() =>
        {
            Program.CreateScene();
            Player.Start();
        });
    }

    /// <summary>A fresh start, signed in as the demo user through the login screen; returns the log.</summary>
    public static string SignedIn(string data = null)
    {
        string log = Start(data: data);
        return log + Run("type login-email demo@example.com", "type login-password demo1234", "click Sign In", "wait 2");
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
