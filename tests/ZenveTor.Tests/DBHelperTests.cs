/*
 * Gives the test run an empty data folder before any test starts, then checks that DBHelper counts
 * serial numbers separately for each name and keeps the first launch time it records.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;
using ZenveTor.Utils;

namespace ZenveTor.Tests
{
    public static class TestData
    {
        /// <summary>
        /// Each run keeps its database in a folder of its own, so nothing an earlier run stored
        /// (serial numbers, failed reports) is seen.
        /// </summary>
        [ModuleInitializer]
        public static void UseOwnDataFolder()
        {
            // The folder name carries a new GUID, so each run gets a different, empty folder.
            var folder = Path.Combine(Path.GetTempPath(), "zenvetor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            Environment.SetEnvironmentVariable("APPDATA", folder);
        }
    }

    public class DBHelperTests
    {
        [Fact]
        public void SerialNumbersCountPerNameThatDayAndFirstLaunchTimeIsKept()
        {
            // Each name has its own counter from 0: Page gives 0 and 1, Other then starts at 0,
            // and Page goes on to 2.
            Assert.Equal(0, DBHelper.GetUpdateSerialNo("Page"));
            Assert.Equal(1, DBHelper.GetUpdateSerialNo("Page"));
            Assert.Equal(0, DBHelper.GetUpdateSerialNo("Other"));
            Assert.Equal(2, DBHelper.GetUpdateSerialNo("Page"));

            var first = DBHelper.GetFirstLauchTime();
            // With the fresh folder the first call records the present time, so it must lie within
            // the last ten minutes; a second call must return the same value.
            Assert.InRange(first, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 600, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            Assert.Equal(first, DBHelper.GetFirstLauchTime());
        }
    }
}
