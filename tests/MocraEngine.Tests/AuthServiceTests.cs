using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace MocraEngine.Tests;

[Collection("stub")]
public class AuthServiceTests(StubFixture stub)
{
    private static string SessionFile => Path.Combine(AppPaths.DataDir, "session.json");

    /// <summary>A saved session as the program keeps one, set up by the test's own call.</summary>
    private static void SaveSession(DateTime checkedUtc)
    {
        Directory.CreateDirectory(AppPaths.DataDir);
        File.WriteAllText(SessionFile, JsonSerializer.Serialize(new { Token = "t", Email = "a@b.co", CheckedUtc = checkedUtc }));
    }

    [Fact]
    public async Task NoSavedSessionNeedsLogin()
    {
        File.Delete(SessionFile);
        Assert.Equal(SessionState.NeedLogin, await AuthService.CheckSavedAsync());
    }

    [Fact]
    public async Task OfflineGraceHoldsOnlyForARecentConfirmationAndKeepsTheSession()
    {
        using (stub.Unreachable())
        {
            SaveSession(DateTime.UtcNow.AddHours(-1));
            Assert.Equal(SessionState.OfflineGrace, await AuthService.CheckSavedAsync());
            SaveSession(DateTime.UtcNow - AuthService.OfflineGrace - TimeSpan.FromHours(1));
            Assert.Equal(SessionState.NeedLogin, await AuthService.CheckSavedAsync());
            SaveSession(DateTime.UtcNow.AddDays(30));
            Assert.Equal(SessionState.NeedLogin, await AuthService.CheckSavedAsync());
            Assert.True(File.Exists(SessionFile));
        }
    }

    [Fact]
    public async Task RefusedSessionNeedsLoginAndIsDropped()
    {
        SaveSession(DateTime.UtcNow);
        Assert.Equal(SessionState.NeedLogin, await AuthService.CheckSavedAsync());
        Assert.False(File.Exists(SessionFile));
    }

    [Fact]
    public async Task SignInAndTrialComeBackRefusedWithTheServersMessage()
    {
        foreach (var r in new[]
                 {
                     await AuthService.RequestOtpAsync("a@b.co"),
                     await AuthService.VerifyOtpAsync("a@b.co", "123456"),
                     await AuthService.StartTrialAsync()
                 })
        {
            Assert.False(r.Ok);
            Assert.Equal("unavailable", r.Error);
            Assert.StartsWith("Server pengganti", r.Message);
        }
        Assert.False(MacroEngine.CoreReady);
        Assert.False(File.Exists(SessionFile));
    }
}
