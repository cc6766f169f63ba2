/*
 * Builds parts of the main window in code, switches between the scan and privacy tabs, sends
 * progress and log text to the UI from any thread, and gathers disk health for a scan.
 * PopulateSmartHealth fills DiskItem entries keyed by disk index in stages: health and reliability
 * counters from the storage WMI namespace, then Win32_DiskDrive status, then raw ATA SMART through
 * SataSmartIoctlReader. Later stages mostly fill only the gaps left by earlier ones. Each searcher
 * query runs through WmiGet so the shared timeout applies, and each stage reports through
 * AppendLog, which marshals to the dispatcher thread so it can be called from a scan worker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace JalteRo
{
    public partial class MainWindow : Window
    {
        // ═══ NATIVE WPF COMPONENT BUILDERS ═══

        private UIElement CreateBoundItem(string symbol, SolidColorBrush color, string label)
        {
            // Returns a single row: the symbol with a trailing space in bold in the given colour,
            // then the label at 10.5 in the primary text brush. The 2-unit top and bottom margin
            // spaces out stacked items.
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            panel.Children.Add(new TextBlock { Text = symbol + " ", FontWeight = FontWeights.Bold, Foreground = color });
            panel.Children.Add(new TextBlock { Text = label, FontSize = 10.5, Foreground = _textPrimary });
            return panel;
        }

        /// <summary>
        /// Builds the footer bar as a card-coloured Border with only a top divider line, holding a
        /// two-column grid.
        /// </summary>
        private UIElement CreateStatusFooter()
        {
            Border footer = new Border
            {
                Background = _bgCard,
                BorderBrush = _borderLine,
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(16, 9, 16, 9)
            };

            Grid ft = new Grid();
            // The star column takes all leftover width, which pushes the Auto-sized label panel to
            // the footer's right edge.
            ft.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ft.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            TextBlock txtFeatures = new TextBlock
            {
                Text = "Engine: WMI / CIM v3",
                FontSize = 10.5,
                Foreground = _textMuted,
                FontFamily = new FontFamily("Consolas, monospace")
            };

            StackPanel pnLabels = new StackPanel { Orientation = Orientation.Horizontal };
            TextBlock txtRam = new TextBlock { Text = "Memory: 8.4 MB   ", FontSize = 10.5, Foreground = _textSecondary };
            TextBlock txtOnline = new TextBlock { Text = "Offline Safe", FontSize = 10.5, Foreground = _colorOk, FontWeight = FontWeights.Medium };
            pnLabels.Children.Add(txtRam);
            pnLabels.Children.Add(txtOnline);

            // Grid.SetColumn is an attached property, so setting it after adding the child still
            // places the child correctly.
            ft.Children.Add(txtFeatures);
            Grid.SetColumn(txtFeatures, 0);
            ft.Children.Add(pnLabels);
            Grid.SetColumn(pnLabels, 1);

            footer.Child = ft;
            return footer;
        }

        // ═══ TAB SWITCHING ═══

        private void SwitchTab(bool isScan)
        {
            // The selected tab button gets the card background, accent text and SemiBold weight,
            // and the other gets a transparent background, secondary text and Medium weight.
            if (isScan)
            {
                _btnTabScanBorder.Background = _bgCard;
                _btnTabScanText.Foreground = _accent;
                _btnTabScanText.FontWeight = FontWeights.SemiBold;

                _btnTabPrivacyBorder.Background = Brushes.Transparent;
                _btnTabPrivacyText.Foreground = _textSecondary;
                _btnTabPrivacyText.FontWeight = FontWeights.Medium;

                // Only a return from Privacy changes the view, since a click on the open scan tab
                // keeps what it shows. The return restores whatever state the scan tab was in: the
                // scanning view while a scan runs, the results once a scan has given them, else idle.
                if (_viewPrivacy.Visibility == Visibility.Visible)
                {
                    _viewPrivacy.Visibility = Visibility.Collapsed;
                    // A running scan takes priority over a stored report. For example, if no scan
                    // is running and _latestReport is set from an earlier scan, the results view
                    // comes back.
                    Grid scanTabView = _isScanning ? _viewScanning : _latestReport != null ? _viewResults : _viewIdle;
                    scanTabView.Visibility = Visibility.Visible;
                }
            }
            else
            {
                _btnTabPrivacyBorder.Background = _bgCard;
                _btnTabPrivacyText.Foreground = _accent;
                _btnTabPrivacyText.FontWeight = FontWeights.SemiBold;

                _btnTabScanBorder.Background = Brushes.Transparent;
                _btnTabScanText.Foreground = _textSecondary;
                _btnTabScanText.FontWeight = FontWeights.Medium;

                // All three scan-tab views are hidden, so the scan view state is decided again from
                // _isScanning and _latestReport when switching back.
                _viewIdle.Visibility = Visibility.Collapsed;
                _viewScanning.Visibility = Visibility.Collapsed;
                _viewResults.Visibility = Visibility.Collapsed;
                _viewPrivacy.Visibility = Visibility.Visible;
            }
        }

        // ═══ REAL-TIME PROGRESS & LOGGING ═══

        private void ReportProgress(int pct, string status)
        {
            // Calls from a worker thread are posted to the UI thread at Background priority
            // without waiting, so progress updates queue behind input and rendering.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ReportProgress(pct, status)), DispatcherPriority.Background);
                return;
            }

            // Clamps pct to 0..100, so 130 becomes 100 and -5 becomes 0.
            if (pct < 0) pct = 0;
            if (pct > 100) pct = 100;
            // The bar only moves forward, and the text shows the bar's value rather than pct. For
            // example, with the bar at 60, a pct of 40 leaves the bar alone and the text reads
            // 60%.
            if (pct >= _scanProgressBar.Value)
                _scanProgressBar.Value = pct;
            _scanPctText.Text = string.Format("{0}%", (int)_scanProgressBar.Value);
            // A null or empty status keeps the previous status text, so callers can push only a
            // percentage.
            if (!string.IsNullOrEmpty(status))
                _scanStatusText.Text = status;
        }

        private void AppendLog(string tag, string msg)
        {
            // Posted at default priority and without waiting, unlike ReportProgress, which uses
            // Background. Lines sent from one thread keep their order because same-priority
            // dispatcher calls run in order.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => AppendLog(tag, msg)));
                return;
            }

            // Each line holds the local time to the millisecond, the tag and the message in
            // brackets, and ends with CRLF.
            string line = string.Format("[{0}] [{1}] {2}\r\n", DateTime.Now.ToString("HH:mm:ss.fff"), tag, msg);
            _logTerminal.AppendText(line);
            // Keeps the newest line in view after each append.
            _logTerminal.ScrollToEnd();
        }

        // ═══ WMI HELPERS ═══

        private static ManagementObjectCollection WmiGet(ManagementObjectSearcher mos)
        {
            return WmiGet(mos, _wmiTimeout);
        }

        private static ManagementObjectCollection WmiGet(ManagementObjectSearcher mos, TimeSpan timeout)
        {
            // Sets these options on the searcher itself. Other options the caller set are kept,
            // and the changed options also apply to later Get calls on the same searcher.
            if (mos.Options == null)
                mos.Options = new EnumerationOptions();
            mos.Options.Timeout = timeout;
            // ReturnImmediately with Rewindable off gives a forward-only collection that can be
            // walked once, which is how each caller here uses it.
            mos.Options.ReturnImmediately = true;
            mos.Options.Rewindable = false;
            return mos.Get();
        }

        // ═══ SMART HEALTH ═══

        private string PopulateSmartHealth(Dictionary<int, DiskItem> diskMap)
        {
            // source names the last stage that supplied data and is returned to the caller. It
            // stays Unavailable if no stage produced anything.
            string source = "Unavailable";
            // storageScope stays non-null only if the first storage query finished without
            // throwing, and that is what gates the reliability counter stage.
            ManagementScope storageScope = null;

            // Primary: MSFT_PhysicalDisk health status (Win8/10/11)
            try
            {
                storageScope = new ManagementScope(@"root\Microsoft\Windows\Storage");
                storageScope.Options = new ConnectionOptions();
                storageScope.Options.Timeout = _wmiTimeout;
                storageScope.Connect();
                using (ManagementObjectSearcher mosPd = new ManagementObjectSearcher(storageScope, new ObjectQuery("SELECT DeviceId, HealthStatus FROM MSFT_PhysicalDisk")))
                using (ManagementObjectCollection colPd = WmiGet(mosPd))
                {
                    foreach (ManagementObject oPd in colPd)
                    {
                        try
                        {
                            int pdIndex;
                            // DeviceId is parsed as text. Non-numeric ids and disks missing from
                            // diskMap are skipped, and the finally still disposes the object.
                            if (oPd["DeviceId"] == null || !int.TryParse(oPd["DeviceId"].ToString(), out pdIndex)) continue;
                            if (!diskMap.ContainsKey(pdIndex)) continue;
                            // A missing HealthStatus becomes 5, which falls to the default case
                            // and reads as Unknown.
                            ushort health = oPd["HealthStatus"] != null ? Convert.ToUInt16(oPd["HealthStatus"]) : (ushort)5;
                            string healthText;
                            switch (health)
                            {
                                case 0: healthText = "Healthy"; break;
                                case 1: healthText = "Warning"; break;
                                case 2: healthText = "Unhealthy"; break;
                                default: healthText = "Unknown"; break;
                            }
                            diskMap[pdIndex].SmartHealthStatus = healthText;
                            source = "MSFT_PhysicalDisk";
                        }
                        finally { oPd.Dispose(); }
                    }
                }
            }
            catch (UnauthorizedAccessException uex)
            {
                // Clearing storageScope on any failure skips the reliability counter stage, which
                // uses the same namespace.
                storageScope = null;
                AppendLog("WARN", "Storage namespace access denied, using Win32_DiskDrive fallback: " + uex.Message);
            }
            catch (ManagementException mex)
            {
                storageScope = null;
                AppendLog("WARN", string.Format("MSFT_PhysicalDisk unavailable ({0}), using Win32_DiskDrive fallback", mex.ErrorCode));
            }
            catch (Exception ex)
            {
                storageScope = null;
                AppendLog("WARN", "MSFT_PhysicalDisk query failed, using Win32_DiskDrive fallback: " + ex.Message);
            }

            // Reliability counters: wear, temperature, power-on hours, uncorrected read errors
            if (storageScope != null)
            {
                try
                {
                    // Reads MSFT_PhysicalDisk again so each disk object can follow its association
                    // to MSFT_StorageReliabilityCounter through GetRelated.
                    using (ManagementObjectSearcher mosRel = new ManagementObjectSearcher(storageScope, new ObjectQuery("SELECT * FROM MSFT_PhysicalDisk")))
                    using (ManagementObjectCollection colRel = WmiGet(mosRel))
                    {
                        foreach (ManagementObject oRel in colRel)
                        {
                            try
                            {
                                int relIndex;
                                if (oRel["DeviceId"] == null || !int.TryParse(oRel["DeviceId"].ToString(), out relIndex)) continue;
                                if (!diskMap.ContainsKey(relIndex)) continue;
                                DiskItem relDisk = diskMap[relIndex];
                                using (ManagementObjectCollection colCounters = oRel.GetRelated("MSFT_StorageReliabilityCounter"))
                                {
                                    foreach (ManagementBaseObject counter in colCounters)
                                    {
                                        try
                                        {
                                            if (counter["Wear"] != null)
                                                relDisk.SmartWearPercent = Convert.ToInt32(counter["Wear"]);
                                            if (counter["Temperature"] != null)
                                            {
                                                int tempC = Convert.ToInt32(counter["Temperature"]);
                                                // Temperatures outside 1..149 are ignored. For
                                                // example, a reading of 0 leaves the field null, so
                                                // the IOCTL stage may fill it.
                                                if (tempC > 0 && tempC < 150)
                                                    relDisk.SmartTemperatureCelsius = tempC;
                                            }
                                            if (counter["PowerOnHours"] != null)
                                                relDisk.SmartPowerOnHours = Convert.ToInt64(counter["PowerOnHours"]);
                                            if (counter["ReadErrorsUncorrected"] != null)
                                                relDisk.SmartReadErrorsUncorrected = Convert.ToInt64(counter["ReadErrorsUncorrected"]);
                                            source = "MSFT_StorageReliabilityCounter";
                                            // Only the first related counter object is read per
                                            // disk; the break still runs the finally, so that
                                            // object is disposed.
                                            break;
                                        }
                                        finally { counter.Dispose(); }
                                    }
                                }
                            }
                            finally { oRel.Dispose(); }
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    AppendLog("INFO", "Reliability counters need Administrator. Wear, temperature and power-on hours skipped.");
                }
                catch (ManagementException mex)
                {
                    // Access denied can also arrive as a ManagementException status, so it gets
                    // the same INFO message as UnauthorizedAccessException.
                    if (mex.ErrorCode == ManagementStatus.AccessDenied)
                        AppendLog("INFO", "Reliability counters need Administrator. Wear, temperature and power-on hours skipped.");
                    else
                        AppendLog("WARN", "MSFT_StorageReliabilityCounter query failed: " + mex.ErrorCode);
                }
                catch (Exception ex)
                {
                    AppendLog("WARN", "MSFT_StorageReliabilityCounter query failed: " + ex.Message);
                }
            }

            // Fallback: Win32_DiskDrive.Status for disks still without a health verdict (Win7)
            bool needStatusFallback = false;
            foreach (DiskItem di in diskMap.Values)
            {
                // Only the exact string Unknown counts as lacking a verdict, and one such disk is
                // enough to run the query for all disks.
                if (di.SmartHealthStatus == "Unknown") { needStatusFallback = true; break; }
            }

            if (needStatusFallback)
            {
                try
                {
                    // Runs in the default local WMI namespace, not the storage scope used above.
                    using (ManagementObjectSearcher mosStatus = new ManagementObjectSearcher("SELECT Index, Status FROM Win32_DiskDrive"))
                    using (ManagementObjectCollection colStatus = WmiGet(mosStatus))
                    {
                        foreach (ManagementObject oStatus in colStatus)
                        {
                            try
                            {
                                if (oStatus["Index"] == null) continue;
                                // Win32_DiskDrive Index is matched against the same diskMap keys
                                // that MSFT_PhysicalDisk DeviceId used.
                                int statusIndex = Convert.ToInt32(oStatus["Index"]);
                                if (!diskMap.ContainsKey(statusIndex)) continue;
                                DiskItem statusDisk = diskMap[statusIndex];
                                // Disks that already got a verdict from the storage namespace are
                                // left alone.
                                if (statusDisk.SmartHealthStatus != "Unknown") continue;
                                string driveStatus = oStatus["Status"] != null ? oStatus["Status"].ToString().Trim() : "";
                                // Pred Fail maps to Warning, and Error or Degraded map to
                                // Unhealthy. Any other status, including OK, leaves Unknown in
                                // place, yet still marks Win32_DiskDrive as the source if no
                                // earlier stage set one.
                                if (driveStatus.Equals("Pred Fail", StringComparison.OrdinalIgnoreCase))
                                    statusDisk.SmartHealthStatus = "Warning";
                                else if (driveStatus.Equals("Error", StringComparison.OrdinalIgnoreCase) || driveStatus.Equals("Degraded", StringComparison.OrdinalIgnoreCase))
                                    statusDisk.SmartHealthStatus = "Unhealthy";
                                if (source == "Unavailable")
                                    source = "Win32_DiskDrive";
                            }
                            finally { oStatus.Dispose(); }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppendLog("WARN", "Win32_DiskDrive status fallback failed: " + ex.Message);
                }
            }

            // Fallback: raw ATA SMART via IOCTL for disks missing wear, temperature or hours
            bool needIoctl = false;
            foreach (DiskItem di in diskMap.Values)
            {
                // Missing read-error counts alone do not trigger this stage. One disk lacking
                // wear, temperature or hours sends every disk through it.
                if (!di.SmartWearPercent.HasValue || !di.SmartTemperatureCelsius.HasValue || !di.SmartPowerOnHours.HasValue)
                {
                    needIoctl = true;
                    break;
                }
            }

            if (needIoctl)
            {
                foreach (DiskItem di in diskMap.Values)
                {
                    try
                    {
                        // A null result means nothing was read for this disk index, and the disk
                        // is skipped.
                        SataSmartIoctlReader.SmartData smart = SataSmartIoctlReader.ReadPhysicalDrive(di.Index);
                        if (smart == null) continue;
                        // Values already set by WMI win, so IOCTL values only fill fields that are
                        // still null.
                        if (!di.SmartWearPercent.HasValue && smart.HasWear)
                            di.SmartWearPercent = smart.WearPercent;
                        if (!di.SmartTemperatureCelsius.HasValue && smart.HasTemp)
                            di.SmartTemperatureCelsius = smart.TemperatureCelsius;
                        if (!di.SmartPowerOnHours.HasValue && smart.HasHours)
                            di.SmartPowerOnHours = smart.PowerOnHours;
                        if (!di.SmartReadErrorsUncorrected.HasValue && smart.HasUncorrectable)
                            di.SmartReadErrorsUncorrected = smart.UncorrectableErrors;
                        // Any reallocated sectors lower Healthy or Unknown to Warning but leave
                        // Unhealthy as it is.
                        if (smart.HasReallocated && smart.ReallocatedSectors > 0L)
                        {
                            // A null uncorrected count becomes 0 here, so the disk carries a
                            // read-error figure even when none was read.
                            di.SmartReadErrorsUncorrected = di.SmartReadErrorsUncorrected ?? 0L;
                            if (di.SmartHealthStatus == "Healthy" || di.SmartHealthStatus == "Unknown")
                                di.SmartHealthStatus = "Warning";
                            AppendLog("WARN", string.Format("Disk {0} SMART: {1} reallocated sectors (media wear)", di.Index, smart.ReallocatedSectors));
                        }
                        if (smart.HasWear || smart.HasTemp || smart.HasHours)
                        {
                            // The reliability counter label is kept if that stage succeeded. A
                            // disk that gives only reallocated or uncorrectable counts does not
                            // change the source.
                            if (source != "MSFT_StorageReliabilityCounter")
                                source = "ATA SMART (IOCTL)";
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one disk is logged, and the loop continues with the next
                        // disk.
                        AppendLog("INFO", string.Format("Disk {0} IOCTL SMART unavailable: {1}", di.Index, ex.Message));
                    }
                }
            }

            // The final pass logs each disk: Unhealthy or any uncorrected read error gives CRIT,
            // otherwise Warning gives WARN, and wear is checked separately.
            foreach (DiskItem di in diskMap.Values)
            {
                long uncorrected = di.SmartReadErrorsUncorrected ?? 0L;
                // For example, a Healthy disk with 3 uncorrected errors logs a CRIT line reading
                // SMART = Healthy (3 uncorrected read errors).
                if (di.SmartHealthStatus == "Unhealthy" || uncorrected > 0L)
                    AppendLog("CRIT", string.Format("Disk {0} SMART = {1} ({2} uncorrected read errors)", di.Index, di.SmartHealthStatus, uncorrected));
                else if (di.SmartHealthStatus == "Warning")
                    AppendLog("WARN", string.Format("Disk {0} SMART = Warning (predictive failure)", di.Index));

                // Wear of 90 or more adds a WARN line. For example, 92 logs wear at 92% of rated
                // endurance.
                if (di.SmartWearPercent.HasValue && di.SmartWearPercent.Value >= 90)
                    AppendLog("WARN", string.Format("Disk {0} wear at {1}% of rated endurance", di.Index, di.SmartWearPercent.Value));
            }

            return source;
        }
    }
}
