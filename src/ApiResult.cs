/*
 * One server answer, read from JSON with snake_case names (ok, error, message, popup_enabled, …).
 * Api fills Ok = false, Error and Message itself when the server cannot be read.
 */
namespace MocraEngine;

public sealed class ApiResult
{
    public bool Ok { get; set; }
    public string? Error { get; set; }
    public string? Message { get; set; }
    /// <summary>Detik sampai OTP boleh dikirim ulang.</summary>
    public int Cooldown { get; set; }

    // rilis terbaru (version.php)
    public string? Version { get; set; }
    public string Url { get; set; } = "";
    /// <summary>Ukuran zip dalam byte.</summary>
    public long Size { get; set; }
    public string? Sha256 { get; set; }
    public string? Notes { get; set; }
    public bool Mandatory { get; set; }

    // popup awal
    public bool PopupEnabled { get; set; }
    public string? PopupId { get; set; }
    public string? PopupTitle { get; set; }
    public string? PopupText { get; set; }
    public string? PopupImage { get; set; }
    public string? PopupLinks { get; set; }
    public string? PopupUrl { get; set; }
    public string? PopupButton { get; set; }

    // sesi & engine
    public string? Token { get; set; }
    /// <summary>Engine core (base64), dari core.php.</summary>
    public string? Core { get; set; }
}
