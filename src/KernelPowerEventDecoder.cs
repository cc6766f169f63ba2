using System;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Text.RegularExpressions;

namespace JalteRo
{
    /// <summary>
    /// Tells apart the causes behind a Kernel-Power 41 (unexpected restart) event from its event
    /// data: a crash, a forced power-off, a failed sleep transition or a plain power loss.
    /// </summary>
    public static class KernelPowerEventDecoder
    {
        public class Event41
        {
            public uint BugcheckCode { get; set; }
            public bool SleepInProgress { get; set; }
            public ulong PowerButtonTimestamp { get; set; }
            public bool LongPowerButtonPressDetected { get; set; }
        }

        public static Event41 Parse(EventRecord rec)
        {
            return ParseXml(rec.ToXml());
        }

        /// <summary>
        /// Reads the fields by name, as ExtractEventDataUInt does, so their order in the event
        /// does not matter. Null when the XML holds none of the four.
        /// </summary>
        public static Event41 ParseXml(string xml)
        {
            string bugcheck = ReadField(xml, "BugcheckCode");
            string sleep = ReadField(xml, "SleepInProgress");
            string button = ReadField(xml, "PowerButtonTimestamp");
            string longPress = ReadField(xml, "LongPowerButtonPressDetected");
            if (bugcheck == null && sleep == null && button == null && longPress == null) return null;

            return new Event41
            {
                // Only the low 32 bits are kept, as ExtractEventDataUInt does for the stop code.
                BugcheckCode = (uint)(ParseNumber(bugcheck) & 0xFFFFFFFF),
                SleepInProgress = ParseFlag(sleep),
                PowerButtonTimestamp = ParseNumber(button),
                LongPowerButtonPressDetected = ParseFlag(longPress)
            };
        }

        /// <summary>
        /// Names the first cause that applies: a stop code, then the power button, then a sleep
        /// transition, else a power loss with no bugcheck.
        /// </summary>
        public static string Verdict(Event41 e)
        {
            if (e.BugcheckCode != 0)
                return string.Format("System crashed with stop code 0x{0:X} (bugcheck) before the restart", e.BugcheckCode);
            if (e.LongPowerButtonPressDetected || e.PowerButtonTimestamp != 0)
                return "Power forced off by holding the power button (user action, not a hardware fault)";
            if (e.SleepInProgress)
                return "Power lost during a sleep or resume transition (driver or power supply)";
            return "Power lost with no bugcheck (power supply, power cable or a hard hang)";
        }

        private static string ReadField(string xml, string name)
        {
            if (string.IsNullOrEmpty(xml)) return null;
            Match m = Regex.Match(xml, @"<Data Name=['""]" + Regex.Escape(name) + @"['""]>([^<]*)</Data>", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        // Decimal or "0x" hex; anything else, or a missing field, reads as 0.
        private static ulong ParseNumber(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            ulong result;
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return ulong.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result) ? result : 0;
            return ulong.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        // Newer builds write "true"/"false", older ones a number where non-zero means set.
        private static bool ParseFlag(string value)
        {
            bool flag;
            if (bool.TryParse(value, out flag)) return flag;
            return ParseNumber(value) != 0;
        }
    }
}
