using System;
using System.Text;
using Xunit;
using static JalteRo.Tests.ScoreTests;

namespace JalteRo.Tests
{
    // The copied report, the Markdown report, the web hand-off link and the QR scan code.
    public class ReportTests
    {
        [Fact]
        public void CopiedReportListsDisksRolesSmartAndVerdict()
        {
            DiskItem os = Disk(0, "Healthy", 3);
            os.Volumes.Add("C:");
            os.Volumes.Add("D:");
            os.IsWindowsOs = true;
            os.SerialNumber = "S5H7NS0N123456";
            os.FirmwareRevision = "2B2QEXM7";
            os.SmartTemperatureCelsius = 38;
            os.SmartPowerOnHours = 8123;
            os.SmartReadErrorsUncorrected = 0;
            DiskItem boot = Disk(1, "Unknown");
            boot.InterfaceType = "USB";
            boot.IsBootloader = true;
            var r = Scanned(os, boot);
            r.HasBattery = true;
            r.BatterySummary = "87% (Charging)";
            r.ChassisType = "Laptop / Notebook";
            r.SplitBootDetected = true;
            r.SplitBootDetails = "Boot Configuration Note: the active bootloader (EFI System Partition) is on Disk 1 (Disk Model 1), while Windows C: is on Disk 0 (Disk Model 0).";
            r.SmartSource = "MSFT_StorageReliabilityCounter";
            r.CalculatePrisanoScore();

            string text = r.ToFormattedPayload();
            Assert.Contains("PRISANO_SCORE: 95/100 (Optimal / Stable) [TIER 3]", text);
            Assert.Contains("BATTERY: 87% (Charging) | CHASSIS: Laptop / Notebook", text);
            Assert.Contains("STORAGE_DISKS: (SMART source: MSFT_StorageReliabilityCounter)", text);
            Assert.Contains("  [Disk 0] Disk Model 0 (932 GB) [Windows OS] -> C:, D: | Internal | HEALTHY", text);
            Assert.Contains("    Hardware S/N: S5H7NS0N123456 | FW: 2B2QEXM7", text);
            Assert.Contains("    SMART: Healthy | Wear: 3% | Temp: 38°C | Power-On: 8123h | Uncorrected Errors: 0", text);
            Assert.Contains("  [Disk 1] Disk Model 1 (932 GB) [EFI Bootloader] -> No letters assigned | USB | OK", text);
            Assert.Contains("    SMART: Unavailable (scan was not run as Administrator)", text);
            Assert.Contains("BOOT_ARCHITECTURE: BOOT CONFIGURATION NOTE (SPLIT-BOOT LAYOUT)", text);
            Assert.Contains("DIAGNOSIS_VERDICT:" + Environment.NewLine + "  OPERATIONAL STATUS:", text);
            Assert.Contains("  Boot Configuration Note: Split-Boot Layout.", text);
            Assert.Contains("  - Boot: Split-boot layout note.", text);
            Assert.DoesNotContain("SYSTEM NOMINAL", text);
        }

        [Fact]
        public void DiskBadgesFollowTheCardOrder()
        {
            DiskItem dying = Disk(0, "Warning", 96, 7);
            DiskItem retrying = Disk(1, "Warning", null, 7);
            DiskItem warned = Disk(2, "Warning");
            DiskItem unread = Disk(3, "Unknown");
            unread.Status = "Pred Fail";
            var r = Scanned(dying, retrying, warned, unread, Disk(4));
            r.CalculatePrisanoScore();

            string text = r.ToFormattedPayload();
            Assert.Contains("| SSD FAILURE" + Environment.NewLine, text);
            Assert.Contains("| READ RETRIES (7)" + Environment.NewLine, text);
            Assert.Contains("| SMART WARNING" + Environment.NewLine, text);
            Assert.Contains("| PRED FAIL" + Environment.NewLine, text);
            Assert.Contains("| HEALTHY" + Environment.NewLine, text);
            Assert.Contains("  - Storage: SSD severe wear or predictive failure. Replace the drive.", text);
        }

