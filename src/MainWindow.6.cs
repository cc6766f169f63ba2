/*
 * Runs the hardware diagnostic when the Start button is clicked. It resets the scanning view and
 * runs the scan on a background task under a watchdog timeout. It then writes each part of the
 * returned HardwareReport to the log terminal with a severity tag, fills the results view and
 * shows it. The _isScanning flag rejects overlapping clicks and is cleared on every exit path.
 * Only a successful scan updates _latestReport. A timeout or failure leaves the scanning view on
 * screen with a status message.
 */
using System;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Media3D;

namespace JalteRo
{
    public partial class MainWindow : Window
    {
        private async void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            // The handler runs on the UI thread, and nothing is awaited before the flag is set, so
            // a second click cannot slip in between the check and the assignment.
            if (_isScanning) return;
            _isScanning = true;

            try
            {
                _viewIdle.Visibility = Visibility.Collapsed;
                _viewResults.Visibility = Visibility.Collapsed;
                _viewPrivacy.Visibility = Visibility.Collapsed;
                _viewScanning.Visibility = Visibility.Visible;

                _logTerminal.Text = "";
                _scanProgressBar.Value = 0;
                _scanPctText.Text = "0%";
                _scanStatusText.Text = "Starting local system scan...";

                AppendLog("INIT", "Local system scan initialized (WMI timeout 3.5 s per query)");

                // Task.Run keeps the slow WMI and event-log queries off the UI thread. The await
                // below resumes on the dispatcher, so the controls can be touched afterwards.
                Task<HardwareReport> scanTask = Task.Run(() => RunDeepHardwareScan());
                // WhenAny only reports which task finished first. On timeout the scan task is not
                // stopped here; its eventual result is simply never read.
                Task completed = await Task.WhenAny(scanTask, Task.Delay(_scanWatchdog));

                if (!ReferenceEquals(completed, scanTask))
                {
                    AppendLog("CRIT", string.Format("Scan exceeded {0} s watchdog. A device or driver is not responding.",
                        (int)_scanWatchdog.TotalSeconds));
                    _scanStatusText.Text = "Scan timed out. A storage device or driver may be hung.";
                    return;
                }

                // IsFaulted is tested first because reading Result on a faulted task throws. A
                // cancelled task is not faulted, so its Result would throw into the catch block
                // below.
                if (scanTask.IsFaulted || scanTask.Result == null)
                {
                    // GetBaseException unwraps the AggregateException from the task to the
                    // innermost error. When the task succeeded but returned null, there is no
                    // exception, and the fixed text is used.
                    string err = scanTask.Exception != null ? scanTask.Exception.GetBaseException().Message : "no report returned";
                    AppendLog("CRIT", "Scan failed: " + err);
                    _scanStatusText.Text = "Scan failed. See log for details.";
                    return;
                }

                HardwareReport report = scanTask.Result;
                // Stored only after the timeout and failure checks, so a failed or timed-out run
                // leaves the previous report in place.
                _latestReport = report;

                ReportProgress(97, "Assembling telemetry...");
                AppendLog("OK", "CPU: " + report.Cpu);
                // The motherboard line is skipped when the product is empty or the literal
                // "Unknown".
                if (!string.IsNullOrEmpty(report.BoardProduct) && report.BoardProduct != "Unknown")
                {
                    AppendLog("OK", "Motherboard: " + report.BoardManufacturer + " " + report.BoardProduct + " (BIOS " + report.BiosVersion + ", " + report.BootMode + ")");
                }
                AppendLog("OK", "RAM: " + report.Ram);
                if (report.HasBattery)
                {
                    AppendLog("OK", "Battery: " + report.BatterySummary + " | Chassis: " + report.ChassisType);
                }
                AppendLog("OK", "GPU: " + report.Gpu);
                foreach (var d in report.Disks)
                {
                    // F0 rounds the size to whole gigabytes, for example 476.9 becomes "477".
                    AppendLog("DISK", string.Format("Disk {0}: {1} ({2:F0} GB) [{3}]", d.Index, d.Model, d.SizeGb, d.GetHealthBadge()));
                    if (!string.IsNullOrEmpty(d.SerialNumber))
                    {
                        AppendLog("INFO", string.Format("  Disk {0} S/N: {1} (FW: {2})", d.Index, d.SerialNumber, d.FirmwareRevision));
                    }
                }

                if (report.SplitBootDetected) AppendLog("INFO", "Boot configuration: " + report.SplitBootDetails);
                if (report.BadBlockTotal > 0)
                {
                    // N0 adds group separators by the current culture, so 12345 prints as "12,345"
                    // in English locales. The PROOF line needs a positive record id.
                    AppendLog("CRIT", string.Format("CRITICAL: {0:N0} BAD BLOCK EVENTS found on {1}!", report.BadBlockTotal, report.BadBlockTargetDevice));
                    if (report.LatestRecordId > 0)
                    {
                        AppendLog("PROOF", string.Format("Live Storage Record #{0} @ {1:HH:mm:ss} -> \"{2}\"", report.LatestRecordId, report.LatestRecordTime, report.SampleEventMessage));
                    }
                }
                else
                {
                    AppendLog("OK", "Event Log: 0 disk bad blocks detected (Nominal)");
                }
                if (report.WheaCount > 0)
                {
                    AppendLog("CRIT", string.Format("WHEA FAULT: {0} machine check error events detected ({1})", report.WheaCount, report.WheaSummary));
                }
                else
                {
                    AppendLog("OK", "WHEA Architecture: 0 machine check errors (Nominal)");
                }
                if (report.BugCheckCount > 0) AppendLog("WARN", string.Format("BugCheck BSOD: {0} ({1} recorded)", report.BugCheckSummary, report.BugCheckCount));
                else AppendLog("OK", "BugCheck Log: 0 BSOD crashes detected (Nominal)");

                if (report.DisplayTdrCount > 0) AppendLog("WARN", string.Format("Display TDR: {0} ({1})", report.DisplayTdrCount, report.DisplayTdrSummary));
                if (report.KernelPowerEvents > 0) AppendLog("WARN", string.Format("Kernel-Power: {0} unexpected freeze reboots detected", report.KernelPowerEvents));
                if (report.AppCrashes > 0) AppendLog("WARN", string.Format("Application Crashes: {0} ({1})", report.AppCrashes, report.AppCrashSummary));
                // The test is >= 0, so only a negative score is left out, and a score of 0 is
                // still logged.
                if (report.SystemReliabilityScore >= 0) AppendLog("STAB", "Windows Reliability Index: " + report.SystemReliabilitySummary);
                if (report.CpuThrottleCount > 0) AppendLog("WARN", string.Format("CPU Thermal/Firmware Throttling: {0} clock limit events logged!", report.CpuThrottleCount));
                if (report.PnpDeviceErrors.Count > 0)
                {
                    AppendLog("WARN", string.Format("Device Manager: {0} hardware faults detected ({1})", report.PnpDeviceErrors.Count, string.Join(", ", report.PnpDeviceErrors.ToArray())));
                }

                // Nothing is logged about memory diagnostics unless a run was recorded; pass or
                // fail is reported only then.
                if (report.MemDiagRan)
                {
                    if (report.MemDiagFailed) AppendLog("CRIT", "Windows Memory Diagnostic: DEFECTIVE RAM STICK DETECTED!");
                    else AppendLog("OK", "Windows Memory Diagnostic: Passed (0 memory faults)");
                }
                if (report.LowMemoryEvents > 0) AppendLog("WARN", string.Format("Low Virtual Memory: {0} OOM events ({1})", report.LowMemoryEvents, report.LowMemorySummary));
                if (report.CmosClockDriftDetected) AppendLog("WARN", "Motherboard RTC Clock: Real-time clock reset logged (Dead CR2032 CMOS battery suspected)");
                if (report.DeadAutoServices.Count > 0) AppendLog("WARN", string.Format("Dead Auto Services: {0}", string.Join(", ", report.DeadAutoServices.ToArray())));
                // This line is written unconditionally, even when the values are empty. TRIM is
                // shown as Enabled or Disabled from the boolean.
                AppendLog("INFO", string.Format("Firmware / Security: {0} | Secure Boot: {1} | C: {2} | TRIM: {3}", 
                    report.TpmStatus, report.SecureBootStatus, report.BitLockerStatus, report.SsdTrimEnabled ? "Enabled" : "Disabled"));

                ReportProgress(100, "Diagnostic scan complete");
                AppendLog("DONE", "Telemetry assembled successfully");
                AppendLog("SCORE", string.Format("prisano Score: {0}/100 ({1}) [{2}]", 
                    report.PrisanoScore, report.PrisanoScoreLabel, report.PrisanoTier));
                if (!string.IsNullOrEmpty(report.OperationalStatusText))
                {
                    AppendLog("INFO", report.OperationalStatusText);
                }
                if (!string.IsNullOrEmpty(report.VerdictLabel))
                {
                    // The verdict is tagged CRIT only when a tier-1 hardware fault is flagged, and
                    // INFO otherwise.
                    AppendLog(report.HasTier1HardwareFault ? "CRIT" : "INFO", report.VerdictLabel + ". " + report.VerdictAdvice);
                }
                if (report.XmpDisabledSuspected) AppendLog("WARN", report.XmpSummary);

                // Waits 350 ms, so the finished progress and log stay visible before the view
                // switches.
                await Task.Delay(350);
                // The results are filled in before the results view is made visible, so it never
                // appears half-populated.
                PopulateResults(report);
                _viewScanning.Visibility = Visibility.Collapsed;
                // An open Privacy tab stays alone on screen; SwitchTab shows these results on the
                // way back to the scan tab.
                if (_viewPrivacy.Visibility != Visibility.Visible)
                    _viewResults.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // Without this catch, an exception from an async void handler would be rethrown on
                // the dispatcher instead of being reported in the log.
                AppendLog("CRIT", "Unexpected scan error: " + ex.Message);
                _scanStatusText.Text = "Scan failed. See log for details.";
            }
            finally
            {
                // This runs after the timeout and failure returns as well, so the Start button
                // works again after any outcome.
                _isScanning = false;
            }
        }
    }
}
