/*
 * Drives the login form. SignIn types both fields, clicks Sign In, waits two seconds and dumps the
 * UI, and each test reads its outcome from that dump. A wrong password shows the server's message
 * and leaves the form up, and a known account without access is refused. The right credentials
 * replace the form with the shell and fetch the catalogue. A second start on the same data folder
 * comes back with the login fields filled, without any click on Remember Me. Sign up opens a
 * register URL.
 */
using System;
using System.IO;
using Xunit;

public class SignInTests
{
    static string SignIn(string email, string password) => Harness.Run(
        $"type login-email {email}", $"type login-password {password}", "click Sign In", "wait 2", "dump");

    [Fact]
    public void WrongPasswordShowsTheServersMessage()
    {
        Harness.Start();
        string ui = SignIn("demo@example.com", "nope");

        Assert.Contains("These credentials do not match our records.", ui);
        // The form stays up after a refused sign-in.
        Assert.Contains("#login-email", ui);
    }

    [Fact]
    public void AccountNotAllowedIsRefused()
    {
        Harness.Start();
        string ui = SignIn("visitor@example.com", "visitor123");

        Assert.Contains("This account is not authorised to use the configurator.", ui);
    }

    [Fact]
    public void RightPasswordOpensTheShellAndRememberMePrefillsTheNextStart()
    {
        // A unique folder under the temp path, so the remembered login written by the first start
        // is read back by the second and never by another test.
        string data = Path.Combine(Path.GetTempPath(), "standin-tests", Guid.NewGuid().ToString("N"));
        Harness.Start(data: data);
        string ui = SignIn("demo@example.com", "demo1234");

        Assert.DoesNotContain("#login-email", ui);
        Assert.Contains("#top-bar", ui);
        Assert.Contains("#left-panel", ui);
        // The catalogue was fetched with the session's token.
        Assert.Contains("\"24 of 36 products\"", Harness.Run("click tool-catalog", "wait 2", "dump"));

        // A restart on the same folder: the form reappears with the stored email, and the password
        // shows masked.
        Harness.Start(data: data);
        ui = Harness.Run("dump");
        Assert.Contains("TextField #login-email .login-input = \"demo@example.com\"", ui);
        Assert.Contains("TextField #login-password .login-input = \"********\"", ui);
    }

    [Fact]
    public void SignUpOpensThePortalsRegisterPage()
    {
        Harness.Start();
        string log = Harness.Run("click login-register-btn");

        // The URL is opened, not shown in the UI, so the check reads the log that Run returns.
        Assert.Contains("OpenURL: ", log);
        Assert.Contains("p=register", log);
    }
}
