/*
 * Checks that start with no stored profile shows the login page, and that an empty username is
 * refused with an alert.
 */
using ralmemex.Views;
using Xunit;

namespace ralmemex.Tests;

public class StartTests : AppTest
{
    [Fact]
    public void StartWithNoProfileEndsOnLoginPage()
    {
        Assert.IsType<LoginPage>(host.CurrentPage);
    }

    [Fact]
    public void LoginWithEmptyUsernameFails()
    {
        Run("type Password pass1", "tap LoginButton");
        Assert.Equal(new[] { "Login Failed! Please try again" }, host.Alerts);
        Assert.IsType<LoginPage>(host.CurrentPage);
    }
}
