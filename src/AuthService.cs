/*
 * Sign-in against the server: OTP to the member's email, the free trial of this PC, and the saved
 * session that the server granted. The session is kept in session.json in the data folder with
 * the time the server last confirmed it; while the server cannot be reached, that confirmation
 * holds for OfflineGrace. A refused session is dropped.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace MocraEngine;

public static class AuthService
{
    public static readonly TimeSpan OfflineGrace = TimeSpan.FromDays(3);

    public static string BuyUrl => AppInfo.BuyUrl;

    private static string SessionFile => Path.Combine(AppPaths.DataDir, "session.json");
    private static string EmailFile => Path.Combine(AppPaths.DataDir, "email.txt");

    private sealed record Session(string Token, string Email, DateTime CheckedUtc);

    /// <summary>Email terakhir yang diterima server (diingat antar peluncuran).</summary>
    public static string LastEmail
    {
        get { try { return File.Exists(EmailFile) ? File.ReadAllText(EmailFile).Trim() : ""; } catch { return ""; } }
        set { try { Directory.CreateDirectory(AppPaths.DataDir); File.WriteAllText(EmailFile, value); } catch { } }
    }

    /// <summary>Id PC ini (hash nama mesin), untuk trial per PC.</summary>
    public static string PcId =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();

    public static Task<ApiResult> RequestOtpAsync(string email) =>
        Api.PostAsync("otp_request.php", new() { ["email"] = email });

    public static async Task<ApiResult> VerifyOtpAsync(string email, string code)
    {
        var r = await Api.PostAsync("otp_verify.php", new() { ["email"] = email, ["code"] = code, ["pc"] = PcId }).ConfigureAwait(false);
        if (r.Ok && !string.IsNullOrEmpty(r.Token)) Save(new Session(r.Token, email, DateTime.UtcNow));
        return r;
    }

    public static async Task<ApiResult> StartTrialAsync()
    {
        var r = await Api.PostAsync("trial.php", new() { ["pc"] = PcId }).ConfigureAwait(false);
        if (r.Ok) await MacroEngine.LoadCoreAsync(r.Token).ConfigureAwait(false);
        return r;
    }

    public static async Task<SessionState> CheckSavedAsync()
    {
        Session? s = null;
        try { if (File.Exists(SessionFile)) s = JsonSerializer.Deserialize<Session>(File.ReadAllText(SessionFile)); } catch { }
        if (s == null || string.IsNullOrEmpty(s.Token)) return SessionState.NeedLogin;

        var r = await Api.PostAsync("session.php", new() { ["token"] = s.Token, ["pc"] = PcId }).ConfigureAwait(false);
        if (r.Ok)
        {
            Save(s with { CheckedUtc = DateTime.UtcNow });
            return SessionState.SubscriberActive;
        }
        // Api's own codes: the server gave no answer of its own, so the last confirmation holds.
        if (r.Error is "network" or "http" or "json")
        {
            // A confirmation dated in the future counts as none.
            var age = DateTime.UtcNow - s.CheckedUtc;
            return age >= TimeSpan.Zero && age < OfflineGrace ? SessionState.OfflineGrace : SessionState.NeedLogin;
        }
        try { File.Delete(SessionFile); } catch { }
        return SessionState.NeedLogin;
    }

    private static void Save(Session s)
    {
        try { Directory.CreateDirectory(AppPaths.DataDir); File.WriteAllText(SessionFile, JsonSerializer.Serialize(s)); }
        catch (Exception ex) { AppLog.Error("Session", ex); }
    }
}
