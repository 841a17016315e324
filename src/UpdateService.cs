/*
 * Checks a server for a newer release, downloads its zip while computing a SHA-256 hash, and hands
 * installation to a PowerShell script that restarts the program. The expected order is: CheckAsync
 * returns a release, DownloadAsync returns a verified temporary zip path, and InstallAndRestart
 * starts the script. The caller must then exit, because the script waits for this process before
 * copying files over the application folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MocraEngine;

/// <summary>
/// Cek pembaruan terkelola: server menyimpan versi terbaru + file zip + SHA-256.
/// Aplikasi unduh → VALIDASI hash → panel installer → tutup → ganti file → buka ulang.
/// Pengaturan (registry) TIDAK disentuh, jadi tidak perlu aktivasi / login lagi.
/// </summary>
public static class UpdateService
{
    /// <summary>
    /// A version string that cannot be parsed counts as 0.0.
    /// </summary>
    public static Version Current => Parse(AppInfo.Version);

    /// <summary>Versi rilis terbaru (null kalau tidak perlu update / tidak bisa dicek).</summary>
    public static async Task<ApiResult?> CheckAsync()
    {
        var v = await Api.GetAsync("version.php").ConfigureAwait(false);
        // A failed response, or one without a version or URL, means no update.
        if (!v.Ok || string.IsNullOrEmpty(v.Version) || string.IsNullOrEmpty(v.Url)) return null;
        // Versions are compared by component, so "1.10" is newer than "1.9". A server version that
        // cannot be parsed becomes 0.0 and is never newer.
        return Parse(v.Version) > Current ? v : null;
    }

    /// <summary>Unduh zip rilis + validasi SHA-256. Mengembalikan path file sementara.</summary>
    public static async Task<string> DownloadAsync(ApiResult rel, IProgress<double> progress, CancellationToken ct)
    {
        if (!rel.Url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Alamat download tidak aman (harus https).");

        // The name depends only on the version, and FileMode.Create overwrites a file left by an
        // earlier attempt.
        var zip = Path.Combine(Path.GetTempPath(), "KERNEL-update-" + rel.Version + ".zip");

        using var res = await Api.Http.GetAsync(rel.Url, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        res.EnsureSuccessStatusCode();
        // When the response has no Content-Length, the size reported by the server is used
        // instead. Progress is reported only while the total is positive.
        long total = res.Content.Headers.ContentLength ?? rel.Size;

        using var src = await res.Content.ReadAsStreamAsync().ConfigureAwait(false);
        using var dst = new FileStream(zip, FileMode.Create, FileAccess.Write, FileShare.None, 81920);
        using var sha = SHA256.Create();
        var buf = new byte[81920];
        long done = 0;
        int n;
        // The hash is updated from the same buffer that is written, so the file never needs a
        // second read. For example, a 200,000-byte file takes three reads of up to 81,920 bytes.
        while ((n = await src.ReadAsync(buf, 0, buf.Length, ct).ConfigureAwait(false)) > 0)
        {
            await dst.WriteAsync(buf, 0, n, ct).ConfigureAwait(false);
            sha.TransformBlock(buf, 0, n, null, 0);
            done += n;
            if (total > 0) progress?.Report((double)done / total);
        }
        sha.TransformFinalBlock(Array.Empty<byte>(), 0, 0);

        var hash = new StringBuilder(64);
        // Produces 64 lowercase hex digits. The comparison ignores case and surrounding whitespace
        // in the expected value.
        foreach (var b in sha.Hash!) hash.Append(b.ToString("x2"));
        if (!string.Equals(hash.ToString(), (rel.Sha256 ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
        {
            // The stream is closed before deleting, because FileShare.None would otherwise block
            // the delete.
            dst.Dispose();
            try { File.Delete(zip); } catch { }
            throw new InvalidOperationException("File update rusak / tidak cocok (SHA-256 berbeda). Coba lagi.");
        }

        progress?.Report(1);
        return zip;
    }

    /// <summary>
    /// Jalankan installer (PowerShell tunggu aplikasi tutup → ekstrak → buka ulang), lalu
    /// aplikasi ini harus segera ditutup (panggil <c>Environment.Exit</c> setelahnya).
    /// </summary>
    public static void InstallAndRestart(string zip)
    {
        string appDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        string exe = Process.GetCurrentProcess().MainModule!.FileName!;
        int pid = Process.GetCurrentProcess().Id;

        // Cek bisa tulis ke folder aplikasi (Program Files butuh admin). Error di sini
        // dilempar → UI tampilkan pesan, aplikasi tetap hidup.
        try
        {
            // A probe file tests write access before anything is launched.
            string probe = Path.Combine(appDir, ".kernel_write_test");
            File.WriteAllText(probe, "x");
            File.Delete(probe);
        }
        catch
        {
            // The failure becomes an exception with a message for the user, and the program keeps
            // running.
            throw new InvalidOperationException(
                "Folder aplikasi tidak bisa ditulis. Pindahkan MACRO ENGINE PB Browser ke folder biasa (mis. D:\\KERNELTPM2) " +
                "atau jalankan sebagai Administrator.");
        }

        string ps = Path.Combine(Path.GetTempPath(), "kernel_update.ps1");
        // The script waits up to 30 seconds for this process to exit and extracts the zip into a
        // unique temporary folder. If the zip holds a single top-level folder, it copies from
        // inside that folder. The copy is retried up to 10 times, 700 ms apart, while files are
        // still locked. The result is written to a log, and the program is restarted whether or
        // not the update succeeded.
        File.WriteAllText(ps, @"
param([int]$ProcId, [string]$Zip, [string]$Dir, [string]$Exe)
$ErrorActionPreference = 'Stop'
$log = Join-Path $env:TEMP 'kernel_update.log'
try {
    try { Wait-Process -Id $ProcId -Timeout 30 -ErrorAction SilentlyContinue } catch {}
    Start-Sleep -Milliseconds 400
    $tmp = Join-Path $env:TEMP ('kernel_upd_' + [guid]::NewGuid().ToString('N'))
    Expand-Archive -LiteralPath $Zip -DestinationPath $tmp -Force
    $items = @(Get-ChildItem -LiteralPath $tmp)
    if ($items.Count -eq 1 -and $items[0].PSIsContainer) { $src = $items[0].FullName } else { $src = $tmp }
    for ($i = 0; $i -lt 10; $i++) {
        try { Copy-Item -Path (Join-Path $src '*') -Destination $Dir -Recurse -Force; break }
        catch { if ($i -eq 9) { throw }; Start-Sleep -Milliseconds 700 }
    }
    Remove-Item -LiteralPath $tmp -Recurse -Force -ErrorAction SilentlyContinue
    Remove-Item -LiteralPath $Zip -Force -ErrorAction SilentlyContinue
    'OK ' + (Get-Date) | Out-File $log
} catch {
    ('GAGAL ' + (Get-Date) + ' ' + $_) | Out-File $log
}
Start-Process -FilePath $Exe -WorkingDirectory $Dir
", Encoding.UTF8);

        var psi = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            UseShellExecute = false,
            CreateNoWindow = true
        };
        // ArgumentList passes each value as a separate argument, so paths containing spaces arrive
        // intact.
        foreach (var arg in new[] { "-NoProfile", "-ExecutionPolicy", "Bypass", "-WindowStyle", "Hidden", "-File", ps,
                     "-ProcId", pid.ToString(), "-Zip", zip, "-Dir", appDir, "-Exe", exe })
            psi.ArgumentList.Add(arg);
        // Returns at once without waiting for the script.
        Process.Start(psi);
    }

    private static Version Parse(string? v)
    {
        // Null, blank or malformed input yields 0.0 instead of throwing.
        return Version.TryParse((v ?? "").Trim(), out var r) ? r : new Version(0, 0);
    }
}
