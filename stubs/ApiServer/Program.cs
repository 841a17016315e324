/*
 * STAND-IN for the app's API server (AppInfo.ApiBase), for runs and tests on this machine. It
 * listens on loopback only, over HTTPS with a self-signed certificate for localhost, kept in the
 * data folder (localhost.pfx, and localhost.cer to trust). It serves:
 * - version.php: the release named in data/release.json (version, notes, mandatory, file), with
 *   Size and Sha256 computed from that zip and a Url on this server; none configured: no Url.
 * - download/{file}: that zip.
 * - popup.php: the popup_* fields of data/popup.json; no file: popup disabled.
 * - every sign-in, OTP, session, trial and engine-core call: always refused. It never grants a
 *   session or a core.
 * Start: dotnet run --project stubs/ApiServer -- --port 8443 --data DIR
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

var app = StubServer.Create(args);
app.Run();

public static class StubServer
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var data = Path.GetFullPath(Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["data"] ?? "data"));
        int port = int.Parse(builder.Configuration["port"] ?? "8443");
        Directory.CreateDirectory(data);
        var cert = LoadOrCreateCert(data);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, o => o.UseHttps(cert)));
        var app = builder.Build();

        app.MapGet("/version.php", (HttpRequest req) =>
        {
            var rel = ReadJson(Path.Combine(data, "release.json"));
            var zip = ReleaseZip(data, rel);
            if (rel == null || zip == null) return Results.Json(new { ok = true, message = "Tidak ada rilis baru." });
            using var f = File.OpenRead(zip);
            return Results.Json(new
            {
                ok = true,
                version = (string?)rel["version"],
                notes = (string?)rel["notes"],
                mandatory = (bool?)rel["mandatory"] ?? false,
                size = f.Length,
                sha256 = Convert.ToHexString(SHA256.HashData(f)).ToLowerInvariant(),
                url = $"{req.Scheme}://{req.Host}/download/{Uri.EscapeDataString(Path.GetFileName(zip))}"
            });
        });

        app.MapGet("/download/{file}", (string file) =>
        {
            var zip = ReleaseZip(data, ReadJson(Path.Combine(data, "release.json")));
            return zip != null && Path.GetFileName(zip) == file
                ? Results.File(zip, "application/zip", file)
                : Results.NotFound();
        });

        app.MapGet("/popup.php", () =>
        {
            var popup = ReadJson(Path.Combine(data, "popup.json")) ?? new JsonObject { ["popup_enabled"] = false };
            popup["ok"] = true;
            return Results.Json(popup);
        });

        foreach (var path in new[] { "/otp_request.php", "/otp_verify.php", "/trial.php", "/session.php", "/core.php" })
            app.MapPost(path, () => Results.Json(new
            {
                ok = false,
                error = "unavailable",
                message = "Server pengganti: login, trial dan sesi tidak tersedia di sini."
            }, statusCode: 403));

        return app;
    }

    private static JsonObject? ReadJson(string file) =>
        File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) as JsonObject : null;

    /// <summary>The configured release zip, or null when there is none on disk.</summary>
    private static string? ReleaseZip(string data, JsonObject? rel)
    {
        var name = (string?)rel?["file"];
        if (string.IsNullOrEmpty(name)) return null;
        var zip = Path.Combine(data, Path.GetFileName(name));
        return File.Exists(zip) ? zip : null;
    }

    private static X509Certificate2 LoadOrCreateCert(string data)
    {
        var pfx = Path.Combine(data, "localhost.pfx");
        if (!File.Exists(pfx))
        {
            using var rsa = RSA.Create(2048);
            // A subject of its own: OpenSSL finds a trusted root by subject, and other certificates
            // on a machine are often named CN=localhost.
            var req = new CertificateRequest("CN=MocraEngine stand-in " + Guid.NewGuid().ToString("N")[..8], rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName("localhost");
            san.AddIpAddress(IPAddress.Loopback);
            req.CertificateExtensions.Add(san.Build());
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2));
            File.WriteAllBytes(pfx, cert.Export(X509ContentType.Pfx));
            File.WriteAllBytes(Path.Combine(data, "localhost.cer"), cert.Export(X509ContentType.Cert));
        }
        return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
    }
}
