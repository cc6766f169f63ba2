using System;
using System.Runtime.InteropServices;

namespace JalteRo
{
    /// <summary>
    /// Reads the negotiated and maximum PCIe link of the discrete GPU from the PCI device
    /// properties that SetupAPI exposes for display-class devices.
    /// </summary>
    public static class PcieLinkSpeedDetector
    {
        public class GpuLinkState
        {
            public int CurrentWidth { get; set; }
            public int CurrentSpeed { get; set; }
            public int MaxWidth { get; set; }
            public int MaxSpeed { get; set; }
        }

        // PCIe link speed codes as the PCI bus driver reports them: 1 = Gen1 ... 6 = Gen6.
        private static readonly string[] _speedTexts = { "2.5 GT/s", "5.0 GT/s", "8.0 GT/s", "16.0 GT/s", "32.0 GT/s", "64.0 GT/s" };
        private static readonly string[] _generationTexts = { "1.0", "2.0", "3.0", "4.0", "5.0", "6.0" };

        private static Guid _displayClassGuid = new Guid("4d36e968-e325-11ce-bfc1-08002be10318");
        private static readonly Guid _pciDevicePropertyFmtid = new Guid("3ab22e31-8264-4b4e-9af5-a8d2d8e33e62");
        private const uint DIGCF_PRESENT = 0x2;
        private const uint DEVPROP_TYPE_UINT32 = 0x7;
        private const uint PidMaxLinkSpeed = 11;
        private const uint PidMaxLinkWidth = 12;
        private const uint PidCurrentLinkSpeed = 9;
        private const uint PidCurrentLinkWidth = 10;

        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DEVPROPKEY
        {
            public Guid fmtid;
            public uint pid;
        }

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr parent, uint flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiGetDevicePropertyW(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref DEVPROPKEY propertyKey,
            out uint propertyType, byte[] buffer, uint bufferSize, out uint requiredSize, uint flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        /// <summary>
        /// The display device with the widest maximum link, or null when none reports a link (an
        /// integrated GPU has no PCIe link properties). A missing SetupAPI throws, and the scan
        /// logs that as unavailable.
        /// </summary>
        public static GpuLinkState DetectDiscreteGpu()
        {
            IntPtr devs = SetupDiGetClassDevs(ref _displayClassGuid, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT);
            if (devs == IntPtr.Zero || devs == new IntPtr(-1)) return null;
            GpuLinkState best = null;
            try
            {
                var info = new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf(typeof(SP_DEVINFO_DATA)) };
                for (uint i = 0; SetupDiEnumDeviceInfo(devs, i, ref info); i++)
                {
                    int maxWidth = ReadUInt32Property(devs, ref info, PidMaxLinkWidth);
                    if (maxWidth <= 0) continue;
                    if (best != null && maxWidth <= best.MaxWidth) continue;
                    best = new GpuLinkState
                    {
                        MaxWidth = maxWidth,
                        MaxSpeed = ReadUInt32Property(devs, ref info, PidMaxLinkSpeed),
                        CurrentWidth = ReadUInt32Property(devs, ref info, PidCurrentLinkWidth),
                        CurrentSpeed = ReadUInt32Property(devs, ref info, PidCurrentLinkSpeed)
                    };
                }
            }
            finally
            {
                SetupDiDestroyDeviceInfoList(devs);
            }
            return best;
        }

        // 0 when the device does not have the property, as an unknown width or speed reads.
        private static int ReadUInt32Property(IntPtr devs, ref SP_DEVINFO_DATA info, uint pid)
        {
            var key = new DEVPROPKEY { fmtid = _pciDevicePropertyFmtid, pid = pid };
            byte[] buffer = new byte[4];
            uint type;
            uint required;
            if (!SetupDiGetDevicePropertyW(devs, ref info, ref key, out type, buffer, (uint)buffer.Length, out required, 0)) return 0;
            if (type != DEVPROP_TYPE_UINT32) return 0;
            return (int)BitConverter.ToUInt32(buffer, 0);
        }

        /// <summary>
        /// For example 4 gives "16.0 GT/s"; a code outside the table gives "unknown speed".
        /// </summary>
        public static string DescribeSpeed(int speed)
        {
            if (speed < 1 || speed > _speedTexts.Length) return "unknown speed";
            return _speedTexts[speed - 1];
        }

        /// <summary>
        /// For example (16, 4) gives "PCIe 4.0 x16"; an unknown generation shows as "?" and an
        /// unknown width (0) as "x?".
        /// </summary>
        public static string DescribeLink(int width, int speed)
        {
            string generation = (speed >= 1 && speed <= _generationTexts.Length) ? _generationTexts[speed - 1] : "?";
            return "PCIe " + generation + " x" + (width > 0 ? width.ToString() : "?");
        }
    }
}
