/*
 * Holds the interface language choice (English or Indonesian) and translates UI text while the
 * program runs. The flag En is read once from a text file by the static constructor and saved
 * again by Set, which then raises Changed so subscribers can translate their screens again.
 * Translation looks up each source string in Map. A string that is missing from Map is shown
 * unchanged, and nothing is translated while En is false. Apply walks a whole visual tree and
 * SetText handles a single TextBlock. Both record each element's source text in a weak table, so
 * repeated passes always translate from that source and never from text that was already
 * translated, and switching back to Indonesian restores it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SysPath = System.IO.Path;

namespace MocraEngine;

/// <summary>
/// Bahasa antarmuka (Indonesia / English) + lokalisasi runtime.
/// </summary>
public static class UiLang
{
    /// <summary>
    /// True means English and false means the source text is shown as is. Because this is a public
    /// field, assigning it directly skips both the file write and the Changed event that Set
    /// performs.
    /// </summary>
    public static bool En;
    /// <summary>
    /// Raised at the end of every Set call, including calls that do not change the language.
    /// </summary>
    public static event Action? Changed;

    /// <summary>
    /// The file holds "en" or "id". Only "en" (trimmed, any case) selects English; any other
    /// content, or a missing file, leaves En false.
    /// </summary>
    private static readonly string LangFile =
        SysPath.Combine(AppPaths.DataDir, "lang.txt");

    static UiLang()
    {
        // Any error while checking or reading the file is swallowed, so a file that cannot be read
        // simply means Indonesian.
        try { En = System.IO.File.Exists(LangFile) && System.IO.File.ReadAllText(LangFile).Trim().ToLowerInvariant() == "en"; } catch { }
    }

    public static void Set(bool en)
    {
        // When the language is already the requested one, the file write is skipped but Changed
        // still fires, so callers can use Set to force a fresh translation pass.
        if (En == en) { Changed?.Invoke(); return; }
        // The in-memory flag changes before the write, so the new language applies for this
        // session even if saving it fails below.
        En = en;
        try
        {
            // Creates the data folder first, because WriteAllText fails when the directory does
            // not exist.
            System.IO.Directory.CreateDirectory(SysPath.GetDirectoryName(LangFile)!);
            System.IO.File.WriteAllText(LangFile, en ? "en" : "id");
        }
        catch { }
        // Raised after the save attempt; save errors were swallowed above and do not stop the
        // notification.
        Changed?.Invoke();
    }

    // ---------- kamus lokalisasi runtime ----------
    private static readonly ConditionalWeakTable<DependencyObject, string> _orig = new();

    /// <summary>
    /// Keys must match the on-screen source text exactly, including symbols, spacing and case,
    /// because the default string comparer is ordinal. Entries whose English text equals the key
    /// give the same result as a miss; they only make the list of known strings complete.
    /// </summary>
    private static readonly Dictionary<string, string> Map = new()
    {
        // umum & navigasi
        ["Home"] = "Home", ["Macros"] = "Macros", ["Crosshair"] = "Crosshair",
        ["Hotkeys"] = "Hotkeys", ["Optimizer"] = "Optimizer", ["Settings"] = "Settings",
        ["MENU"] = "MENU",
        ["Point Blank Macro Dashboard"] = "Point Blank Macro Dashboard",
        ["Macro Profiles"] = "Macro Profiles", ["Crosshair Overlay"] = "Crosshair Overlay",
        ["Hotkeys & Weapon Slots"] = "Hotkeys & Weapon Slots", ["Settings "] = "Settings",
        ["Pusat kontrol status engine, refresh rate monitor, quick change, dan konfigurasi tombol mouse."] =
            "Control center for engine status, monitor refresh rate, quick change, and mouse button mapping.",
        ["Atur timing Smart Fire, SG Macro / AWP Quickscope, Weapon Tuning (No Recoil Klik Cepat), No Recoil, dan Auto Scope."] =
            "Set timing for Smart Fire, SG Macro / AWP Quickscope, Weapon Tuning (Rapid No Recoil), No Recoil, and Auto Scope.",
        ["Overlay crosshair presisi untuk Point Blank."] = "Precise crosshair overlay for Point Blank.",
        ["Atur tombol pintas sistem dan pemetaan slot senjata Point Blank."] = "Configure system hotkeys and Point Blank weapon slot mapping.",
        ["Optimasi Windows untuk latensi rendah saat main Point Blank."] = "Windows tweaks for low latency while playing Point Blank.",
        ["Deteksi game, performa PC, dan HUD."] = "Game detection, PC performance, and HUD.",
        // beranda
        ["PROFIL AKTIF:"] = "ACTIVE PROFILE:", ["Switch Profile:"] = "Switch Profile:",
        ["Toggle Hotkey:"] = "Toggle Hotkey:", ["Panic Stop: F12"] = "Panic Stop: F12",
        ["POINT BLANK NOT RUNNING"] = "POINT BLANK NOT RUNNING", ["POINT BLANK RUNNING"] = "POINT BLANK RUNNING",
        ["ENGINE OFF"] = "ENGINE OFF", ["ENGINE ARMED"] = "ENGINE ARMED", ["ENGINE ACTIVE"] = "ENGINE ACTIVE",
        ["Emergency Stop: tekan F12 kapan saja"] = "Emergency Stop: press F12 anytime",
        ["Menunggu Point Blank…"] = "Waiting for Point Blank…",
        ["Game terdeteksi. Engine bekerja saat jendela Point Blank fokus."] = "Game detected. Engine works when the Point Blank window is focused.",
        ["Aktif di Point Blank."] = "Active in Point Blank.",
        ["Mode bebas: engine aktif di semua aplikasi selain MACRO ENGINE PB Browser."] = "Free mode: engine active in all apps except MACRO ENGINE PB Browser.",
        ["AKUN MEMBER"] = "MEMBER ACCOUNT", ["Logout"] = "Logout", ["⎋  Logout"] = "⎋  Logout",
        ["PEMBARUAN SOFTWARE"] = "SOFTWARE UPDATE",
        ["Pembaruan dicek otomatis setiap aplikasi dibuka."] = "Updates are checked automatically on every launch.",
        ["↻  Cek pembaruan"] = "↻  Check for updates",
        ["Versi"] = "Version",
        // settings
        ["GAME"] = "GAME", ["Hanya aktif saat Point Blank jalan & fokus"] = "Only active when Point Blank is running & focused",
        ["Disarankan ON. Kalau PB belum jalan / belum login (jendela game belum muncul), macro, remap, crosshair tidak bekerja sama sekali."] =
            "Recommended ON. If PB isn't running / not logged in (game window not shown yet), macro, remap, and crosshair won't work at all.",
        ["Nama proses game"] = "Game process name",
        ["Default: PointBlank. Pisahkan dengan koma kalau lebih dari satu (lihat di Task Manager → Details)."] =
            "Default: PointBlank. Separate with commas for more than one (see Task Manager → Details).",
        ["PERFORMA PC"] = "PC PERFORMANCE", ["Mode timing"] = "Timing mode", ["High-End"] = "High-End", ["Low-End"] = "Low-End",
        ["High-End: timing paling presisi (< 0.2 ms). Low-End: hemat CPU untuk PC / laptop kentang, selisih ± 1 ms."] =
            "High-End: most precise timing (< 0.2 ms). Low-End: saves CPU on low-end PCs/laptops, ± 1 ms difference.",
        ["HUD STATUS DI LAYAR"] = "ON-SCREEN HUD STATUS", ["Tampilkan HUD ON/OFF & profil di sisi kanan"] = "Show HUD ON/OFF & profile on the right side",
        ["Panel kecil transparan saat bermain: status engine, profil, QC, Hz."] = "Small transparent panel while playing: engine status, profile, QC, Hz.",
        ["Ukuran HUD"] = "HUD size",
        ["DATA"] = "DATA", ["Reset semua pengaturan"] = "Reset all settings",
        ["LISENSI & HAK CIPTA"] = "LICENSE & COPYRIGHT", ["🌐  vendor-site.example"] = "🌐  vendor-site.example",
        ["Lisensi"] = "License", ["Website"] = "Website", ["Hak cipta dilindungi."] = "All rights reserved.",
        // dashboard
        ["MONITOR REFRESH RATE"] = "MONITOR REFRESH RATE", ["QUICK CHANGE"] = "QUICK CHANGE",
        ["240Hz+"] = "240Hz+", ["144Hz+"] = "144Hz+", ["60Hz+"] = "60Hz+", ["500Hz+"] = "500Hz+",
        ["QC 75%"] = "QC 75%", ["QC 50%"] = "QC 50%", ["No QC"] = "No QC",
        ["SMART FIRE (SLOT-AWARE)"] = "SMART FIRE (SLOT-AWARE)",
        ["Ikuti slot senjata yang dipegang"] = "Follow the currently held weapon slot",
        ["Senjata Utama = profil aktif · Pistol = pilihan di bawah · Pisau / Granat / Special = tembak biasa (macro & no recoil tidak jalan)."] =
            "Primary = active profile · Pistol = option below · Knife / Grenade / Special = normal fire (macro & no recoil off).",
        ["Mode saat pegang Pistol"] = "Mode when holding Pistol",
        ["Normal"] = "Normal", ["Klik Cepat"] = "Rapid Click", ["Macro RB"] = "Macro RB", ["RB 3-Q-2-2"] = "RB 3-Q-2-2",
        ["Normal = tembak biasa. Macro RB = urutan 3 → Q → 2 → 2 (balik ke Pistol)."] = "Normal = normal fire. Macro RB = sequence 3 → Q → 2 → 2 (back to Pistol).",
        ["RB 3-Q-2-2: delay akhir siklus (ms)"] = "RB 3-Q-2-2: cycle end delay (ms)",
        ["Ikut Monitor Refresh Rate & Quick Change di Dashboard. Fire 13 · tiap tombol 10 · ulang 2x · L 10 · Fire UP 10 (tetap, hanya delay yang berubah)."] =
            "Follows Monitor Refresh Rate & Quick Change on the Dashboard. Fire 13 · per key 10 · repeat 2x · L 10 · Fire UP 10 (fixed, only delay changes).",
        ["MACRO PROFILE · CONFIG BAWAAN"] = "MACRO PROFILE · DEFAULT CONFIG",
        ["Preset otomatis mengikuti Monitor Refresh Rate dan Quick Change di Dashboard (60Hz / 144Hz+ / 500Hz+ · QC 75% / QC 50% / No QC). 144Hz+ dan 500Hz+ memakai config yang sama. Tiap preset menyimpan Delay-nya sendiri."] =
            "Preset follows Monitor Refresh Rate and Quick Change on the Dashboard (60Hz / 144Hz+ / 500Hz+ · QC 75% / QC 50% / No QC). 144Hz+ and 500Hz+ share the same config. Each preset keeps its own Delay.",
        ["Edit manual semua ms (buka kunci)"] = "Manually edit all ms (unlock)",
        ["OFF = nilai terkunci pakai config bawaan, hanya Delay akhir yang bisa diubah. ON = semua ms bisa diedit sesuai spek PC / ping. Reset mengembalikan preset ke bawaan."] =
            "OFF = locked values use default config, only end Delay editable. ON = all ms editable to fit your PC / ping. Reset restores preset to default.",
        ["↺  Reset preset ini"] = "↺  Reset this preset", ["↺  Reset semua preset"] = "↺  Reset all presets",
        ["SG MACRO"] = "SG MACRO", ["AWP QUICKSCOPE"] = "AWP QUICKSCOPE",
        ["Fire DOWN → (3 → Q → 1 → 1) x Ulang → L → Fire UP → Delay akhir. Key Fire, 3, Q, 1 dan L diambil dari Weapon Slots (mis. Fire = N)."] =
            "Fire DOWN → (3 → Q → 1 → 1) x Repeat → L → Fire UP → end Delay. Fire, 3, Q, 1 and L keys come from Weapon Slots (e.g. Fire = N).",
        ["Scope DOWN → UP → urutan SG yang sama (Fire DOWN → (3 → Q → 1 → 1) x Ulang → L → Fire UP) → Delay akhir."] =
            "Scope DOWN → UP → same SG sequence (Fire DOWN → (3 → Q → 1 → 1) x Repeat → L → Fire UP) → end Delay.",
        ["Fire DOWN, tahan (ms)"] = "Fire DOWN, hold (ms)", ["Scope DOWN, tahan (ms)"] = "Scope DOWN, hold (ms)",
        ["Jeda setelah Scope UP (ms)"] = "Delay after Scope UP (ms)", ["Durasi tiap tombol 3 / Q / 1 / 1 / L (ms)"] = "Duration per key 3 / Q / 1 / 1 / L (ms)",
        ["Ulang 3-Q-1-1 (kali)"] = "Repeat 3-Q-1-1 (times)", ["Jeda setelah Fire UP (ms)"] = "Delay after Fire UP (ms)",
        ["Delay akhir siklus (ms)"] = "Cycle end delay (ms)", ["Bisa diedit"] = "Editable",
        ["Terkunci · bawaan 10 ms"] = "Locked · default 10 ms", ["Terkunci · bawaan 15 ms"] = "Locked · default 15 ms",
        ["Terkunci · bawaan 17 ms"] = "Locked · default 17 ms",
        ["Terkunci · bawaan 17 ms · key Scope dari Weapon Slots (RMB)"] = "Locked · default 17 ms · Scope key from Weapon Slots (RMB)",
        ["Terkunci · bawaan 1x"] = "Locked · default 1x", ["Terkunci · bawaan 2x"] = "Locked · default 2x",
        ["WEAPON TUNING · DELAY"] = "WEAPON TUNING · DELAY",
        ["Terpisah dari Macro Profile SG / AWP. Delay mengikuti Monitor Refresh Rate di Dashboard (60Hz / 144Hz+ / 500Hz+)."] =
            "Separate from SG / AWP Macro Profile. Delay follows Monitor Refresh Rate on the Dashboard (60Hz / 144Hz+ / 500Hz+).",
        ["No Recoil (Klik Cepat)"] = "No Recoil (Rapid Click)", ["✎  Edit Delays"] = "✎  Edit Delays",
        ["Action delay (ms)"] = "Action delay (ms)", ["Cooldown (ms)"] = "Cooldown (ms)",
        ["Lama Fire ditahan tiap klik."] = "How long Fire is held per click.",
        ["Jeda setelah Fire dilepas sebelum klik berikutnya."] = "Delay after Fire release before next click.",
        ["↺  Reset ke bawaan"] = "↺  Reset to default",
        ["Dipakai oleh: profil \"No Recoil Klik Cepat\", fungsi tombol \"No Recoil (Klik Cepat)\", dan mode Pistol \"Klik Cepat\"."] =
            "Used by: \"No Recoil Rapid Click\" profile, the \"No Recoil (Rapid Click)\" button function, and Pistol \"Rapid Click\" mode.",
        ["NO RECOIL (TERPISAH 60Hz · 144Hz+ / 500Hz+)"] = "NO RECOIL (SEPARATE 60Hz · 144Hz+ / 500Hz+)",
        ["Tarikan dikirim 1x per frame monitor. Kekuatan disimpan terpisah: 60Hz sendiri, 144Hz+ dan 500Hz+ sendiri. Slider mengatur grup yang sedang aktif di Dashboard."] =
            "Pull is sent once per monitor frame. Strength is stored separately: 60Hz on its own, 144Hz+ and 500Hz+ together. The slider adjusts the group active on the Dashboard.",
        ["Kekuatan"] = "Strength",
        ["AUTO SCOPE (SETELAH TEMBAK)"] = "AUTO SCOPE (AFTER FIRING)", ["Delay scope (ms)"] = "Scope delay (ms)",
        ["Jeda setelah tembak sebelum scope otomatis. Tidak aktif di profil AWP Quickscope."] =
            "Delay after firing before auto scope. Inactive in the AWP Quickscope profile.",
        // crosshair
        ["CROSSHAIR OVERLAY"] = "CROSSHAIR OVERLAY", ["Tampilkan crosshair & HUD di monitor tanpa membuka game."] = "Show crosshair & HUD on the monitor without opening the game.",
        ["Overlay tampil di atas Point Blank mode Windowed / Borderless. Mode Fullscreen eksklusif bisa menutupi overlay."] =
            "Overlay shows over Point Blank in Windowed / Borderless mode. Exclusive Fullscreen may cover the overlay.",
        ["GAYA CROSSHAIR"] = "CROSSHAIR STYLE",
        ["Sniper Dot (Titik Tunggal)"] = "Sniper Dot (Single Dot)", ["Dot Cross (4 Garis + Titik)"] = "Dot Cross (4 Lines + Dot)", ["Classic Cross (4 Garis Berongga)"] = "Classic Cross (4 Hollow Lines)",
        ["WARNA & VISIBILITAS"] = "COLOR & VISIBILITY", ["Preset Warna"] = "Color Preset", ["Custom Hex Code"] = "Custom Hex Code",
        ["Black Outline (1px)"] = "Black Outline (1px)", ["Opacity"] = "Opacity", ["Ukuran"] = "Size", ["Ketebalan garis"] = "Line thickness", ["Jarak tengah (gap)"] = "Center gap",
        ["KALIBRASI POSISI (FINE-TUNING)"] = "POSITION CALIBRATION (FINE-TUNING)",
        ["Default (0, 0) otomatis mengikuti titik tengah layar game. Geser slider kalau resolusi game / laptop membuat titik bergeser."] =
            "Default (0, 0) follows the game screen center automatically. Move the slider if game/laptop resolution shifts the dot.",
        ["Posisi X"] = "Position X", ["Posisi Y"] = "Position Y", ["↺  Reset Posisi Tengah (0, 0)"] = "↺  Reset Center Position (0, 0)",
        ["Tekan di dalam game, lalu geser dengan tombol Panah. Shift = lompat 5px, Home = reset ke tengah, Enter / Esc = selesai & simpan."] =
            "Press inside the game, then move with Arrow keys. Shift = jump 5px, Home = reset to center, Enter / Esc = finish & save.",
        ["LIVE PREVIEW"] = "LIVE PREVIEW", ["Latar belakang uji (zoom 2x)"] = "Test background (zoom 2x)",
        ["Gelap"] = "Dark", ["Terang"] = "Light", ["Dark Grid"] = "Dark Grid", ["Uji Coba di Desktop"] = "Test on Desktop",
        ["Notifikasi OSD saat Toggle"] = "OSD notification on Toggle",
        ["Tampilkan status ON/OFF melayang di sisi kanan layar saat hotkey ditekan."] = "Show a floating ON/OFF status on the right side when a hotkey is pressed.",
        // hotkeys
        ["SHORTCUT SISTEM"] = "SYSTEM SHORTCUTS", ["SLOT SENJATA POINT BLANK"] = "POINT BLANK WEAPON SLOTS",
        ["Sesuaikan kalau kamu mengubah kontrol di Point Blank. Klik tombol lalu tekan key atau klik tombol mouse."] =
            "Adjust if you change your Point Blank controls. Click a button then press a key or click a mouse button.",
        ["↺  Reset ke Default"] = "↺  Reset to Default",
        ["MOUSE BUTTON MAPPING"] = "MOUSE BUTTON MAPPING",
        ["KEY"] = "KEY", ["HARDWARE"] = "HARDWARE", ["ASSIGNED FUNCTION"] = "ASSIGNED FUNCTION",
        ["Senjata Utama"] = "Primary Weapon", ["Pistol"] = "Pistol", ["Pisau"] = "Knife",
        ["Granat / Bom"] = "Grenade / Bomb", ["Quick Switch (Q)"] = "Quick Switch (Q)",
        ["Special Weapon 1"] = "Special Weapon 1", ["Special Weapon 2"] = "Special Weapon 2", ["Special Weapon 3"] = "Special Weapon 3",
        ["Scope / Keker"] = "Scope", ["Tembak / Fire"] = "Fire", ["Key Akhir SG / AWP"] = "SG / AWP End Key",
        ["Left Button"] = "Left Button", ["Right Button"] = "Right Button", ["Middle Button"] = "Middle Button",
        ["Forward (M5)"] = "Forward (M5)", ["Back (M4)"] = "Back (M4)",
        ["Engine ON / OFF"] = "Engine ON / OFF", ["Ganti Profil Macro"] = "Switch Macro Profile", ["Profil Sebelumnya"] = "Previous Profile",
        ["Panic Stop"] = "Panic Stop", ["Toggle Crosshair Overlay"] = "Toggle Crosshair Overlay", ["Kalibrasi Crosshair In-Game"] = "Calibrate Crosshair In-Game",
        ["Toggle No Recoil"] = "Toggle No Recoil", ["Toggle Auto Scope"] = "Toggle Auto Scope", ["Ganti Quick Change"] = "Cycle Quick Change",
        ["Nyalakan / matikan semua macro & remap"] = "Turn all macros & remaps on / off",
        ["Pindah profil macro secara instan saat bermain"] = "Switch macro profile instantly while playing",
        ["Mundur satu profil macro"] = "Go back one macro profile",
        ["Matikan engine & lepas semua tombol yang tertahan"] = "Stop the engine & release all held keys",
        ["Aktifkan / matikan overlay crosshair di dalam game"] = "Toggle the in-game crosshair overlay",
        ["Atur posisi crosshair langsung di game tanpa minimize"] = "Adjust crosshair position in-game without minimizing",
        ["Aktifkan / matikan No Recoil"] = "Toggle No Recoil", ["Aktifkan / matikan Auto Scope"] = "Toggle Auto Scope",
        ["QC 75% → QC 50% → No QC"] = "QC 75% → QC 50% → No QC",
        ["Primary Click (Default)"] = "Primary Click (Default)", ["Secondary Click (Default)"] = "Secondary Click (Default)", ["Middle Click (Default)"] = "Middle Click (Default)",
        ["Unassigned (M5)"] = "Unassigned (M5)", ["Unassigned (M4)"] = "Unassigned (M4)",
        ["Primary Click (ikut Left Button)"] = "Primary Click (follows Left Button)",
        ["Secondary Click (Right Click)"] = "Secondary Click (Right Click)", ["Middle Click"] = "Middle Click",
        ["Forward (Mouse 5)"] = "Forward (Mouse 5)", ["Back (Mouse 4)"] = "Back (Mouse 4)",
        ["Smart Fire (Slot-Aware)"] = "Smart Fire (Slot-Aware)", ["Auto Click Hold"] = "Auto Click Hold", ["No Recoil (Hold)"] = "No Recoil (Hold)",
        ["Ganti Profil (Next)"] = "Switch Profile (Next)", ["Nonaktifkan Tombol"] = "Disable Button", ["DISABLED (OFF)"] = "DISABLED (OFF)",
        // optimizer
        ["LOW LATENCY OPTIMIZER"] = "LOW LATENCY OPTIMIZER",
        ["Pilih optimasi lalu klik Terapkan. Semua perubahan disimpan backup-nya dan bisa dikembalikan dengan satu klik."] =
            "Pick tweaks then click Apply. Every change is backed up and can be reverted with one click.",
        ["⚡  Terapkan Optimasi"] = "⚡  Apply Tweaks", ["↺  Kembalikan Semua"] = "↺  Revert All",
        ["Belum ada optimasi yang diterapkan."] = "No tweaks applied yet.", ["HASIL"] = "RESULT",
        // tray
        ["Buka MACRO ENGINE PB Browser"] = "Open MACRO ENGINE PB Browser", ["Panic Stop (matikan macro)"] = "Panic Stop (stop macro)", ["Keluar"] = "Exit",
    };

    /// <summary>Terjemahkan satu string (dipakai di code-behind).</summary>
    public static string Tr(string id)
    {
        // Null and empty input are returned unchanged, so the lookups below never see a null key.
        if (string.IsNullOrEmpty(id)) return id;
        // A string that starts with "// " is looked up without that prefix, and the prefix is
        // added back. For example, "// Keluar" becomes "// Exit". If the remainder is not in Map,
        // the code falls through to a lookup of the whole string.
        if (En && id.StartsWith("// ") && Map.TryGetValue(id[3..], out var c)) return "// " + c;
        // With En false this always returns id itself, so Tr is a pass-through in Indonesian mode.
        return En && Map.TryGetValue(id, out var en) ? en : id;
    }

    /// <summary>Set teks TextBlock lalu terjemahkan (code-behind saat En).</summary>
    public static void SetText(TextBlock t, string id)
    {
        // A null TextBlock is ignored.
        if (t == null) return;
        // Remove comes before Add because ConditionalWeakTable.Add throws when the key already
        // exists. This replaces any older recorded text, so later Apply passes use the new id
        // rather than the text the block first had.
        _orig.Remove(t);
        // A null id is stored as an empty string, so a later Apply pass writes "" to this block.
        _orig.Add(t, id ?? "");
        t.Text = Tr(id);
    }

    /// <summary>Terjemahkan seluruh teks di sebuah pohon UI (dipanggil per halaman).</summary>
    public static void Apply(DependencyObject root)
    {
        // A null root is ignored, which also ends the recursion on any null child.
        if (root == null) return;
        switch (root)
        {
            case TextBlock tb:
                // On the first visit the current Text is recorded as the source. Later visits
                // reuse the recorded value. For example, a block first seen showing "Keluar" shows
                // "Exit" while En is true and "Keluar" again once En is false.
                if (!_orig.TryGetValue(tb, out var k)) { k = tb.Text; _orig.Add(tb, k); }
                tb.Text = Tr(k);
                break;
            // Only ContentControls whose Content is a plain string are handled here. Content that
            // is itself an element is reached through the child recursion below.
            case ContentControl cc when cc.Content is string s:
                // The first string seen is kept as the source in the same way as for TextBlocks.
                // Later passes translate that recorded string, not whatever Content holds at that
                // moment.
                if (!_orig.TryGetValue(cc, out var k2)) { k2 = s; _orig.Add(cc, k2); }
                cc.Content = Tr(k2);
                break;
        }
        // The node itself is handled before its children. Only elements already present in the
        // visual tree are reached, so templates that have not been built yet are not translated in
        // this pass.
        int n = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < n; i++) Apply(VisualTreeHelper.GetChild(root, i));
    }
}
