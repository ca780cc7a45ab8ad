/*
 * Checks the first screen of a fresh start with no sign-in: the login fields, Remember Me, Sign In
 * and Sign up are shown, and none of the four docks is. Clicking Sign In with both fields empty
 * shows the required-fields message.
 */
using Xunit;

public class ShellStartTests
{
    [Fact]
    public void StartShowsTheLoginScreenWithTheDocksHidden()
    {
        Harness.Start();
        string ui = Harness.Run("frames 2", "dump");

        Assert.Contains("TextField #login-email", ui);
        Assert.Contains("TextField #login-password", ui);
        Assert.Contains("\"Remember Me\"", ui);
        Assert.Contains("Button #login-btn \"Sign In\"", ui);
        Assert.Contains("Sign up", ui);
        foreach (string dock in new[] { "#top-bar", "#left-panel", "#right-panel", "#bottom-bar" })
            Assert.DoesNotContain(dock, ui);
    }

    [Fact]
    public void SignInWithEmptyFieldsAsksForBoth()
    {
        Harness.Start();
        string ui = Harness.Run("click Sign In", "dump");

        Assert.Contains("Email and password are required.", ui);
    }
}
