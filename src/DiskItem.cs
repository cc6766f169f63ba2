using System;
using System.Collections.Generic;

namespace JalteRo
{
    public class DiskItem
    {
        public int Index { get; set; }
        public string Model { get; set; }
        public string Status { get; set; }
        public string SerialNumber { get; set; }
        public string FirmwareRevision { get; set; }
        public string InterfaceType { get; set; }
        public double SizeGb { get; set; }
        public List<string> Volumes { get; set; }
        public bool IsWindowsOs { get; set; }
        public bool IsBootloader { get; set; }

        // SMART values stay null until a provider reads them; the reports print N/A for null.
        public string SmartHealthStatus { get; set; }
        public int? SmartWearPercent { get; set; }
        public int? SmartTemperatureCelsius { get; set; }
        public long? SmartPowerOnHours { get; set; }
        public long? SmartReadErrorsUncorrected { get; set; }

        // Event-log read retries (disk events 7/51/153) that named this disk.
        public int BadBlockCount { get; set; }

        /// <summary>
        /// Status starts as "OK" because the tiers test Status != "OK", and SMART starts as
        /// "Unknown" because the SMART fallbacks and both reports test for exactly that text. The
        /// scan marks only USB disks, so every other disk reads "Internal".
        /// </summary>
        public DiskItem()
        {
            Status = "OK";
            SerialNumber = "";
            FirmwareRevision = "";
            InterfaceType = "Internal";
            Volumes = new List<string>();
            SmartHealthStatus = "Unknown";
        }

        /// <summary>
        /// Severe wear or predictive failure: SMART says "Unhealthy" or wear is at 95% or more. A
        /// "Warning" verdict is Tier 2 maintenance, not death.
        /// </summary>
        public bool IsSsdDeath
        {
            get
            {
                if (SmartHealthStatus == "Unhealthy") return true;
                return SmartWearPercent.HasValue && SmartWearPercent.Value >= 95;
            }
        }

        public bool HasReadRetries
        {
            get { return BadBlockCount > 0; }
        }

        /// <summary>
        /// The badge follows the disk card's colour order: SSD failure first, then read retries,
        /// then the SMART verdict, else the drive's own status.
        /// </summary>
        public string GetHealthBadge()
        {
            if (IsSsdDeath) return "SSD FAILURE";
            if (HasReadRetries) return "READ RETRIES (" + BadBlockCount + ")";
            if (SmartHealthStatus == "Warning") return "SMART WARNING";
            if (SmartHealthStatus == "Healthy") return "HEALTHY";
            return (Status ?? "").ToUpperInvariant();
        }
    }
}
