using Xunit;

namespace JalteRo.Tests
{
    // The plain logic behind the Windows-only readers: Event 41 causes, PCIe link text and the
    // ATA SMART attribute page.
    public class ReaderTests
    {
        private static string Event41Xml(string data)
        {
            return "<Event xmlns='http://schemas.microsoft.com/win/2004/08/events/event'><System><Provider Name='Microsoft-Windows-Kernel-Power'/><EventID>41</EventID></System><EventData>"
                + data + "</EventData></Event>";
        }

        [Fact]
        public void Event41VerdictNamesTheFirstCauseThatApplies()
        {
            string crash = KernelPowerEventDecoder.Verdict(KernelPowerEventDecoder.ParseXml(Event41Xml(
                "<Data Name='BugcheckCode'>292</Data><Data Name='SleepInProgress'>0</Data><Data Name='PowerButtonTimestamp'>0</Data><Data Name='LongPowerButtonPressDetected'>true</Data>")));
            Assert.Contains("0x124", crash);
            Assert.StartsWith("System crashed", crash);

            string hexCrash = KernelPowerEventDecoder.Verdict(KernelPowerEventDecoder.ParseXml(Event41Xml("<Data Name=\"BugcheckCode\">0x7a</Data>")));
            Assert.Contains("0x7A", hexCrash);

            string button = KernelPowerEventDecoder.Verdict(KernelPowerEventDecoder.ParseXml(Event41Xml(
                "<Data Name='BugcheckCode'>0</Data><Data Name='SleepInProgress'>true</Data><Data Name='PowerButtonTimestamp'>133512345678901234</Data>")));
            Assert.StartsWith("Power forced off by holding the power button", button);

            string sleep = KernelPowerEventDecoder.Verdict(KernelPowerEventDecoder.ParseXml(Event41Xml(
                "<Data Name='BugcheckCode'>0</Data><Data Name='SleepInProgress'>4</Data><Data Name='LongPowerButtonPressDetected'>false</Data>")));
            Assert.StartsWith("Power lost during a sleep or resume transition", sleep);

            string lost = KernelPowerEventDecoder.Verdict(KernelPowerEventDecoder.ParseXml(Event41Xml(
                "<Data Name='BugcheckCode'>0</Data><Data Name='SleepInProgress'>false</Data><Data Name='PowerButtonTimestamp'>0</Data>")));
            Assert.StartsWith("Power lost with no bugcheck", lost);

            Assert.Null(KernelPowerEventDecoder.ParseXml(Event41Xml("<Data Name='Checkpoint'>0</Data>")));
        }

        [Fact]
        public void PcieLinkTextForKnownAndUnknownCodes()
        {
            Assert.Equal("PCIe 4.0 x16", PcieLinkSpeedDetector.DescribeLink(16, 4));
            Assert.Equal("16.0 GT/s", PcieLinkSpeedDetector.DescribeSpeed(4));
            Assert.Equal("2.5 GT/s", PcieLinkSpeedDetector.DescribeSpeed(1));
            Assert.Equal("PCIe ? x16", PcieLinkSpeedDetector.DescribeLink(16, 9));
            Assert.Equal("unknown speed", PcieLinkSpeedDetector.DescribeSpeed(0));
            Assert.Equal("PCIe 3.0 x?", PcieLinkSpeedDetector.DescribeLink(0, 3));
        }

        private static void PutAttribute(byte[] page, int slot, byte id, byte current, params byte[] raw)
        {
            int off = 2 + slot * 12;
            page[off] = id;
            page[off + 3] = current;
            page[off + 4] = current;
            raw.CopyTo(page, off + 5);
        }

        [Fact]
        public void SmartPageMapsEachAttribute()
        {
            var page = new byte[512];
            PutAttribute(page, 0, 5, 100, 12);
            PutAttribute(page, 1, 9, 99, 0x34, 0x12, 0, 0, 1);          // high bytes beyond 32 bits are dropped
            PutAttribute(page, 2, 194, 62, 38, 0, 20, 0, 55, 0);        // lowest byte is the current temperature
            PutAttribute(page, 3, 187, 100, 3);
            PutAttribute(page, 4, 198, 100, 9);                          // ignored beside 187
            PutAttribute(page, 5, 177, 88);
            PutAttribute(page, 6, 233, 50);                              // a later life attribute is ignored
            PutAttribute(page, 7, 190, 55, 45);                          // ignored beside 194

            SataSmartIoctlReader.SmartData smart = SataSmartIoctlReader.ParseAttributePage(page);
            Assert.True(smart.HasReallocated);
            Assert.Equal(12L, smart.ReallocatedSectors);
            Assert.True(smart.HasHours);
            Assert.Equal(0x1234L, smart.PowerOnHours);
            Assert.True(smart.HasTemp);
            Assert.Equal(38, smart.TemperatureCelsius);
            Assert.True(smart.HasUncorrectable);
            Assert.Equal(3L, smart.UncorrectableErrors);
            Assert.True(smart.HasWear);
            Assert.Equal(12, smart.WearPercent);
        }

        [Fact]
        public void SmartPageFallsBackAndSkipsEmptySlots()
        {
            var page = new byte[512];
            PutAttribute(page, 0, 190, 60, 41, 0, 18, 0, 50, 0);
            PutAttribute(page, 1, 0, 70, 99);                            // empty slot: its bytes mean nothing
            PutAttribute(page, 2, 198, 100, 0x10, 0x01);
            PutAttribute(page, 29, 231, 97);

            SataSmartIoctlReader.SmartData smart = SataSmartIoctlReader.ParseAttributePage(page);
            Assert.True(smart.HasTemp);
            Assert.Equal(41, smart.TemperatureCelsius);
            Assert.True(smart.HasUncorrectable);
            Assert.Equal(0x110L, smart.UncorrectableErrors);
            Assert.Equal(3, smart.WearPercent);
            Assert.False(smart.HasReallocated);
            Assert.False(smart.HasHours);
        }
    }
}