        [Fact]
        public void MarkdownEscapesPipesAndNumbersFixSteps()
        {
            var r = Scanned(Disk(0, "Healthy", null, 4));
            r.Cpu = "Xeon | E5-2690";
            r.BadBlockTotal = 4;
            r.BadBlockTargetDevice = "\\Device\\Harddisk0";
            r.CpuThrottleCount = 2;
            r.CalculatePrisanoScore();

            string md = r.GenerateMarkdownReport();
            Assert.Contains("| CPU | Xeon \\| E5-2690 |", md);
            Assert.Contains("1. **Back up data now.**", md);
            Assert.Contains("3. **Try a different SATA port or slot.**", md);
            Assert.Contains("4. **Clean CPU cooler and reapply thermal paste.**", md);
            Assert.Contains("5. **Verify CPU fan connector.**", md);
            Assert.Contains("- Storage read retries: 4 logged on \\Device\\Harddisk0.", md);
            Assert.DoesNotContain("System is nominal", md);

            var clean = Scanned(Disk(0));
            clean.CalculatePrisanoScore();
            Assert.Contains("No immediate physical action needed. System is nominal.", clean.GenerateMarkdownReport());
        }

        [Fact]
        public void WebHandoffTagsDisksAndCapsTheSummary()
        {
            DiskItem dying = Disk(0, "Unhealthy", 97);
            DiskItem retrying = Disk(1, "Healthy", 81, 42);
            var r = Scanned(dying, retrying, Disk(2, "Warning"));
            r.KernelPowerEvents = 2;
            r.CalculatePrisanoScore();

            string url = r.BuildWebHandoffUrl();
            Assert.StartsWith("https://diag-portal.example/troubleshoot?hw=", url);
            string summary = Uri.UnescapeDataString(url.Substring(url.IndexOf("?hw=") + 4));
            Assert.StartsWith("[jaltero report] Score:65/100(Healthy / Maintenance Recommended). CPU:AMD Ryzen 7 5800X", summary);
            Assert.Contains(" D0:Disk Model 0(932GB)[FAIL][WEAR:97%]", summary);
            Assert.Contains(" D1:Disk Model 1(932GB)[RETRY][WEAR:81%]", summary);
            Assert.Contains(" D2:Disk Model 2(932GB)[WARN] KP41:2", summary);

            r.Os = new string('w', 3000);
            url = r.BuildWebHandoffUrl();
            Assert.Equal(1400, Uri.UnescapeDataString(url.Substring(url.IndexOf("?hw=") + 4)).Length);

            // Each of these escapes to six characters, so the summary is cut until it fits.
            r.Os = new string('é', 3000);
            url = r.BuildWebHandoffUrl();
            string escaped = url.Substring(url.IndexOf("?hw=") + 4);
            Assert.True(escaped.Length <= 1950, escaped.Length.ToString());
            Assert.True(escaped.Length > 1650, escaped.Length.ToString());
        }

        [Fact]
        public void QrPayloadDecodesToScoreAndDiskLetters()
        {
            var r = Scanned(Disk(0, "Healthy", 99, 5), Disk(1, "Warning", null, 5), Disk(2, "Healthy", null, 42), Disk(3));
            r.BadBlockTotal = 52;
            r.WheaCount = 9;
            r.WheaCount7d = 2;
            r.CalculatePrisanoScore();

            string url = r.BuildQrPayload();
            Assert.StartsWith("https://diag-portal.example/troubleshoot?scan=", url);
            string b64 = url.Substring(url.IndexOf("?scan=") + 6);
            Assert.DoesNotContain("=", b64);
            b64 = b64.Replace('-', '+').Replace('_', '/');
            b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
            string raw = Encoding.UTF8.GetString(Convert.FromBase64String(b64));
            Assert.Equal("prisano|s25|x0|d4|d0F;5|d1W;5|d2R;42|d3O|w2", raw);
        }
    }
}
