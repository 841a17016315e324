/*
 * Builds and shows a borderless, always-on-top start-up popup from the popup fields of an
 * ApiResult. It also keeps a plain-text list of dismissed popup ids beside the executable.
 * MaybeShow is the only entry point: it checks that the popup is enabled, that it has content and
 * that its id has not been dismissed, then builds the window non-modally. The private constructor
 * stacks the header, title, banner, text, link rows or a single button, and the footer in that
 * order. OnClosed appends the id to the seen file only when the checkbox is ticked at closing
 * time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MocraEngine
{
    /// <summary>
    /// Frameless popup shown once on launch. The server decides entirely whether
    /// and what to show (announcement / product promotion / discount / event) through the
    /// popup_* fields, and the Links rows are fully admin-defined. A "don't show again"
    /// checkbox records the unique PopupId locally so the same popup is not shown twice.
    /// </summary>
    public sealed class LoginPopup : Window
    {
        /// <summary>
        /// Set from PopupId with null turned into "", so OnClosed's emptiness check skips recording
        /// popups that have no id.
        /// </summary>
        private readonly string _popupId;
        /// <summary>
        /// Kept as a field because its checked state is read only after the window closes, in
        /// OnClosed.
        /// </summary>
        private CheckBox _dontShow;

        /// <summary>
        /// The two card colours form the vertical gradient; Accent colours the badge bar, the
        /// title and the link values, and AccentDk fills the button.
        /// </summary>
        private static readonly Color CardTop   = Color.FromRgb(26, 33, 48);
        private static readonly Color CardBot   = Color.FromRgb(20, 26, 38);
        private static readonly Color Accent    = Color.FromRgb(127, 176, 250);
        private static readonly Color AccentDk  = Color.FromRgb(59, 130, 246);
        private static readonly Brush SubText   = new SolidColorBrush(Color.FromRgb(154, 165, 184));
        /// <summary>
        /// Link rows swap between RowBg and RowHover on mouse enter and leave; these shared brushes
        /// are never modified.
        /// </summary>
        private static readonly Brush RowBg     = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255));
        private static readonly Brush RowHover  = new SolidColorBrush(Color.FromArgb(31, 59, 130, 246));

        /// <summary>
        /// Holds one popup id per line; OnClosed appends to it and AlreadyDismissed reads it.
        /// </summary>
        private static string SeenPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kernel_popup_seen.txt"); }
        }

        /// <summary>
        /// Returns false for an empty id, a missing file or any read error, so in each of those
        /// cases the popup is shown.
        /// </summary>
        private static bool AlreadyDismissed(string popupId)
        {
            try
            {
                if (string.IsNullOrEmpty(popupId)) return false;
                if (!File.Exists(SeenPath)) return false;
                foreach (var line in File.ReadAllLines(SeenPath))
                {
                    // Trim removes the line break written by OnClosed. The comparison is exact and
                    // case-sensitive: "Promo1" does not match "promo1".
                    if (line.Trim() == popupId) return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>Show the popup once if the server enabled it and the user has not dismissed it.</summary>
        public static void MaybeShow(Window owner, ApiResult r)
        {
            try
            {
                // PopupEnabled is the server's on/off switch; a null result shows nothing.
                if (r == null || !r.PopupEnabled) return;
                // PopupButton alone does not count as content, because the button is built only
                // when PopupUrl is set.
                var hasContent = !string.IsNullOrWhiteSpace(r.PopupTitle)
                              || !string.IsNullOrWhiteSpace(r.PopupText)
                              || !string.IsNullOrWhiteSpace(r.PopupImage)
                              || !string.IsNullOrWhiteSpace(r.PopupLinks)
                              || !string.IsNullOrWhiteSpace(r.PopupUrl);
                if (!hasContent) return;
                // Checked last, so the seen file is read only for a popup that would otherwise be
                // displayed.
                if (AlreadyDismissed(r.PopupId)) return;

                var popup = new LoginPopup(r);
                // An owner that is not visible is not attached; the popup is then ownerless but
                // still centred on screen and topmost.
                if (owner != null && owner.IsVisible) popup.Owner = owner;
                // Show is non-modal, so MaybeShow returns at once. Errors while building the
                // window are logged, not rethrown.
                popup.Show();
            }
            catch (Exception ex) { AppLog.Error("LoginPopup", ex); }
        }

        private LoginPopup(ApiResult r)
        {
            // Only the id is copied into the window; every other popup field is used during
            // construction and then dropped.
            _popupId = r.PopupId ?? "";

            Title = "MACRO ENGINE PB Browser";
            Width = 440;
            // Width is fixed and height follows the content, so long text or many rows make the
            // window taller.
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            WindowStyle = WindowStyle.None;
            // WPF requires WindowStyle.None before AllowsTransparency is set, which is why the
            // line above comes first. The transparent background lets the rounded corners and the
            // 12-unit shadow margin show through.
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;

            // Outer rounded card with a subtle border + soft shadow.
            var shell = new Border
            {
                Margin = new Thickness(12),
                CornerRadius = new CornerRadius(14),
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(85, 59, 130, 246)),
                Background = new LinearGradientBrush(CardTop, CardBot, 90),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 24, ShadowDepth = 0, Opacity = 0.6, Color = Color.FromRgb(4, 6, 10)
                }
            };

            // Children are added to root in display order, so moving an Add call moves that
            // section on screen.
            var root = new StackPanel { Margin = new Thickness(22, 18, 22, 18) };
            shell.Child = root;

            // ---- Header strip (label + close button) ----
            var header = new Grid();
            // The star column takes the spare width, which pushes the close button in the Auto
            // column to the right edge.
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var badge = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            badge.Children.Add(new Border
            {
                Width = 4, Height = 18, CornerRadius = new CornerRadius(2),
                Background = new SolidColorBrush(Accent), Margin = new Thickness(0, 0, 8, 0)
            });
            badge.Children.Add(new TextBlock
            {
                Text = "MACRO ENGINE PB Browser", Foreground = SubText,
                FontSize = 11, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center
            });
            Grid.SetColumn(badge, 0);
            header.Children.Add(badge);

            var close = new Button
            {
                Content = "✕", Width = 26, Height = 26, FontSize = 12,
                Foreground = SubText, Background = Brushes.Transparent,
                BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand
            };
            // Both close buttons call Close, which goes through OnClosed and so honours the
            // checkbox.
            close.Click += (s, e) => Close();
            Grid.SetColumn(close, 1);
            header.Children.Add(close);

            // Drag the popup by the header.
            header.MouseLeftButtonDown += (s, e) => { try { DragMove(); } catch { } };
            root.Children.Add(header);

            // ---- Heading ----
            if (!string.IsNullOrWhiteSpace(r.PopupTitle))
            {
                // Title and text are trimmed before display; a whitespace-only value adds no
                // element at all.
                root.Children.Add(new TextBlock
                {
                    Text = r.PopupTitle.Trim(), FontSize = 17, FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Accent),
                    Margin = new Thickness(0, 10, 0, 10), TextWrapping = TextWrapping.Wrap
                });
            }

            // ---- Optional banner image (announcement / promo / event poster) ----
            if (!string.IsNullOrWhiteSpace(r.PopupImage))
            {
                // A relative or malformed image address makes the Uri constructor throw, and the
                // catch then skips only the banner.
                try
                {
                    var src = new BitmapImage();
                    src.BeginInit();
                    src.UriSource = new Uri(r.PopupImage.Trim(), UriKind.Absolute);
                    src.CacheOption = BitmapCacheOption.OnLoad; // load fully, then close the connection
                    src.EndInit();
                    // UniformToFill fills the width and crops anything above 190 high. The black
                    // border background shows while the image is not yet drawn.
                    var img = new Image
                    {
                        Source = src, Stretch = Stretch.UniformToFill, MaxHeight = 190
                    };
                    var clip = new Border
                    {
                        CornerRadius = new CornerRadius(10), ClipToBounds = true,
                        Margin = new Thickness(0, 0, 0, 12), Background = Brushes.Black,
                        Child = img
                    };
                    root.Children.Add(clip);
                }
                catch { }
            }

            // ---- Message ----
            if (!string.IsNullOrWhiteSpace(r.PopupText))
            {
                root.Children.Add(new TextBlock
                {
                    Text = r.PopupText.Trim(), FontSize = 12.5,
                    Foreground = new SolidColorBrush(Color.FromRgb(174, 184, 200)),
                    TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12), LineHeight = 19
                });
            }

            // ---- Links rows (Label · value · URL — admin defines everything) ----
            AddLinkRows(root, r);

            // ---- Single call-to-action button (when no rows are defined) ----
            if (string.IsNullOrWhiteSpace(r.PopupLinks) && !string.IsNullOrWhiteSpace(r.PopupUrl))
            {
                // The button appears only when PopupLinks is blank. If PopupLinks has text but
                // every row is skipped, neither rows nor the button are shown.
                string ctaText = string.IsNullOrWhiteSpace(r.PopupButton) ? "Lihat di Toko" : r.PopupButton.Trim();
                root.Children.Add(MakeCtaButton(ctaText, r.PopupUrl.Trim()));
            }

            // ---- Footer: don't-show checkbox + close ----
            var footer = new DockPanel { LastChildFill = false, Margin = new Thickness(0, 14, 0, 0) };

            // The checkbox starts unticked, so a popup is recorded only when the user ticks it
            // before closing.
            _dontShow = new CheckBox
            {
                Content = "Jangan tampilkan lagi",
                Foreground = SubText, FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            };
            // With LastChildFill false, the close button docks to the right edge instead of
            // stretching over the remaining space.
            DockPanel.SetDock(_dontShow, Dock.Left);
            footer.Children.Add(_dontShow);

            var closeBtn = new Button
            {
                Content = "Tutup",
                Padding = new Thickness(18, 6, 18, 6),
                Background = Brushes.Transparent,
                Foreground = new SolidColorBrush(Color.FromRgb(174, 184, 200)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(46, 58, 80)),
                BorderThickness = new Thickness(1),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            closeBtn.Click += (s, e) => Close();
            DockPanel.SetDock(closeBtn, Dock.Right);
            footer.Children.Add(closeBtn);

            root.Children.Add(footer);

            Content = shell;
        }

        /// <summary>
        /// Parses PopupLinks into clickable rows, one per line, with "|" separating label, value
        /// and URL.
        /// </summary>
        private void AddLinkRows(Panel parent, ApiResult r)
        {
            if (string.IsNullOrWhiteSpace(r.PopupLinks)) return;

            // Literal backslash-n sequences from the server become real line breaks, and both
            // literal and real carriage returns are removed.
            var rowsRaw = r.PopupLinks.Replace("\\n", "\n").Replace("\\r", "").Replace("\r", "");
            var rows = rowsRaw.Split('\n');
            foreach (var row in rows)
            {
                var line = row.Trim();
                if (line.Length == 0) continue;
                // "A|B|C" gives label A, value B and URL C; parts after the third are ignored.
                // "A|B" uses B as both value and URL. "B" gives an empty label, with B as value
                // and URL.
                var parts = line.Split('|');
                string label, value, url;
                if (parts.Length >= 3) { label = parts[0].Trim(); value = parts[1].Trim(); url = parts[2].Trim(); }
                else if (parts.Length == 2) { label = parts[0].Trim(); value = parts[1].Trim(); url = parts[1].Trim(); }
                else { label = ""; value = parts[0].Trim(); url = parts[0].Trim(); }
                // Rows with no URL, for example "Label|", are skipped and do not create an empty
                // clickable row.
                if (url.Length == 0) continue;

                var grid = new Grid();
                // The label column is fixed at 96 units; a long value is cut with an ellipsis
                // instead of wrapping.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(96) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var lab = new TextBlock
                {
                    Text = label, Foreground = SubText, FontSize = 12.5,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(lab, 0);
                grid.Children.Add(lab);

                var val = new TextBlock
                {
                    Text = value, FontSize = 13, FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(Accent),
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                Grid.SetColumn(val, 1);
                grid.Children.Add(val);

                var rowBorder = new Border
                {
                    CornerRadius = new CornerRadius(8),
                    Background = RowBg,
                    Padding = new Thickness(12, 9, 12, 9),
                    Margin = new Thickness(0, 0, 0, 7),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Child = grid
                };

                // Each handler closes over this row's own URL, so every row opens its own link.
                rowBorder.MouseEnter += (s, e) => rowBorder.Background = RowHover;
                rowBorder.MouseLeave += (s, e) => rowBorder.Background = RowBg;
                // The click opens the URL through OpenUrl, which checks the scheme; the row does
                // no validation of its own.
                rowBorder.MouseLeftButtonUp += (s, e) => OpenUrl(url);

                parent.Children.Add(rowBorder);
            }
        }

        /// <summary>
        /// The URL is captured unchecked here; validation happens only when the button is clicked,
        /// in OpenUrl.
        /// </summary>
        private Button MakeCtaButton(string label, string url)
        {
            var btn = new Button
            {
                Content = label,
                Padding = new Thickness(0, 10, 0, 10),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Background = new SolidColorBrush(AccentDk),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            btn.Click += (s, e) => OpenUrl(url);
            return btn;
        }

        /// <summary>
        /// Opens only absolute http or https addresses and silently ignores everything else.
        /// Failures to start the browser are logged.
        /// </summary>
        private void OpenUrl(string url)
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri)
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    return;
                }
                // UseShellExecute is false by default in .NET, and starting a URL needs the shell
                // to hand it to the default browser.
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex) { AppLog.Error("PopupLink", ex); }
        }

        /// <summary>
        /// The record is written after base.OnClosed. AppendAllText creates the file when it is
        /// missing.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            try
            {
                if (_dontShow != null && _dontShow.IsChecked == true && !string.IsNullOrEmpty(_popupId))
                {
                    // A write error is swallowed; the id is then not stored and the popup appears
                    // again at the next launch.
                    File.AppendAllText(SeenPath, _popupId + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}
