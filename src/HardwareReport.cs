/*
 * Holds one scan's hardware, firmware and event-log findings as settable properties. The
 * constructor pre-fills them with placeholder text, empty lists and -1 sentinels. Tier properties
 * turn those values into fault and maintenance flags, and CalculatePrisanoScore turns them into a
 * 0-100 score, a tier, verdict text and a deduction list. Four renderers read the same state: a
 * Markdown document, a length-capped web hand-off link, a compact base64url scan link and a
 * plain-text report. None of the renderers compute the score, so CalculatePrisanoScore must run
 * after collection and before rendering, or the output shows "Not scored", score 0 and empty
 * verdicts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace JalteRo
{
    /// <summary>
    /// Mutable result object: a collector fills the public properties, and the methods below only
    /// read them, except CalculatePrisanoScore, which writes the score, tier, verdict and
    /// software-stability fields.
    /// </summary>
    public class HardwareReport
    {
        public string Cpu { get; set; }
        /// <summary>
        /// The *Name properties keep the fixed labels set in the constructor, while Cpu/Gpu/Ram and
        /// the *Detail properties start as "Querying..." until overwritten; the web link sends
        /// CpuName and GpuName, the text reports send Cpu and Gpu.
        /// </summary>
        public string CpuName { get; set; }
        public string CpuDetail { get; set; }
        public string Gpu { get; set; }
        public string GpuName { get; set; }
        public string GpuDetail { get; set; }
        public string Ram { get; set; }
        public string RamName { get; set; }
        public string RamDetail { get; set; }
        /// <summary>
        /// Shown in the Markdown hardware table through MdCell, so a null or empty value renders as
        /// "N/A" rather than a blank cell.
        /// </summary>
        public string StorageSummary { get; set; }
        public string StorageName { get; set; }
        public string StorageDetail { get; set; }
        public string Os { get; set; }
        public string BoardManufacturer { get; set; }
        public string BoardProduct { get; set; }
        public string BiosVersion { get; set; }
        public string BiosDate { get; set; }
        public string BootMode { get; set; }
        public string ChassisType { get; set; }
        /// <summary>
        /// Printed only when HasBattery is true; otherwise the text report falls back to a
        /// chassis-only line.
        /// </summary>
        public string BatterySummary { get; set; }
        public bool HasBattery { get; set; }
        /// <summary>
        /// Per-disk records read by the tier checks, the score and every renderer; the constructor
        /// makes it non-null, and assigning null would make Disks.Exists and the foreach loops
        /// throw.
        /// </summary>
        public List<DiskItem> Disks { get; set; }
        /// <summary>
        /// Any value above zero makes HasTier2Maintenance true and costs 20 points, but the
        /// deduction is skipped when any disk reports SSD death.
        /// </summary>
        public int BadBlockTotal { get; set; }
        /// <summary>
        /// Used only in alert and event text when BadBlockTotal &gt; 0, so it may stay unset on a
        /// clean scan.
        /// </summary>
        public string BadBlockTargetDevice { get; set; }
        /// <summary>
        /// The text report prints this record and its time only when BadBlockTotal &gt; 0 and this
        /// id is above zero, so 0 means no sample record.
        /// </summary>
        public long LatestRecordId { get; set; }
        public DateTime LatestRecordTime { get; set; }
        public string SampleEventMessage { get; set; }
        
        /// <summary>
        /// Counts unexpected shutdowns; it feeds alerts and link tokens but not the score. The
        /// score uses KernelPowerStopCode instead.
        /// </summary>
        public int KernelPowerEvents { get; set; }
        public int DiskIoErrors { get; set; }
        public int AppCrashes { get; set; }
        public string AppCrashSummary { get; set; }
        public string MiniDumpSummary { get; set; }
        /// <summary>
        /// When true, SplitBootDetails is added to the Markdown alerts as-is, so the collector
        /// should fill both together.
        /// </summary>
        public bool SplitBootDetected { get; set; }
        public string SplitBootDetails { get; set; }
        
        /// <summary>
        /// Total WHEA count. Any value above zero makes the scan Tier 1 and costs 40 points, unlike
        /// WheaCount7d, which only feeds the compact scan link and the summary line.
        /// </summary>
        public int WheaCount { get; set; }
        /// <summary>
        /// The text report compares this against the exact constructor string "None detected" to
        /// decide whether to print it, so the two strings must stay identical.
        /// </summary>
        public string WheaSummary { get; set; }
        public long WheaLatestRecordId { get; set; }
        public DateTime WheaLatestTime { get; set; }
        public string WheaLatestMessage { get; set; }
        public int BugCheckCount { get; set; }
        public string BugCheckSummary { get; set; }
        /// <summary>
        /// Cut to its first 30 characters in the web hand-off link, and printed in full in the text
        /// report.
        /// </summary>
        public string BugCheckStopCode { get; set; }
        public DateTime BugCheckLatestTime { get; set; }
        public int DisplayTdrCount { get; set; }
        public string DisplayTdrSummary { get; set; }
        public DateTime Timestamp { get; set; }

        // New Extensive Hardware Verification Metrics
        public double SystemReliabilityScore { get; set; }
        /// <summary>
        /// Printed only when SystemReliabilityScore is zero or more; the constructor's -1.0 marks
        /// "no reliability data", and HasWarningCondition ignores it.
        /// </summary>
        public string SystemReliabilitySummary { get; set; }
        /// <summary>
        /// Any positive count makes the scan Tier 2, costs 12 points and adds cooler steps to the
        /// Markdown fix list.
        /// </summary>
        public int CpuThrottleCount { get; set; }
        public DateTime LatestThrottleTime { get; set; }
        /// <summary>
        /// Each entry is a device description joined with commas in the text report; only the count
        /// reaches the Markdown alerts and HasWarningCondition.
        /// </summary>
        public List<string> PnpDeviceErrors { get; set; }
        /// <summary>
        /// Together with MemDiagFailed this gives three display states in the text report: not run,
        /// passed, or fault detected.
        /// </summary>
        public bool MemDiagRan { get; set; }
        public bool MemDiagFailed { get; set; }
        public DateTime MemDiagLatestTime { get; set; }
        public int LowMemoryEvents { get; set; }
        public string LowMemorySummary { get; set; }
        /// <summary>
        /// Costs 5 points and adds a coin-cell step, but does not make either tier flag true.
        /// </summary>
        public bool CmosClockDriftDetected { get; set; }
        public List<string> DeadAutoServices { get; set; }
        public string TpmStatus { get; set; }
        public string SecureBootStatus { get; set; }
        public string BitLockerStatus { get; set; }
        /// <summary>
        /// Defaults to true, so a scan that never checks TRIM does not raise HasWarningCondition.
        /// </summary>
        public bool SsdTrimEnabled { get; set; }
        public int NtfsCorruptionEvents { get; set; }
        /// <summary>
        /// -1.0 means unknown; the battery line prints only when HasBattery is true and this is
        /// zero or more.
        /// </summary>
        public double BatteryWearPercent { get; set; }
        public int BatteryCycleCount { get; set; }
        public long NetworkPacketErrors { get; set; }
        public long NetworkPacketDiscards { get; set; }

        // Hardware topology & PCIe power audit
        public string CpuSocket { get; set; }
        /// <summary>
        /// The topology line that prints core and thread counts appears only when CpuSocket is
        /// non-empty, so these counts alone are never shown.
        /// </summary>
        public int CpuCoreCount { get; set; }
        public int CpuThreadCount { get; set; }
        public bool HypervisorPresent { get; set; }
        public string GpuPcieLink { get; set; }
        public bool GpuPcieCrippled { get; set; }
        public string GpuPcieDetail { get; set; }
        /// <summary>
        /// Each entry is expected as "locator: details". GetRamChannelIssue reads only the text
        /// before the first colon, and the text report prints each entry as-is.
        /// </summary>
        public List<string> RamModules { get; set; }
        /// <summary>
        /// When true, it costs 5 points, picks the XMP verdict when no tier applies, and appends
        /// RamConfiguredSpeed/RamRatedSpeed to the web link.
        /// </summary>
        public bool XmpDisabledSuspected { get; set; }
        public uint RamRatedSpeed { get; set; }
        public uint RamConfiguredSpeed { get; set; }
        public string XmpSummary { get; set; }
        /// <summary>
        /// Checked by substring for three bugcheck codes in HasTier1HardwareFault,
        /// CalculatePrisanoScore and the text report; a match anywhere in the string counts.
        /// </summary>
        public string KernelPowerStopCode { get; set; }
        public string KernelPowerVerdict { get; set; }
        public DateTime KernelPowerLatestTime { get; set; }
        /// <summary>
        /// Printed in the text report's storage header; each disk's own SMART line depends on that
        /// disk's SmartHealthStatus, not on this value.
        /// </summary>
        public string SmartSource { get; set; }
        public int MiniDumpCount { get; set; }
        public DateTime MiniDumpLatestTime { get; set; }
        public int WheaCount7d { get; set; }
        /// <summary>
        /// Written only by CalculatePrisanoScore, clamped to 0-100; it stays 0 until that method
        /// runs.
        /// </summary>
        public int PrisanoScore { get; set; }
        public string PrisanoScoreLabel { get; set; }
        public List<string> PrisanoDeductions { get; set; }
        /// <summary>
        /// CalculatePrisanoScore sets this first from the score bands, then overwrites it from the
        /// tier flags, so the final tier follows the flags, not the number.
        /// </summary>
        public string PrisanoTier { get; set; }
        public string OperationalStatusText { get; set; }
        public string VerdictLabel { get; set; }
        public string VerdictAdvice { get; set; }
        /// <summary>
        /// The constructor text has no trailing period, while CalculatePrisanoScore writes the same
        /// sentence with one; the two differ only before scoring.
        /// </summary>
        public string SoftwareStability { get; set; }

        /// <summary>
        /// Sets display defaults so an unfinished or partial scan still renders readable text.
        /// Lists are created empty so the renderers can call Count and Exists without null checks.
        /// </summary>
        public HardwareReport()
        {
            Cpu = "Querying...";
            CpuName = "CPU / Processor";
            CpuDetail = "Querying...";
            Gpu = "Querying...";
            GpuName = "GPU / Graphics";
            GpuDetail = "Querying...";
            Ram = "Querying...";
            RamName = "System Memory";
            RamDetail = "Querying...";
            StorageSummary = "Querying...";
            StorageName = "Storage Architecture";
            StorageDetail = "Querying...";
            Os = "Querying...";
            BoardManufacturer = "Unknown";
            BoardProduct = "Unknown";
            BiosVersion = "Unknown";
            BiosDate = "";
            BootMode = "Unknown";
            ChassisType = "Unknown";
            BatterySummary = "";
            HasBattery = false;
            Disks = new List<DiskItem>();
            MiniDumpSummary = "None detected (System Nominal)";
            AppCrashSummary = "None detected";
            WheaSummary = "None detected";
            BugCheckSummary = "None detected";
            BugCheckStopCode = "";
            DisplayTdrSummary = "None detected";
            // Local time when the object is built, not when collection finishes; both report
            // formats print it as "yyyy-MM-dd HH:mm:ss".
            Timestamp = DateTime.Now;

            // The -1 sentinels mark "not measured"; renderers and HasWarningCondition test for
            // zero or more before using these values.
            SystemReliabilityScore = -1.0;
            SystemReliabilitySummary = "Not recorded";
            PnpDeviceErrors = new List<string>();
            LowMemorySummary = "None detected";
            DeadAutoServices = new List<string>();
            TpmStatus = "Not detected";
            SecureBootStatus = "Unknown";
            BitLockerStatus = "Unencrypted";
            // TRIM is assumed on unless the collector proves otherwise, which keeps
            // HasWarningCondition false for scans that skip the check.
            SsdTrimEnabled = true;
            BatteryWearPercent = -1.0;
            BatteryCycleCount = -1;
            CpuSocket = "";
            GpuPcieLink = "";
            GpuPcieDetail = "";
            RamModules = new List<string>();
            XmpSummary = "";
            KernelPowerStopCode = "";
            KernelPowerVerdict = "";
            SmartSource = "Unavailable";
            PrisanoScoreLabel = "Not scored";
            PrisanoDeductions = new List<string>();
            PrisanoTier = "Unknown";
            OperationalStatusText = "";
            VerdictLabel = "";
            VerdictAdvice = "";
            SoftwareStability = "No application crashes recorded";
        }

        /// <summary>
        /// True when any of four hardware signals is present: any WHEA event, a failed memory
        /// diagnostic, a disk flagged for SSD death, or one of three stop codes inside
        /// KernelPowerStopCode. CalculatePrisanoScore checks this before HasTier2Maintenance, so a
        /// Tier 1 scan gets the critical verdict even when Tier 2 conditions are also present.
        /// </summary>
        public bool HasTier1HardwareFault
        {
            get
            {
                if (WheaCount > 0) return true;
                if (MemDiagFailed) return true;
                if (Disks.Exists(d => d.IsSsdDeath)) return true;
                // The null and empty guard lets an unset stop code skip the three checks. Matching
                // ignores case and searches anywhere, so "BugCheck 0X124" and "0x124" both count.
                if (KernelPowerStopCode != null && KernelPowerStopCode.Length > 0)
                {
                    if (KernelPowerStopCode.IndexOf("0x124", StringComparison.OrdinalIgnoreCase) >= 0) return true;
                    if (KernelPowerStopCode.IndexOf("0x7A", StringComparison.OrdinalIgnoreCase) >= 0) return true;
                    if (KernelPowerStopCode.IndexOf("0x1A", StringComparison.OrdinalIgnoreCase) >= 0) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True for recoverable conditions: any bad-block retry, throttle, display reset or NTFS
        /// event, or a disk whose status isn't "OK" or whose SMART status is "Warning". It can be
        /// true together with Tier 1; callers decide precedence.
        /// </summary>
        public bool HasTier2Maintenance
        {
            get
            {
                if (BadBlockTotal > 0) return true;
                if (CpuThrottleCount > 0) return true;
                if (DisplayTdrCount > 0) return true;
                if (NtfsCorruptionEvents > 0) return true;
                // Disks already counted as SSD death are left out here because Tier 1 covers them;
                // the status check is an exact, case-sensitive comparison with "OK".
                if (Disks.Exists(d => d.Status != "OK" && !d.IsSsdDeath)) return true;
                if (Disks.Exists(d => d.SmartHealthStatus == "Warning")) return true;
                return false;
            }
        }

        /// <summary>
        /// Alias of HasTier1HardwareFault with no logic of its own, so the two always agree.
        /// </summary>
        public bool HasCriticalHardwareFailure
        {
            get { return HasTier1HardwareFault; }
        }

        public bool HasWarningCondition
        {
            get
            {
                // Adds configuration, software and reliability signals to Tier 2; Tier 1
                // conditions are not part of this expression. The reliability check needs 0 <=
                // score < 5, so the -1 sentinel never triggers it.
                return HasTier2Maintenance || SplitBootDetected || XmpDisabledSuspected || CmosClockDriftDetected ||
                       BugCheckCount > 0 || PnpDeviceErrors.Count > 0 || LowMemoryEvents > 0 ||
                       DeadAutoServices.Count > 0 || !SsdTrimEnabled || AppCrashes > 0 ||
                       (SystemReliabilityScore >= 0 && SystemReliabilityScore < 5.0);
            }
        }

        /// <summary>
        /// Detects probable RAM channel unseat from module data locators.
        /// Flags dual-stick systems where all detected modules live on the same channel letter.
        /// </summary>
        public string GetRamChannelIssue()
        {
            // Has no side effects and is called three times during rendering; empty or null module
            // data yields "", meaning no issue.
            if (RamModules == null || RamModules.Count == 0) return "";
            var channels = new List<string>();
            int matched = 0;
            foreach (string mod in RamModules)
            {
                // IndexOf(':') > 0 keeps the whole entry when the colon is missing or is the first
                // character, so "ChannelA-DIMM0: 8GB" gives the locator "ChannelA-DIMM0".
                string locator = mod.IndexOf(':') > 0 ? mod.Substring(0, mod.IndexOf(':')) : mod;
                // Tries "Channel" followed by a letter A-H first, then falls back to DIMM labels
                // like "DIMM_B1" or "DIMMA2", where the letter must be followed by a digit; a
                // locator such as "DIMM0" matches neither pattern.
                var m = Regex.Match(locator, @"Channel\s*([A-H])", RegexOptions.IgnoreCase);
                if (!m.Success) m = Regex.Match(locator, @"DIMM[_\s-]?([A-H])\d", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    matched++;
                    string ch = m.Groups[1].Value.ToUpperInvariant();
                    // Collects distinct upper-cased channel letters, so "channela" and "ChannelA"
                    // both count as channel A.
                    if (!channels.Contains(ch)) channels.Add(ch);
                }
            }
            // Flags only when there are two or more sticks, every stick's locator parsed, and all
            // share one letter. Example: "ChannelA-DIMM0" and "ChannelA-DIMM1" give matched 2 and
            // channels {A}, so the message reads "2 sticks share Channel A". One unparsed locator
            // suppresses the warning.
            if (RamModules.Count >= 2 && matched == RamModules.Count && channels.Count == 1)
            {
                return "RAM unseated from dual channel: " + RamModules.Count + " sticks share Channel " + channels[0] + ". Move one stick to the other channel slot (check board manual, usually A2 + B2).";
            }
            // A single stick returns the single-channel message whether or not its locator parsed.
            if (RamModules.Count == 1)
            {
                return "RAM in single channel: only 1 stick detected. Add a matched second stick, or reseat if 2 are installed.";
            }
            return "";
        }

        /// <summary>
        /// Calculates prisano system health deduction score.
        /// 100 = Pristine. -40 CPU WHEA, -35 RAM, -35 SSD, -30 BSOD/KP41, -20 Bad disk cluster, -12 CPU throttle, -10 TDR, -5 Configuration/Split-boot.
        /// </summary>
        public void CalculatePrisanoScore()
        {
            // Starts at 100 and subtracts fixed penalties per condition. The list is replaced on
            // each call so repeated calls do not pile up deductions.
            int score = 100;
            PrisanoDeductions = new List<string>();

            bool hasWhea = WheaCount > 0;
            bool memDiagFail = MemDiagFailed;
            bool fatalKp41 = false;
            // Only null is guarded; an empty string contains none of the codes, so fatalKp41 stays
            // false.
            if (KernelPowerStopCode != null)
            {
                if (KernelPowerStopCode.IndexOf("0x124", StringComparison.OrdinalIgnoreCase) >= 0) fatalKp41 = true;
                if (KernelPowerStopCode.IndexOf("0x7A", StringComparison.OrdinalIgnoreCase) >= 0) fatalKp41 = true;
                if (KernelPowerStopCode.IndexOf("0x1A", StringComparison.OrdinalIgnoreCase) >= 0) fatalKp41 = true;
            }
            bool ssdDeath = false;
            foreach (var d in Disks)
            {
                if (d.IsSsdDeath) { ssdDeath = true; break; }
            }

            // Penalties add up independently. Example: WHEA events plus throttling give 100 - 40 -
            // 12 = 48.
            if (hasWhea) { score -= 40; PrisanoDeductions.Add("-40: " + WheaCount + " WHEA machine check events (Event 18/19/47). CPU bus, cache or PCIe parity fault."); }
            if (memDiagFail) { score -= 35; PrisanoDeductions.Add("-35: Windows Memory Diagnostic failure (Event 1102/1202). Defective RAM stick."); }
            if (ssdDeath) { score -= 35; PrisanoDeductions.Add("-35: SSD severe wear or predictive failure. Drive reported read-only or SMART wear >= 95%."); }
            if (fatalKp41) { score -= 30; PrisanoDeductions.Add("-30: Kernel-Power 41 bugcheck " + KernelPowerStopCode + ". Power, memory or storage hardware fault."); }
            // Skipped when any disk reports SSD death, so bad blocks add no penalty on top of the
            // 35-point SSD deduction; the count uses thousand separators, such as "1,234" under an
            // English culture.
            if (BadBlockTotal > 0 && !ssdDeath) { score -= 20; PrisanoDeductions.Add("-20: " + BadBlockTotal.ToString("N0") + " bad block read retries logged (Event 7/51/153). Isolated bad sectors, not disk death."); }
            if (CpuThrottleCount > 0) { score -= 12; PrisanoDeductions.Add("-12: " + CpuThrottleCount + " CPU thermal/firmware throttle events (Event 37)."); }
            if (DisplayTdrCount > 0) { score -= 10; PrisanoDeductions.Add("-10: " + DisplayTdrCount + " display driver resets (Event 4101)."); }
            if (SplitBootDetected) { score -= 5; PrisanoDeductions.Add("-5: Split-boot layout (boot files on a secondary disk). Configuration note, not a fault."); }
            if (XmpDisabledSuspected) { score -= 5; PrisanoDeductions.Add("-5: RAM at " + RamConfiguredSpeed + " MT/s, modules rated " + RamRatedSpeed + " MT/s (XMP/EXPO off). Performance advisory."); }
            if (CmosClockDriftDetected) { score -= 5; PrisanoDeductions.Add("-5: RTC clock drift. Replace CR2032 coin cell on the motherboard."); }

            // The penalties can add up to 177, since the bad-block penalty cannot apply together
            // with SSD death, so the score is clamped at zero rather than going negative.
            if (score < 0) score = 0;
            PrisanoScore = score;

            // Bands are 85 and up, 65-84, 45-64 and below 45. Example: a failed memory diagnostic
            // alone gives 100 - 35 = 65, labelled "Healthy / Maintenance Recommended" with TIER 3.
            if (score >= 85) { PrisanoScoreLabel = "Optimal / Stable"; PrisanoTier = "TIER 3"; }
            else if (score >= 65) { PrisanoScoreLabel = "Healthy / Maintenance Recommended"; PrisanoTier = "TIER 3"; }
            else if (score >= 45) { PrisanoScoreLabel = "Degraded / Attention Required"; PrisanoTier = "TIER 2"; }
            else { PrisanoScoreLabel = "Critical Hardware Fault"; PrisanoTier = "TIER 1"; }

            // The tier flags then overwrite PrisanoTier. In the memory-diagnostic example the 65
            // score keeps its label, but the tier becomes TIER 1 with the critical verdict.
            if (HasTier1HardwareFault)
            {
                VerdictLabel = "CRITICAL HARDWARE FAILURE DETECTED";
                VerdictAdvice = "Replace defective component before total failure. Back up critical personal files immediately.";
                OperationalStatusText = "OPERATIONAL STATUS: System stability at critical risk. Hardware failure confirmed.";
                PrisanoTier = "TIER 1";
            }
            else if (HasTier2Maintenance)
            {
                OperationalStatusText = "OPERATIONAL STATUS: System is currently operational. No immediate motherboard or CPU failure. Follow standard maintenance steps below.";
                PrisanoTier = "TIER 2";
                // Verdict priority within Tier 2 is bad blocks, then throttling, then display
                // resets. NTFS events or a non-OK disk status alone get the generic maintenance
                // label.
                if (BadBlockTotal > 0)
                {
                    VerdictLabel = "Storage Read Errors Logged";
                    VerdictAdvice = "File corruption or isolated bad sectors detected on a disk. Run chkdsk /r and back up the affected partition.";
                }
                else if (CpuThrottleCount > 0)
                {
                    VerdictLabel = "CPU Thermal / Firmware Throttling Logged";
                    VerdictAdvice = "Clean cooler heatsink or re-apply thermal paste.";
                }
                else if (DisplayTdrCount > 0)
                {
                    VerdictLabel = "Graphics Driver Timeout";
                    VerdictAdvice = "Clean reinstall the GPU driver using DDU.";
                }
                else
                {
                    VerdictLabel = "Maintenance Recommended";
                    VerdictAdvice = "Follow standard maintenance steps below.";
                }
            }
            else
            {
                OperationalStatusText = "OPERATIONAL STATUS: System is currently operational. No immediate motherboard or CPU failure. Follow standard maintenance steps below.";
                PrisanoTier = "TIER 3";
                // Only split-boot and XMP pick a specific label here; any other state, including
                // clock drift, ends at "System Nominal" even though it cost points.
                if (SplitBootDetected)
                {
                    VerdictLabel = "Boot Configuration Note: Split-Boot Layout";
                    VerdictAdvice = "System boots and operates normally. Boot files reside on a secondary drive. Ensure both drives stay connected.";
                }
                else if (XmpDisabledSuspected)
                {
                    VerdictLabel = "Performance Advisory: XMP/EXPO Disabled";
                    VerdictAdvice = "Enable XMP/EXPO in BIOS for a memory bandwidth boost (optional).";
                }
                else
                {
                    VerdictLabel = "System Nominal";
                    VerdictAdvice = "No hardware faults detected. Minor optimizations optional.";
                }
            }

            // App crashes change only this text and never the score or tier; AppCrashSummary is
            // inserted as-is.
            if (AppCrashes > 0)
            {
                SoftwareStability = AppCrashes + " routine application crash(es): " + AppCrashSummary + ". Reinstall or update the affected program.";
            }
            else
            {
                SoftwareStability = "No application crashes recorded.";
            }
        }

        // Strip pipe and newlines so a field value cannot break a markdown table row.
        private static string MdCell(string v)
        {
            // Null and empty values both become "N/A", so a table row never has an empty cell.
            if (string.IsNullOrEmpty(v)) return "N/A";
            return v.Replace("|", "\\|").Replace("\r", " ").Replace("\n", " ");
        }

        // Render the scan as a GitHub-flavoured Markdown document — grouped sections,
        // real metrics, concrete physical fix steps. Copying this lands a well-structured
        // doc anywhere (tickets, notes, GitHub) instead of a flat key:value dump.
        public string GenerateMarkdownReport()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("# prisano Hardware Diagnosis Snapshot");
            sb.AppendLine();
            // The two trailing spaces make a Markdown hard line break, so each header field
            // renders on its own line.
            sb.AppendLine("**Scanned:** " + Timestamp.ToString("yyyy-MM-dd HH:mm:ss") + "  ");
            sb.AppendLine("**OS:** " + Os + "  ");
            // The board line appears only when a real product name was collected; "Unknown" is the
            // constructor default.
            if (!string.IsNullOrEmpty(BoardProduct) && BoardProduct != "Unknown")
                sb.AppendLine("**Board:** " + BoardManufacturer + " " + BoardProduct + " | BIOS " + BiosVersion + " (" + BootMode + ")  ");
            // Prints whatever CalculatePrisanoScore last stored; if it was never called this shows
            // 0 / 100 (Not scored) [Unknown].
            sb.AppendLine("**prisano Score:** " + PrisanoScore + " / 100 (" + PrisanoScoreLabel + ") [" + PrisanoTier + "]");
            if (!string.IsNullOrEmpty(OperationalStatusText))
                sb.AppendLine("**" + OperationalStatusText + "**");
            if (!string.IsNullOrEmpty(VerdictLabel))
            {
                sb.AppendLine("**Verdict:** " + VerdictLabel);
                sb.AppendLine("**Advice:** " + VerdictAdvice);
            }
            sb.AppendLine();

            // Hardware matrix
            sb.AppendLine("## Hardware Matrix");
            sb.AppendLine();
            sb.AppendLine("| Component | Summary |");
            sb.AppendLine("|-----------|---------|");
            // Only these four table cells go through MdCell; other sections put field values into
            // list items, where a pipe does not break the layout.
            sb.AppendLine("| CPU | " + MdCell(Cpu) + " |");
            sb.AppendLine("| GPU | " + MdCell(Gpu) + " |");
            sb.AppendLine("| RAM | " + MdCell(Ram) + " |");
            sb.AppendLine("| Storage | " + MdCell(StorageSummary) + " |");
            sb.AppendLine();

            // Disk health
            if (Disks.Count > 0)
            {
                sb.AppendLine("## Disk Health");
                sb.AppendLine();
                foreach (var d in Disks)
                {
                    string vols = d.Volumes.Count > 0 ? string.Join(", ", d.Volumes.ToArray()) : "No letters";
                    string role = "";
                    // Shows a disk that holds both Windows and the EFI partition as one combined
                    // tag, not two.
                    if (d.IsWindowsOs && d.IsBootloader) role = " [Windows OS + EFI Boot]";
                    else if (d.IsWindowsOs) role = " [Windows OS]";
                    else if (d.IsBootloader) role = " [EFI Bootloader]";
                    // "{0:F0}" rounds size to whole gigabytes, so 476.9 prints as "477 GB". The
                    // health badge comes from DiskItem.
                    sb.AppendLine("- **Disk " + d.Index + ":** " + d.Model + " (" + string.Format("{0:F0} GB", d.SizeGb) + ")" + role + " | " + vols + " | " + d.GetHealthBadge());
                    // The SMART sub-line is skipped for disks with "Unknown" status. Each nullable
                    // metric prints "N/A" when it has no value.
                    if (d.SmartHealthStatus != "Unknown")
                    {
                        sb.AppendLine("  - SMART: " + d.SmartHealthStatus + " | Wear: " + (d.SmartWearPercent.HasValue ? d.SmartWearPercent.Value + "%" : "N/A") + " | Temp: " + (d.SmartTemperatureCelsius.HasValue ? d.SmartTemperatureCelsius.Value + " C" : "N/A") + " | Hours: " + (d.SmartPowerOnHours.HasValue ? d.SmartPowerOnHours.Value.ToString() : "N/A") + " | Errors: " + (d.SmartReadErrorsUncorrected.HasValue ? d.SmartReadErrorsUncorrected.Value.ToString() : "N/A"));
                    }
                }
                sb.AppendLine();
            }

            // Score deductions
            if (PrisanoDeductions.Count > 0)
            {
                sb.AppendLine("## Score Deductions");
                sb.AppendLine();
                foreach (var ded in PrisanoDeductions) sb.AppendLine("- " + ded);
                sb.AppendLine();
            }

            // Critical alerts (fault block) + physical fix steps
            var alerts = new List<string>();
            // Like the score, the bad-block alert is dropped when any disk already reports SSD
            // death, so the SSD alert stands alone.
            if (BadBlockTotal > 0 && !Disks.Exists(d => d.IsSsdDeath)) alerts.Add("Storage read retries: " + BadBlockTotal.ToString("N0") + " logged on " + BadBlockTargetDevice + ". Run chkdsk /r and back up the affected partition.");
            foreach (var d in Disks)
            {
                if (d.IsSsdDeath) alerts.Add("SSD failure: Disk " + d.Index + " (" + d.Model + ") reports severe wear or predictive failure. Replace drive.");
                else if (d.SmartReadErrorsUncorrected > 0) alerts.Add("Disk " + d.Index + " (" + d.Model + ") has " + d.SmartReadErrorsUncorrected + " uncorrected read errors. Data loss risk.");
            }
            if (WheaCount > 0) alerts.Add("WHEA hardware errors: " + WheaCount + " machine check events. CPU, RAM or PCIe bus fault.");
            if (MemDiagFailed) alerts.Add("Windows Memory Diagnostic detected defective RAM.");
            if (NtfsCorruptionEvents > 0) alerts.Add("NTFS corruption: " + NtfsCorruptionEvents + " volume directory errors. Run chkdsk /f.");
            if (SplitBootDetected) alerts.Add(SplitBootDetails);
            if (XmpDisabledSuspected) alerts.Add(XmpSummary);
            // An empty string means no channel problem; otherwise the sentence from
            // GetRamChannelIssue is used as the alert text.
            string ramChIssue = GetRamChannelIssue();
            if (ramChIssue.Length > 0) alerts.Add(ramChIssue);
            if (CpuThrottleCount > 0) alerts.Add("CPU throttled " + CpuThrottleCount + " times. Thermal paste or cooler issue.");
            // The "in 7 days" wording assumes the collector counts only that window; this class
            // does not filter by date.
            if (KernelPowerEvents > 0) alerts.Add(KernelPowerEvents + " unexpected shutdown(s) in 7 days (Kernel-Power 41).");
            if (DisplayTdrCount > 0) alerts.Add("Display driver reset " + DisplayTdrCount + " times (" + DisplayTdrSummary + "). Clean reinstall GPU driver with DDU.");
            if (BugCheckCount > 0) alerts.Add("BSOD: " + BugCheckSummary + ".");
            if (!string.IsNullOrEmpty(KernelPowerStopCode)) alerts.Add("Last Kernel-Power stop code: " + KernelPowerStopCode);
            if (PnpDeviceErrors.Count > 0) alerts.Add("Device Manager: " + PnpDeviceErrors.Count + " hardware faults.");

            if (alerts.Count > 0)
            {
                sb.AppendLine("## Critical Alerts");
                sb.AppendLine();
                foreach (var a in alerts) sb.AppendLine("- " + a);
                sb.AppendLine();
            }

            sb.AppendLine("## Immediate Physical Fix Steps");
            sb.AppendLine();
            sb.AppendLine("Try these non-destructive steps before reinstalling Windows or replacing parts:");
            sb.AppendLine();
            // Step numbers come from a post-increment counter, so steps number straight through
            // the blocks. Example: bad blocks and throttling give steps 1-3 and then 4-5.
            int step = 1;
            // The disk steps also appear for SMART uncorrected errors without logged bad blocks;
            // disks with no SMART value do not count.
            if (BadBlockTotal > 0 || Disks.Exists(d => d.SmartReadErrorsUncorrected > 0))
            {
                sb.AppendLine((step++) + ". **Back up data now.** Copy personal files to an external drive before the failing disk stops responding.");
                sb.AppendLine((step++) + ". **Reseat SATA/NVMe cables.** Power off, unplug the data and power cables from the failing disk, blow out dust, reconnect firmly.");
                sb.AppendLine((step++) + ". **Try a different SATA port or slot.** Eliminates a bad port as the cause.");
            }
            // Calls GetRamChannelIssue again; it is pure, so the result matches the alert computed
            // above.
            if (WheaCount > 0 || MemDiagFailed || GetRamChannelIssue().Length > 0)
            {
                sb.AppendLine((step++) + ". **Reseat RAM sticks.** Power off, press the DIMM clips, pull each stick, blow out the slot, reinsert until they click.");
                sb.AppendLine((step++) + ". **Test one stick at a time.** Boot with each DIMM alone to isolate the faulty module.");
            }
            if (CpuThrottleCount > 0)
            {
                sb.AppendLine((step++) + ". **Clean CPU cooler and reapply thermal paste.** Throttling usually means the CPU hits its thermal limit.");
                sb.AppendLine((step++) + ". **Verify CPU fan connector.** Make sure the fan header is plugged into CPU_FAN, not SYS_FAN.");
            }
            if (XmpDisabledSuspected)
                sb.AppendLine((step++) + ". **Enable XMP/EXPO in BIOS.** Boot into BIOS (Del/F2), enable the XMP or EXPO profile, save and exit.");
            if (SplitBootDetected)
                sb.AppendLine((step++) + ". **Keep both drives connected.** The EFI System Partition is on a separate disk. Removing it will make Windows unbootable.");
            if (DisplayTdrCount > 0)
                sb.AppendLine((step++) + ". **Clean reinstall the GPU driver using DDU.** Download Display Driver Uninstaller, uninstall in Safe Mode, reinstall the latest driver.");
            if (CmosClockDriftDetected)
                sb.AppendLine((step++) + ". **Replace CMOS battery.** The CR2032 coin cell on the motherboard is dead. Replace it and reconfigure BIOS settings.");
            // A counter still at 1 means no block printed a step, so the nominal sentence takes
            // the list's place.
            if (step == 1)
                sb.AppendLine("No immediate physical action needed. System is nominal.");
            sb.AppendLine();

            sb.AppendLine("## Event Log Summary");
            sb.AppendLine();
            sb.AppendLine("- Bad block read retries (Event 7/51/153): " + BadBlockTotal.ToString("N0"));
            sb.AppendLine("- Kernel-Power 41 (7 days): " + KernelPowerEvents);
            // Shows both WHEA counts; only the total drives the score and tiers.
            sb.AppendLine("- WHEA (Event 18/19/47): " + WheaCount + " total, " + WheaCount7d + " in 7 days");
            sb.AppendLine("- BugCheck BSOD (Event 1001): " + BugCheckCount);
            sb.AppendLine("- Display TDR (Event 4101): " + DisplayTdrCount);
            sb.AppendLine("- MiniDump: " + MiniDumpSummary);
            sb.AppendLine();

            sb.AppendLine("## Software Stability");
            sb.AppendLine();
            sb.AppendLine("- " + SoftwareStability);
            sb.AppendLine();

            sb.AppendLine("## Firmware and Security");
            sb.AppendLine();
            sb.AppendLine("- TPM: " + TpmStatus);
            sb.AppendLine("- Secure Boot: " + SecureBootStatus);
            sb.AppendLine("- BitLocker: " + BitLockerStatus);
            sb.AppendLine("- SSD TRIM: " + (SsdTrimEnabled ? "Enabled" : "Disabled"));
            // The hypervisor line is printed only when one is present; absence produces no line.
            if (HypervisorPresent) sb.AppendLine("- Hypervisor: Present (Hyper-V / VBS / WSL2)");
            sb.AppendLine();

            sb.AppendLine("---");
            sb.AppendLine("*Generated by prisano desktop scanner*");

            return sb.ToString();
        }

        /// <summary>
        /// Builds a space-separated summary of tokens, caps it in two passes and returns it as a
        /// percent-encoded query parameter on a fixed troubleshooting endpoint.
        /// </summary>
        public string BuildWebHandoffUrl()
        {
            const string baseUrl = "https://diag-portal.example/troubleshoot";
            var sb = new StringBuilder();
            
            sb.Append("[jaltero report]");
            // The score and label come from CalculatePrisanoScore, so the link reads 0/100(Not
            // scored) if scoring hasn't run.
            sb.Append(" Score:" + PrisanoScore + "/100(" + PrisanoScoreLabel + ").");
            sb.Append(" CPU:" + CpuName);
            if (CpuThrottleCount > 0) sb.Append(" THROTTLE:" + CpuThrottleCount);
            
            sb.Append(" RAM:" + Ram);
            if (XmpDisabledSuspected) sb.Append(" XMP:OFF(" + RamConfiguredSpeed + "/" + RamRatedSpeed + ")");
            
            sb.Append(" GPU:" + GpuName);
            if (DisplayTdrCount > 0) sb.Append(" TDR:" + DisplayTdrCount);
            
            foreach (var disk in Disks)
            {
                // Each disk becomes one token. Flag priority is FAIL, then WARN, then RETRY. The
                // wear tag is added separately at 80% or more, so one disk can show
                // "[WARN][WEAR:85%]".
                sb.Append(" D" + disk.Index + ":" + disk.Model + "(" + disk.SizeGb.ToString("F0") + "GB)");
                if (disk.IsSsdDeath) sb.Append("[FAIL]");
                else if (disk.SmartHealthStatus == "Warning") sb.Append("[WARN]");
                else if (disk.BadBlockCount > 0) sb.Append("[RETRY]");
                if (disk.SmartWearPercent.HasValue && disk.SmartWearPercent.Value >= 80)
                    sb.Append("[WEAR:" + disk.SmartWearPercent.Value + "%]");
            }
            
            if (SplitBootDetected) sb.Append(" SPLITBOOT:YES");
            if (KernelPowerEvents > 0) sb.Append(" KP41:" + KernelPowerEvents);
            if (WheaCount > 0) sb.Append(" WHEA:" + WheaCount);
            if (BugCheckCount > 0)
            {
                sb.Append(" BSOD:" + BugCheckCount);
                // The stop code is cut to 30 characters to keep the summary short.
                if (!string.IsNullOrEmpty(BugCheckStopCode)) sb.Append("(" + (BugCheckStopCode.Length > 30 ? BugCheckStopCode.Substring(0, 30) : BugCheckStopCode) + ")");
            }
            // Stop codes of two characters or fewer are left out of the link.
            if (!string.IsNullOrEmpty(KernelPowerStopCode) && KernelPowerStopCode.Length > 2)
                sb.Append(" KP41Stop:" + (KernelPowerStopCode.Length > 30 ? KernelPowerStopCode.Substring(0, 30) : KernelPowerStopCode));
            if (MemDiagFailed) sb.Append(" MEMDIAG:FAIL");
            // RAMCH:SINGLE appears for either message from GetRamChannelIssue: two sticks on one
            // channel, or a single stick.
            if (GetRamChannelIssue().Length > 0) sb.Append(" RAMCH:SINGLE");
            if (NtfsCorruptionEvents > 0) sb.Append(" NTFS:" + NtfsCorruptionEvents);
            if (MiniDumpCount > 0) sb.Append(" DUMPS:" + MiniDumpCount);
            sb.Append(" OS:" + Os);
            if (!string.IsNullOrEmpty(BoardProduct) && BoardProduct != "Unknown")
                sb.Append(" MB:" + BoardManufacturer + " " + BoardProduct);
            
            string summary = sb.ToString();
            // First cut: the raw summary is capped at 1400 characters, which can split a token in
            // the middle.
            const int maxLen = 1400;
            if (summary.Length > maxLen)
            {
                summary = summary.Substring(0, maxLen);
            }
            // Second cut: while the escaped form is over 1950 characters, 50 characters are
            // dropped from the end. Spaces become "%20" and non-ASCII text grows to several
            // escapes per character, so 1400 raw characters can exceed the limit. The loop stops
            // once the summary is 200 characters or shorter, even if the escaped form is still
            // long.
            while (summary.Length > 200 && Uri.EscapeDataString(summary).Length > 1950)
            {
                summary = summary.Substring(0, summary.Length - 50);
            }
            
            return baseUrl + "?hw=" + Uri.EscapeDataString(summary);
        }

        /// <summary>
        /// Builds a compact pipe-separated code string and returns it base64url-encoded in a link.
        /// Its length is not capped, so it grows with the number of disks.
        /// </summary>
        public string BuildQrPayload()
        {
            var sb = new StringBuilder();
            sb.Append("prisano");
            // Keys are single letters: s score, c throttles, x XMP flag, d disk count, then b
            // split-boot, k Kernel-Power, w 7-day WHEA, g bugchecks, t display resets, n NTFS and
            // m memory-diagnostic failure. Optional keys are left out when zero.
            sb.Append("|s" + PrisanoScore);
            if (CpuThrottleCount > 0) sb.Append("|c" + CpuThrottleCount);
            sb.Append("|x" + (XmpDisabledSuspected ? "1" : "0"));
            // The disk count reuses the "d" prefix that the per-disk entries also use. Two disks
            // produce "|d2|d0O|d1R;14", so a reader tells them apart by the letter after the
            // index.
            sb.Append("|d"); sb.Append(Disks.Count);
            foreach (var disk in Disks)
            {
                // Status letters follow the same priority as the web link: F for SSD death, W for
                // SMART warning, R for bad blocks, O otherwise; R entries carry ";count".
                string status = disk.IsSsdDeath ? "F" : (disk.SmartHealthStatus == "Warning" ? "W" : (disk.BadBlockCount > 0 ? "R" : "O"));
                sb.Append("|d" + disk.Index + status);
                if (disk.BadBlockCount > 0) sb.Append(";" + disk.BadBlockCount);
            }
            if (SplitBootDetected) sb.Append("|b1");
            if (KernelPowerEvents > 0) sb.Append("|k" + KernelPowerEvents);
            // Uses the 7-day WHEA count, not the total that drives the score.
            if (WheaCount7d > 0) sb.Append("|w" + WheaCount7d);
            if (BugCheckCount > 0) sb.Append("|g" + BugCheckCount);
            if (DisplayTdrCount > 0) sb.Append("|t" + DisplayTdrCount);
            if (NtfsCorruptionEvents > 0) sb.Append("|n" + NtfsCorruptionEvents);
            if (MemDiagFailed) sb.Append("|m1");
            
            string raw = sb.ToString();
            string b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(raw));
            // Swaps '+' and '/' for '-' and '_' and strips '=' padding, giving the URL-safe base64
            // alphabet so the value needs no percent-encoding.
            b64 = b64.Replace('+','-').Replace('/','_').TrimEnd('=');
            return "https://diag-portal.example/troubleshoot?scan=" + b64;
        }

        /// <summary>
        /// Plain-text report with upper-case section keys. It covers more fields than the Markdown
        /// document: topology, RAM modules, serial numbers, battery wear, network drops and sample
        /// event records.
        /// </summary>
        public string ToFormattedPayload()
        {
            var sb = new StringBuilder();
            sb.AppendLine("=== PRISANO HARDWARE REPORT ===");
            sb.AppendLine("TIMESTAMP: " + Timestamp.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendLine("OS: " + Os);
            sb.AppendLine("PRISANO_SCORE: " + PrisanoScore + "/100 (" + PrisanoScoreLabel + ") [" + PrisanoTier + "]");
            if (!string.IsNullOrEmpty(OperationalStatusText)) sb.AppendLine(OperationalStatusText);
            if (!string.IsNullOrEmpty(VerdictLabel)) { sb.AppendLine("VERDICT: " + VerdictLabel); sb.AppendLine("ADVICE: " + VerdictAdvice); }
            
            if (!string.IsNullOrEmpty(BoardProduct) && BoardProduct != "Unknown")
            {
                sb.AppendLine("BOARD: " + BoardManufacturer + " " + BoardProduct + " | BIOS " + BiosVersion + " (" + BootMode + ")");
            }
            sb.AppendLine("CPU: " + Cpu);
            sb.AppendLine("GPU: " + Gpu);
            sb.AppendLine("RAM: " + Ram);
            // Core and thread counts are printed only together with a socket name.
            if (!string.IsNullOrEmpty(CpuSocket))
                sb.AppendLine("CPU_TOPOLOGY: " + CpuSocket + " | " + CpuCoreCount + " Cores / " + CpuThreadCount + " Threads | Hypervisor: " + (HypervisorPresent ? "Present" : "None"));
            if (RamModules.Count > 0)
            {
                sb.AppendLine("RAM_MODULES:");
                foreach (string mod in RamModules) sb.AppendLine("  " + mod);
            }
            if (!string.IsNullOrEmpty(XmpSummary))
                sb.AppendLine((XmpDisabledSuspected ? "RAM_XMP: WARNING " : "RAM_XMP: ") + XmpSummary);
            // A battery line already includes the chassis, so the chassis-only line is used only
            // without a battery and when the chassis is known.
            if (HasBattery)
            {
                sb.AppendLine("BATTERY: " + BatterySummary + " | CHASSIS: " + ChassisType);
            }
            else if (!string.IsNullOrEmpty(ChassisType) && ChassisType != "Unknown")
            {
                sb.AppendLine("CHASSIS: " + ChassisType);
            }
            if (SystemReliabilityScore >= 0)
            {
                sb.AppendLine();
                sb.AppendLine("SYSTEM_RELIABILITY_INDEX: " + SystemReliabilitySummary);
            }
            
            sb.AppendLine();
            sb.AppendLine("STORAGE_DISKS: (SMART source: " + SmartSource + ")");
            foreach (var d in Disks)
            {
                string vols = d.Volumes.Count > 0 ? string.Join(", ", d.Volumes.ToArray()) : "No letters assigned";
                string role = "";
                if (d.IsWindowsOs && d.IsBootloader) role = " [Windows OS + EFI Boot]";
                else if (d.IsWindowsOs) role = " [Windows OS]";
                else if (d.IsBootloader) role = " [EFI Bootloader]";
                
                // Adds the interface type that the Markdown disk line leaves out.
                sb.AppendLine("  [Disk " + d.Index + "] " + d.Model + " (" + d.SizeGb.ToString("F0") + " GB)" + role + " -> " + vols + " | " + d.InterfaceType + " | " + d.GetHealthBadge());
                if (!string.IsNullOrEmpty(d.SerialNumber))
                    sb.AppendLine("    Hardware S/N: " + d.SerialNumber + " | FW: " + d.FirmwareRevision);
                if (d.SmartHealthStatus != "Unknown")
                {
                    sb.AppendLine("    SMART: " + d.SmartHealthStatus + " | Wear: " + (d.SmartWearPercent.HasValue ? d.SmartWearPercent.Value + "%" : "N/A") + " | Temp: " + (d.SmartTemperatureCelsius.HasValue ? d.SmartTemperatureCelsius.Value + "°C" : "N/A") + " | Power-On: " + (d.SmartPowerOnHours.HasValue ? d.SmartPowerOnHours.Value + "h" : "N/A") + " | Uncorrected Errors: " + (d.SmartReadErrorsUncorrected.HasValue ? d.SmartReadErrorsUncorrected.Value.ToString() : "N/A"));
                }
                else
                {
                    // Printed for any disk whose SMART status is "Unknown", whatever the reason
                    // the data is missing.
                    sb.AppendLine("    SMART: Unavailable (scan was not run as Administrator)");
                }
            }
            
            if (SplitBootDetected)
            {
                sb.AppendLine();
                sb.AppendLine("BOOT_ARCHITECTURE: BOOT CONFIGURATION NOTE (SPLIT-BOOT LAYOUT)");
                sb.AppendLine("  " + SplitBootDetails);
            }
            
            sb.AppendLine();
            sb.AppendLine("HARDWARE_INTEGRITY_AUDIT:");
            sb.AppendLine("  CPU Thermal / Firmware Throttling (Event 37): " + (CpuThrottleCount > 0 ? CpuThrottleCount + " events logged (Clock limited by thermals/firmware)" : "0 (Nominal)"));
            sb.AppendLine("  Device Manager Hardware Faults: " + (PnpDeviceErrors.Count > 0 ? PnpDeviceErrors.Count + " faulty devices (" + string.Join(", ", PnpDeviceErrors.ToArray()) + ")" : "0 (All devices nominal)"));
            // Three states: MemDiagRan false prints "Not run" even if MemDiagFailed is set.
            sb.AppendLine("  Windows Memory Diagnostic History: " + (!MemDiagRan ? "Not run" : (MemDiagFailed ? "HARDWARE FAULT DETECTED" : "Passed (0 errors)")));
            sb.AppendLine("  Virtual Memory Exhaustion (Event 2004): " + (LowMemoryEvents > 0 ? LowMemoryEvents + " low memory freeze events (" + LowMemorySummary + ")" : "0 (Nominal)"));
            sb.AppendLine("  Motherboard RTC Clock Drift (Dead CMOS Battery): " + (CmosClockDriftDetected ? "WARNING: Real-time clock reset detected (Dead CR2032 coin cell)" : "Normal (Synchronized)"));
            sb.AppendLine("  Stopped Essential Automatic Services: " + (DeadAutoServices.Count > 0 ? DeadAutoServices.Count + " (" + string.Join(", ", DeadAutoServices.ToArray()) + ")" : "0 (Nominal)"));
            
            sb.AppendLine();
            sb.AppendLine("SECURITY_FIRMWARE_CONFIG:");
            sb.AppendLine("  TPM Security: " + TpmStatus);
            sb.AppendLine("  UEFI Secure Boot: " + SecureBootStatus);
            sb.AppendLine("  OS Drive (C:) Encryption: " + BitLockerStatus);
            sb.AppendLine("  SSD TRIM Garbage Collection: " + (SsdTrimEnabled ? "Enabled (Healthy)" : "Disabled (SSD wear degradation)"));
            sb.AppendLine("  Network Interface Packet Drops: " + NetworkPacketErrors + " errors, " + NetworkPacketDiscards + " discards");
            // Battery wear needs a battery and a measured value; a cycle count of -1 prints as
            // "N/A".
            if (HasBattery && BatteryWearPercent >= 0)
                sb.AppendLine("  Battery Degradation: " + BatteryWearPercent.ToString("F1") + "% wear (" + (BatteryCycleCount >= 0 ? BatteryCycleCount.ToString() : "N/A") + " charge cycles)");
            
            sb.AppendLine();
            sb.AppendLine("SYSTEM_EVENT_AUDIT_7D:");
            sb.AppendLine("  Disk Bad Block Read Retries (Event ID 7/51/153): " + BadBlockTotal.ToString("N0"));
            if (BadBlockTotal > 0)
            {
                sb.AppendLine("  Target Device: " + BadBlockTargetDevice);
                // The sample record is printed only when bad blocks exist and a record id above
                // zero was captured.
                if (LatestRecordId > 0)
                {
                    sb.AppendLine("  Verified Live Record: #" + LatestRecordId + " @ " + LatestRecordTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    sb.AppendLine("  Event Message: " + SampleEventMessage);
                }
            }
            sb.AppendLine("  Unclean Freeze Reboots (Kernel-Power Event 41): " + KernelPowerEvents);
            if (!string.IsNullOrEmpty(KernelPowerStopCode)) sb.AppendLine("  Kernel-Power 41 BugcheckCode: " + KernelPowerStopCode);
            // The parenthetical is left out only when the summary still equals the exact default
            // text "None detected".
            sb.AppendLine("  WHEA Hardware Errors (Event 18/19/47): " + WheaCount + " " + (WheaSummary != "None detected" ? "(" + WheaSummary + ")" : ""));
            if (WheaCount > 0 && WheaLatestRecordId > 0)
                sb.AppendLine("  WHEA Latest Record: #" + WheaLatestRecordId + " @ " + WheaLatestTime.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendLine("  BugCheck BSOD (Event 1001): " + BugCheckCount + " " + (BugCheckSummary != "None detected" ? "(" + BugCheckSummary + ")" : ""));
            if (!string.IsNullOrEmpty(BugCheckStopCode)) sb.AppendLine("  Stop Code: " + BugCheckStopCode);
            sb.AppendLine("  Display Driver TDR (Event 4101): " + DisplayTdrCount + " " + (DisplayTdrSummary != "None detected" ? "(" + DisplayTdrSummary + ")" : ""));
            sb.AppendLine("  Application Crashes (Event 1000 - Software Stability): " + SoftwareStability);
            sb.AppendLine("  MiniDump Crash Archive: " + MiniDumpSummary);
            
            sb.AppendLine();
            sb.AppendLine("WINDOWS_OS_VERIFICATION:");
            sb.AppendLine("  To independently cross-verify these exact records on this machine, run in PowerShell:");
            sb.AppendLine("  Get-WinEvent -FilterHashtable @{LogName='System'; ProviderName='disk'; Id=7} -MaxEvents 3 | Format-List");
            sb.AppendLine("  Get-WinEvent -FilterHashtable @{LogName='System'; ProviderName='Microsoft-Windows-WHEA-Logger'} -MaxEvents 3 | Format-List");
            sb.AppendLine("  Get-WinEvent -FilterHashtable @{LogName='System'; Id=1001} -MaxEvents 3 | Format-List");
            
            sb.AppendLine();
            sb.AppendLine("DIAGNOSIS_VERDICT:");
            sb.AppendLine("  " + OperationalStatusText);
            // When CalculatePrisanoScore has not run, the verdict label is empty and this line
            // prints just ".".
            sb.AppendLine("  " + VerdictLabel + ".");
            sb.AppendLine("  ADVICE: " + VerdictAdvice);
            // Uses the same Tier 1 / Tier 2 / neither order as CalculatePrisanoScore, so the
            // detail lines match the verdict above them.
            if (HasTier1HardwareFault)
            {
                if (WheaCount > 0) sb.AppendLine("  - WHEA: Uncorrectable CPU/memory/bus hardware errors logged.");
                if (MemDiagFailed) sb.AppendLine("  - RAM: Hardware memory fault confirmed by Windows Memory Diagnostic.");
                if (Disks.Exists(d => d.IsSsdDeath)) sb.AppendLine("  - Storage: SSD severe wear or predictive failure. Replace the drive.");
                // Repeats the three stop-code substring checks from HasTier1HardwareFault; if that
                // list changes, this line must change too.
                if (KernelPowerStopCode != null && (KernelPowerStopCode.IndexOf("0x124", StringComparison.OrdinalIgnoreCase) >= 0 || KernelPowerStopCode.IndexOf("0x7A", StringComparison.OrdinalIgnoreCase) >= 0 || KernelPowerStopCode.IndexOf("0x1A", StringComparison.OrdinalIgnoreCase) >= 0))
                    sb.AppendLine("  - Power: Kernel-Power 41 bugcheck " + KernelPowerStopCode + " indicates hardware fault.");
            }
            else if (HasTier2Maintenance)
            {
                if (BadBlockTotal > 0) sb.AppendLine("  - Storage: " + BadBlockTotal.ToString("N0") + " read retries logged. Run chkdsk /r and back up the affected partition.");
                if (CpuThrottleCount > 0) sb.AppendLine("  - CPU: Firmware/Thermal throttling detected (" + CpuThrottleCount + " events). Clean cooler or reapply thermal paste.");
                if (DisplayTdrCount > 0) sb.AppendLine("  - Display driver resets (TDR). Clean reinstall the GPU driver using DDU.");
                if (NtfsCorruptionEvents > 0) sb.AppendLine("  - File System: NTFS volume directory corruption logged. Run chkdsk.");
            }
            else
            {
                if (SplitBootDetected) sb.AppendLine("  - Boot: Split-boot layout note. Boot files on a secondary drive. Keep both drives connected.");
                if (XmpDisabledSuspected) sb.AppendLine("  - Memory: XMP/EXPO disabled. Enable in BIOS for a bandwidth boost (optional).");
                if (CmosClockDriftDetected) sb.AppendLine("  - Motherboard: RTC clock drift. Replace CR2032 coin cell.");
                // The nominal line appears only when none of the three configuration notes printed
                // in this branch.
                if (!SplitBootDetected && !XmpDisabledSuspected && !CmosClockDriftDetected)
                    sb.AppendLine("  SYSTEM NOMINAL: No hardware faults detected.");
            }
            sb.AppendLine("================================");
            
            return sb.ToString();
        }
    }
}
