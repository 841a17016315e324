/*
 * Shows the installed and offered versions, downloads the release with a live progress bar, then
 * starts the install and shuts the app down. The Later button changes role by state: it cancels a
 * running download, quits on a mandatory release, or just closes the window. Installing marks the
 * hand-off to the installer so closing is not treated as declining a mandatory update.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace MocraEngine;

/// <summary>Popup custom update (desain dark accent, bukan dialog Windows polos). Non-modal + progress bar.</summary>
public partial class UpdateWindow : Window
{
    private readonly ApiResult _rel;
    private CancellationTokenSource? _cts;
    public bool Installing { get; private set; }   // true = mau restart ke updater (jangan cegah penutupan)

    public UpdateWindow(ApiResult release)
    {
        InitializeComponent();
        _rel = release;
        // Size is in bytes, so 15728640 / 1048576 shows "15.0 MB"; a size of zero or less leaves
        // the size out.
        TxtVers.Text = $"Versi kamu {AppInfo.Version}  →  versi baru {release.Version}" +
                       (release.Size > 0 ? $"  ·  {release.Size / 1048576.0:0.0} MB" : "");
        TxtNotes.Text = string.IsNullOrWhiteSpace(release.Notes) ? "Perbaikan dan peningkatan performa." : release.Notes;
        if (release.Mandatory) { TxtTitle.Text = "Update wajib"; BtnLater.Content = "Keluar";
            TxtStatus.Text = "Versi ini sudah tidak didukung. Update untuk melanjutkan."; }
    }

    private async void Update_Click(object s, RoutedEventArgs e)
    {
        // A disabled BtnUpdate is what Later_Click reads as "download running", so it must stay
        // disabled until Reset.
        BtnUpdate.IsEnabled = false; BtnLater.Content = "Batal";
        Bar.Visibility = Visibility.Visible; Bar.Value = 0; TxtStatus.Text = "Mengunduh pembaruan…";
        _cts = new CancellationTokenSource();
        try
        {
            // Progress created on the UI thread runs its callback there; p runs 0 to 1 to match
            // the bar's Maximum, so 0.374 shows 37%.
            var prog = new Progress<double>(p => { Bar.Value = p; TxtStatus.Text = $"Mengunduh pembaruan… {(int)(p * 100)}%"; });
            var zip = await UpdateService.DownloadAsync(_rel, prog, _cts.Token);
            _cts.Token.ThrowIfCancellationRequested();   // ditutup saat unduhan baru selesai
            TxtStatus.Text = "Memasang pembaruan… aplikasi akan terbuka lagi otomatis.";
            UpdateService.InstallAndRestart(zip);
            // Set before Shutdown so Later_Click no longer cancels and OnClosing skips the
            // mandatory-exit branch.
            Installing = true;
            await Task.Delay(400);
            Application.Current.Shutdown();
        }
        catch (OperationCanceledException) { TxtStatus.Text = "Download dibatalkan."; Reset(); }
        catch (Exception ex) { AppLog.Error("Update", ex); TxtStatus.Text = "Gagal update: " + ex.Message; Reset(); }
    }

    private void Reset()
    {
        Bar.Visibility = Visibility.Collapsed; BtnUpdate.IsEnabled = true;
        BtnLater.Content = _rel.Mandatory ? "Keluar" : "Nanti";
    }

    private void Later_Click(object s, RoutedEventArgs e)
    {
        // During a download this only cancels, and the catch in Update_Click then restores the
        // buttons.
        if (_cts != null && !BtnUpdate.IsEnabled && !Installing) { _cts.Cancel(); return; } // batal download
        if (_rel.Mandatory) { Application.Current.Shutdown(); return; }
        Close();
    }

    /// <summary>
    /// For a mandatory release, any close that is not the installer hand-off quits the whole app.
    /// Any close other than that hand-off also cancels a running download, so it never goes on to install.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        if (!Installing) _cts?.Cancel();
        // Wajib: tutup = keluar penuh. TAPI jangan cegah kalau kita mau restart ke updater.
        if (_rel != null && _rel.Mandatory && !Installing) { base.OnClosing(e); Application.Current.Shutdown(); return; }
        base.OnClosing(e);
    }
}
