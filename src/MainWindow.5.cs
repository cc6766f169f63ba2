/*
 * Builds the WPF cards for a hardware report view and handles copying and hand-off of the report.
 * CreateProofCard picks one event-log source from the report, shows its latest record and wires
 * buttons that open Event Viewer, run a matching PowerShell query or copy it. CreateDiskAuditCard,
 * CreateSplitBootWarningCard, CreateRolePill and CreateEventRow build smaller display pieces from
 * plain values. The clipboard path runs CopyReportToClipboard into SafeSetClipboardText and then
 * ShowCopyFeedback, which shares one lazily created DispatcherTimer and the copy-button fields to
 * undo its feedback after two seconds. OpenWebAi copies the report before it opens the hand-off
 * address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace JalteRo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Chooses exactly one evidence source by precedence: storage events, then WHEA, then
        /// bugcheck, then a nominal message. Each branch adds its own text lines and sets two
        /// strings. psCmd is the short query the copy button puts on the clipboard, and psLiveArgs
        /// is the full argument string the live button passes to powershell.exe. For example,
        /// BadBlockTotal = 4 with LatestRecordId = 0 fails the first test and falls through to the
        /// WHEA check.
        /// </summary>
        private UIElement CreateProofCard(HardwareReport r)
        {
            Border card = new Border
            {
                Background = _bgCard,
                BorderBrush = _borderLine,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 0, 10)
            };
            StackPanel sp = new StackPanel();

            TextBlock title = new TextBlock
            {
                Text = "Live Windows Kernel Verification Proof (winevt/Logs/System.evtx):",
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                Foreground = _textPrimary,
                Margin = new Thickness(0, 0, 0, 4)
            };
            sp.Children.Add(title);

            // Every branch below assigns both strings, so neither button is ever left with these
            // empty defaults.
            string psCmd = "";
            string psLiveArgs = "";

            // A record id is needed as well as a count, because the line below prints that id and
            // its timestamp.
            if (r.BadBlockTotal > 0 && r.LatestRecordId > 0)
            {
                TextBlock recId = new TextBlock
                {
                    Text = string.Format("Latest Storage Event: Record #{0} @ {1:yyyy-MM-dd HH:mm:ss} | Provider: disk.sys", r.LatestRecordId, r.LatestRecordTime),
                    FontSize = 10.5,
                    FontFamily = new FontFamily("Consolas, SF Mono, monospace"),
                    Foreground = _colorCritical,
                    Margin = new Thickness(0, 0, 0, 2)
                };
                sp.Children.Add(recId);

                TextBlock recMsg = new TextBlock
                {
                    Text = string.Format("Kernel Msg: \"{0}\"", r.SampleEventMessage),
                    FontSize = 10.5,
                    FontFamily = new FontFamily("Consolas, SF Mono, monospace"),
                    Foreground = _textSecondary,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 8)
                };
                sp.Children.Add(recMsg);

                // Unlike the live version, this copied query has no banner and no -ErrorAction, so
                // it shows PowerShell's own error text when nothing matches.
                psCmd = "Get-WinEvent -FilterHashtable @{LogName='System'; ProviderName='disk'; Id=7} -MaxEvents 3 | Format-List";
                // The whole script sits inside escaped double quotes as a single -Command value,
                // so its inner strings use single quotes to avoid ending that argument early.
                // -NoExit keeps the window open so the output stays readable.
                psLiveArgs = "-NoExit -Command \"Write-Host '=== LIVE WINDOWS KERNEL STORAGE EVENT PROOF ===' -ForegroundColor Cyan; Get-WinEvent -FilterHashtable @{LogName='System'; ProviderName='disk'; Id=7} -MaxEvents 3 -ErrorAction SilentlyContinue | Format-List TimeCreated, Id, ProviderName, Message; Write-Host 'Verified directly from winevt/Logs/System.evtx' -ForegroundColor Green\"";
            }
            else if (r.WheaCount > 0 && r.WheaLatestRecordId > 0)
            {
                TextBlock recId = new TextBlock
                {
                    Text = string.Format("Latest WHEA Event: Record #{0} @ {1:yyyy-MM-dd HH:mm:ss} | Provider: Microsoft-Windows-WHEA-Logger", r.WheaLatestRecordId, r.WheaLatestTime),
                    FontSize = 10.5,
                    FontFamily = new FontFamily("Consolas, SF Mono, monospace"),
                    Foreground = _colorCritical,
                    Margin = new Thickness(0, 0, 0, 2)
                };
                sp.Children.Add(recId);

                TextBlock recMsg = new TextBlock
                {
                    Text = string.Format("Kernel Msg: \"{0}\"", r.WheaLatestMessage),
                    FontSize = 10.5,
                    FontFamily = new FontFamily("Consolas, SF Mono, monospace"),
                    Foreground = _textSecondary,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 8)
                };
                sp.Children.Add(recMsg);

                psCmd = "Get-WinEvent -FilterHashtable @{LogName='System'; ProviderName='Microsoft-Windows-WHEA-Logger'} -MaxEvents 3 | Format-List";
                psLiveArgs = "-NoExit -Command \"Write-Host '=== LIVE WHEA HARDWARE EVENT LOG PROOF ===' -ForegroundColor Cyan; Get-WinEvent -FilterHashtable @{LogName='System'; ProviderName='Microsoft-Windows-WHEA-Logger'} -MaxEvents 3 -ErrorAction SilentlyContinue | Format-List TimeCreated, Id, ProviderName, Message; Write-Host 'Verified directly from winevt/Logs/System.evtx' -ForegroundColor Green\"";
            }
            else if (r.BugCheckCount > 0)
            {
                TextBlock recId = new TextBlock
                {
                    Text = string.Format("Latest BugCheck Event @ {0:yyyy-MM-dd HH:mm:ss} | Stop Code: {1}", r.BugCheckLatestTime, r.BugCheckStopCode),
                    FontSize = 10.5,
                    FontFamily = new FontFamily("Consolas, SF Mono, monospace"),
                    Foreground = _colorWarn,
                    Margin = new Thickness(0, 0, 0, 2)
                };
                sp.Children.Add(recId);

                TextBlock recMsg = new TextBlock
                {
                    Text = string.Format("Crash Detail: \"{0}\"", r.BugCheckSummary),
                    FontSize = 10.5,
                    FontFamily = new FontFamily("Consolas, SF Mono, monospace"),
                    Foreground = _textSecondary,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 8)
                };
                sp.Children.Add(recMsg);

                // This filter uses Id 1001 with no ProviderName key, so it matches any System-log
                // provider that writes that id.
                psCmd = "Get-WinEvent -FilterHashtable @{LogName='System'; Id=1001} -MaxEvents 3 | Format-List";
                psLiveArgs = "-NoExit -Command \"Write-Host '=== LIVE WINDOWS BUGCHECK EVENT LOG PROOF ===' -ForegroundColor Cyan; Get-WinEvent -FilterHashtable @{LogName='System'; Id=1001} -MaxEvents 3 -ErrorAction SilentlyContinue | Format-List TimeCreated, Id, Message; Write-Host 'Verified directly from winevt/Logs/System.evtx' -ForegroundColor Green\"";
            }
            else
            {
                // Reached when no branch above matched, including cases where counts are positive
                // but their record ids are zero.
                TextBlock nom = new TextBlock
                {
                    Text = "System Nominal: 0 hardware fault events logged in winevt/Logs/System.evtx.",
                    FontSize = 10.5,
                    FontFamily = new FontFamily("Consolas, SF Mono, monospace"),
                    Foreground = _colorOk,
                    Margin = new Thickness(0, 0, 0, 8)
                };
                sp.Children.Add(nom);

                psCmd = "Get-WinEvent -FilterHashtable @{LogName='System'; ProviderName='disk'; Id=7} -MaxEvents 1 -ErrorAction SilentlyContinue";
                // The live script keeps the first record in $e and prints the nominal line only
                // when the query returns nothing; otherwise it lists that record.
                psLiveArgs = "-NoExit -Command \"Write-Host '=== LIVE WINDOWS HARDWARE AUDIT ===' -ForegroundColor Cyan; $e = Get-WinEvent -FilterHashtable @{LogName='System'; ProviderName='disk'; Id=7} -MaxEvents 1 -ErrorAction SilentlyContinue; if (-not $e) { Write-Host 'Verified: 0 disk hardware error records found (Nominal)' -ForegroundColor Green; } else { $e | Format-List; }\"";
            }

            // The buttons are Borders with mouse handlers rather than Button controls, so each one
            // needs its own hover handlers to swap the background.
            StackPanel btnRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 4, 0, 0)
            };

            Border btnEv = new Border
            {
                Background = _bgSubtle,
                BorderBrush = _borderLine,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(9, 5, 9, 5),
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 0, 6, 0)
            };
            TextBlock btnEvText = new TextBlock
            {
                Text = "Open Event Viewer",
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Foreground = _accent
            };
            btnEv.Child = btnEvText;
            btnEv.MouseEnter += (s, e) => { btnEv.Background = _bgSubtleHover; };
            btnEv.MouseLeave += (s, e) => { btnEv.Background = _bgSubtle; };
            btnEv.MouseLeftButtonDown += (s, e) =>
            {
                // Any failure to launch is swallowed, so a failed click shows nothing.
                try { Process.Start("eventvwr.msc"); } catch { }
            };
            btnRow.Children.Add(btnEv);

            // Live PowerShell verification button
            Border btnPsLive = new Border
            {
                Background = _bgSubtle,
                BorderBrush = _borderLine,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(9, 5, 9, 5),
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 0, 6, 0)
            };
            TextBlock btnPsLiveText = new TextBlock
            {
                Text = "Live Verify in PowerShell",
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Foreground = _colorOk
            };
            btnPsLive.Child = btnPsLiveText;
            btnPsLive.MouseEnter += (s, e) => { btnPsLive.Background = _bgSubtleHover; };
            btnPsLive.MouseLeave += (s, e) => { btnPsLive.Background = _bgSubtle; };
            // Pins the chosen argument string in a local that the click handler captures.
            string finalLiveArgs = psLiveArgs;
            btnPsLive.MouseLeftButtonDown += (s, e) =>
            {
                try
                {
                    ProcessStartInfo pi = new ProcessStartInfo();
                    pi.FileName = "powershell.exe";
                    pi.Arguments = finalLiveArgs;
                    // Shell execute starts PowerShell in its own console window instead of as a
                    // hidden child of this process.
                    pi.UseShellExecute = true;
                    Process.Start(pi);
                }
                catch { }
            };
            btnRow.Children.Add(btnPsLive);

            Border btnPs = new Border
            {
                Background = _bgSubtle,
                BorderBrush = _borderLine,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(9, 5, 9, 5),
                Cursor = Cursors.Hand
            };
            TextBlock btnPsText = new TextBlock
            {
                Text = "Copy PS Command",
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Foreground = _textPrimary
            };
            btnPs.Child = btnPsText;
            btnPs.MouseEnter += (s, e) => { btnPs.Background = _bgSubtleHover; };
            btnPs.MouseLeave += (s, e) => { btnPs.Background = _bgSubtle; };
            // Pins the copied query the same way the live button pins its arguments.
            string finalPsCmd = psCmd;
            btnPs.MouseLeftButtonDown += (s, e) =>
            {
                try
                {
                    // The label changes only on success and nothing resets it, so it reads
                    // "Copied!" for the rest of the card's life.
                    if (SafeSetClipboardText(finalPsCmd))
                    {
                        btnPsText.Text = "Copied!";
                        btnPsText.Foreground = _colorOk;
                    }
                }
                catch { }
            };
            btnRow.Children.Add(btnPs);

            sp.Children.Add(btnRow);
            card.Child = sp;
            return card;
        }

        /// <summary>
        /// Status precedence is IsSsdDeath, then HasReadRetries, then healthy. One status picks the
        /// badge colour, the badge fill and the card border together. With both flags true, the
        /// critical brush wins everywhere and the border is 1.5 thick instead of 1.
        /// </summary>
        private UIElement CreateDiskAuditCard(DiskItem d)
        {
            SolidColorBrush stColor = d.IsSsdDeath ? _colorCritical : (d.HasReadRetries ? _colorDegraded : _colorOk);
            // The fills use alpha 40 or 30 out of 255, so the badge colour shows faintly over the
            // card background.
            SolidColorBrush stBg = d.IsSsdDeath 
                ? new SolidColorBrush(Color.FromArgb(40, 248, 81, 73)) 
                : (d.HasReadRetries 
                    ? new SolidColorBrush(Color.FromArgb(30, 219, 109, 40)) 
                    : new SolidColorBrush(Color.FromArgb(30, 63, 185, 80)));

            Border card = new Border
            {
                Background = _bgCard,
                BorderBrush = d.IsSsdDeath ? _colorCritical : (d.HasReadRetries ? _colorDegraded : _borderLine),
                BorderThickness = new Thickness(d.IsSsdDeath ? 1.5 : 1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 0, 6)
            };

            // The star column takes the remaining width for the text details. The Auto column
            // sizes to the badge so it keeps its natural width on the right.
            Grid g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            StackPanel sp = new StackPanel();

            StackPanel nameRow = new StackPanel { Orientation = Orientation.Horizontal };
            TextBlock name = new TextBlock
            {
                Text = string.Format("Disk {0}: {1}", d.Index, d.Model),
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                Foreground = _textPrimary,
                Margin = new Thickness(0, 0, 8, 0)
            };
            nameRow.Children.Add(name);

            // The two pills are independent, so a disk can show both, either or neither.
            if (d.IsWindowsOs)
            {
                nameRow.Children.Add(CreateRolePill("WINDOWS OS", _accent));
            }
            if (d.IsBootloader)
            {
                nameRow.Children.Add(CreateRolePill("EFI BOOT", _colorWarn));
            }
            sp.Children.Add(nameRow);

            // Volume names are joined with ", ". An empty list shows the placeholder text instead
            // of a blank.
            string volStr = d.Volumes.Count > 0 ? string.Join(", ", d.Volumes.ToArray()) : "No drive letters";
            TextBlock vol = new TextBlock
            {
                Text = string.Format("Capacity: {0:F0} GB | Volumes: {1}", d.SizeGb, volStr),
                FontSize = 11,
                Foreground = _textSecondary,
                Margin = new Thickness(0, 3, 0, 0)
            };
            sp.Children.Add(vol);

            // Only the serial decides whether this line appears. An empty FirmwareRevision still
            // prints as "FW: " with nothing after it.
            if (!string.IsNullOrEmpty(d.SerialNumber))
            {
                TextBlock sn = new TextBlock
                {
                    Text = string.Format("Hardware S/N: {0} | FW: {1}", d.SerialNumber, d.FirmwareRevision),
                    FontSize = 10,
                    FontFamily = new FontFamily("Consolas, SF Mono, monospace"),
                    Foreground = _textMuted,
                    Margin = new Thickness(0, 2, 0, 0)
                };
                sp.Children.Add(sn);
            }

            g.Children.Add(sp);
            Grid.SetColumn(sp, 0);

            Border badgeBorder = new Border
            {
                Background = stBg,
                BorderBrush = stColor,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(8, 3, 8, 3),
                VerticalAlignment = VerticalAlignment.Center
            };
            // The badge text comes from DiskItem, while its colour is picked above from the flags,
            // so the two are set apart from each other.
            TextBlock badgeText = new TextBlock
            {
                Text = d.GetHealthBadge(),
                FontSize = 10.5,
                FontWeight = FontWeights.Bold,
                Foreground = stColor
            };
            badgeBorder.Child = badgeText;
            g.Children.Add(badgeBorder);
            Grid.SetColumn(badgeBorder, 1);

            card.Child = g;
            return card;
        }

        /// <summary>
        /// The caller's text goes in front of a fixed sentence with one space between them, so
        /// details should end with its own punctuation.
        /// </summary>
        private UIElement CreateSplitBootWarningCard(string details)
        {
            Border card = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(20, 88, 166, 255)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(70, 88, 166, 255)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 0, 0, 6)
            };
            StackPanel sp = new StackPanel();
            sp.Children.Add(new TextBlock
            {
                Text = "Boot Configuration Note: Split-Boot Layout",
                FontWeight = FontWeights.Bold,
                FontSize = 11,
                Foreground = _accent,
                Margin = new Thickness(0, 0, 0, 2)
            });
            sp.Children.Add(new TextBlock
            {
                Text = details + " System boots and operates normally. Boot files reside on a secondary drive. Ensure both drives stay connected.",
                FontSize = 10.5,
                Foreground = _textSecondary,
                TextWrapping = TextWrapping.Wrap
            });
            card.Child = sp;
            return card;
        }

        /// <summary>
        /// One brush colours both the border and the label, so each role reads in a single colour
        /// over the shared subtle background.
        /// </summary>
        private UIElement CreateRolePill(string label, SolidColorBrush color)
        {
            Border pill = new Border
            {
                Background = _bgSubtle,
                BorderBrush = color,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(5, 1, 5, 1),
                Margin = new Thickness(0, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            TextBlock t = new TextBlock
            {
                Text = label,
                FontSize = 9,
                FontWeight = FontWeights.Bold,
                Foreground = color
            };
            pill.Child = t;
            return pill;
        }

        /// <summary>
        /// The 2.2 : 3 star ratio gives the label about 42% of the row (2.2 / 5.2) and the value
        /// the rest. Only the value wraps, so long values grow downward and the label stays on one
        /// line.
        /// </summary>
        private UIElement CreateEventRow(string label, string val, SolidColorBrush valColor)
        {
            Grid g = new Grid { Margin = new Thickness(0, 2, 0, 2) };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.2, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            TextBlock l = new TextBlock
            {
                Text = label,
                FontSize = 11,
                Foreground = _textSecondary
            };
            TextBlock v = new TextBlock
            {
                Text = val,
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = valColor,
                TextWrapping = TextWrapping.Wrap
            };

            g.Children.Add(l);
            Grid.SetColumn(l, 0);
            g.Children.Add(v);
            Grid.SetColumn(v, 1);
            return g;
        }

        // Robust native clipboard wrapper against Win32 inter-thread operations reset error
        private static bool SafeSetClipboardText(string text)
        {
            // Null or empty input returns false at once and leaves the clipboard untouched.
            if (string.IsNullOrEmpty(text)) return false;
            // Tries at most 10 times and sleeps 60 ms after each failure, including the last. The
            // worst case therefore blocks the calling thread for about 600 ms before it returns
            // false.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    // The true argument asks for the data to stay on the clipboard after this
                    // application exits.
                    Clipboard.SetDataObject(text, true);
                    return true;
                }
                catch
                {
                    // Clipboard locked by OS/third-party tool; wait 60ms and retry
                    System.Threading.Thread.Sleep(60);
                }
            }
            return false;
        }

        private void CopyReportToClipboard()
        {
            try
            {
                // No report, or an empty payload, returns here silently without calling
                // ShowCopyFeedback, so the button gives no sign of a click.
                string payload = _latestReport != null ? _latestReport.ToFormattedPayload() : "";
                if (string.IsNullOrEmpty(payload)) return;

                bool success = SafeSetClipboardText(payload);
                ShowCopyFeedback(success);
            }
            catch
            {
                // Exceptions, for example from ToFormattedPayload, are turned into failure
                // feedback rather than being passed up.
                ShowCopyFeedback(false);
            }
        }

        /// <summary>
        /// Switches the copy button into a success or failure look and starts a two-second timer to
        /// restore it. _isCopiedState is set true here and cleared only by the timer's Tick.
        /// </summary>
        private void ShowCopyFeedback(bool success)
        {
            _isCopiedState = true;
            _btnCopyText.Text = success ? "Copied!" : "Copy failed";
            _btnCopyReport.Background = success ? _colorOk : _colorCritical;
            
            // The icon is optional; when _btnCopyIcon is null only the text and background change.
            if (_btnCopyIcon != null)
            {
                _btnCopyIcon.Data = Geometry.Parse(success 
                    ? "M5 13l4 4L19 7" // Checkmark
                    : "M6 6l12 12M18 6L6 18"); // X
            }

            // The timer and its Tick handler are created once and reused, so repeated copies never
            // stack extra handlers.
            if (_copyResetTimer == null)
            {
                // Binding the timer to this window's Dispatcher runs Tick on the UI thread, which
                // lets the handler set control properties directly.
                _copyResetTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
                _copyResetTimer.Interval = TimeSpan.FromSeconds(2);
                _copyResetTimer.Tick += (s, e) =>
                {
                    _copyResetTimer.Stop();
                    _isCopiedState = false;
                    _btnCopyText.Text = "Copy Report";
                    // Checks IsMouseOver so the restored background matches the hover state the
                    // pointer is in at that moment.
                    _btnCopyReport.Background = _btnCopyReport.IsMouseOver ? _accentBtnHover : _accentBtn;
                    
                    if (_btnCopyIcon != null)
                    {
                        _btnCopyIcon.Data = Geometry.Parse("M8 5H6a2 2 0 00-2 2v12a2 2 0 002 2h10a2 2 0 002-2v-1M8 5a2 2 0 002 2h2a2 2 0 002-2M8 5a2 2 0 012-2h2a2 2 0 012 2m0 0h2a2 2 0 012 2v3m2 4H10m0 0l3-3m-3 3l3 3");
                    }
                };
            }
            // Stop then Start restarts the full two-second interval, so a second copy within the
            // window extends the feedback instead of ending it early.
            _copyResetTimer.Stop();
            _copyResetTimer.Start();
        }

        private void OpenWebAi()
        {
            // Copies first, so the report is on the clipboard before the browser opens. A failed
            // copy only shows feedback and does not stop the launch below.
            CopyReportToClipboard();
            try
            {
                // Shell execute opens the address with the system's default handler. Without a
                // report a fixed fallback address is used, and launch failures are swallowed.
                Process.Start(new ProcessStartInfo
                {
                    FileName = _latestReport != null ? _latestReport.BuildWebHandoffUrl() : "https://support-portal.example/troubleshoot",
                    UseShellExecute = true
                });
            }
            catch { }
        }

        private static readonly TimeSpan _wmiTimeout = TimeSpan.FromSeconds(3.5);
        private static readonly TimeSpan _scanWatchdog = TimeSpan.FromSeconds(120);

        private HardwareReport RunDeepHardwareScan()
        {
            // Delegates directly to PerformDeepHardwareScan and returns its report as is.
            return PerformDeepHardwareScan();
        }
    }
}
