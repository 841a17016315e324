/*
 * Runs a modal sign-in dialog that reports success to its caller through DialogResult. On a first
 * open, OnLoaded checks for an update and then for a saved session, and shows the email form only
 * when neither ends the dialog. Opening with a reason skips both checks. PnlBusy, PnlEmail and
 * PnlCode are shown one at a time by ShowBusy, ShowEmail and ShowCode, and ApplyLanguage reads
 * which one is visible to choose the subtitle. Send_Click has to be accepted, or answered with a
 * cooldown, before Resend_Click and Verify_Click have an _email to use, and one shared
 * DispatcherTimer runs the resend countdown.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MocraEngine;

public partial class LoginWindow : Window
{
    // Bahasa UI: diingat di lang.txt (default Id / Indonesia)
    private static readonly string LangFile = Path.Combine(AppPaths.DataDir, "lang.txt");
    private enum Lang { Id, En }
    private Lang _lang = Lang.Id;
    /// <summary>
    /// Set once in the constructor; when true, OnLoaded goes straight to the email form.
    /// </summary>
    private readonly bool _skipStartupChecks;

    /// <summary>
    /// Email the last OTP request was accepted for. It stays empty until Send_Click succeeds or
    /// gets a cooldown, and Resend_Click and Verify_Click both reuse it.
    /// </summary>
    private string _email = "";
    /// <summary>
    /// Created on the first StartCooldown and reused for every later countdown.
    /// </summary>
    private DispatcherTimer? _cool;
    /// <summary>
    /// Seconds left on the resend countdown, starting at 1 or more.
    /// </summary>
    private int _coolLeft;

    // reason: null = login awal (cek update+sesi); non-null = jendela ulang (mis. trial habis)
    public LoginWindow(string? reason = null)
    {
        InitializeComponent();
        _skipStartupChecks = reason != null;
        // A failed read or any content other than "en" leaves the Indonesian default.
        try { if (File.Exists(LangFile) && File.ReadAllText(LangFile).Trim().ToLower() == "en") _lang = Lang.En; } catch { }
        TxtVer.Text = "MACRO ENGINE Point Blank Browser v" + AppInfo.Version;
        TxtEmail.Text = AuthService.LastEmail;
        ApplyLanguage();
        Loaded += OnLoaded;
        // Added after OnLoaded, so the reason appears on the same Loaded event that opens the
        // email form.
        if (reason != null) Loaded += (_, _) => ShowMsg(reason, false);
    }

    // ---------------- helpers visual ----------------
    private string T(string id, string en) => _lang == Lang.En ? en : id;

    private void Lang_Click(object sender, RoutedEventArgs e)
    {
        // Both language buttons share this handler, and any sender other than BtnLangEn selects
        // Indonesian. A failed save is ignored, so the choice still applies to this window.
        _lang = sender == BtnLangEn ? Lang.En : Lang.Id;           // ID di kiri / EN di kanan
        try { Directory.CreateDirectory(Path.GetDirectoryName(LangFile)!); File.WriteAllText(LangFile, _lang == Lang.En ? "en" : "id"); } catch { }
        ApplyLanguage();
    }

    private void ApplyLanguage()
    {
        // The subtitle follows the visible panel, so switching language on the code step keeps the
        // code-step text.
        bool codeStep = PnlCode.Visibility == Visibility.Visible;
        TxtSub.Text = codeStep ? T("Masukkan kode verifikasi", "Enter verification code")
                               : T("Login member dengan email", "Sign in with member email");
        LblEmail.Text = T("EMAIL MEMBER", "MEMBER EMAIL");
        BtnSend.Content = T("Kirim Kode OTP", "Send OTP Code");
        TxtEmailHint.Text = T("Untuk member berlangganan. Kode 6 digit dikirim ke email yang dipakai saat membeli.",
                              "For subscribers. A 6-digit code is sent to the email used at purchase.");
        LblOr.Text = T("ATAU", "OR");
        BtnTrial.Content = T("▶  FREE TRIAL 1 JAM (tanpa daftar)", "▶  FREE TRIAL 1 HOUR (no sign-up)");
        BtnBuy.Content = T("Berlangganan: 1 bulan Rp50.000 · Permanen Rp400.000 (+ PB ori)",
                           "Subscribe: 1 month Rp50,000 · Lifetime Rp400,000 (+ PB ori)");
        LblCode.Text = T("KODE OTP", "OTP CODE");
        BtnVerify.Content = T("Masuk", "Sign in");
        BtnChangeEmail.Content = T("← Ganti email", "← Change email");
        // Keeps the remaining seconds on the resend label when the language changes mid-countdown.
        bool cooling = _cool != null && _cool.IsEnabled;
        BtnResend.Content = cooling ? string.Format(T("Kirim ulang ({0})", "Resend ({0})"), _coolLeft) : T("Kirim ulang", "Resend");
        LblSupport.Text = T("KONSULTASI / BANTUAN", "SUPPORT / HELP");
        LblShopHdr.Text = T("BELANJA PRODUK MOUSE MACRO · BLOODY TINGGAL PAKAI", "BUY MOUSE MACRO PRODUCTS · BLOODY READY TO USE");
        LblBuyAcc.Text = T("Beli Akun", "Buy Account");
        UpdateSentTo();
        BtnLangId.Foreground = (Brush)FindResource(_lang == Lang.Id ? "Neon" : "Muted");
        BtnLangEn.Foreground = (Brush)FindResource(_lang == Lang.En ? "Neon" : "Muted");
    }

    private void UpdateSentTo()
    {
        // Only runs once an email is known, so a language switch before any request leaves
        // TxtSentTo as it is.
        if (!string.IsNullOrEmpty(_email)) TxtSentTo.Text = string.Format(T("Kode dikirim ke {0}\nCek inbox atau folder spam.", "Code sent to {0}\nCheck inbox or spam folder."), _email);
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (_skipStartupChecks)   // buka ulang setelah trial habis → langsung login
        {
            ShowEmail();
            return;
        }

        ShowBusy(T("Memeriksa pembaruan…", "Checking for updates…"));

        // 0) cek update dulu
        try
        {
            var upd = await UpdateService.CheckAsync();
            if (upd != null)
            {
                var uw = new UpdateWindow(upd) { Owner = this };
                uw.ShowDialog();
                // Returning here leaves the window on the busy panel with no form, either while an
                // install runs or when the update is mandatory.
                if (uw.Installing || upd.Mandatory) return;
            }
        }
        catch (Exception ex) { AppLog.Error("UpdateCheck", ex); }

        // 1) sesi tersimpan & masih berlaku → langsung masuk
        ShowBusy(T("Memeriksa sesi login…", "Checking your session…"));
        var state = await AuthService.CheckSavedAsync();
        // Only an active subscription or offline grace closes the dialog as a success; any other
        // state falls through to the email form.
        if (state == SessionState.SubscriberActive || state == SessionState.OfflineGrace)
        {
            DialogResult = true;
            return;
        }

        // 2) belum login / sesi habis → tampilkan form email
        ShowEmail();
    }

    private void ShowBusy(string text)
    {
        PnlBusy.Visibility = Visibility.Visible;
        PnlEmail.Visibility = Visibility.Collapsed;
        PnlCode.Visibility = Visibility.Collapsed;
        TxtBusy.Text = text;
    }

    private void ShowEmail()
    {
        PnlBusy.Visibility = Visibility.Collapsed;
        PnlEmail.Visibility = Visibility.Visible;
        PnlCode.Visibility = Visibility.Collapsed;
        TxtSub.Text = T("Login member dengan email", "Sign in with member email");
        TxtEmail.Focus();
        TxtEmail.SelectAll();
    }

    private void ShowCode()
    {
        PnlBusy.Visibility = Visibility.Collapsed;
        PnlEmail.Visibility = Visibility.Collapsed;
        PnlCode.Visibility = Visibility.Visible;
        TxtSub.Text = T("Masukkan kode verifikasi", "Enter verification code");
        UpdateSentTo();
        TxtCode.Text = "";
        TxtCode.Focus();
    }

    private void ShowMsg(string? text, bool ok)
    {
        // Null or empty text hides the box, which is how callers clear an old message before a new
        // request.
        if (string.IsNullOrEmpty(text)) { MsgBox.Visibility = Visibility.Collapsed; return; }
        MsgBox.Visibility = Visibility.Visible;
        TxtMsg.Text = text;
        // ok picks one palette for the text, background and border together; false picks the
        // other.
        TxtMsg.Foreground = new SolidColorBrush(ok ? Color.FromRgb(0x86, 0xEF, 0xAC) : Color.FromRgb(0xFF, 0xB6, 0x5C));
        MsgBox.Background = new SolidColorBrush(ok ? Color.FromRgb(0x0E, 0x21, 0x16) : Color.FromRgb(0x2A, 0x14, 0x08));
        MsgBox.BorderBrush = new SolidColorBrush(ok ? Color.FromRgb(0x1F, 0x6B, 0x3A) : Color.FromRgb(0x7A, 0x4A, 0x1A));
    }

    private void StartCooldown(int sec)
    {
        // Clamped to at least 1, so a zero or negative value still gives a one-second countdown
        // instead of re-enabling at once.
        _coolLeft = Math.Max(1, sec);
        _cool ??= new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        // Removing before adding keeps exactly one handler attached, so repeated cooldowns never
        // count down twice per second.
        _cool.Tick -= OnCoolTick;
        _cool.Tick += OnCoolTick;
        BtnResend.IsEnabled = false;
        BtnResend.Content = string.Format(T("Kirim ulang ({0})", "Resend ({0})"), _coolLeft);
        _cool.Start();
    }
    private void OnCoolTick(object? sender, EventArgs e)
    {
        _coolLeft--;
        // At zero the timer stops and Resend becomes clickable again; until then the label shows
        // the seconds left.
        if (_coolLeft <= 0) { _cool!.Stop(); BtnResend.IsEnabled = true; BtnResend.Content = T("Kirim ulang", "Resend"); }
        else BtnResend.Content = string.Format(T("Kirim ulang ({0})", "Resend ({0})"), _coolLeft);
    }

    // ---------------- aksi ----------------
    private async void Send_Click(object sender, RoutedEventArgs e)
    {
        var email = TxtEmail.Text.Trim();
        if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
        {
            ShowMsg(T("Masukkan email yang valid.", "Enter a valid email."), false);
            return;
        }
        BtnSend.IsEnabled = false;
        BtnSend.Content = T("Mengirim…", "Sending…");
        ShowMsg(null, true);

        var r = await AuthService.RequestOtpAsync(email);

        BtnSend.IsEnabled = true;
        BtnSend.Content = T("Kirim Kode OTP", "Send OTP Code");

        // A cooldown error means a code is still outstanding for this email, so the code step
        // opens anyway, with the message in warning colours.
        if (r.Ok || r.Error == "cooldown")
        {
            _email = email;
            AuthService.LastEmail = email;
            ShowCode();
            ShowMsg(r.Message, r.Ok);
            // Falls back to 60 seconds when the server gives no positive cooldown.
            StartCooldown(r.Cooldown > 0 ? r.Cooldown : 60);
        }
        else ShowMsg(r.Message, false);
    }

    private async void Resend_Click(object sender, RoutedEventArgs e)
    {
        // Disabled before the await so a double click sends once. The cooldown starts even if the
        // request fails.
        BtnResend.IsEnabled = false;
        var r = await AuthService.RequestOtpAsync(_email);
        ShowMsg(r.Message, r.Ok);
        StartCooldown(r.Cooldown > 0 ? r.Cooldown : 60);
    }

    private void ChangeEmail_Click(object sender, RoutedEventArgs e)
    {
        // Stops the countdown without re-enabling BtnResend; the next accepted Send_Click starts a
        // fresh one.
        _cool?.Stop();
        ShowMsg(null, true);
        ShowEmail();
    }

    private async void Trial_Click(object sender, RoutedEventArgs e)
    {
        // Both entry buttons stay disabled while the trial check runs, so sign-in and trial cannot
        // overlap.
        BtnTrial.IsEnabled = false; BtnSend.IsEnabled = false;
        ShowMsg(null, true);
        ShowBusy(T("Memeriksa free trial PC ini…", "Checking free trial for this PC…"));
        var r = await AuthService.StartTrialAsync();
        BtnTrial.IsEnabled = true; BtnSend.IsEnabled = true;
        // Core sudah siap → langsung masuk
        if (r.Ok && MacroEngine.CoreReady) { DialogResult = true; return; }
        ShowEmail();
        ShowMsg(r.Ok
            ? T("Trial aktif tapi engine gagal diambil dari server (", "Trial active but engine could not be loaded (") + MacroEngine.CoreStatus + ")."
            : r.Message, false);
    }

    private void Buy_Click(object sender, RoutedEventArgs e)
    {
        // Opens the purchase link through the shell; a failed launch is ignored.
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(AuthService.BuyUrl) { UseShellExecute = true }); } catch { }
    }

    private async void Verify_Click(object sender, RoutedEventArgs e)
    {
        // Non-digits are dropped before counting, so pasted text such as "123 456" is checked as
        // 123456.
        var code = new string(TxtCode.Text.Where(char.IsDigit).ToArray());
        if (code.Length != 6)
        {
            ShowMsg(T("Kode OTP harus 6 angka.", "OTP code must be 6 digits."), false);
            return;
        }
        BtnVerify.IsEnabled = false;
        BtnVerify.Content = T("Memeriksa…", "Checking…");

        var r = await AuthService.VerifyOtpAsync(_email, code);

        BtnVerify.IsEnabled = true;
        BtnVerify.Content = T("Masuk", "Sign in");

        // The countdown is stopped before the dialog closes.
        if (r.Ok) { _cool?.Stop(); DialogResult = true; }
        else
        {
            ShowMsg(r.Message, false);
            // Selects the wrong code so the next typing replaces it.
            TxtCode.SelectAll();
            TxtCode.Focus();
        }
    }

    private void TxtCode_TextChanged(object sender, TextChangedEventArgs e)
    {
        // hanya angka
        var digits = new string(TxtCode.Text.Where(char.IsDigit).ToArray());
        // Setting Text raises TextChanged again. Returning here lets that second, all-digit pass
        // run the six-digit auto-verify, and only while BtnVerify is enabled, which keeps it from
        // firing during a check.
        if (digits != TxtCode.Text)
        {
            TxtCode.Text = digits;
            // Replacing Text moves the caret, so it is put back at the end.
            TxtCode.CaretIndex = digits.Length;
            return;
        }
        // otomatis verifikasi saat 6 digit lengkap
        if (digits.Length == 6 && BtnVerify.IsEnabled) Verify_Click(null!, null!);
    }

    private void TxtEmail_KeyDown(object sender, KeyEventArgs e)
    {
        // Calls the handler directly with null arguments, which Send_Click never reads; not while
        // BtnSend is disabled, so a pending request is not sent twice.
        if (e.Key == Key.Enter && BtnSend.IsEnabled) Send_Click(null!, null!);
    }

    private void TxtCode_KeyDown(object sender, KeyEventArgs e)
    {
        // Verify_Click ignores its arguments and checks the six-digit length itself; not while
        // BtnVerify is disabled by a running check.
        if (e.Key == Key.Enter && BtnVerify.IsEnabled) Verify_Click(null!, null!);
    }

    /// <summary>
    /// Returns false to the caller of ShowDialog and closes the window.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e) => DialogResult = false;

    private void Link_Click(object sender, RoutedEventArgs e)
    {
        // Each link button carries its URL in Tag; a missing or empty Tag does nothing.
        if (sender is not FrameworkElement fe || fe.Tag is not string url || url == "") return;
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true }); } catch { }
    }

    protected override void OnClosed(EventArgs e)
    {
        // Stops the timer so it does not keep ticking after the window has closed.
        _cool?.Stop();
        base.OnClosed(e);
    }
}
