/*
 * Compares LocalInfoReader's device fields with this machine, reading total memory through
 * WMIReader.
 */
using System;
using Xunit;
using ZenveTor.Utils;

namespace ZenveTor.Tests
{
    public class LocalInfoReaderTests
    {
        [Fact]
        public void DeviceInfoIsReadFromThisMachine()
        {
            var info = LocalInfoReader.Instance;
            var memory = new WMIReader().ReadByWMI<ulong>(@"root\cimv2", "Win32_ComputerSystem", "TotalPhysicalMemory");

            Assert.Matches("^([0-9A-F]{2}:){5}[0-9A-F]{2}$", info.MACAddress);
            Assert.False(string.IsNullOrEmpty(info.IPAddress));
            // Assumes a 64-bit operating system.
            Assert.Equal(Environment.OSVersion.Version + "-64-bit", info.OSVersion);
            Assert.True(memory > 0);
            // Memory is rounded up to whole GiB: 16,000,000,000 bytes becomes 15,258 after two
            // integer divisions, then 14.9, then 15, giving "15GB".
            Assert.Equal(Math.Ceiling(memory / 1024 / 1024 / 1024d) + "GB", info.PhysicalMemory);
            Assert.Matches("^[0-9A-F]{8}(-[0-9A-F]{4}){3}-[0-9A-F]{12}$", info.Uuid);
        }
    }
}
