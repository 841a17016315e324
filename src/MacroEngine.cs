/*
 * The engine core that the server hands out after a granted trial. LoadCoreAsync
 * fetches it (core.php, base64 in the "core" field); CoreReady says that it arrived, CoreStatus
 * why not.
 */
using System;
using System.Threading.Tasks;

namespace MocraEngine;

public static class MacroEngine
{
    private static byte[]? _core;

    public static bool CoreReady => _core is { Length: > 0 };
    public static string CoreStatus { get; private set; } = "belum diambil";

    public static async Task LoadCoreAsync(string? token)
    {
        var r = await Api.PostAsync("core.php", new() { ["token"] = token ?? "", ["pc"] = AuthService.PcId }).ConfigureAwait(false);
        if (!r.Ok || string.IsNullOrEmpty(r.Core)) { CoreStatus = r.Message ?? r.Error ?? "core kosong"; return; }
        try { _core = Convert.FromBase64String(r.Core); CoreStatus = "OK"; }
        catch (FormatException) { CoreStatus = "core rusak"; }
    }
}
