/*
 * Tests that a hardware report's score, tier and verdict follow from the fault fields set on it.
 * Scanned builds a report with fixed CPU, GPU, RAM and OS text and the given disks, and Disk
 * builds each drive; each scoring test then sets a few fault fields and calls
 * CalculatePrisanoScore before asserting. The RAM channel check and the reliability warning are
 * read straight from the report without scoring it.
 */
using System.Collections.Generic;
using Xunit;

namespace JalteRo.Tests
{
    // Scoring, tiers and verdicts, on reports filled the way PerformDeepHardwareScan fills them.
    public class ScoreTests
    {
        /// <summary>
        /// Fixed description fields keep the result dependent only on the disks and on the fields
        /// each test sets; with no arguments, Disks is an empty list.
        /// </summary>
        internal static HardwareReport Scanned(params DiskItem[] disks)
        {
            var r = new HardwareReport
            {
                Cpu = "AMD Ryzen 7 5800X (8C/16T @ 3.80 GHz, AM4)",
                CpuName = "AMD Ryzen 7 5800X",
                Gpu = "NVIDIA GeForce RTX 3070 (Driver v31.0.15.3623) [2560x1440 @ 144Hz]",
                GpuName = "NVIDIA GeForce RTX 3070",
                Ram = "32.0 GB DDR4 (2/4 slots, Dual-Channel @ 3600 MT/s)",
                Os = "Microsoft Windows 11 Pro (Build 22631, 64-bit)",
                BadBlockTargetDevice = "None"
            };
            r.Disks = new List<DiskItem>(disks);
            return r;
        }

        /// <summary>
        /// Defaults give a healthy drive with no wear reading and no read retries, so a bare
        /// Disk(0) adds no deduction.
        /// </summary>
        internal static DiskItem Disk(int index, string smart = "Healthy", int? wear = null, int retries = 0)
        {
            return new DiskItem { Index = index, Model = "Disk Model " + index, SizeGb = 932, SmartHealthStatus = smart, SmartWearPercent = wear, BadBlockCount = retries };
        }

        [Fact]
        public void CleanReportScoresFullAndNominal()
        {
            var r = Scanned(Disk(0));
            // Score, label, tier, verdict and deductions are only checked after this call.
            r.CalculatePrisanoScore();
            Assert.Equal(100, r.PrisanoScore);
            Assert.Equal("System Nominal", r.VerdictLabel);
            Assert.Equal("TIER 3", r.PrisanoTier);
            Assert.Empty(r.PrisanoDeductions);
        }

        [Fact]
        public void OneWheaEventIsTier1DespiteScoreOf60()
        {
            var r = Scanned(Disk(0));
            r.WheaCount = 1;
            r.CalculatePrisanoScore();
            // One WHEA event costs 40 points (100 - 40 = 60), yet the tier is 1 because the fault
            // itself decides the tier, not the score.
            Assert.Equal(60, r.PrisanoScore);
            Assert.Equal("Degraded / Attention Required", r.PrisanoScoreLabel);
            Assert.Equal("TIER 1", r.PrisanoTier);
            Assert.Equal("CRITICAL HARDWARE FAILURE DETECTED", r.VerdictLabel);
        }

        [Fact]
        public void ReadRetriesBesideSsdDeathCost35Not55()
        {
            var r = Scanned(Disk(0, "Healthy", 97, 12));
            // The report total is set by hand beside the drive's own count, as both are filled
            // separately.
            r.BadBlockTotal = 12;
            r.CalculatePrisanoScore();
            // Wear 97 (at least 95) plus 12 retries together cost 35 (100 - 35 = 65) in one
            // deduction, while retries alone cost 20 in the next test.
            Assert.Equal(65, r.PrisanoScore);
            Assert.Single(r.PrisanoDeductions);
            Assert.Equal("TIER 1", r.PrisanoTier);
        }

        [Fact]
        public void ReadRetriesAloneCost20AndAreTier2()
        {
            var r = Scanned(Disk(0, "Healthy", null, 12));
            r.BadBlockTotal = 12;
            r.CalculatePrisanoScore();
            // 12 retries with no wear reading: 100 - 20 = 80, and tier 2 rather than 1.
            Assert.Equal(80, r.PrisanoScore);
            Assert.Equal("TIER 2", r.PrisanoTier);
        }

        [Fact]
        public void ManyFaultsClampTheScoreAtZero()
        {
            var r = Scanned(Disk(0, "Unhealthy"));
            r.WheaCount = 3;
            r.MemDiagFailed = true;
            r.KernelPowerStopCode = "0x124 (WHEA_UNCORRECTABLE_ERROR: CPU, RAM or PCIe hardware fault)";
            r.CpuThrottleCount = 4;
            r.CalculatePrisanoScore();
            // The deductions from an unhealthy drive, three WHEA events, failed memory
            // diagnostics, a hardware stop code and throttling add up past 100, and the score
            // stops at 0 instead of going negative.
            Assert.Equal(0, r.PrisanoScore);
            Assert.Equal("Critical Hardware Fault", r.PrisanoScoreLabel);
        }

        [Theory]
        [InlineData(5, 4, 2, "Storage Read Errors Logged")]
        [InlineData(0, 4, 2, "CPU Thermal / Firmware Throttling Logged")]
        [InlineData(0, 0, 2, "Graphics Driver Timeout")]
        public void Tier2VerdictNamesRetriesBeforeThrottlingBeforeTdr(int retries, int throttles, int tdrs, string verdict)
        {
            var r = Scanned(Disk(0));
            r.BadBlockTotal = retries;
            r.CpuThrottleCount = throttles;
            r.DisplayTdrCount = tdrs;
            r.CalculatePrisanoScore();
            Assert.Equal(verdict, r.VerdictLabel);
            Assert.Equal("TIER 2", r.PrisanoTier);
        }

