/*
 * Compile-time constants for the running version, which the update window shows, and for the API,
 * purchase and site addresses.
 */
namespace MocraEngine;

/// <summary>Satu sumber kebenaran versi & endpoint.</summary>
public static class AppInfo
{
    public const string Version = "2.2.6";
    public const string ApiBase = "https://vendor.example/kernelengine_webbrowser/api/";
    public const string BuyUrl = "https://vendor.example/kernelengine_webbrowser/beli.php";
    public const string Website = "https://vendor.example";
    public const string Copyright = "(c) 2026 vendor.example";
}
