/*
 * Builds one HardwareReport by running a fixed series of WMI queries, Windows event log reads,
 * file checks, registry reads and network counter reads. The sections cover CPU, board, firmware,
 * RAM, GPU, disks, crash and error events, power, security and battery. Each section has its own
 * try block, so a failing query leaves that section's fields unset or set to fallback text, and
 * the scan moves on to the next section. ReportProgress is called between major sections. The
 * report object is shared by every section. The diskMap built in the storage section is reused by
 * the bad-block audit after it. The order of sections matters: the Kernel-Power stop code is a
 * fallback that the later WER bugcheck sweep can overwrite, battery presence gates the
 * battery-wear query, and the score is computed only after every other field is filled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;

namespace JalteRo
{
    public partial class MainWindow : Window
    {
        // Core diagnostic load procedure
        private HardwareReport PerformDeepHardwareScan()
        {
            // The timestamp is the scan's local start time. Every section writes into this single
            // report, and nothing is returned until all sections have run.
            HardwareReport report = new HardwareReport();
            report.Timestamp = DateTime.Now;

            // ==========================================
            // [1] PROCESSOR & VIRTUALIZATION (CPU)
            // ==========================================
            ReportProgress(5, "Scanning Win32_Processor & virtualization...");
            try
            {
                // Win32_Processor returns one row per processor package. The loop therefore adds
                // up cores and threads over all rows, while the name, socket and clock speeds come
                // only from the first row.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, SocketDesignation, NumberOfCores, NumberOfLogicalProcessors, CurrentClockSpeed, MaxClockSpeed FROM Win32_Processor"))
                using (ManagementObjectCollection cpuObjects = WmiGet(searcher))
                {
                    // cpuEntryCount does two jobs: it selects the first row for the descriptive
                    // fields, and it later becomes the "Nx" prefix on multi-socket names.
                    int cpuEntryCount = 0;
                    int totalPCores = 0;
                    int totalLogical = 0;
                    string rawCpuName = "Generic CPU";
                    double baseClockGHz = 0;
                    double maxClockGHz = 0;

                    foreach (ManagementObject obj in cpuObjects)
                    {
                        try
                        {
                            cpuEntryCount++;

                            int pCores = 0;
                            int logical = 0;
                            // A missing or unparsable count leaves 0, so such a row adds nothing
                            // to the totals but is still counted as an entry.
                            if (obj["NumberOfCores"] != null) int.TryParse(obj["NumberOfCores"].ToString(), out pCores);
                            if (obj["NumberOfLogicalProcessors"] != null) int.TryParse(obj["NumberOfLogicalProcessors"].ToString(), out logical);

                            totalPCores += pCores;
                            totalLogical += logical;

                            if (cpuEntryCount == 1)
                            {
                                if (obj["Name"] != null) rawCpuName = obj["Name"].ToString().Trim();
                                if (obj["SocketDesignation"] != null) report.CpuSocket = obj["SocketDesignation"].ToString().Trim();
                                // WMI reports both clocks in MHz, and dividing by 1000 gives GHz.
                                // For example, 3600 becomes 3.6.
                                if (obj["CurrentClockSpeed"] != null) baseClockGHz = Convert.ToDouble(obj["CurrentClockSpeed"]) / 1000.0;
                                if (obj["MaxClockSpeed"] != null) maxClockGHz = Convert.ToDouble(obj["MaxClockSpeed"]) / 1000.0;
                            }
                        }
                        finally { obj.Dispose(); }
                    }

                    if (cpuEntryCount > 0)
                    {
                        // If only one clock is reported, each value copies the other. For example,
                        // Current 0 and Max 4200 give 4.20 for both, so the single-clock format is
                        // chosen below.
                        if (baseClockGHz == 0) baseClockGHz = maxClockGHz;
                        if (maxClockGHz == 0) maxClockGHz = baseClockGHz;

                        // The totals cover every socket, so two rows of an 8-core, 16-thread part
                        // give 16 cores and 32 threads.
                        report.CpuCoreCount = totalPCores;
                        report.CpuThreadCount = totalLogical;

                        // Trademark marks are removed case-insensitively before whitespace is
                        // collapsed, because removing them leaves double spaces. For example,
                        // "Vendor(R) Model(TM)  X" becomes "Vendor Model X".
                        string cleanCpuName = Regex.Replace(rawCpuName, @"\((R|TM)\)", "", RegexOptions.IgnoreCase).Trim();
                        cleanCpuName = Regex.Replace(cleanCpuName, @"\s+", " ");

                        if (cpuEntryCount > 1)
                        {
                            // With more than one package the count is prefixed, as in "2x Vendor
                            // Model X".
                            cleanCpuName = string.Format("{0}x {1}", cpuEntryCount, cleanCpuName);
                        }

                        report.CpuName = cleanCpuName;

                        // The socket text is appended only when the first row reported one.
                        string socketExtra = !string.IsNullOrEmpty(report.CpuSocket) ? " | " + report.CpuSocket : "";
                        // Base and max are both shown only when both are positive and differ by
                        // more than 0.05 GHz. For example, 3.60 and 4.90 give "3.60 GHz Base /
                        // 4.90 GHz Max", while 3.60 and 3.62 show the single max value.
                        if (Math.Abs(baseClockGHz - maxClockGHz) > 0.05 && baseClockGHz > 0 && maxClockGHz > 0)
                        {
                            report.CpuDetail = string.Format("{0} Cores / {1} Threads | {2:F2} GHz Base / {3:F2} GHz Max{4}", totalPCores, totalLogical, baseClockGHz, maxClockGHz, socketExtra);
                        }
                        else
                        {
                            report.CpuDetail = string.Format("{0} Cores / {1} Threads | {2:F2} GHz{3}", totalPCores, totalLogical, maxClockGHz, socketExtra);
                        }

                        // Cpu is the one-line form, for example "Vendor Model X (8C/16T @ 4.90
                        // GHz, Socket1)". It always shows the max clock, which after the fill-in
                        // above equals the base clock when only one was reported.
                        report.Cpu = string.Format("{0} ({1}C/{2}T @ {3:F2} GHz{4})", cleanCpuName, totalPCores, totalLogical, maxClockGHz, !string.IsNullOrEmpty(report.CpuSocket) ? ", " + report.CpuSocket : "");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure partway through can leave CpuSocket already set from the first row.
                // Only the three name fields receive fallback text, and Cpu carries the exception
                // message.
                report.CpuName = "x64 Processor";
                report.CpuDetail = "Clock info unavailable";
                report.Cpu = "x64 Processor (" + ex.Message + ")";
            }

            try
            {
                // Only the first Win32_ComputerSystem row is read. The break inside the try still
                // runs the finally, so that row is disposed. Any failure leaves HypervisorPresent
                // at its default value.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT HypervisorPresent FROM Win32_ComputerSystem"))
                using (ManagementObjectCollection objects = WmiGet(searcher))
                {
                    foreach (ManagementObject obj in objects)
                    {
                        try
                        {
                            if (obj["HypervisorPresent"] != null) report.HypervisorPresent = Convert.ToBoolean(obj["HypervisorPresent"]);
                            break;
                        }
                        finally { obj.Dispose(); }
                    }
                }
            }
            catch (ManagementException) { }
            catch { }

            // ==========================================
            // [2] MOTHERBOARD & BIOS / UEFI
            // ==========================================
            ReportProgress(10, "Reading motherboard & firmware...");
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Manufacturer, Product FROM Win32_BaseBoard"))
                using (ManagementObjectCollection objCol = WmiGet(searcher))
                {
                    foreach (ManagementObject obj in objCol)
                    {
                        // Only the first baseboard row is used. Both values are trimmed so the
                        // placeholder tests below compare clean text.
                        if (obj["Manufacturer"] != null) report.BoardManufacturer = obj["Manufacturer"].ToString().Trim();
                        if (obj["Product"] != null) report.BoardProduct = obj["Product"].ToString().Trim();
                        break;
                    }
                }

                // Placeholder product text is matched anywhere in the string, ignoring case. An
                // empty product, or one containing "Base Board", "Product Name" or "Default",
                // triggers the system-model lookup below.
                if (string.IsNullOrEmpty(report.BoardProduct) ||
                    report.BoardProduct.IndexOf("Base Board", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    report.BoardProduct.IndexOf("Product Name", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    report.BoardProduct.IndexOf("Default", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                    using (ManagementObjectCollection objCol = WmiGet(searcher))
                    {
                        foreach (ManagementObject obj in objCol)
                        {
                            string manuf = obj["Manufacturer"] != null ? obj["Manufacturer"].ToString().Trim() : "";
                            string model = obj["Model"] != null ? obj["Model"].ToString().Trim() : "";

                            // If the system model is empty or is itself a "Product Name"
                            // placeholder, the loop stops and the board values stay as read.
                            if (string.IsNullOrEmpty(model) || model.IndexOf("Product Name", StringComparison.OrdinalIgnoreCase) >= 0) break;

                            if (!string.IsNullOrEmpty(manuf))
                            {
                                // The board manufacturer is replaced only when it is empty or
                                // contains the word "Manufacturer", so a real board vendor is kept
                                // even when the product comes from the system model.
                                if (string.IsNullOrEmpty(report.BoardManufacturer) ||
                                    report.BoardManufacturer.IndexOf("Manufacturer", StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    report.BoardManufacturer = manuf;
                                }
                            }
                            // Once past the placeholder test, the system model always replaces the
                            // board product.
                            report.BoardProduct = model;
                            break;
                        }
                    }
                }
            }
            catch { }

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SMBIOSBIOSVersion, BIOSVersion, ReleaseDate FROM Win32_BIOS"))
                using (ManagementObjectCollection objCol = WmiGet(searcher))
                {
                    foreach (ManagementObject obj in objCol)
                    {
                        // SMBIOSBIOSVersion is preferred. Either property may come back as a
                        // string array, whose items are joined with ", ", or as a single value,
                        // which is trimmed.
                        if (obj["SMBIOSBIOSVersion"] != null)
                        {
                            object biosVer = obj["SMBIOSBIOSVersion"];
                            report.BiosVersion = (biosVer is string[]) ? string.Join(", ", (string[])biosVer) : biosVer.ToString().Trim();
                        }
                        else if (obj["BIOSVersion"] != null)
                        {
                            object biosVer = obj["BIOSVersion"];
                            report.BiosVersion = (biosVer is string[]) ? string.Join(", ", (string[])biosVer) : biosVer.ToString().Trim();
                        }

                        if (obj["ReleaseDate"] != null)
                        {
                            try
                            {
                                // ReleaseDate is a CIM datetime string converted by
                                // ManagementDateTimeConverter and then formatted as yyyy-MM-dd. A
                                // malformed value leaves BiosDate unset without ending the BIOS
                                // block.
                                report.BiosDate = ManagementDateTimeConverter.ToDateTime(obj["ReleaseDate"].ToString()).ToString("yyyy-MM-dd");
                            }
                            catch { }
                        }
                        break;
                    }
                }
            }
            catch { }

            try
            {
                bool isUefi = false;
                // Any partition whose Type text contains EFI or GPT counts as UEFI evidence. The
                // first row is enough, so the loop breaks immediately.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_DiskPartition WHERE Type LIKE '%EFI%' OR Type LIKE '%GPT%'"))
                using (ManagementObjectCollection objCol = WmiGet(searcher))
                {
                    foreach (ManagementObject obj in objCol)
                    {
                        isUefi = true;
                        break;
                    }
                }

                // When no partition matched, an EFI folder at the root of the system drive is
                // taken as UEFI evidence instead.
                if (!isUefi)
                {
                    try
                    {
                        string sysDrive = Environment.GetEnvironmentVariable("SystemDrive");
                        if (!string.IsNullOrEmpty(sysDrive))
                        {
                            // The root separator keeps "C:" from combining into the relative
                            // path "C:EFI". Windows\Boot\EFI is not checked: every install has it.
                            string efiDir = System.IO.Path.Combine(sysDrive + @"\", "EFI");
                            isUefi = Directory.Exists(efiDir);
                        }
                    }
                    catch { }
                }
                // "Legacy / UEFI-CSM" is reported whenever neither check found evidence. "Unknown"
                // is used only when the partition query itself throws.
                report.BootMode = isUefi ? "UEFI" : "Legacy / UEFI-CSM";
            }
            catch { report.BootMode = "Unknown"; }

            // ==========================================
            // [3] ENHANCED RAM CLOCK SPEED & XMP CALCULATION
            // ==========================================
            ReportProgress(15, "Querying Win32_PhysicalMemory & XMP state...");
            try
            {
                // These accumulate over every DIMM row. peakRatedSpeed is a maximum, while
                // peakConfiguredSpeed ends up as the lowest nonzero configured speed.
                ulong totalRamBytes = 0;
                uint peakRatedSpeed = 0;
                uint peakConfiguredSpeed = 0;
                int slotsUsed = 0;
                int ramDataType = 0;
                int maxSlots = 0;

                try
                {
                    // maxSlots adds MemoryDevices over every memory array. If this query fails it
                    // stays 0, and the slot text below falls back to a plain module count.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT MemoryDevices FROM Win32_PhysicalMemoryArray"))
                    using (ManagementObjectCollection arrays = WmiGet(searcher))
                    {
                        foreach (ManagementObject obj in arrays)
                        {
                            try
                            {
                                if (obj["MemoryDevices"] != null) maxSlots += Convert.ToInt32(obj["MemoryDevices"]);
                            }
                            finally { obj.Dispose(); }
                        }
                    }
                }
                catch { }

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT BankLabel, DeviceLocator, Capacity, Speed, ConfiguredClockSpeed, SMBIOSMemoryType, Manufacturer, PartNumber FROM Win32_PhysicalMemory"))
                using (ManagementObjectCollection objCol = WmiGet(searcher))
                {
                    foreach (ManagementObject obj in objCol)
                    {
                        try
                        {
                            // Capacity and both speeds are converted each in their own try, so a
                            // bad field zeroes only that value and the module is still listed.
                            ulong stickCap = 0;
                            if (obj["Capacity"] != null)
                            {
                                try { stickCap = Convert.ToUInt64(obj["Capacity"]); }
                                catch { }
                            }
                            totalRamBytes += stickCap;

                            uint rated = 0;
                            uint config = 0;

                            if (obj["Speed"] != null)
                            {
                                try { rated = Convert.ToUInt32(obj["Speed"]); }
                                catch { }
                            }
                            if (obj["ConfiguredClockSpeed"] != null)
                            {
                                try { config = Convert.ToUInt32(obj["ConfiguredClockSpeed"]); }
                                catch { }
                            }

                            // ParseRatedSpeedFromPartNumber is given the raw part number, or an
                            // empty string. Its result replaces the WMI Speed only when it is
                            // higher.
                            uint partNumberSpeed = ParseRatedSpeedFromPartNumber(obj["PartNumber"] != null ? obj["PartNumber"].ToString() : "");
                            if (partNumberSpeed > rated) rated = partNumberSpeed;

                            // Across modules the rated speed takes the maximum, while the
                            // configured speed takes the smallest nonzero value. For example,
                            // configured speeds 3200 and 2933 leave 2933, and a module reporting 0
                            // is ignored.
                            if (rated > peakRatedSpeed) peakRatedSpeed = rated;
                            if (config > 0)
                            {
                                if (peakConfiguredSpeed == 0 || config < peakConfiguredSpeed)
                                    peakConfiguredSpeed = config;
                            }

                            // The memory type comes from the first row that has a convertible
                            // SMBIOSMemoryType. Later rows are not consulted.
                            if (ramDataType == 0 && obj["SMBIOSMemoryType"] != null)
                            {
                                try { ramDataType = Convert.ToInt32(obj["SMBIOSMemoryType"]); }
                                catch { }
                            }

                            // The slot label falls back from DeviceLocator to BankLabel to "Slot
                            // n", where n is the number of modules already processed. For example,
                            // a third unlabeled module becomes "Slot 2".
                            string slotName = obj["DeviceLocator"] != null ? obj["DeviceLocator"].ToString().Trim() : "";
                            if (string.IsNullOrEmpty(slotName) && obj["BankLabel"] != null) slotName = obj["BankLabel"].ToString().Trim();
                            if (string.IsNullOrEmpty(slotName)) slotName = string.Format("Slot {0}", slotsUsed);

                            string manufName = obj["Manufacturer"] != null ? obj["Manufacturer"].ToString().Trim() : "";
                            string partNo = obj["PartNumber"] != null ? obj["PartNumber"].ToString().Trim() : "";

                            // An empty vendor, "Unknown", or a string of only zeros such as "0000"
                            // is shown as "Unknown vendor".
                            if (manufName.Length == 0 || manufName.Equals("Unknown", StringComparison.OrdinalIgnoreCase) || Regex.IsMatch(manufName, @"^0+$")) manufName = "Unknown vendor";
                            if (partNo.Length == 0) partNo = "No part number";

                            // Capacity is shown in GiB with no decimals, so 17179869184 bytes
                            // gives "16 GB". Speeds are shown as configured/rated, with "?" for 0,
                            // as in "DIMM_A1: 16 GB Unknown vendor No part number (2133/3200
                            // MT/s)".
                            report.RamModules.Add(string.Format("{0}: {1:F0} GB {2} {3} ({4}/{5} MT/s)",
                                slotName,
                                stickCap / (1024.0 * 1024.0 * 1024.0),
                                manufName,
                                partNo,
                                config > 0 ? config.ToString() : "?",
                                rated > 0 ? rated.ToString() : "?"));

                            slotsUsed++;
                        }
                        finally { obj.Dispose(); }
                    }
                }

                // The XMP test below uses integer arithmetic: it flags when the gap is at least a
                // tenth of the rated speed. Rated 3600 and running 2133 give 1467*10 = 14670 >=
                // 3600, so it is flagged. Rated 3200 and running 3000 give 2000 < 3200, so it is
                // not. The subtraction happens only after rated > configured is confirmed, so it
                // never wraps.
                report.RamRatedSpeed = peakRatedSpeed;
                report.RamConfiguredSpeed = peakConfiguredSpeed;

                // XMP OFF DETECTION
                if (peakRatedSpeed > 0 && peakConfiguredSpeed > 0 &&
                    peakRatedSpeed > peakConfiguredSpeed &&
                    (peakRatedSpeed - peakConfiguredSpeed) * 10 >= peakRatedSpeed)
                {
                    report.XmpDisabledSuspected = true;
                    report.XmpSummary = string.Format("Running {0} MT/s, modules rated {1} MT/s. XMP/EXPO profile likely disabled in BIOS.", peakConfiguredSpeed, peakRatedSpeed);
                }
                else if (peakRatedSpeed > 0 && peakConfiguredSpeed > 0)
                {
                    // When either speed is 0, XmpSummary stays unset and XmpDisabledSuspected
                    // keeps its default.
                    report.XmpSummary = string.Format("Running {0} MT/s (rated {1} MT/s)", peakConfiguredSpeed, peakRatedSpeed);
                }

                // A zero total covers both no rows and rows without a readable capacity.
                if (totalRamBytes == 0)
                {
                    report.RamName = "Not detected";
                    report.RamDetail = "No DIMM data returned";
                    report.Ram = "System Memory: Not detected";
                }
                else
                {
                    // The total is in GiB rounded to one decimal, so 34359738368 bytes gives 32.0.
                    double gb = Math.Round(totalRamBytes / (1024.0 * 1024.0 * 1024.0), 1);
                    string channel = "Single-Channel";
                    // The channel label is inferred only from the module count. 4 gives Quad, 2, 6
                    // or 8 give Dual, 3, 5 or 7 give "n modules", and 1 gives Single-Channel.
                    if (slotsUsed == 4) channel = "Quad-Channel";
                    else if (slotsUsed >= 2 && slotsUsed % 2 == 0) channel = "Dual-Channel";
                    else if (slotsUsed > 1) channel = string.Format("{0} modules", slotsUsed);

                    string dataType = "DDR";
                    // Only these SMBIOS type values are mapped. Any other value, including 0 when
                    // no row reported a type, stays "DDR".
                    if (ramDataType == 21) dataType = "DDR2";
                    else if (ramDataType == 24) dataType = "DDR3";
                    else if (ramDataType == 26) dataType = "DDR4";
                    else if (ramDataType == 34) dataType = "DDR5";

                    // The running speed prefers the configured speed, falls back to the rated one,
                    // and becomes "Auto" when both are 0.
                    uint runningSpeed = peakConfiguredSpeed > 0 ? peakConfiguredSpeed : peakRatedSpeed;
                    string speedText = runningSpeed > 0 ? runningSpeed.ToString() : "Auto";
                    string slotUsageText = maxSlots > 0 ? string.Format("{0}/{1} slots", slotsUsed, maxSlots) : string.Format("{0} modules", slotsUsed);

                    report.RamName = string.Format("{0:F1} GB {1}", gb, dataType);
                    // For example, 2 of 4 slots at 2133 with the flag set gives "Dual-Channel |
                    // 2/4 slots | 2133 MT/s | XMP OFF".
                    report.RamDetail = string.Format("{0} | {1} | {2} MT/s{3}", channel, slotUsageText, speedText, report.XmpDisabledSuspected ? " | XMP OFF" : "");
                    report.Ram = string.Format("{0:F1} GB {1} ({2}, {3} @ {4} MT/s)", gb, dataType, slotUsageText, channel, speedText);
                }
            }
            catch (Exception ex)
            {
                // Module lines already added to RamModules before the exception stay in the
                // report.
                report.RamName = "Not detected";
                report.RamDetail = ex.Message;
                report.Ram = "System Memory: query failed (" + ex.Message + ")";
            }

            // ==========================================
            // [4] GRAPHICS ADAPTER (GPU)
            // ==========================================
            ReportProgress(22, "Inspecting Win32_VideoController & display drivers...");
            try
            {
                // These four values track one chosen adapter for the headline fields, while
                // allGpus lists every adapter.
                List<string> allGpus = new List<string>();
                string bestGpuName = "";
                string bestGpuDriver = "";
                string bestGpuRes = "";
                string bestGpuStatus = "";

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, DriverVersion, VideoProcessor, CurrentHorizontalResolution, CurrentVerticalResolution, CurrentRefreshRate, Status FROM Win32_VideoController"))
                using (ManagementObjectCollection objCol = WmiGet(searcher))
                {
                    foreach (ManagementObject obj in objCol)
                    {
                        // A missing name becomes "Display Adapter" and a missing status becomes
                        // "OK", so the checks below always have text to test.
                        string gpuName = obj["Name"] != null ? obj["Name"].ToString().Trim() : "Display Adapter";
                        string gpuDriver = obj["DriverVersion"] != null ? obj["DriverVersion"].ToString().Trim() : "";
                        string gpuStatus = obj["Status"] != null ? obj["Status"].ToString().Trim() : "OK";
                        string gpuRes = "";

                        // Resolution text is built only when both dimensions are positive. The
                        // refresh rate is added only when it is positive, as in "2560x1440 @
                        // 144Hz". A conversion error leaves the text empty.
                        if (obj["CurrentHorizontalResolution"] != null && obj["CurrentVerticalResolution"] != null)
                        {
                            try
                            {
                                int w = Convert.ToInt32(obj["CurrentHorizontalResolution"]);
                                int h = Convert.ToInt32(obj["CurrentVerticalResolution"]);
                                if (w > 0 && h > 0)
                                {
                                    if (obj["CurrentRefreshRate"] != null)
                                    {
                                        int hz = Convert.ToInt32(obj["CurrentRefreshRate"]);
                                        if (hz > 0) gpuRes = string.Format("{0}x{1} @ {2}Hz", w, h, hz);
                                        else gpuRes = string.Format("{0}x{1}", w, h);
                                    }
                                    else
                                    {
                                        gpuRes = string.Format("{0}x{1}", w, h);
                                    }
                                }
                            }
                            catch { }
                        }

                        // Both classifications are case-insensitive substring tests on the adapter
                        // name, so a keyword anywhere in the name counts.
                        bool isDiscrete = gpuName.IndexOf("NVIDIA", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                         gpuName.IndexOf("GeForce", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                         gpuName.IndexOf("Radeon", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                         gpuName.IndexOf("AMD", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                         gpuName.IndexOf("Arc", StringComparison.OrdinalIgnoreCase) >= 0;

                        bool isVirtual = gpuName.IndexOf("Virtual", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                        gpuName.IndexOf("Basic Display", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                        gpuName.IndexOf("Remote", StringComparison.OrdinalIgnoreCase) >= 0;

                        bool hasValidRes = !string.IsNullOrEmpty(gpuRes);

                        // The current adapter replaces the chosen one when: none is chosen yet;
                        // the chosen name contains "Virtual" and this one is not virtual; the
                        // chosen one has no resolution and this one does; or this one is discrete
                        // and the chosen name has neither "NVIDIA" nor "Radeon". The result
                        // depends on order. For example, an integrated adapter with a resolution
                        // listed first is replaced by a discrete one, but a later adapter with a
                        // resolution can again replace a discrete one that has none.
                        if (string.IsNullOrEmpty(bestGpuName) ||
                            (bestGpuName.IndexOf("Virtual", StringComparison.OrdinalIgnoreCase) >= 0 && !isVirtual) ||
                            (!string.IsNullOrEmpty(bestGpuName) && string.IsNullOrEmpty(bestGpuRes) && hasValidRes) ||
                            (!string.IsNullOrEmpty(bestGpuName) && isDiscrete && bestGpuName.IndexOf("NVIDIA", StringComparison.OrdinalIgnoreCase) < 0 && bestGpuName.IndexOf("Radeon", StringComparison.OrdinalIgnoreCase) < 0))
                        {
                            bestGpuName = gpuName;
                            bestGpuDriver = gpuDriver;
                            bestGpuRes = gpuRes;
                            bestGpuStatus = gpuStatus;
                        }

                        // The entry format is "Name (Driver vX) [WxH @ Hz]". Identical entries
                        // from duplicate rows are listed once.
                        string entry = gpuName;
                        if (!string.IsNullOrEmpty(gpuDriver)) entry = string.Format("{0} (Driver v{1})", gpuName, gpuDriver);
                        if (!string.IsNullOrEmpty(gpuRes)) entry += " [" + gpuRes + "]";

                        if (!allGpus.Contains(entry)) allGpus.Add(entry);
                    }
                }

                report.GpuName = !string.IsNullOrEmpty(bestGpuName) ? bestGpuName : "Display Adapter";
                // The detail shows whichever of driver and resolution exist, always followed by
                // the status. Only when both are missing is the status alone used.
                if (!string.IsNullOrEmpty(bestGpuRes) && !string.IsNullOrEmpty(bestGpuDriver))
                {
                    report.GpuDetail = string.Format("Driver v{0} | {1} | {2}", bestGpuDriver, bestGpuRes, bestGpuStatus);
                }
                else if (!string.IsNullOrEmpty(bestGpuDriver))
                {
                    report.GpuDetail = string.Format("Driver v{0} | {1}", bestGpuDriver, bestGpuStatus);
                }
                else if (!string.IsNullOrEmpty(bestGpuRes))
                {
                    report.GpuDetail = string.Format("{0} | {1}", bestGpuRes, bestGpuStatus);
                }
                else
                {
                    report.GpuDetail = string.IsNullOrEmpty(bestGpuStatus) ? "Active Display Driver" : bestGpuStatus;
                }

                // All adapters are joined with " + ". An empty query result gives "Standard
                // Display Adapter".
                report.Gpu = allGpus.Count > 0 ? string.Join(" + ", allGpus.ToArray()) : "Standard Display Adapter";

                // ==========================================
                // [4b] DISCRETE GPU → CPU PCIe LINK (Gen/lane mismatch --> crippled bandwidth)
                // ==========================================
                try
                {
                    // A null link state leaves every PCIe field unset. This inner try stops a PCIe
                    // failure from reaching the outer catch, which would otherwise overwrite the
                    // GPU fields already filled above.
                    PcieLinkSpeedDetector.GpuLinkState linkState = PcieLinkSpeedDetector.DetectDiscreteGpu();
                    if (linkState != null)
                    {
                        string curLink = PcieLinkSpeedDetector.DescribeLink(linkState.CurrentWidth, linkState.CurrentSpeed);
                        string maxLink = PcieLinkSpeedDetector.DescribeLink(linkState.MaxWidth, linkState.MaxSpeed);
                        report.GpuPcieLink = curLink;
                        report.GpuPcieDetail = string.Format("{0} ({1}) negotiated, max {2} ({3})",
                            curLink, PcieLinkSpeedDetector.DescribeSpeed(linkState.CurrentSpeed),
                            maxLink, PcieLinkSpeedDetector.DescribeSpeed(linkState.MaxSpeed));

                        // A negotiated width from 1 to 7 lanes is flagged as crippled, for example
                        // a card running at x4. A width of 0, meaning unknown, goes to the OK log
                        // branch.
                        if (linkState.CurrentWidth > 0 && linkState.CurrentWidth < 8)
                        {
                            report.GpuPcieCrippled = true;
                            AppendLog("CRIT", string.Format("GPU PCIe Link Crippled: {0} detected (max {1}). Re-seat the card or check slot pins.", curLink, maxLink));
                        }
                        else
                        {
                            AppendLog("OK", string.Format("GPU PCIe Link: {0} (max {1})", curLink, maxLink));
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppendLog("INFO", "GPU PCIe link query unavailable: " + ex.Message);
                }
            }
            catch
            {
                report.GpuName = "Graphics Adapter";
                report.GpuDetail = "Standard Driver";
                report.Gpu = "Graphics Device (Standard Driver)";
            }

            // ==========================================
            // [5] STORAGE + SMART + CROSSED BOOT
            // ==========================================
            ReportProgress(30, "Mapping disks, partitions & SMART health...");
            // diskMap is declared outside the try so that the bad-block audit in the next section
            // can still use whatever entries were added if storage mapping fails partway.
            Dictionary<int, DiskItem> diskMap = new Dictionary<int, DiskItem>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Index, Model, Size, Status, InterfaceType, SerialNumber, FirmwareRevision FROM Win32_DiskDrive"))
                using (ManagementObjectCollection diskCol = WmiGet(searcher))
                {
                    foreach (ManagementObject obj in diskCol)
                    {
                        try
                        {
                            // Rows without an Index are skipped, and the finally still disposes
                            // them. A repeated Index overwrites the earlier entry.
                            if (obj["Index"] == null) continue;
                            int phyIdx = Convert.ToInt32(obj["Index"]);
                            DiskItem item = new DiskItem();
                            item.Index = phyIdx;
                            item.Model = obj["Model"] != null ? obj["Model"].ToString().Trim() : "Disk " + phyIdx;
                            item.Status = obj["Status"] != null ? obj["Status"].ToString().Trim() : "OK";
                            item.SerialNumber = obj["SerialNumber"] != null ? obj["SerialNumber"].ToString().Trim() : "";
                            item.FirmwareRevision = obj["FirmwareRevision"] != null ? obj["FirmwareRevision"].ToString().Trim() : "";

                            // InterfaceType is assigned only for USB disks. Every other disk keeps
                            // the DiskItem default.
                            if (obj["InterfaceType"] != null && obj["InterfaceType"].ToString().Trim().Equals("USB", StringComparison.OrdinalIgnoreCase))
                            {
                                item.InterfaceType = "USB";
                            }

                            if (obj["Size"] != null)
                            {
                                // Size is converted to GiB and rounded to a whole number, so
                                // 500107862016 bytes gives 466.
                                item.SizeGb = Math.Round(Convert.ToDouble(obj["Size"]) / (1024.0 * 1024.0 * 1024.0), 0);
                            }
                            diskMap[phyIdx] = item;
                        }
                        finally { obj.Dispose(); }
                    }
                }

                int osDiskIdx = -1;
                int efiDiskIdx = -1;
                List<int> efiCandidates = new List<int>();

                // The system drive is compared as a bare letter and colon, such as "C:", which is
                // also the fallback.
                string systemDriveLetter = Environment.GetEnvironmentVariable("SystemDrive");
                if (string.IsNullOrEmpty(systemDriveLetter)) systemDriveLetter = "C:";

                try
                {
                    // Each association row links a partition reference, whose text contains "Disk
                    // #n", to a logical disk reference, whose text contains DeviceID="X:". For
                    // example, "Disk #1, Partition #0" paired with DeviceID="D:" adds D: to disk
                    // 1.
                    using (ManagementObjectSearcher ldSearcher = new ManagementObjectSearcher("SELECT Antecedent, Dependent FROM Win32_LogicalDiskToPartition"))
                    using (ManagementObjectCollection ldCol = WmiGet(ldSearcher))
                    {
                        foreach (ManagementObject obj in ldCol)
                        {
                            try
                            {
                                string relPart = obj["Antecedent"] != null ? obj["Antecedent"].ToString() : "";
                                string relLogical = obj["Dependent"] != null ? obj["Dependent"].ToString() : "";

                                Match mDisk = Regex.Match(relPart, @"Disk #(\d+)");
                                Match mDrive = Regex.Match(relLogical, @"DeviceID=""([A-Za-z]:)""");

                                if (!mDisk.Success || !mDrive.Success) continue;

                                int dIdx;
                                if (!int.TryParse(mDisk.Groups[1].Value, out dIdx)) continue;
                                // Letters are uppercased so the duplicate check and the
                                // system-drive comparison match regardless of case.
                                string dLetter = mDrive.Groups[1].Value.ToUpperInvariant();

                                // Only disks already found by Win32_DiskDrive receive volumes.
                                // Associations to unknown disk numbers are dropped.
                                if (!diskMap.ContainsKey(dIdx)) continue;

                                if (!diskMap[dIdx].Volumes.Contains(dLetter))
                                {
                                    diskMap[dIdx].Volumes.Add(dLetter);
                                }

                                // When the system drive letter is seen, that disk becomes the OS
                                // disk. If several rows matched, the last one wins.
                                if (dLetter.Equals(systemDriveLetter, StringComparison.OrdinalIgnoreCase))
                                {
                                    diskMap[dIdx].IsWindowsOs = true;
                                    osDiskIdx = dIdx;
                                }
                            }
                            finally { obj.Dispose(); }
                        }
                    }
                }
                catch { }

                // haveGptData records only whether MSFT_Partition returned any row. It changes
                // only the note appended to the split-boot text.
                bool haveGptData = false;
                try
                {
                    // The storage namespace is connected explicitly with the shared timeout before
                    // the query runs.
                    ManagementScope msUp = new ManagementScope(@"root\Microsoft\Windows\Storage");
                    msUp.Options = new ConnectionOptions();
                    msUp.Options.Timeout = _wmiTimeout;
                    msUp.Connect();
                    using (ManagementObjectSearcher psSearcher = new ManagementObjectSearcher(msUp, new ObjectQuery("SELECT DiskNumber, IsSystem, GptType FROM MSFT_Partition")))
                    using (ManagementObjectCollection upCol = WmiGet(psSearcher))
                    {
                        foreach (ManagementObject obj in upCol)
                        {
                            try
                            {
                                haveGptData = true;
                                if (obj["DiskNumber"] == null) continue;
                                int diskIdx = Convert.ToInt32(obj["DiskNumber"]);
                                string gptType = obj["GptType"] != null ? obj["GptType"].ToString() : "";

                                // The GUID is the GPT partition type of an EFI System Partition,
                                // and any disk holding one becomes a candidate. A partition
                                // flagged IsSystem sets efiDiskIdx directly, with the last one
                                // winning, and marks that disk as the bootloader.
                                bool isGptEsp = gptType.IndexOf("c12a7328-f81f-11d2-ba4b-00a0c93ec93b", StringComparison.OrdinalIgnoreCase) >= 0;
                                bool isSysPart = (obj["IsSystem"] != null && Convert.ToBoolean(obj["IsSystem"]));

                                if (isGptEsp && !efiCandidates.Contains(diskIdx)) efiCandidates.Add(diskIdx);
                                if (isSysPart)
                                {
                                    efiDiskIdx = diskIdx;
                                    if (diskMap.ContainsKey(diskIdx)) diskMap[diskIdx].IsBootloader = true;
                                }
                            }
                            finally { obj.Dispose(); }
                        }
                    }
                }
                catch (UnauthorizedAccessException) { haveGptData = false; }
                catch (ManagementException) { haveGptData = false; }
                catch { haveGptData = false; }

                // The Win32_DiskPartition fallback runs only when MSFT_Partition named no system
                // partition, whether because it failed or because it returned none.
                if (efiDiskIdx < 0)
                {
                    try
                    {
                        using (ManagementObjectSearcher dpSearcher = new ManagementObjectSearcher("SELECT DiskIndex, BootPartition, Type FROM Win32_DiskPartition"))
                        using (ManagementObjectCollection dpCol = WmiGet(dpSearcher))
                        {
                            foreach (ManagementObject obj in dpCol)
                            {
                                try
                                {
                                    if (obj["DiskIndex"] == null) continue;
                                    int diskIdx = Convert.ToInt32(obj["DiskIndex"]);
                                    string pType = obj["Type"] != null ? obj["Type"].ToString() : "";
                                    bool bootPart = (obj["BootPartition"] != null && Convert.ToBoolean(obj["BootPartition"]));

                                    // A partition counts as a candidate if its Type contains "GPT:
                                    // System" or if it carries the BootPartition flag.
                                    bool isEspPart = (pType.IndexOf("GPT: System", StringComparison.OrdinalIgnoreCase) >= 0);

                                    if (isEspPart || bootPart)
                                    {
                                        if (!efiCandidates.Contains(diskIdx)) efiCandidates.Add(diskIdx);
                                    }
                                }
                                finally { obj.Dispose(); }
                            }
                        }
                    }
                    catch { }

                    // The OS disk is chosen if it is a candidate. Otherwise a candidate is taken
                    // only when there is exactly one. For example, candidates {0,1} with Windows
                    // on 1 pick 1, giving no split, while candidates {0} with Windows on 1 pick 0,
                    // giving a split. Two candidates that do not include the OS disk leave -1.
                    if (osDiskIdx >= 0 && efiCandidates.Contains(osDiskIdx))
                        efiDiskIdx = osDiskIdx;
                    else if (efiCandidates.Count == 1)
                        efiDiskIdx = efiCandidates[0];

                    if (efiDiskIdx >= 0 && diskMap.ContainsKey(efiDiskIdx))
                        diskMap[efiDiskIdx].IsBootloader = true;
                }

                // A split boot is reported only when both disks are known and differ.
                if (efiDiskIdx >= 0 && osDiskIdx >= 0 && efiDiskIdx != osDiskIdx)
                {
                    report.SplitBootDetected = true;
                    string efiName = diskMap.ContainsKey(efiDiskIdx) ? diskMap[efiDiskIdx].Model : "Disk " + efiDiskIdx;
                    string osName = diskMap.ContainsKey(osDiskIdx) ? diskMap[osDiskIdx].Model : "Disk " + osDiskIdx;
                    report.SplitBootDetails = string.Format("Boot Configuration Note: the active bootloader (EFI System Partition) is on Disk {0} ({1}), while Windows {2} is on Disk {3} ({4}). System boots normally; keep both drives connected.{5}",
                        efiDiskIdx, efiName, systemDriveLetter, osDiskIdx, osName, haveGptData ? "" : " (Detected via Win32_DiskPartition fallback.)");
                }

                // === SMART HEALTH ENGINE ===
                AppendLog("INFO", "Querying SMART reliability counters (MSFT_StorageReliabilityCounter)...");
                // PopulateSmartHealth runs after diskMap and its volume and boot flags are
                // complete. Its return value becomes SmartSource, and the SMART fields tested
                // below are read from the same DiskItem entries.
                report.SmartSource = PopulateSmartHealth(diskMap);

                List<DiskItem> diskList = new List<DiskItem>(diskMap.Values);
                // The list is ordered by disk Index so the summaries read Disk 0, Disk 1, and so
                // on.
                diskList.Sort(delegate(DiskItem a, DiskItem b) { return a.Index.CompareTo(b.Index); });
                report.Disks = diskList;

                List<string> diskLines = new List<string>();
                List<string> nameParts = new List<string>();

                foreach (DiskItem d in report.Disks)
                {
                    // Each disk yields a summary line such as "Disk 0: Model (466 GB)" and a short
                    // name part joined with " + ".
                    diskLines.Add(string.Format("Disk {0}: {1} ({2:F0} GB)", d.Index, d.Model, d.SizeGb));
                    nameParts.Add(string.Format("{0} ({1:F0} GB)", d.Model, d.SizeGb));
                }
                report.StorageSummary = string.Join(" | ", diskLines.ToArray());
                report.StorageName = nameParts.Count > 0 ? string.Join(" + ", nameParts.ToArray()) : "Physical Storage";

                // The verdict is chosen in priority order. Any Unhealthy disk or any nonzero
                // uncorrected read count gives Critical, then any Warning, then any Healthy. The
                // null check keeps the nullable count from being treated as a failure when it is
                // missing.
                if (report.Disks.Exists(delegate(DiskItem d) { return d.SmartHealthStatus == "Unhealthy" || (d.SmartReadErrorsUncorrected != null && d.SmartReadErrorsUncorrected > 0); }))
                {
                    report.StorageDetail = "SMART FAILURE DETECTED | Critical";
                }
                else if (report.Disks.Exists(delegate(DiskItem d) { return d.SmartHealthStatus == "Warning"; }))
                {
                    report.StorageDetail = string.Format("SMART Warning | {0} Disks", report.Disks.Count);
                }
                else if (report.Disks.Exists(delegate(DiskItem d) { return d.SmartHealthStatus == "Healthy"; }))
                {
                    report.StorageDetail = string.Format("SMART Verified Healthy | {0} Disks", report.Disks.Count);
                }
                else
                {
                    report.StorageDetail = string.Format("{0} Disks (SMART Unavailable)", report.Disks.Count);
                }
            }
            catch (Exception ex)
            {
                // If the failure came before the sort, report.Disks is not assigned here. diskMap
                // still keeps the entries already added.
                report.StorageName = "Physical Storage";
                report.StorageDetail = "Storage Query Error";
                report.StorageSummary = "Storage Disks (" + ex.Message + ")";
            }

            // ==========================================
            // [5b] DISK BAD BLOCK / READ RETRIES AUDIT
            // ==========================================
            ReportProgress(45, "Auditing disk bad blocks (Event 7/51/153)...");
            try
            {
                // Disk provider events 7, 51 and 153 are read from the System log newest first, so
                // the first record is the latest one.
                string diskXpath = "*[System[Provider[@Name='disk'] and (EventID=7 or EventID=51 or EventID=153)]]";
                EventLogQuery diskQuery = new EventLogQuery("System", PathType.LogName, diskXpath);
                diskQuery.ReverseDirection = true;

                int diskEventCount = 0;
                Dictionary<int, int> nativeErrorsMap = new Dictionary<int, int>();
                string targetDevice = "";

                using (EventLogReader reader = new EventLogReader(diskQuery))
                {
                    for (EventRecord rec = reader.ReadEvent(); rec != null; rec = reader.ReadEvent())
                    {
                        try
                        {
                            // Every matching event is counted, including those that name no
                            // device. The count stops at 50000.
                            diskEventCount++;

                            string msg = "";
                            try { msg = rec.FormatDescription(); }
                            catch { }

                            // Only the newest event supplies the record id, time and sample
                            // message.
                            if (diskEventCount == 1)
                            {
                                try
                                {
                                    if (rec.RecordId != null) report.LatestRecordId = rec.RecordId.Value;
                                    if (rec.TimeCreated != null) report.LatestRecordTime = rec.TimeCreated.Value;
                                    report.SampleEventMessage = msg;
                                }
                                catch { }
                            }

                            // The target device is the first message, starting from the newest,
                            // that names a \Device\HarddiskN path, for example
                            // "\Device\Harddisk1".
                            if (string.IsNullOrEmpty(targetDevice) && !string.IsNullOrEmpty(msg))
                            {
                                Match pathMatch = Regex.Match(msg, @"\\Device\\Harddisk(\d+)", RegexOptions.IgnoreCase);
                                if (pathMatch.Success)
                                {
                                    targetDevice = pathMatch.Value;
                                }
                            }
                            // Counts are kept per disk number. The continue goes to the loop's
                            // ReadEvent step after the finally has disposed the record.
                            if (!string.IsNullOrEmpty(msg))
                            {
                                Match m = Regex.Match(msg, @"\\Device\\Harddisk(\d+)", RegexOptions.IgnoreCase);
                                if (m.Success)
                                {
                                    int dIdx;
                                    if (!int.TryParse(m.Groups[1].Value, out dIdx)) continue;
                                    if (!nativeErrorsMap.ContainsKey(dIdx)) nativeErrorsMap[dIdx] = 0;
                                    nativeErrorsMap[dIdx]++;
                                }
                            }

                            if (diskEventCount >= 50000) break;
                        }
                        finally { rec.Dispose(); }
                    }
                }

                report.BadBlockTotal = diskEventCount;
                // If events exist but none named a device, the device is shown as unknown.
                report.BadBlockTargetDevice = !string.IsNullOrEmpty(targetDevice) ? targetDevice :
                                              (diskEventCount > 0 ? "Unknown Device" : "None");

                // The N taken from \Device\HarddiskN is used as the same key as the
                // Win32_DiskDrive Index. Events for disk numbers not in the map count only toward
                // the total.
                foreach (KeyValuePair<int, int> kvp in nativeErrorsMap)
                {
                    if (diskMap.ContainsKey(kvp.Key))
                    {
                        diskMap[kvp.Key].BadBlockCount = kvp.Value;
                    }
                }

                // Overwrites the SMART-based StorageDetail whenever any disk events exist, except
                // a critical SMART message, which stays the more severe verdict.
                if (report.BadBlockTotal > 0 && report.StorageDetail != "SMART FAILURE DETECTED | Critical")
                {
                    // N0 adds group separators that follow the current culture. For example, 1234
                    // gives "1,234 Read Retries | Maintenance".
                    report.StorageDetail = string.Format("{0:N0} Read Retries | Maintenance", report.BadBlockTotal);
                }
            }
            catch { }

            // ==========================================
            // [5c] KERNEL-POWER EVENT 41 DECODER
            // ==========================================
            ReportProgress(52, "Decoding Kernel-Power 41 bugchecks...");
            try
            {
                // The cutoff is fixed once, so every event is compared against the same moment.
                DateTime cutoff7d = DateTime.Now.AddDays(-7);
                string kpXpath = "*[System[Provider[@Name='Microsoft-Windows-Kernel-Power'] and EventID=41]]";
                EventLogQuery kpQuery = new EventLogQuery("System", PathType.LogName, kpXpath);
                kpQuery.ReverseDirection = true;

                int kpCount = 0;
                int kpRecentCount = 0;
                uint latestBugcheckCode = 0;

                using (EventLogReader reader = new EventLogReader(kpQuery))
                {
                    EventRecord kpRec = reader.ReadEvent();
                    while (kpRec != null)
                    {
                        try
                        {
                            kpCount++;
                            // An event with no time is counted as recent.
                            bool isRecent = (kpRec.TimeCreated == null || kpRec.TimeCreated >= cutoff7d);
                            if (isRecent) kpRecentCount++;

                            // The stop code comes from the newest event whose BugcheckCode is
                            // nonzero. Events carrying 0 are passed over.
                            if (latestBugcheckCode == 0)
                            {
                                uint code = ExtractEventDataUInt(kpRec, "BugcheckCode", 0);
                                if (code != 0) latestBugcheckCode = code;
                            }

                            // Reading stops at the first event older than seven days once a code
                            // is known, or after 200 events. kpCount is therefore not a full
                            // count, and only the recent count is published.
                            if (!isRecent && latestBugcheckCode != 0) break;
                            if (kpCount >= 200) break;
                        }
                        finally { kpRec.Dispose(); }
                        kpRec = reader.ReadEvent();
                    }
                }

                report.KernelPowerEvents = kpRecentCount;
                if (latestBugcheckCode != 0)
                {
                    report.KernelPowerStopCode = DecodeStopCode(latestBugcheckCode);
                    // The stop code is filled only if it is still empty. The WER bugcheck sweep
                    // later overwrites it whenever its event yields a hex code, so this value is
                    // the fallback.
                    if (string.IsNullOrEmpty(report.BugCheckStopCode)) report.BugCheckStopCode = report.KernelPowerStopCode;
                }

                if (kpRecentCount > 0)
                {
                    try
                    {
                        // A second reader runs the same query to reach the newest event again,
                        // because the records from the first pass are already disposed. This
                        // happens only when there is a recent event.
                        using (EventLogReader ctx = new EventLogReader(kpQuery))
                        {
                            EventRecord ctxRec = ctx.ReadEvent();
                            if (ctxRec != null)
                            {
                                try
                                {
                                    // A null payload leaves the verdict and the latest time unset.
                                    // A parse exception is logged as INFO by the catch below.
                                    KernelPowerEventDecoder.Event41 payload = KernelPowerEventDecoder.Parse(ctxRec);
                                    if (payload != null)
                                    {
                                        report.KernelPowerVerdict = KernelPowerEventDecoder.Verdict(payload);
                                        if (ctxRec.TimeCreated != null) report.KernelPowerLatestTime = ctxRec.TimeCreated.Value;
                                        AppendLog("INFO", "Event 41 cause: " + report.KernelPowerVerdict);
                                    }
                                }
                                finally { ctxRec.Dispose(); }
                            }
                        }
                    }
                    catch (Exception diagEx)
                    {
                        AppendLog("INFO", "Event 41 discriminator failed: " + diagEx.Message);
                    }
                }
            }
            catch (EventLogNotFoundException) { }
            catch (UnauthorizedAccessException) { }
            catch { }

            // ==========================================
            // [5d] APPLICATION ERROR 1000 (Access Violations)
            // ==========================================
            try
            {
                // Application Error 1000 events are read newest first from the Application log.
                string appXpath = "*[System[Provider[@Name='Application Error'] and EventID=1000]]";
                EventLogQuery appQuery = new EventLogQuery("Application", PathType.LogName, appXpath);
                appQuery.ReverseDirection = true;

                int appFaultedCount = 0;
                List<string> offendingPrograms = new List<string>();

                using (EventLogReader reader = new EventLogReader(appQuery))
                {
                    int nChecked = 0;
                    EventRecord rec = reader.ReadEvent();
                    while (rec != null)
                    {
                        try
                        {
                            // nChecked counts every event examined. Reading stops after 500 events
                            // or after 20 matching crashes, whichever comes first.
                            nChecked++;
                            string msg = "";
                            try { msg = rec.FormatDescription(); }
                            catch { }

                            if (!string.IsNullOrEmpty(msg))
                            {
                                // Only messages containing one of these two status codes count.
                                // The summary labels them as heap corruption or access violation.
                                bool isCriticalCrash = msg.Contains("0xc0000374") || msg.Contains("0xc0000005");
                                if (isCriticalCrash)
                                {
                                    appFaultedCount++;
                                    // The program name runs up to the first comma or line break.
                                    // For example, "Faulting application name: app.exe, version:
                                    // 1.0" gives "app.exe". Each name is listed once.
                                    Match appMatch = Regex.Match(msg, @"Faulting application name:\s*([^\r\n,]+)", RegexOptions.IgnoreCase);
                                    if (appMatch.Success)
                                    {
                                        string prog = appMatch.Groups[1].Value.Trim();
                                        if (!offendingPrograms.Contains(prog)) offendingPrograms.Add(prog);
                                    }
                                }
                            }
                            if (appFaultedCount >= 20) break;
                            if (nChecked >= 500) break;
                        }
                        finally { rec.Dispose(); }
                        rec = reader.ReadEvent();
                    }
                }
                report.AppCrashes = appFaultedCount;
                if (offendingPrograms.Count > 0)
                {
                    report.AppCrashSummary = string.Format("{0} (Heap corruption / Access violation)", string.Join(", ", offendingPrograms.ToArray()));
                }
            }
            catch { }

            // ==========================================
            // [6] OS INSTALLATION & BASICS
            // ==========================================
            try
            {
                // Only the first row is used. Missing properties fall back to the default text,
                // and a query error sets a generic Os string.
                using (ManagementObjectSearcher osSearcher = new ManagementObjectSearcher("SELECT Caption, BuildNumber, OSArchitecture FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection osCol = WmiGet(osSearcher))
                {
                    foreach (ManagementObject obj in osCol)
                    {
                        string cap = obj["Caption"] != null ? obj["Caption"].ToString() : "Windows";
                        string build = obj["BuildNumber"] != null ? obj["BuildNumber"].ToString() : "10.0";
                        string archi = obj["OSArchitecture"] != null ? obj["OSArchitecture"].ToString() : "64-bit";
                        report.Os = string.Format("{0} (Build {1}, {2})", cap, build, archi);
                        break;
                    }
                }
            }
            catch { report.Os = "Microsoft Windows (64-bit)"; }

            // ==========================================
            // [6b] CRASH DUMPS (minidump count)
            // ==========================================
            ReportProgress(58, "Counting crash dumps...");
            try
            {
                // The minidump folder is located under SystemRoot, with the standard Windows path
                // as the fallback.
                string sysRoot = Environment.GetEnvironmentVariable("SystemRoot");
                if (string.IsNullOrEmpty(sysRoot)) sysRoot = @"C:\Windows";
                string minidumpDir = System.IO.Path.Combine(sysRoot, "Minidump");

                if (Directory.Exists(minidumpDir))
                {
                    string[] dmpFiles = Directory.GetFiles(minidumpDir, "*.dmp");
                    // The count is stored even when it is zero. A missing folder leaves every
                    // minidump field at its default.
                    report.MiniDumpCount = dmpFiles.Length;
                    if (dmpFiles.Length > 0)
                    {
                        DateTime latestDmp = DateTime.MinValue;
                        string latestDmpName = "";
                        // The newest dump is chosen by last write time. Files whose time cannot be
                        // read are skipped.
                        foreach (string f in dmpFiles)
                        {
                            try
                            {
                                DateTime t = File.GetLastWriteTime(f);
                                if (t > latestDmp)
                                {
                                    latestDmp = t;
                                    latestDmpName = System.IO.Path.GetFileName(f);
                                }
                            }
                            catch { }
                        }

                        // If no time could be read, the name that sorts last is used. latestDmp
                        // then stays at MinValue, so the summary omits the time and
                        // MiniDumpLatestTime holds MinValue.
                        if (string.IsNullOrEmpty(latestDmpName))
                        {
                            Array.Sort(dmpFiles);
                            latestDmpName = System.IO.Path.GetFileName(dmpFiles[dmpFiles.Length - 1]);
                        }
                        report.MiniDumpLatestTime = latestDmp;
                        report.MiniDumpSummary = latestDmp > DateTime.MinValue
                            ? string.Format("{0} dump files, latest {1} @ {2:yyyy-MM-dd HH:mm:ss}", dmpFiles.Length, latestDmpName, latestDmp)
                            : string.Format("{0} dump files, latest {1}", dmpFiles.Length, latestDmpName);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                report.MiniDumpSummary = "Access denied (run as Administrator to read crash dumps)";
            }
            catch (IOException ioEx)
            {
                report.MiniDumpSummary = "Unreadable (" + ioEx.Message + ")";
            }
            catch { }

            // ==========================================
            // [7] ENVIRONMENT & POWER
            // ==========================================
            try
            {
                using (ManagementObjectSearcher enclSearcher = new ManagementObjectSearcher("SELECT ChassisTypes FROM Win32_SystemEnclosure"))
                using (ManagementObjectCollection enclCol = WmiGet(enclSearcher))
                {
                    foreach (ManagementObject obj in enclCol)
                    {
                        if (obj["ChassisTypes"] == null) break;
                        // ChassisTypes normally arrives as a ushort array. Any other array type is
                        // reduced to its first element.
                        ushort[] chassisTypes = obj["ChassisTypes"] as ushort[];
                        if (chassisTypes == null && obj["ChassisTypes"] is Array)
                        {
                            Array arr = (Array)obj["ChassisTypes"];
                            if (arr.Length > 0)
                            {
                                int val = Convert.ToInt32(arr.GetValue(0));
                                chassisTypes = new ushort[] { (ushort)val };
                            }
                        }

                        if (chassisTypes == null || chassisTypes.Length <= 0) break;

                        // Only the first chassis type is used. Values outside the mapped ones
                        // appear as "PC Chassis (n)".
                        ushort ctype = chassisTypes[0];
                        if (ctype == 3 || ctype == 4 || ctype == 6 || ctype == 7) report.ChassisType = "Desktop PC";
                        else if (ctype == 8 || ctype == 9 || ctype == 10 || ctype == 14) report.ChassisType = "Laptop / Notebook";
                        else if (ctype == 11) report.ChassisType = "Handheld";
                        else if (ctype == 13) report.ChassisType = "All-in-One";
                        else if (ctype == 23) report.ChassisType = "Rack Server";
                        else report.ChassisType = "PC Chassis (" + ctype + ")";
                        break;
                    }
                }
            }
            catch { }

            try
            {
                using (ManagementObjectSearcher batSearcher = new ManagementObjectSearcher("SELECT EstimatedChargeRemaining, BatteryStatus FROM Win32_Battery"))
                using (ManagementObjectCollection batCol = WmiGet(batSearcher))
                {
                    foreach (ManagementObject obj in batCol)
                    {
                        // HasBattery is set as soon as any battery row exists, and it gates the
                        // battery-wear section later on. Only the first battery is read.
                        report.HasBattery = true;
                        int charge = 0;
                        if (obj["EstimatedChargeRemaining"] != null) int.TryParse(obj["EstimatedChargeRemaining"].ToString(), out charge);

                        int stat = 0;
                        if (obj["BatteryStatus"] != null) int.TryParse(obj["BatteryStatus"].ToString(), out stat);

                        // Status codes 0 and any unlisted value show "Normal", and codes 6 and 7
                        // both show "Charging". For example, 85 and 2 give "85% (AC Connected)".
                        string statusText = "Normal";
                        if (stat == 1) statusText = "Discharging";
                        else if (stat == 2) statusText = "AC Connected";
                        else if (stat == 3) statusText = "Fully Charged";
                        else if (stat == 4) statusText = "Low Battery";
                        else if (stat == 5) statusText = "Critical Battery";
                        else if (stat == 6) statusText = "Charging";
                        else if (stat == 7) statusText = "Charging";
                        else if (stat == 8) statusText = "Charging (Low)";
                        else if (stat == 9) statusText = "Charging (Critical)";

                        report.BatterySummary = string.Format("{0}% ({1})", charge, statusText);
                        break;
                    }
                }
            }
            catch { }

            // ==========================================
            // [8] ENHANCED CRASH SWEEP: WHEA, BSOD, & TDR (NVIDIA/AMD)
            // ==========================================
            ReportProgress(64, "Scanning WHEA, BSOD & TDR events...");
            try
            {
                // WHEA-Logger events 18, 19 and 47 are read newest first from the System log.
                string wheaXpath = "*[System[Provider[@Name='Microsoft-Windows-WHEA-Logger'] and (EventID=18 or EventID=19 or EventID=47)]]";
                EventLogQuery wheaQuery = new EventLogQuery("System", PathType.LogName, wheaXpath);
                wheaQuery.ReverseDirection = true;

                int wheaTotal = 0;
                int wheaIn7Days = 0;
                string latestWheaMsg = "";
                long wheaRecordId = 0;
                DateTime wheaTime = DateTime.MinValue;

                using (EventLogReader reader = new EventLogReader(wheaQuery))
                {
                    EventRecord rec = reader.ReadEvent();
                    while (rec != null)
                    {
                        try
                        {
                            wheaTotal++;
                            // The seven-day window is computed again from DateTime.Now for each
                            // event. An event with no time is not counted as recent.
                            if (rec.TimeCreated != null && rec.TimeCreated.Value >= DateTime.Now.AddDays(-7)) wheaIn7Days++;

                            // Only the newest event supplies the record id, time and message. A
                            // formatting failure leaves the message empty while the counts go on.
                            if (wheaTotal == 1)
                            {
                                try
                                {
                                    if (rec.RecordId != null) wheaRecordId = rec.RecordId.Value;
                                    if (rec.TimeCreated != null) wheaTime = rec.TimeCreated.Value;
                                    latestWheaMsg = rec.FormatDescription();
                                }
                                catch { }
                            }

                            // The total stops at 100, so WheaCount never goes above 100.
                            if (wheaTotal >= 100) break;
                        }
                        finally { rec.Dispose(); }
                        rec = reader.ReadEvent();
                    }
                }
                report.WheaCount = wheaTotal;
                report.WheaCount7d = wheaIn7Days;
                report.WheaLatestRecordId = wheaRecordId;
                report.WheaLatestTime = wheaTime;
                report.WheaLatestMessage = latestWheaMsg;

                if (wheaTotal > 0)
                {
                    report.WheaSummary = string.Format("{0} machine check error events", wheaTotal);
                }
                else
                {
                    report.WheaSummary = "None detected";
                }
            }
            catch { }

            try
            {
                // Event 1001 from either provider counts as a recorded bugcheck. At most 50 are
                // read.
                string bsodXpath = "*[System[(Provider[@Name='Microsoft-Windows-WER-SystemErrorReporting'] or Provider[@Name='BugCheck']) and EventID=1001]]";
                EventLogQuery bsodQuery = new EventLogQuery("System", PathType.LogName, bsodXpath);
                bsodQuery.ReverseDirection = true;

                int bsodCount = 0;
                string latestCode = "";
                DateTime latestTime = DateTime.MinValue;
                string latestDesc = "";

                using (EventLogReader reader = new EventLogReader(bsodQuery))
                {
                    EventRecord rec = reader.ReadEvent();
                    while (rec != null)
                    {
                        try
                        {
                            bsodCount++;
                            if (bsodCount == 1)
                            {
                                try
                                {
                                    if (rec.TimeCreated != null) latestTime = rec.TimeCreated.Value;
                                    latestDesc = rec.FormatDescription();
                                    if (!string.IsNullOrEmpty(latestDesc))
                                    {
                                        // Only the newest event is parsed, and the first "0x"
                                        // followed by eight hex digits is taken. Uppercasing turns
                                        // the prefix into "0X", which Substring(2) removes. For
                                        // example, "0x0000009f" parses to 0x9F and is passed to
                                        // DecodeStopCode. If parsing fails, the raw text is kept.
                                        Match codeMatch = Regex.Match(latestDesc, @"(0x[0-9a-fA-F]{8})");
                                        if (codeMatch.Success)
                                        {
                                            latestCode = codeMatch.Groups[1].Value.ToUpper();
                                        }
                                    }
                                }
                                catch { }
                            }
                            if (bsodCount >= 50) break;
                        }
                        finally { rec.Dispose(); }
                        rec = reader.ReadEvent();
                    }
                }
                report.BugCheckCount = bsodCount;
                report.BugCheckLatestTime = latestTime;
                // The summary appears in one of three forms: a decoded code with its count, a
                // count alone, or "None detected".
                if (!string.IsNullOrEmpty(latestCode))
                {
                    string decodedStop = latestCode;
                    uint parsed;
                    if (uint.TryParse(latestCode.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed))
                    {
                        decodedStop = DecodeStopCode(parsed);
                    }
                    report.BugCheckStopCode = decodedStop;
                    report.BugCheckSummary = string.Format("{0} ({1} recorded)", decodedStop, bsodCount);
                }
                else if (bsodCount > 0)
                {
                    report.BugCheckSummary = string.Format("{0} crashes recorded", bsodCount);
                }
                else
                {
                    report.BugCheckSummary = "None detected";
                }
            }
            catch { }

            // GPU / VIDEO TDR CHECK
            try
            {
                // Display event 4101 is read newest first, up to 50 events.
                string tdrXpath = "*[System[Provider[@Name='Display'] and EventID=4101]]";
                EventLogQuery tdrQuery = new EventLogQuery("System", PathType.LogName, tdrXpath);
                tdrQuery.ReverseDirection = true;

                int tdrCount = 0;
                string externalDriverName = "";

                using (EventLogReader reader = new EventLogReader(tdrQuery))
                {
                    EventRecord rec = reader.ReadEvent();
                    while (rec != null)
                    {
                        try
                        {
                            tdrCount++;
                            if (tdrCount == 1)
                            {
                                try
                                {
                                    string desc = rec.FormatDescription();
                                    if (!string.IsNullOrEmpty(desc))
                                    {
                                        // The driver name is the token between "driver" and
                                        // "stopped" in the newest message. For example, "Display
                                        // driver abc stopped responding" gives "abc".
                                        Match driverMatch = Regex.Match(desc, @"driver\s+([a-zA-Z0-9_-]+)\s+stopped", RegexOptions.IgnoreCase);
                                        if (driverMatch.Success)
                                        {
                                            externalDriverName = driverMatch.Groups[1].Value;
                                        }
                                    }
                                }
                                catch { }
                            }
                            if (tdrCount >= 50) break;
                        }
                        finally { rec.Dispose(); }
                        rec = reader.ReadEvent();
                    }
                }
                report.DisplayTdrCount = tdrCount;
                if (tdrCount > 0)
                {
                    report.DisplayTdrSummary = !string.IsNullOrEmpty(externalDriverName) ? string.Format("{0} resets ({1})", tdrCount, externalDriverName) : string.Format("{0} resets", tdrCount);
                }
                else
                {
                    report.DisplayTdrSummary = "None detected";
                }
            }
            catch { }

            // ==========================================
            // [8b] SYSTEM RELIABILITY INDEX & THROTTLING EVENTS
            // ==========================================
            ReportProgress(72, "Reading reliability index & throttle events...");
            try
            {
                // Each metrics row carries an index and a time. The loop keeps the row with the
                // latest TimeGenerated.
                using (ManagementObjectSearcher relSearcher = new ManagementObjectSearcher("SELECT SystemStabilityIndex, TimeGenerated FROM Win32_ReliabilityStabilityMetrics"))
                using (ManagementObjectCollection relCol = WmiGet(relSearcher))
                {
                    double latestIndex = -1.0;
                    DateTime latestTime = DateTime.MinValue;
                    foreach (ManagementObject obj in relCol)
                    {
                        if (obj["SystemStabilityIndex"] != null)
                        {
                            double val = Convert.ToDouble(obj["SystemStabilityIndex"]);
                            DateTime t = DateTime.MinValue;
                            if (obj["TimeGenerated"] != null)
                            {
                                try { t = ManagementDateTimeConverter.ToDateTime(obj["TimeGenerated"].ToString()); }
                                catch { }
                            }
                            // Ties go to the row read later. A time that cannot be parsed stays at
                            // MinValue and wins only while nothing better has been seen.
                            if (t >= latestTime || latestIndex < 0)
                            {
                                latestIndex = val;
                                latestTime = t;
                            }
                        }
                    }
                    if (latestIndex >= 0)
                    {
                        report.SystemReliabilityScore = Math.Round(latestIndex, 1);
                        // An index of 8 or more counts as stable and 5 or more as moderate. For
                        // example, 7.43 gives "7.4 / 10.0 (Moderate Stability)". No rows leaves
                        // both fields unset.
                        string status = latestIndex >= 8.0 ? "Stable / Healthy" : (latestIndex >= 5.0 ? "Moderate Stability" : "Degraded / Unstable");
                        report.SystemReliabilitySummary = string.Format("{0:F1} / 10.0 ({1})", report.SystemReliabilityScore, status);
                    }
                }
            }
            catch { }

            // Throttling Events (Microsoft-Windows-Kernel-Processor-Power Event 37)
            try
            {
                // Kernel-Processor-Power event 37 is counted newest first, up to 100, and the
                // newest event's time is kept.
                string thrXpath = "*[System[Provider[@Name='Microsoft-Windows-Kernel-Processor-Power'] and EventID=37]]";
                EventLogQuery thrQuery = new EventLogQuery("System", PathType.LogName, thrXpath);
                thrQuery.ReverseDirection = true;

                int thrCount = 0;
                using (EventLogReader reader = new EventLogReader(thrQuery))
                {
                    EventRecord rec = reader.ReadEvent();
                    while (rec != null)
                    {
                        try
                        {
                            thrCount++;
                            if (thrCount == 1 && rec.TimeCreated != null)
                            {
                                report.LatestThrottleTime = rec.TimeCreated.Value;
                            }
                            if (thrCount >= 100) break;
                        }
                        finally { rec.Dispose(); }
                        rec = reader.ReadEvent();
                    }
                }
                report.CpuThrottleCount = thrCount;
            }
            catch { }

            // ==========================================
            // [9] ELITE DIAGNOSTIC MODULE
            // ==========================================
            ReportProgress(78, "Checking Device Manager faults & memory diagnostics...");

            // Active PnP Device Manager code scan
            try
            {
                // The WQL filter leaves out error codes 0, 22 and 24, so only devices with other
                // Device Manager codes are returned.
                using (ManagementObjectSearcher pnpSearcher = new ManagementObjectSearcher("SELECT Name, ConfigManagerErrorCode, DeviceID FROM Win32_PnPEntity WHERE ConfigManagerErrorCode <> 0 AND ConfigManagerErrorCode <> 22 AND ConfigManagerErrorCode <> 24"))
                using (ManagementObjectCollection pnpCol = WmiGet(pnpSearcher))
                {
                    foreach (ManagementObject obj in pnpCol)
                    {
                        string devName = obj["Name"] != null ? obj["Name"].ToString().Trim() : "Unknown Device";
                        int errCode = obj["ConfigManagerErrorCode"] != null ? Convert.ToInt32(obj["ConfigManagerErrorCode"]) : 0;

                        // Five codes get a label. Any other code is shown as "Code n".
                        string codeDesc = string.Format("Code {0}", errCode);
                        if (errCode == 43) codeDesc = "Code 43 (Device Problem / VRAM Failure)";
                        else if (errCode == 10) codeDesc = "Code 10 (Device Cannot Start)";
                        else if (errCode == 28) codeDesc = "Code 28 (Drivers Missing)";
                        else if (errCode == 12) codeDesc = "Code 12 (Resource Conflict)";
                        else if (errCode == 14) codeDesc = "Code 14 (Reboot Required)";

                        report.PnpDeviceErrors.Add(string.Format("{0} [{1}]", devName, codeDesc));
                        // The cap of 10 is checked against the list's total size after each
                        // addition.
                        if (report.PnpDeviceErrors.Count >= 10) break;
                    }
                }
            }
            catch { }

            // Hardware memory diagnostic state lookup
            try
            {
                // The newest of these four MemoryDiagnostics-Results events decides the result.
                // With no event at all, MemDiagRan stays false.
                string memXpath = "*[System[Provider[@Name='Microsoft-Windows-MemoryDiagnostics-Results'] and (EventID=1101 or EventID=1102 or EventID=1201 or EventID=1202)]]";
                EventLogQuery memQuery = new EventLogQuery("System", PathType.LogName, memXpath);
                memQuery.ReverseDirection = true;

                using (EventLogReader reader = new EventLogReader(memQuery))
                {
                    EventRecord rec = reader.ReadEvent();
                    if (rec != null)
                    {
                        try
                        {
                            report.MemDiagRan = true;
                            // Only the newest result is read. Events 1102 and 1202 mean the
                            // diagnostic found errors; 1101 and 1201 mean a clean pass.
                            report.MemDiagFailed = (rec.Id == 1102 || rec.Id == 1202);
                            if (rec.TimeCreated != null) report.MemDiagLatestTime = rec.TimeCreated.Value;
                        }
                        finally { rec.Dispose(); }
                    }
                }
            }
            catch { }

            // Memory pool leaks check
            try
            {
                // Resource-Exhaustion-Detector event 2004 is counted newest first, up to 20.
                string lowMemXpath = "*[System[Provider[@Name='Microsoft-Windows-Resource-Exhaustion-Detector'] and EventID=2004]]";
                EventLogQuery lowMemQuery = new EventLogQuery("System", PathType.LogName, lowMemXpath);
                lowMemQuery.ReverseDirection = true;

                int lowMemCount = 0;
                string topLeakProcess = "";

                using (EventLogReader reader = new EventLogReader(lowMemQuery))
                {
                    EventRecord rec = reader.ReadEvent();
                    while (rec != null)
                    {
                        try
                        {
                            lowMemCount++;
                            if (lowMemCount == 1)
                            {
                                try
                                {
                                    string desc = rec.FormatDescription();
                                    if (!string.IsNullOrEmpty(desc))
                                    {
                                        // Only the newest message is parsed. For example, "app.exe
                                        // (1234) consumed 4294967296 bytes" gives "app.exe (4.0
                                        // GB)".
                                        Match procMatch = Regex.Match(desc, @"([a-zA-Z0-9_\-\.]+\.exe)\s*\([0-9]+\)\s*consumed\s*([0-9]+)\s*bytes", RegexOptions.IgnoreCase);
                                        if (procMatch.Success)
                                        {
                                            long bytes;
                                            if (long.TryParse(procMatch.Groups[2].Value, out bytes))
                                            {
                                                topLeakProcess = string.Format("{0} ({1:F1} GB)", procMatch.Groups[1].Value, bytes / (1024.0 * 1024.0 * 1024.0));
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }
                            if (lowMemCount >= 20) break;
                        }
                        finally { rec.Dispose(); }
                        rec = reader.ReadEvent();
                    }
                }
                report.LowMemoryEvents = lowMemCount;
                // The summary prefers the parsed process. Without one it only says whether any
                // events were recorded.
                report.LowMemorySummary = !string.IsNullOrEmpty(topLeakProcess) ? topLeakProcess : (lowMemCount > 0 ? "Memory leak events recorded" : "None detected");
            }
            catch { }

            // CMOS clock drift check
            try
            {
                // Kernel-General event 1 messages are searched newest first, up to 50.
                string cmosXpath = "*[System[Provider[@Name='Microsoft-Windows-Kernel-General'] and EventID=1]]";
                EventLogQuery cmosQuery = new EventLogQuery("System", PathType.LogName, cmosXpath);
                cmosQuery.ReverseDirection = true;

                using (EventLogReader reader = new EventLogReader(cmosQuery))
                {
                    int nChecked = 0;
                    EventRecord rec = reader.ReadEvent();
                    while (rec != null)
                    {
                        try
                        {
                            nChecked++;
                            try
                            {
                                string msg = rec.FormatDescription();
                                // The year is read from the "from YYYY-MM-DDT" part of the
                                // message, and a null message is searched as an empty string. A
                                // year of 2001 or earlier sets the flag, and the break ends the
                                // loop after the finally disposes the record.
                                Match timeMatch = Regex.Match(msg ?? "", @"from\s+(\d{4})-\d{2}-\d{2}T");
                                if (timeMatch.Success)
                                {
                                    int fromYear;
                                    if (int.TryParse(timeMatch.Groups[1].Value, out fromYear))
                                    {
                                        if (fromYear <= 2001)
                                        {
                                            report.CmosClockDriftDetected = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch { }
                            if (nChecked >= 50) break;
                        }
                        finally { rec.Dispose(); }
                        rec = reader.ReadEvent();
                    }
                }
            }
            catch { }

            // SERVICES AUDIT
            try
            {
                // Automatic-start services that are not running are returned. Only those whose
                // names are in the list below are reported.
                using (ManagementObjectSearcher svcSearcher = new ManagementObjectSearcher("SELECT Name, DisplayName FROM Win32_Service WHERE StartMode = 'Auto' AND State <> 'Running'"))
                using (ManagementObjectCollection svcCol = WmiGet(svcSearcher))
                {
                    foreach (ManagementObject obj in svcCol)
                    {
                        string name = obj["Name"] != null ? obj["Name"].ToString() : "";
                        string display = obj["DisplayName"] != null ? obj["DisplayName"].ToString() : name;

                        // Names are compared ignoring case. Stopped automatic services not in this
                        // list are ignored.
                        if (name.Equals("AudioSrv", StringComparison.OrdinalIgnoreCase) ||
                            name.Equals("AudioEndpointBuilder", StringComparison.OrdinalIgnoreCase) ||
                            name.Equals("Spooler", StringComparison.OrdinalIgnoreCase) ||
                            name.Equals("BITS", StringComparison.OrdinalIgnoreCase) ||
                            name.Equals("EventLog", StringComparison.OrdinalIgnoreCase) ||
                            name.Equals("wuauserv", StringComparison.OrdinalIgnoreCase) ||
                            name.Equals("CryptSvc", StringComparison.OrdinalIgnoreCase) ||
                            name.Equals("Dhcp", StringComparison.OrdinalIgnoreCase) ||
                            name.Equals("Dnscache", StringComparison.OrdinalIgnoreCase) ||
                            name.Equals("LanmanWorkstation", StringComparison.OrdinalIgnoreCase))
                        {
                            report.DeadAutoServices.Add(string.Format("{0} ({1})", display, name));
                        }
                    }
                }
            }
            catch { }

            // ==========================================
            // [10] SECURITY / TPM / BITLOCKER / SECURE BOOT
            // ==========================================
            ReportProgress(86, "Checking TPM, Secure Boot & BitLocker...");
            try
            {
                // The TPM namespace is connected explicitly with the shared timeout. Any failure,
                // such as a non-elevated run, sets the fallback text.
                ManagementScope tpmMs = new ManagementScope(@"root\CIMV2\Security\MicrosoftTpm");
                tpmMs.Options = new ConnectionOptions();
                tpmMs.Options.Timeout = _wmiTimeout;
                tpmMs.Connect();
                using (ManagementObjectSearcher tpmSearcher = new ManagementObjectSearcher(tpmMs, new ObjectQuery("SELECT IsActivated_InitialValue, IsEnabled_InitialValue, SpecVersion FROM Win32_Tpm")))
                using (ManagementObjectCollection tpmCol = WmiGet(tpmSearcher))
                {
                    foreach (ManagementObject obj in tpmCol)
                    {
                        // A missing SpecVersion defaults to "2.0". The TPM counts as ready only
                        // when it is both enabled and activated, and no row at all leaves
                        // TpmStatus unset.
                        string spec = obj["SpecVersion"] != null ? obj["SpecVersion"].ToString() : "2.0";
                        bool enabled = obj["IsEnabled_InitialValue"] != null && Convert.ToBoolean(obj["IsEnabled_InitialValue"]);
                        bool active = obj["IsActivated_InitialValue"] != null && Convert.ToBoolean(obj["IsActivated_InitialValue"]);
                        report.TpmStatus = string.Format("TPM {0} ({1})", spec, (enabled && active) ? "Ready & Enabled" : "Present but Disabled");
                        break;
                    }
                }
            }
            catch { report.TpmStatus = "Not detected / Needs Admin"; }

            try
            {
                // Registry.GetValue returns the null default when the key or value is missing,
                // which is reported as unsupported. A value of 1 means Enabled, and any other
                // number means Disabled.
                object sbVal = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\SecureBoot\State", "UEFISecureBootEnabled", null);
                if (sbVal != null)
                {
                    report.SecureBootStatus = Convert.ToInt32(sbVal) == 1 ? "Enabled" : "Disabled";
                }
                else
                {
                    report.SecureBootStatus = "Unsupported / Legacy BIOS";
                }
            }
            catch { report.SecureBootStatus = "Unknown"; }

            try
            {
                ManagementScope blMs = new ManagementScope(@"root\CIMV2\Security\MicrosoftVolumeEncryption");
                blMs.Options = new ConnectionOptions();
                blMs.Options.Timeout = _wmiTimeout;
                blMs.Connect();
                // Only the volume whose DriveLetter is C: is queried. No matching row leaves
                // BitLockerStatus unset.
                using (ManagementObjectSearcher blSearcher = new ManagementObjectSearcher(blMs, new ObjectQuery("SELECT DriveLetter, ProtectionStatus FROM Win32_EncryptableVolume WHERE DriveLetter = 'C:'")))
                using (ManagementObjectCollection blCol = WmiGet(blSearcher))
                {
                    foreach (ManagementObject obj in blCol)
                    {
                        // A ProtectionStatus of 1 means protected. Any other value, or a missing
                        // property treated as 0, reports Off.
                        uint prot = obj["ProtectionStatus"] != null ? Convert.ToUInt32(obj["ProtectionStatus"]) : 0;
                        report.BitLockerStatus = (prot == 1) ? "BitLocker Protected" : "BitLocker Off";
                        break;
                    }
                }
            }
            catch { report.BitLockerStatus = "Unencrypted (or Non-Elevated)"; }

            // SSD/TRIM advanced check
            try
            {
                // NtfsDisableDeleteNotify is read first. The fallback value's default of 0 applies
                // when the key exists but the value does not, and a missing key gives null. TRIM
                // counts as enabled only when the value read is 0.
                object valNew = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\FileSystem", "NtfsDisableDeleteNotify", null);
                if (valNew == null)
                {
                    valNew = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\FileSystem", "DisableDeleteNotify", 0);
                }
                report.SsdTrimEnabled = valNew != null && Convert.ToInt32(valNew) == 0;
            }
            catch { }

            // File-system corruption checks (Ntfs events 55/98)
            try
            {
                // Ntfs events 55 and 98 are counted newest first, up to 20.
                string ntfsXpath = "*[System[Provider[@Name='Microsoft-Windows-Ntfs'] and (EventID=55 or EventID=98)]]";
                EventLogQuery ntfsQuery = new EventLogQuery("System", PathType.LogName, ntfsXpath);
                ntfsQuery.ReverseDirection = true;

                int ntfsCount = 0;
                using (EventLogReader reader = new EventLogReader(ntfsQuery))
                {
                    EventRecord rec = reader.ReadEvent();
                    while (rec != null)
                    {
                        try
                        {
                            ntfsCount++;
                            if (ntfsCount >= 20) break;
                        }
                        finally { rec.Dispose(); }
                        rec = reader.ReadEvent();
                    }
                }
                report.NtfsCorruptionEvents = ntfsCount;
            }
            catch { }

            // ==========================================
            // [11] BATTERY WEAR & NETWORK ERRORS
            // ==========================================
            ReportProgress(94, "Reading battery & network counters...");
            // Battery wear is queried only when a Win32_Battery row was found earlier.
            if (report.HasBattery)
            {
                try
                {
                    // root\WMI is connected explicitly with the shared timeout. Any failure in the
                    // three queries leaves both wear fields unset.
                    ManagementScope batStatMs = new ManagementScope(@"root\WMI");
                    batStatMs.Options = new ConnectionOptions();
                    batStatMs.Options.Timeout = _wmiTimeout;
                    batStatMs.Connect();

                    int designedCap = 0;
                    int fullCap = 0;
                    int cycleCount = 0;

                    using (ManagementObjectSearcher designedSearcher = new ManagementObjectSearcher(batStatMs, new ObjectQuery("SELECT DesignedCapacity FROM BatteryStaticData")))
                    using (ManagementObjectCollection designedCol = WmiGet(designedSearcher))
                    {
                        foreach (ManagementObject obj in designedCol)
                        {
                            // Each query takes its first row that has a non-null value. A missing
                            // value stays 0.
                            if (obj["DesignedCapacity"] != null) { designedCap = Convert.ToInt32(obj["DesignedCapacity"]); break; }
                        }
                    }
                    using (ManagementObjectSearcher fullSearcher = new ManagementObjectSearcher(batStatMs, new ObjectQuery("SELECT FullChargedCapacity FROM BatteryFullChargedCapacity")))
                    using (ManagementObjectCollection fullCol = WmiGet(fullSearcher))
                    {
                        foreach (ManagementObject obj in fullCol)
                        {
                            if (obj["FullChargedCapacity"] != null) { fullCap = Convert.ToInt32(obj["FullChargedCapacity"]); break; }
                        }
                    }
                    using (ManagementObjectSearcher cycleSearcher = new ManagementObjectSearcher(batStatMs, new ObjectQuery("SELECT CycleCount FROM BatteryCycleCount")))
                    using (ManagementObjectCollection cycleCol = WmiGet(cycleSearcher))
                    {
                        foreach (ManagementObject obj in cycleCol)
                        {
                            if (obj["CycleCount"] != null) { cycleCount = Convert.ToInt32(obj["CycleCount"]); break; }
                        }
                    }

                    // Wear is computed only when the full-charge capacity is below the design
                    // capacity. For example, 50000 and 42000 give (1 - 0.84) * 100 = 16.0. A
                    // capacity at or above the design value leaves the wear unset.
                    if (designedCap > 0 && fullCap > 0 && fullCap < designedCap)
                    {
                        report.BatteryWearPercent = Math.Round((1.0 - ((double)fullCap / designedCap)) * 100.0, 1);
                    }
                    // The cycle count is stored even when no row supplied one, in which case it is
                    // 0.
                    report.BatteryCycleCount = cycleCount;
                }
                catch { }
            }

            try
            {
                long totalPacketErrors = 0;
                long totalPacketDiscards = 0;

                // Only adapters that are up and not loopback are summed. The IPv4 statistics are
                // running totals, so the results are cumulative rather than rates.
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        IPv4InterfaceStatistics stats = adapter.GetIPv4Statistics();
                        totalPacketErrors += (stats.IncomingPacketsWithErrors + stats.OutgoingPacketsWithErrors);
                        totalPacketDiscards += (stats.IncomingPacketsDiscarded + stats.OutgoingPacketsDiscarded);
                    }
                }
                report.NetworkPacketErrors = totalPacketErrors;
                report.NetworkPacketDiscards = totalPacketDiscards;
            }
            catch { }

            try
            {
                // The score is calculated last, after every field it could read has been filled.
                // Any failure in it is ignored so the report is still returned.
                report.CalculatePrisanoScore();
            }
            catch { }

            // The report is always returned, with whatever each section managed to fill in.
            return report;
        }
    }
}
