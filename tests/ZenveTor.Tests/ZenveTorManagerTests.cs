using System.Linq;
using Xunit;

namespace ZenveTor.Tests
{
    [Collection("server")]
    public class ZenveTorManagerTests
    {
        private readonly ReportServer server;

        public ZenveTorManagerTests(ReportServer server) => this.server = server;

        [Fact]
        public void ReportyParamesTrackingPostsPurchasedAndSourceAndNothingForAnEmptyName()
        {
            Assert.Null(Record.Exception(() => ZenveTorManager.ReportyParamesTracking("", "yes", "menu")));
            ZenveTorManager.ReportyParamesTracking("Upgrade", "yes", "menu");

            var report = server.WaitFor(v => (string)v["en"] == "Upgrade").Single();
            Assert.Equal("yes", (string)report["ep"]["CustomDict"]["Purchased"]);
            Assert.Equal("menu", (string)report["ep"]["CustomDict"]["Source"]);
        }
    }
}
