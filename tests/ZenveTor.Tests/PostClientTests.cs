/*
 * Checks the background sender against the shared ReportServer: reports that cannot be delivered
 * are stored and resent when a PostClient is created, and reports from many threads get distinct
 * serial numbers. The first test stops the server process, edits one stored report, restarts the
 * server and watches what arrives and what stays in today's storage.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using ZenveTor.Utils;

namespace ZenveTor.Tests
{
    [Collection("server")]
    public class PostClientTests
    {
        private readonly ReportServer server;

        public PostClientTests(ReportServer server) => this.server = server;

        [Fact]
        public void UndeliveredReportsAreStoredThenResentWithAllFieldsAndDeletedByTheNextStart()
        {
            int exceptions;
            // Counted before stopping, since ExceptionAction adds to this list from the sender's
            // thread and the wait below counts only new failures.
            lock (server.Exceptions) exceptions = server.Exceptions.Count;
            server.Stop();
            try
            {
                ZenveTorManager.ReportLoginTrack("register", "fail", "timeout", "menu");
                ZenveTorManager.ReportEnterVip("banner", true, false);
                ZenveTorManager.ReportTracking("Health");
                // Two reports must be stored, and the Health page report must not be one of them.
                ReportServer.Until(() => DBHelper.GetUploadFailStringForToday().Length == 2, "the reports were not stored");
                ReportServer.Until(() => { lock (server.Exceptions) return server.Exceptions.Count >= exceptions + 9; }, "the failed sends did not reach ExceptionAction");
                Assert.DoesNotContain(DBHelper.GetUploadFailStringForToday(), v => v.Contains("\"Health\""));
                var stored = DBHelper.GetUploadFailStringForToday().Single(v => v.Contains("\"timeout\""));
                var withLogin = JObject.Parse(stored);
                // The stored login report is replaced by a copy with user fields added, so the
                // resend is shown to post the stored JSON as it is.
                withLogin["u"]["id"] = "alice";
                withLogin["u"]["vd"] = "30";
                DBHelper.DeleteUploadFailString(stored);
                DBHelper.SetUploadFailString(withLogin.ToString(Formatting.None));
            }
            finally
            {
                // Restarted in finally so the other tests in the collection still have a server if
                // an assertion above fails.
                server.Start();
            }

            // The test expects a newly created PostClient to resend what is stored.
            new PostClient();

            var login = server.WaitFor(v => (string)v["en"] == "登录注册" && (string)v["ep"]["FailReason"] == "timeout").Single();
            Assert.Equal("register", (string)login["ep"]["ActionType"]);
            Assert.Equal("fail", (string)login["ep"]["Statue"]);
            Assert.Equal("menu", (string)login["ep"]["Source"]);
            Assert.Null(login["ep"]["$type"]);
            Assert.Equal("alice", (string)login["u"]["id"]);
            Assert.Equal("30", (string)login["u"]["vd"]);
            var vip = server.WaitFor(v => (string)v["en"] == "Vip访问" && (string)v["ep"]["purchase_source"] == "banner").Single();
            Assert.Equal("是", (string)vip["ep"]["IsVip"]);
            Assert.Equal("未购买", (string)vip["ep"]["Purchased"]);
            ReportServer.Until(() => DBHelper.GetUploadFailStringForToday().Length == 0, "the resent reports were not deleted");
        }

        [Fact]
        public void ReportsFromSeveralThreadsAtOnceEachGetTheirOwnSerialNumber()
        {
            Parallel.For(0, 40, new ParallelOptions { MaxDegreeOfParallelism = 8 }, i => ZenveTorManager.ReportTracking("Parallel"));

            // Parallel is used by no other test, so its counter starts at 0 and the 40 reports
            // must carry 0 to 39, each once.
            var serials = server.WaitFor(v => (string)v["ep"]["pageUrl"] == "Parallel", 40).Select(v => (int)v["ep"]["serialNo"]);
            Assert.Equal(Enumerable.Range(0, 40), serials.OrderBy(v => v));
        }
    }
}