        [Fact]
        public void SmartWarningOrBadDriveStatusIsTier2Maintenance()
        {
            var warned = Scanned(Disk(0, "Warning"));
            warned.CalculatePrisanoScore();
            Assert.Equal("Maintenance Recommended", warned.VerdictLabel);
            // A SMART warning changes the verdict but takes no points off.
            Assert.Equal(100, warned.PrisanoScore);

            var degraded = Scanned(Disk(0, "Unknown"));
            // Status is set after the drive is built; an unknown SMART result with a degraded
            // drive status still gives tier 2.
            degraded.Disks[0].Status = "Degraded";
            degraded.CalculatePrisanoScore();
            Assert.Equal("TIER 2", degraded.PrisanoTier);
        }

        [Fact]
        public void ApplicationCrashesChangeSoftwareStabilityOnly()
        {
            var r = Scanned(Disk(0));
            r.AppCrashes = 3;
            r.AppCrashSummary = "game.exe (Heap corruption / Access violation)";
            r.CalculatePrisanoScore();
            // Three crashes leave the score, tier and verdict as for a clean report and are
            // reported only in the software stability text.
            Assert.Equal(100, r.PrisanoScore);
            Assert.Equal("TIER 3", r.PrisanoTier);
            Assert.Equal("System Nominal", r.VerdictLabel);
            Assert.StartsWith("3 routine application crash(es): game.exe", r.SoftwareStability);
        }

        [Theory]
        [InlineData("0x124 (WHEA_UNCORRECTABLE_ERROR: CPU, RAM or PCIe hardware fault)", true)]
        [InlineData("0x7A (KERNEL_DATA_INPAGE_ERROR: page file read failed (disk or cable))", true)]
        [InlineData("0x1A (MEMORY_MANAGEMENT: RAM instability or corrupt page tables)", true)]
        [InlineData("0x9F (DRIVER_POWER_STATE_FAILURE: driver failed sleep/wake transition)", false)]
        public void KernelPowerStopCodeDecidesTier1(string stopCode, bool tier1)
        {
            var r = Scanned(Disk(0));
            r.KernelPowerStopCode = stopCode;
            r.CalculatePrisanoScore();
            Assert.Equal(tier1, r.HasTier1HardwareFault);
            // A stop code that counts as a hardware fault costs 30 points (score 70); the driver
            // power state code costs nothing and stays at tier 3.
            Assert.Equal(tier1 ? 70 : 100, r.PrisanoScore);
            Assert.Equal(tier1 ? "TIER 1" : "TIER 3", r.PrisanoTier);
        }

        [Theory]
        [InlineData(95, "Healthy", "TIER 1")]
        [InlineData(94, "Healthy", "TIER 3")]
        [InlineData(null, "Unhealthy", "TIER 1")]
        [InlineData(null, "Warning", "TIER 2")]
        public void DiskDiesAtWear95OrUnhealthyButNotOnWarning(int? wear, string smart, string tier)
        {
            var r = Scanned(Disk(0, smart, wear));
            r.CalculatePrisanoScore();
            Assert.Equal(tier, r.PrisanoTier);
        }

        [Fact]
        public void RamChannelIssueNeedsEveryLocatorOnOneChannel()
        {
            var r = Scanned();
            r.RamModules = new List<string> { "ChannelA-DIMM0: 16 GB Kingston KF3600C18D4/16GX (3600/3600 MT/s)", "ChannelA-DIMM1: 16 GB Kingston KF3600C18D4/16GX (3600/3600 MT/s)" };
            // Two locators that both name channel A give the shared-channel message.
            Assert.StartsWith("RAM unseated from dual channel: 2 sticks share Channel A.", r.GetRamChannelIssue());

            r.RamModules = new List<string> { "DIMM_B1: 8 GB Unknown vendor No part number (2400/2400 MT/s)", "DIMM_B2: 8 GB Unknown vendor No part number (2400/2400 MT/s)" };
            // The DIMM_B locator form is also read as channel B.
            Assert.Contains("share Channel B", r.GetRamChannelIssue());

            r.RamModules = new List<string> { "ChannelA-DIMM0: 16 GB A (3600/3600 MT/s)", "Slot 1: 16 GB B (3600/3600 MT/s)" };
            // One locator without a channel letter means no issue is reported.
            Assert.Equal("", r.GetRamChannelIssue());

            r.RamModules = new List<string> { "ChannelA-DIMM0: 16 GB A (3600/3600 MT/s)", "ChannelB-DIMM0: 16 GB A (3600/3600 MT/s)" };
            Assert.Equal("", r.GetRamChannelIssue());

            r.RamModules = new List<string> { "BANK 0: 16 GB A (3600/3600 MT/s)" };
            // A single module gives the single-channel message whatever its locator.
            Assert.StartsWith("RAM in single channel: only 1 stick detected.", r.GetRamChannelIssue());
        }

        [Fact]
        public void ReliabilityScoreWarnsOnlyWhenRecordedAndBelow5()
        {
            var r = Scanned(Disk(0));
            // With no reliability score set there is no warning; 4.9 warns, and 5.0 is the first
            // value that does not.
            Assert.False(r.HasWarningCondition);
            r.SystemReliabilityScore = 4.9;
            Assert.True(r.HasWarningCondition);
            r.SystemReliabilityScore = 5.0;
            Assert.False(r.HasWarningCondition);
        }
    }
}
