/*
 * Turns a finished HardwareReport into the results screen and supplies the parsing helpers used to
 * build such reports. The static helpers read a rated RAM speed out of a module part number, pull
 * a numeric field out of an event-log record, and turn a bug-check code into readable text.
 * PopulateResults fills, in order, the header, the four component tiles, the verdict card, the
 * disk cards, the event metric rows, the proof card, the QR card, the memory-test button and the
 * raw payload preview. It clears each container before refilling it, so calling it again replaces
 * what an earlier call drew instead of adding to it. ScheduleMemoryDiagnostic and PopulateQrCard
 * catch their own exceptions and report them through AppendLog.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Windows.Media.Effects;

namespace JalteRo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Tries five part-number patterns in a fixed order against the trimmed, upper-cased text
        /// and returns on the first pattern that matches. If that match gives a speed outside the
        /// accepted range, the method returns 0 without trying the later patterns. Empty, null or
        /// unrecognised input also gives 0, which callers treat as unknown. Example: "kf3600c18"
        /// becomes "KF3600C18", the first pattern captures 3600, and 3600 is returned.
        /// </summary>
        private static uint ParseRatedSpeedFromPartNumber(string part)
        {
            if (string.IsNullOrEmpty(part)) return 0;
            // Upper-casing lets patterns written only in capitals match lower-case input, and
            // trimming keeps leading spaces from defeating the ^ anchor each pattern uses.
            string p = part.Trim().ToUpperInvariant();
            try
            {
                // KFxxx(x)C: speed in 3 or 4 digits (3 digits are tens of MT/s)
                var mKingston = Regex.Match(p, @"^KF(\d{3,4})C");
                // Three captured digits are read as tens of MT/s: "KF436C17" captures 436, which
                // is below 1000 and becomes 4360. Four digits such as 3600 are kept as they are.
                if (mKingston.Success) return uint.TryParse(mKingston.Groups[1].Value, out uint kt) ? SaneDdrSpeed(kt < 1000 ? kt * 10 : kt) : 0;

                // CMxxxxGX4M2A3200-style: speed after the module count
                var mCru = Regex.Match(p, @"^CM[A-Z]{1,4}\d+GX[45]M\d[A-Z](\d{4})");
                // The four digits after the module count and one letter are the speed. Example:
                // "CMAB16GX4M2A3600" matches CM, AB, 16, GX4, M2, A and captures 3600.
                if (mCru.Success) return uint.TryParse(mCru.Groups[1].Value, out uint cr) ? SaneDdrSpeed(cr) : 0;

                // F4-3200C / F5-6000J style
                var mGsk = Regex.Match(p, @"^F[45]-(\d{4})[A-Z]");
                // The four digits after the dash are the speed. Example: "F4-3200C16" captures
                // 3200.
                if (mGsk.Success) return uint.TryParse(mGsk.Groups[1].Value, out uint gs) ? SaneDdrSpeed(gs) : 0;

                // BLxxGyyC style: speed in hundreds of MT/s
                var mBl = Regex.Match(p, @"^BL\d*K?\d+G(\d{2})C\d");
                // Two digits after G are multiplied by 100. Example: "BL2K16G32C16" captures 32
                // and gives 3200, while a capture of 12 gives 1200, which the range check turns
                // into 0.
                if (mBl.Success) return uint.TryParse(mBl.Groups[1].Value, out uint bl) ? SaneDdrSpeed(bl * 100) : 0;

                // T....xxGyyyyHC style
                var mCsa = Regex.Match(p, @"^T[A-Z0-9]{2,5}\d+G(\d{4})HC");
                // The four digits just before "HC" are taken as the speed with no scaling.
                if (mCsa.Success) return uint.TryParse(mCsa.Groups[1].Value, out uint cs) ? SaneDdrSpeed(cs) : 0;
            }
            catch { }
            return 0;
        }

        private static uint SaneDdrSpeed(uint v)
        {
            // The range runs from 1600 to 10000 inclusive. Example: 1599 and 10001 both become 0,
            // while 1600 passes through.
            return (v >= 1600 && v <= 10000) ? v : 0;
        }

        /// <summary>
        /// Looks first for the named field in the record's XML, matching &lt;Data Name='x'&gt; or
        /// &lt;Data Name="x"&gt; without regard to case. Only when that lookup yields nothing does
        /// it fall back to the positional Properties entry. A value starting with 0x is parsed as
        /// hex, and any other value as a decimal cut to its low 32 bits. A missing or unparsable
        /// value gives 0, so a real zero and a failure look the same to callers.
        /// </summary>
        private static uint ExtractEventDataUInt(System.Diagnostics.Eventing.Reader.EventRecord rec, string fieldName, int fallbackIndex)
        {
            string valStr = null;
            try
            {
                string xml = rec.ToXml();
                // Regex.Escape stops characters in the field name from acting as pattern syntax. A
                // named field with empty text matches and yields "" rather than null, so the
                // positional fallback is skipped and the method returns 0.
                var m = System.Text.RegularExpressions.Regex.Match(xml, @"<Data Name=['""]" + System.Text.RegularExpressions.Regex.Escape(fieldName) + @"['""]>([^<]*)</Data>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (m.Success) valStr = m.Groups[1].Value.Trim();
            }
            catch { }
            if (valStr == null)
            {
                try
                {
                    // The Count check keeps a short Properties list from throwing, and the null
                    // check keeps ToString off a missing value.
                    if (rec.Properties != null && rec.Properties.Count > fallbackIndex && rec.Properties[fallbackIndex].Value != null)
                        valStr = rec.Properties[fallbackIndex].Value.ToString().Trim();
                }
                catch { }
            }
            if (string.IsNullOrEmpty(valStr)) return 0;

            uint res;
            if (valStr.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                // Example: "0x124" parses as hex 124, which is 292. A hex value too large for uint
                // fails to parse and falls through to the final return 0.
                if (uint.TryParse(valStr.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out res)) return res;
            }
            else
            {
                ulong uRes;
                // Parsing into ulong first lets values above uint.MaxValue through, and the mask
                // keeps the low 32 bits: 4294967297 becomes 1. A negative string fails to parse as
                // ulong and gives 0.
                if (ulong.TryParse(valStr, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out uRes))
                    return (uint)(uRes & 0xFFFFFFFF);
            }
            return 0;
        }

        /// <summary>
        /// Formats the code as unpadded upper-case hex followed by a description in parentheses.
        /// Example: 0x124 gives "0x124 (WHEA_UNCORRECTABLE_ERROR: CPU, RAM or PCIe hardware
        /// fault)". Any code not listed gets a generic pointer to the bug check reference.
        /// </summary>
        public static string DecodeStopCode(uint code)
        {
            // The unpadded form keeps text such as 0x124 or 0x7A as a plain substring, which is
            // what the stop-code checks in PopulateResults search for. A zero-padded form such as
            // 0x0000007A would not contain "0x7A".
            string hex = string.Format("0x{0:X}", code);
            string desc;
            switch (code)
            {
                case 0x0000009F: desc = "DRIVER_POWER_STATE_FAILURE: driver failed sleep/wake transition"; break;
                case 0x0000001A: desc = "MEMORY_MANAGEMENT: RAM instability or corrupt page tables"; break;
                case 0x0000007A: desc = "KERNEL_DATA_INPAGE_ERROR: page file read failed (disk or cable)"; break;
                case 0x00000077: desc = "KERNEL_STACK_INPAGE_ERROR: page file read failed (disk)"; break;
                case 0x000000D1: desc = "DRIVER_IRQL_NOT_LESS_OR_EQUAL: faulty driver"; break;
                case 0x0000000A: desc = "IRQL_NOT_LESS_OR_EQUAL: faulty driver or RAM"; break;
                case 0x0000003B: desc = "SYSTEM_SERVICE_EXCEPTION: driver or system file fault"; break;
                case 0x0000001E: desc = "KMODE_EXCEPTION_NOT_HANDLED: driver fault"; break;
                case 0x00000050: desc = "PAGE_FAULT_IN_NONPAGED_AREA: RAM or driver fault"; break;
                case 0x000000BE: desc = "ATTEMPTED_WRITE_TO_READONLY_MEMORY: driver fault"; break;
                case 0x0000010A: desc = "KERNEL_MODE_HEAP_CORRUPTION: driver fault"; break;
                case 0x00000101: desc = "CLOCK_WATCHDOG_TIMEOUT: CPU core hang (overclock or voltage)"; break;
                case 0x00000116: desc = "VIDEO_TDR_FAILURE: GPU failed to recover from timeout"; break;
                case 0x00000113: desc = "VIDEO_TDR_TIMEOUT_DETECTED: GPU timeout"; break;
                case 0x000000EF: desc = "CRITICAL_PROCESS_DIED: system process crashed (disk or file corruption)"; break;
                case 0x000000F4: desc = "CRITICAL_OBJECT_TERMINATION: storage device dropped"; break;
                case 0x0000007E: desc = "SYSTEM_THREAD_EXCEPTION_NOT_HANDLED: driver fault"; break;
                case 0x000000C2: desc = "BAD_POOL_CALLER: driver fault"; break;
                case 0x00000019: desc = "BAD_POOL_HEADER: driver or RAM fault"; break;
                case 0x00000124: desc = "WHEA_UNCORRECTABLE_ERROR: CPU, RAM or PCIe hardware fault"; break;
                case 0x00000133: desc = "DPC_WATCHDOG_VIOLATION: driver or storage firmware stalled the CPU"; break;
                case 0x00000139: desc = "KERNEL_SECURITY_CHECK_FAILURE: corrupt kernel structure"; break;
                case 0x00000154: desc = "UNEXPECTED_STORE_EXCEPTION: storage or RAM fault"; break;
                case 0x1000007E: desc = "SYSTEM_THREAD_EXCEPTION_NOT_HANDLED_M: driver fault"; break;
                case 0x1000008E: desc = "KERNEL_MODE_EXCEPTION_NOT_HANDLED_M: driver fault"; break;
                default: desc = "see Microsoft bug check reference"; break;
            }
            return string.Format("{0} ({1})", hex, desc);
        }

        /// <summary>
        /// Reads r.Disks, r.PnpDeviceErrors, r.DeadAutoServices and r.MiniDumpSummary without null
        /// checks, so the report must supply them. It uses the report's tier flags, score and
        /// labels as given and never recomputes them.
        /// </summary>
        private void PopulateResults(HardwareReport r)
        {
            // 1. Assessment Header (machine identity and score)
            string sysInfo = "";
            // The board maker and product are shown only when the product is known. Otherwise the
            // header falls back to the firmware line alone.
            if (!string.IsNullOrEmpty(r.BoardProduct) && r.BoardProduct != "Unknown")
            {
                sysInfo = $"{r.BoardManufacturer} {r.BoardProduct} | BIOS {r.BiosVersion} ({r.BootMode})";
            }
            else
            {
                sysInfo = $"System Firmware BIOS {r.BiosVersion} ({r.BootMode})";
            }
            // At most one suffix is added: a battery summary takes precedence over the chassis
            // type.
            if (r.HasBattery && !string.IsNullOrEmpty(r.BatterySummary))
            {
                sysInfo += $" | Battery: {r.BatterySummary}";
            }
            else if (!string.IsNullOrEmpty(r.ChassisType) && r.ChassisType != "Unknown")
            {
                sysInfo += $" | {r.ChassisType}";
            }

            // Only these header controls and the score badge are null-checked. The tiles, alert
            // card and containers below are used directly.
            if (_sysInfoText != null) _sysInfoText.Text = sysInfo;
            if (_osInfoText != null) _osInfoText.Text = !string.IsNullOrEmpty(r.Os) ? r.Os : "Microsoft Windows (64-bit)";

            if (_scoreBadge != null && _scoreBadgeText != null)
            {
                // Score bands: 85 and up is OK, 65 to 84 is warn, 45 to 64 is degraded, and below
                // 45 is critical. Example: a score of 70 colours the badge with _colorWarn.
                var c = r.PrisanoScore >= 85 ? _colorOk : (r.PrisanoScore >= 65 ? _colorWarn : (r.PrisanoScore >= 45 ? _colorDegraded : _colorCritical));
                _scoreBadgeText.Foreground = c;
                _scoreBadgeText.Text = $"prisano Score: {r.PrisanoScore}/100 ({r.PrisanoScoreLabel})";
                // The badge reuses the band colour's RGB with alpha 25 for the fill and alpha 70
                // for the border, so it is a lighter tint of the text colour.
                _scoreBadge.Background = new SolidColorBrush(Color.FromArgb(25, c.Color.R, c.Color.G, c.Color.B));
                _scoreBadge.BorderBrush = new SolidColorBrush(Color.FromArgb(70, c.Color.R, c.Color.G, c.Color.B));
                _scoreBadge.BorderThickness = new Thickness(1);
            }

            // When the descriptive name field is empty, the shorter summary field (Cpu, Gpu, Ram,
            // StorageSummary) is shown instead.
            _cpuTitle.Text = !string.IsNullOrEmpty(r.CpuName) ? r.CpuName : r.Cpu;
            _cpuSub.Text = !string.IsNullOrEmpty(r.CpuDetail) ? r.CpuDetail : "Processor detected";
            _cpuSub.Foreground = _colorOk;

            _gpuTitle.Text = !string.IsNullOrEmpty(r.GpuName) ? r.GpuName : r.Gpu;
            _gpuSub.Text = !string.IsNullOrEmpty(r.GpuDetail) ? r.GpuDetail : "Active Display Driver";
            _gpuSub.Foreground = _colorOk;

            _ramTitle.Text = !string.IsNullOrEmpty(r.RamName) ? r.RamName : r.Ram;
            _ramSub.Text = !string.IsNullOrEmpty(r.RamDetail) ? r.RamDetail : "System Memory";
            _ramSub.Foreground = _colorOk;

            _storageTitle.Text = !string.IsNullOrEmpty(r.StorageName) ? r.StorageName : r.StorageSummary;

            // Plain English storage/SSD status
            bool foundSsdDeath = r.Disks.Exists(d => d.IsSsdDeath);
            // The storage subtitle follows a strict precedence: any SSD death, then bad-block
            // retries, then any disk whose Status is not "OK" or whose SMART status is "Warning",
            // then the normal detail. Example: one dying SSD plus 12 retries shows only "SMART
            // Failure | Critical".
            if (foundSsdDeath)
            {
                _storageSub.Text = "SMART Failure | Critical";
                _storageSub.Foreground = _colorCritical;
            }
            else if (r.BadBlockTotal > 0)
            {
                _storageSub.Text = $"{r.BadBlockTotal:N0} Read Retries | Maintenance";
                _storageSub.Foreground = _colorDegraded;
            }
            else if (r.Disks.Exists(d => d.Status != "OK" || d.SmartHealthStatus == "Warning"))
            {
                _storageSub.Text = "Drive Warning | SMART Check";
                _storageSub.Foreground = _colorWarn;
            }
            else
            {
                _storageSub.Text = !string.IsNullOrEmpty(r.StorageDetail) ? r.StorageDetail : $"{r.Disks.Count} Disks (SMART Unavailable)";
                _storageSub.Foreground = _colorOk;
            }

            // Verdict Alert Card
            if (r.HasTier1HardwareFault)
            {
                // Tier 1 wins over tier 2, and both flags come from the report. If
                // HasTier1HardwareFault is set but none of the checks below match, the description
                // is only the closing advice sentence.
                _alertCard.Background = new SolidColorBrush(Color.FromArgb(40, 248, 81, 73));
                _alertCard.BorderBrush = _colorCritical;
                _alertIconBox.Background = new SolidColorBrush(Color.FromArgb(50, 248, 81, 73));
                _alertIconText.Foreground = _colorCritical;
                _alertIconText.Text = "✕";

                List<string> tier1Titles = new List<string>();
                List<string> tier1Descs = new List<string>();

                if (r.WheaCount > 0)
                {
                    tier1Titles.Add($"{r.WheaCount} WHEA Hardware Errors");
                    tier1Descs.Add($"Windows Hardware Error Architecture (WHEA) logged uncorrectable machine check events ({r.WheaSummary}). Processor or system bus instability indicated.");
                }
                if (r.MemDiagFailed)
                {
                    tier1Titles.Add("RAM Hardware Fault");
                    tier1Descs.Add("Windows Memory Diagnostic confirmed defective physical DRAM.");
                }
                if (!string.IsNullOrEmpty(r.KernelPowerStopCode))
                {
                    // This is a case-insensitive substring search on the stored stop-code text.
                    // Only these three codes add a crash line to the tier-1 description.
                    if (r.KernelPowerStopCode.IndexOf("0x124", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        r.KernelPowerStopCode.IndexOf("0x7A", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        r.KernelPowerStopCode.IndexOf("0x1A", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        tier1Titles.Add($"Critical BSOD ({r.KernelPowerStopCode})");
                        tier1Descs.Add("System crashed with critical kernel stop code: " + r.KernelPowerStopCode + ".");
                    }
                }
                foreach (var d in r.Disks)
                {
                    if (d.IsSsdDeath)
                    {
                        tier1Titles.Add($"Disk {d.Index} SSD Failure");
                        tier1Descs.Add($"Drive {d.Index} ({d.Model}) reports severe wear or predictive failure. Replace the drive.");
                    }
                }

                _alertHeading.Text = "CRITICAL HARDWARE FAILURE DETECTED";
                _alertHeading.Foreground = _colorCritical;
                // The collected descriptions are joined with single spaces, and the fixed
                // replace-and-back-up advice is always appended.
                _alertDesc.Text = string.Join(" ", tier1Descs.ToArray()) + " Replace defective component before total failure. Back up critical personal files immediately.";
            }
            else if (r.HasTier2Maintenance)
            {
                _alertCard.Background = new SolidColorBrush(Color.FromArgb(30, 219, 109, 40));
                _alertCard.BorderBrush = _colorDegraded;
                _alertIconBox.Background = new SolidColorBrush(Color.FromArgb(50, 219, 109, 40));
                _alertIconText.Foreground = _colorDegraded;
                _alertIconText.Text = "!";

                // The heading uses VerdictLabel with no fallback, unlike the nominal branch, so an
                // empty label leaves the heading blank.
                _alertHeading.Text = r.VerdictLabel;
                _alertHeading.Foreground = _colorDegraded;

                List<string> tier2Descs = new List<string>();
                if (r.BadBlockTotal > 0)
                {
                    tier2Descs.Add($"{r.BadBlockTotal:N0} bad block read retries logged on {r.BadBlockTargetDevice}. File corruption or isolated bad sectors. Run chkdsk /r and back up the affected partition.");
                }
                if (r.CpuThrottleCount > 0)
                {
                    tier2Descs.Add($"CPU thermal/firmware throttling logged ({r.CpuThrottleCount} times). Clean cooler heatsink or re-apply thermal paste.");
                }
                if (r.DisplayTdrCount > 0)
                {
                    tier2Descs.Add($"{r.DisplayTdrCount} display driver resets (TDR Event 4101: {r.DisplayTdrSummary}). Clean reinstall the GPU driver using DDU.");
                }
                if (r.NtfsCorruptionEvents > 0)
                {
                    tier2Descs.Add("NTFS volume directory corruption logged. Run chkdsk.");
                }
                // When the maintenance flag is set but no counter here is positive, the generic
                // sentence is shown so the card is never empty.
                _alertDesc.Text = tier2Descs.Count > 0 ? string.Join(" ", tier2Descs.ToArray()) : "Maintenance recommended.";
            }
            else
            {
                _alertCard.Background = new SolidColorBrush(Color.FromArgb(30, 63, 185, 80));
                _alertCard.BorderBrush = _colorOk;
                _alertIconBox.Background = new SolidColorBrush(Color.FromArgb(50, 63, 185, 80));
                _alertIconText.Foreground = _colorOk;
                _alertIconText.Text = "✓";

                // The nominal branch prefers the report's own label and advice, and uses fixed
                // text only when they are empty.
                _alertHeading.Text = string.IsNullOrEmpty(r.VerdictLabel) ? "System Nominal - All Hardware Checks Passed" : r.VerdictLabel;
                _alertHeading.Foreground = _colorOk;
                _alertDesc.Text = string.IsNullOrEmpty(r.VerdictAdvice) ? "Zero WHEA faults, zero RAM failures, no SSD death, and normal drive SMART health verified." : r.VerdictAdvice;
            }

            // 3. Storage Sections
            _disksContainer.Children.Clear();
            // The container was cleared just above, so each call draws one audit card per disk in
            // list order. The split-boot warning card, when present, always comes last.
            foreach (var d in r.Disks) _disksContainer.Children.Add(CreateDiskAuditCard(d));

            if (r.SplitBootDetected)
            {
                _disksContainer.Children.Add(CreateSplitBootWarningCard(r.SplitBootDetails));
            }

            // The metric rows are rebuilt from scratch in a fixed order. Only the reliability row
            // is optional.
            _eventMetricsPanel.Children.Clear();

            // First row: Windows Reliability Index (System Health Score)
            if (r.SystemReliabilityScore >= 0.0)
            {
                // A negative reliability score means no score, and the row is left out. Otherwise
                // 8.0 and up is OK, 5.0 to 7.9 is warn, and lower is critical. Example: 6.3 shows
                // in _colorWarn.
                SolidColorBrush reliabilityColor = r.SystemReliabilityScore >= 8.0 ? _colorOk :
                                                   (r.SystemReliabilityScore >= 5.0 ? _colorWarn : _colorCritical);
                _eventMetricsPanel.Children.Add(CreateEventRow("Windows System Stability Index:", r.SystemReliabilitySummary, reliabilityColor));
            }

            _eventMetricsPanel.Children.Add(CreateEventRow("Disk Bad Block Read Retries (Event ID 7/51/153):",
                r.BadBlockTotal > 0 ? $"{r.BadBlockTotal:N0} read retries ({r.BadBlockTargetDevice})" : "0 detected (Nominal)",
                r.BadBlockTotal > 0 ? _colorDegraded : _colorOk));

            _eventMetricsPanel.Children.Add(CreateEventRow("WHEA Hardware Errors (Event 18/19/47):",
                r.WheaCount > 0 ? $"{r.WheaCount} events ({r.WheaSummary})" : "0 detected (Nominal)",
                r.WheaCount > 0 ? _colorCritical : _colorOk));

            _eventMetricsPanel.Children.Add(CreateEventRow("CPU Thermal / Firmware Throttling (Event 37):",
                r.CpuThrottleCount > 0 ? $"{r.CpuThrottleCount} events logged (Clock limited)" : "0 detected (Nominal)",
                r.CpuThrottleCount > 0 ? _colorWarn : _colorOk));

            // With at least one bug check, the row turns critical when the stop code contains
            // 0x124 or 0x7A, matched case-sensitively here unlike the Kernel-Power check above,
            // and warn otherwise. BugCheckStopCode is read in that case, so it must not be null
            // whenever BugCheckCount is above 0.
            _eventMetricsPanel.Children.Add(CreateEventRow("Windows BugCheck BSOD (Event 1001):",
                r.BugCheckCount > 0 ? $"{r.BugCheckCount} crashes ({(!string.IsNullOrEmpty(r.BugCheckStopCode) ? r.BugCheckStopCode : r.BugCheckSummary)})" : "0 detected (Nominal)",
                r.BugCheckCount > 0 ? (r.BugCheckStopCode.IndexOf("0x124") >= 0 || r.BugCheckStopCode.IndexOf("0x7A") >= 0 ? _colorCritical : _colorWarn) : _colorOk));

            _eventMetricsPanel.Children.Add(CreateEventRow("Display Driver Resets (TDR 4101):",
                r.DisplayTdrCount > 0 ? $"{r.DisplayTdrCount} events ({r.DisplayTdrSummary})" : "0 detected (Nominal)",
                r.DisplayTdrCount > 0 ? _colorWarn : _colorOk));

            // A single Kernel-Power event is listed but stays green. Two or more turn the row to
            // warn.
            _eventMetricsPanel.Children.Add(CreateEventRow("Kernel-Power Unclean Freezes (Event 41):",
                r.KernelPowerEvents > 0 ? $"{r.KernelPowerEvents} events (last 7 days)" : "0 detected (Nominal)",
                r.KernelPowerEvents >= 2 ? _colorWarn : _colorOk));

            _eventMetricsPanel.Children.Add(CreateEventRow("Device Manager Hardware Faults:",
                r.PnpDeviceErrors.Count > 0 ? $"{r.PnpDeviceErrors.Count} device faults ({string.Join(", ", r.PnpDeviceErrors.ToArray())})" : "0 faults (Nominal)",
                r.PnpDeviceErrors.Count > 0 ? _colorWarn : _colorOk));

            // Only a failed diagnostic turns this row critical. A diagnostic that was never run is
            // shown as "Not run" in the OK colour.
            _eventMetricsPanel.Children.Add(CreateEventRow("Windows Memory Diagnostic:",
                !r.MemDiagRan ? "Not run" : (r.MemDiagFailed ? "HARDWARE FAULT DETECTED" : "Passed (0 memory errors)"),
                r.MemDiagFailed ? _colorCritical : _colorOk));

            _eventMetricsPanel.Children.Add(CreateEventRow("Low Virtual Memory (Event 2004):",
                r.LowMemoryEvents > 0 ? $"{r.LowMemoryEvents} OOM events ({r.LowMemorySummary})" : "0 detected (Nominal)",
                r.LowMemoryEvents > 0 ? _colorWarn : _colorOk));

            _eventMetricsPanel.Children.Add(CreateEventRow("Software Stability (App Crashes, Event 1000):",
                r.AppCrashes > 0 ? $"{r.AppCrashes} ({r.AppCrashSummary})" : "0 detected (Nominal)",
                r.AppCrashes > 0 ? _colorWarn : _colorOk));

            _eventMetricsPanel.Children.Add(CreateEventRow("Motherboard RTC Clock (CMOS Battery):",
                r.CmosClockDriftDetected ? "DEAD CMOS BATTERY DETECTED (Clock reset)" : "Normal (Synchronized)",
                r.CmosClockDriftDetected ? _colorWarn : _colorOk));

            _eventMetricsPanel.Children.Add(CreateEventRow("Stopped Essential Windows Services:",
                r.DeadAutoServices.Count > 0 ? $"{r.DeadAutoServices.Count} dead ({string.Join(", ", r.DeadAutoServices.ToArray())})" : "0 detected (Nominal)",
                r.DeadAutoServices.Count > 0 ? _colorWarn : _colorOk));

            // This row is always drawn in the OK colour, whatever the TPM, Secure Boot, BitLocker
            // or TRIM values say.
            _eventMetricsPanel.Children.Add(CreateEventRow("Security & Platform Integrity:",
                $"{r.TpmStatus} | Secure Boot: {r.SecureBootStatus} | C: {r.BitLockerStatus} | TRIM: {(r.SsdTrimEnabled ? "Enabled" : "Disabled")}", _colorOk));

            // The colour depends only on whether the summary text contains "Nominal". Any other
            // text is shown as warn.
            _eventMetricsPanel.Children.Add(CreateEventRow("Windows MiniDump Crash Archive:",
                r.MiniDumpSummary, r.MiniDumpSummary.Contains("Nominal") ? _colorOk : _colorWarn));

            _proofContainer.Children.Clear();
            // The proof container holds one card, rebuilt from the current report each time.
            _proofContainer.Children.Add(CreateProofCard(r));

            // QR code handoff card
            PopulateQrCard(r);

            // Memory diagnostic button (hidden if already ran)
            if (_btnMemTest != null) _btnMemTest.Visibility = r.MemDiagRan ? Visibility.Collapsed : Visibility.Visible;

            // The preview shows the same report as formatted text, filled last after every visual
            // section.
            _rawPayloadPreview.Text = r.ToFormattedPayload();
        }
        /// <summary>
        /// Launches the Windows Memory Diagnostic tool and updates the button label as soon as the
        /// launch call returns, without waiting for the tool. If the launch throws, the message is
        /// logged as a warning and the label is left unchanged.
        /// </summary>
        private void ScheduleMemoryDiagnostic()
        {
            try
            {
                // UseShellExecute makes the launch go through the shell rather than creating the
                // process directly.
                var psi = new ProcessStartInfo { FileName = "mdsched.exe", UseShellExecute = true };
                Process.Start(psi);
                if (_btnMemTestText != null)
                {
                    _btnMemTestText.Text = "Scheduled. Windows will test RAM on next reboot.";
                    _btnMemTestText.Foreground = _colorOk;
                }
            }
            catch (Exception ex)
            {
                AppendLog("WARN", "Could not launch mdsched.exe: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the QR payload from the report, generates a module matrix, renders it and wraps
        /// it in a card with a hint line. If the generator returns null, the container is left
        /// empty. Exceptions are caught and logged here, so a QR failure does not stop
        /// PopulateResults from filling the memory button and the payload preview that follow.
        /// </summary>
        private void PopulateQrCard(HardwareReport r)
        {
            try
            {
                if (_qrContainer == null) return;
                // Clearing before any generation step means a failure or a null matrix leaves no
                // stale code from an earlier report.
                _qrContainer.Children.Clear();

                string payload = r.BuildQrPayload();
                bool[,] rows = MicroQrCodeRenderer.Generate(payload);
                if (rows == null) return;

                // Dark modules on a white background for contrast.
                FrameworkElement code = MicroQrCodeRenderer.Render(rows, Brushes.Black, Brushes.White, 2.5);

                // The hint sits above the code in the same vertical stack, with a small bottom
                // margin separating the two.
                var hint = new TextBlock
                {
                    Text = "Scan with Phone to Keep Repair Guide Open",
                    FontSize = 11,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = _textSecondary,
                    Margin = new Thickness(2, 0, 0, 8),
                    TextWrapping = TextWrapping.Wrap
                };

                // Left alignment lets the card shrink to the width of the code and hint rather
                // than stretching across the container.
                var card = new Border
                {
                    Background = _bgCard,
                    BorderBrush = _borderLine,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(14),
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                var sp = new StackPanel();
                sp.Children.Add(hint);
                // The white holder with padding puts a white margin around the code, separating
                // its dark modules from the card background.
                var codeHolder = new Border
                {
                    Background = Brushes.White,
                    Padding = new Thickness(8),
                    CornerRadius = new CornerRadius(8),
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                codeHolder.Child = code;
                sp.Children.Add(codeHolder);
                card.Child = sp;

                _qrContainer.Children.Add(card);
            }
            catch (Exception ex)
            {
                AppendLog("INFO", "QR handoff render failed: " + ex.Message);
            }
        }
    }
}
