using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MocraEngine.Tests;

[Collection("stub")]
public class UpdateServiceTests(StubFixture stub)
{
    private sealed class Recorder : IProgress<double>
    {
        public readonly List<double> Seen = new();
        public void Report(double value) => Seen.Add(value);
    }

    [Fact]
    public async Task NewerReleaseIsOfferedAndTheSameVersionIsNot()
    {
        var bytes = stub.SetRelease("2.3.0", mandatory: true);
        var rel = await UpdateService.CheckAsync();
        Assert.NotNull(rel);
        Assert.Equal("2.3.0", rel.Version);
        Assert.True(rel.Mandatory);
        Assert.StartsWith(stub.BaseUrl, rel.Url);
        Assert.Equal(bytes.Length, rel.Size);
        Assert.Equal(Convert.ToHexString(SHA256.HashData(bytes)), rel.Sha256, ignoreCase: true);

        stub.SetRelease(UpdateService.Current.ToString());
        Assert.Null(await UpdateService.CheckAsync());
    }

    [Fact]
    public async Task DownloadWritesTheReleaseAndReportsProgressToOne()
    {
        var bytes = stub.SetRelease("2.4.0");
        var rel = (await UpdateService.CheckAsync())!;
        var progress = new Recorder();
        var zip = await UpdateService.DownloadAsync(rel, progress, CancellationToken.None);
        Assert.Equal(bytes, File.ReadAllBytes(zip));
        Assert.Equal(1, progress.Seen[^1]);
        File.Delete(zip);
    }

    [Fact]
    public async Task DownloadWithWrongHashThrowsAndLeavesNoFile()
    {
        stub.SetRelease("2.5.0");
        var rel = (await UpdateService.CheckAsync())!;
        rel.Sha256 = new string('0', 64);
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => UpdateService.DownloadAsync(rel, new Recorder(), CancellationToken.None));
        Assert.Contains("SHA-256 berbeda", ex.Message);
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "KERNEL-update-2.5.0.zip")));
    }

    [Fact]
    public async Task DownloadRefusesHttpAndStopsWhenCancelled()
    {
        stub.SetRelease("2.6.0");
        var rel = (await UpdateService.CheckAsync())!;
        using var cts = new CancellationTokenSource();
        cts.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => UpdateService.DownloadAsync(rel, new Recorder(), cts.Token));

        rel.Url = "http" + rel.Url[5..];
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => UpdateService.DownloadAsync(rel, new Recorder(), CancellationToken.None));
        Assert.Contains("https", ex.Message);
    }

    [Fact]
    public async Task UnreachableServerGivesNoUpdate()
    {
        using (stub.Unreachable()) Assert.Null(await UpdateService.CheckAsync());
    }
}
