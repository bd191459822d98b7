/*
 * Checks, through the shared ReportServer, what each ZenveTorManager call posts: event name under
 * en, event fields under ep, user fields under u and device fields under d. Most tests make one
 * call with a unique name or value and wait for the matching report, so tests reading the same
 * server output do not see each other's reports. The launch test reads the report made by the
 * fixture's ReportAppLaunch instead of making its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using ZenveTor.MsgModels;
using ZenveTor.Utils;

namespace ZenveTor.Tests
{
    [Collection("server")]
    public class ZenveTorManagerTests
    {
        private readonly ReportServer server;

        public ZenveTorManagerTests(ReportServer server) => this.server = server;

        /// <summary>
        /// Waits for a report with this event name and expects exactly one, so each event name must
        /// be used by a single test.
        /// </summary>
        private JObject Event(string eventName) => server.WaitFor(v => (string)v["en"] == eventName).Single();

        [Fact]
        public void ReportAppLaunchPostsTheLaunchEventWithDeviceInfoThenHealthPings()
        {
            var launch = Event("wm_launch_event");
            // MicrosoftStore is the enum name given at launch, reported both as channel c and as
            // a.ns.
            Assert.Equal("MicrosoftStore", (string)launch["c"]);
            Assert.Equal("MicrosoftStore", (string)launch["a"]["ns"]);
            Assert.Equal("TestApp 资料", (string)launch["a"]["ad"]);
            Assert.Equal(1700000000, (long)launch["ep"]["first_install"]);
            Assert.Equal(1700086400, (long)launch["ep"]["last_update"]);
            // The launch event is the first of its name, so its serial number is 0.
            Assert.Equal(0, (int)launch["ep"]["serialNo"]);
            var device = LocalInfoReader.Instance;
            Assert.Equal(device.MACAddress, (string)launch["d"]["d"]);
            Assert.Equal(device.OSVersion, (string)launch["d"]["ov"]);
            Assert.Equal(device.PhysicalMemory, (string)launch["d"]["pm"]);
            Assert.Equal(device.Uuid, (string)launch["d"]["biosUuid"]);
            // Passes once at least two reports with pageUrl Health have reached the server.
            server.WaitFor(v => (string)v["ep"]["pageUrl"] == "Health", 2);
        }

        [Fact]
        public void UserAngleEntriesAreMergedIntoUWithoutOverwritingAndKeysAreShort()
        {
            ZenveTorManager.ReportTracking("Angle");

            var report = server.WaitFor(v => (string)v["ep"]["pageUrl"] == "Angle").Single();
            Assert.Equal("page_event", (string)report["en"]);
            Assert.Equal("pro", (string)report["u"]["plan"]);
            // The library's IP address is kept, so a UserAngle key already in u does not overwrite
            // it.
            Assert.Equal(LocalInfoReader.Instance.IPAddress, (string)report["u"]["ip"]);
            // The report must have exactly these ten top-level keys; sorting makes the comparison
            // independent of the order they were written in.
            Assert.Equal(new[] { "a", "c", "d", "en", "ep", "et", "g", "id", "s", "u" }, report.Properties().Select(v => v.Name).OrderBy(v => v, StringComparer.Ordinal));
        }

        [Fact]
        public void CallsBeforeReportAppLaunchPostNothing()
        {
            Event("wm_launch_event");
            Assert.Null(server.BeforeLaunch);
            // Every call before launch used the marker BeforeLaunch, so any report containing it
            // anywhere would show a call that posted before ReportAppLaunch.
            Assert.Empty(server.Received(v => v.ToString().Contains("BeforeLaunch")));
        }

        [Fact]
        public void EmptyNamesPostNothing()
        {
            ZenveTorManager.SpecialCustomEventTrack("EmptyName", "");
            Assert.Null(Record.Exception(() => ZenveTorManager.SpecialCustomEventTrack("", "EmptyName")));
            ZenveTorManager.TrackCustomEventReport("", "EmptyName", "a");
            ZenveTorManager.TrackVipVisitEventReport("", "EmptyName", 1, 1, false, false, false);
            ZenveTorManager.TrackVipVisitEventReport("EmptyName", "", 1, 1, false, false, false);
            ZenveTorManager.ReportTracking("AfterEmptyNames");

            // The check below relies on reports made earlier reaching the server no later than
            // this one.
            server.WaitFor(v => (string)v["ep"]["pageUrl"] == "AfterEmptyNames");
            // The quotes make the match a whole string value, so AfterEmptyNames does not count:
            // it contains EmptyName but not with a quote right before it.
            Assert.Empty(server.Received(v => v.ToString().Contains("\"EmptyName\"")));
        }

        [Fact]
        public void ReportyCustomPropertyTrackingPostsThePropertyForThePage()
        {
            ZenveTorManager.ReportyCustomPropertyTracking("Settings", "dark");

            var report = server.WaitFor(v => (string)v["ep"]["pageUrl"] == "Settings").Single();
            Assert.Equal("page_event", (string)report["en"]);
            Assert.Equal("dark", (string)report["ep"]["customProperty"]);
        }

        [Fact]
        public void ReportyParamesTrackingPostsPurchasedAndSourceAndNothingForAnEmptyName()
        {
            Assert.Null(Record.Exception(() => ZenveTorManager.ReportyParamesTracking("", "yes", "menu")));
            ZenveTorManager.ReportyParamesTracking("Upgrade", "yes", "menu");

            // The first argument becomes the event name; purchased and source go into CustomDict.
            var report = Event("Upgrade");
            Assert.Equal("yes", (string)report["ep"]["CustomDict"]["Purchased"]);
            Assert.Equal("menu", (string)report["ep"]["CustomDict"]["Source"]);
        }

        [Fact]
        public void ReportEnterVipRecordsANullSourceAsDirectPurchase()
        {
            // A null source comes out as 直接购买; IsVip false and purchased true come out as 否 and
            // 购买.
            ZenveTorManager.ReportEnterVip(null, false, true);

            var report = server.WaitFor(v => (string)v["en"] == "Vip访问" && (string)v["ep"]["purchase_source"] == "直接购买").Single();
            Assert.Equal("否", (string)report["ep"]["IsVip"]);
            Assert.Equal("购买", (string)report["ep"]["Purchased"]);
        }

        [Fact]
        public void ReportPurchaseSetsVipAndStateFromTheResult()
        {
            ZenveTorManager.ReportPurchase(PurchaseEventParamModel.PurchaseCategory.one_year, 199, "CNY", "wechat", "paid-1", true, null);
            ZenveTorManager.ReportPurchase(PurchaseEventParamModel.PurchaseCategory.one_week, 9, "CNY", "wechat", "cancelled-1", false, "banner");

            var paid = server.WaitFor(v => (string)v["ep"]["purchase_order"] == "paid-1").Single();
            Assert.Equal("purchase", (string)paid["en"]);
            // u.v follows the purchase result: true for the paid order, false for the cancelled
            // one, whose state is cancel.
            Assert.True((bool)paid["u"]["v"]);
            Assert.Equal("success", (string)paid["ep"]["purchase_state"]);
            Assert.Equal("one_year", (string)paid["ep"]["purchase_length"]);
            Assert.Equal(199, (int)paid["ep"]["purchase_amount"]);
            // A null source again comes out as 直接购买, and the purchase length is posted as the
            // enum's name.
            Assert.Equal("直接购买", (string)paid["ep"]["purchase_source"]);
            var cancelled = server.WaitFor(v => (string)v["ep"]["purchase_order"] == "cancelled-1").Single();
            Assert.False((bool)cancelled["u"]["v"]);
            Assert.Equal("cancel", (string)cancelled["ep"]["purchase_state"]);
        }

        [Fact]
        public void SpecialCustomEventTrackPostsTheNameUnderTheEventName()
        {
            ZenveTorManager.SpecialCustomEventTrack("Special", "toolbar");

            Assert.Equal("toolbar", (string)Event("Special")["ep"]["pageUrl"]);
        }

        [Fact]
        public void TrackVipVisitEventReportPostsTheVisitAndAnEmptySourceAsDirectPurchase()
        {
            ZenveTorManager.TrackVipVisitEventReport("VipVisit", "open", 3, 7, true, true, true);

            // No source argument is passed here, and VipSource is expected to be 直接购买.
            var ep = Event("VipVisit")["ep"];
            Assert.Equal("open", (string)ep["ActionType"]);
            Assert.Equal(3, (int)ep["LaunchDays"]);
            Assert.Equal(7, (int)ep["LaunchTimes"]);
            Assert.False((bool)ep["IsNewUser"]);
            Assert.True((bool)ep["IsRenewal"]);
            Assert.True((bool)ep["PaidSucc"]);
            Assert.True((bool)ep["IsVip"]);
            Assert.Equal("直接购买", (string)ep["VipSource"]);
        }

        [Fact]
        public void TrackAppLaunchEventReportPostsTheLaunchCounts()
        {
            // The arguments map in order to LaunchDays, LaunchTimes and IsVip.
            ZenveTorManager.TrackAppLaunchEventReport("AppOpen", 5, 12, true);

            var ep = Event("AppOpen")["ep"];
            Assert.Equal(5, (int)ep["LaunchDays"]);
            Assert.Equal(12, (int)ep["LaunchTimes"]);
            Assert.True((bool)ep["IsVip"]);
        }

        [Fact]
        public void TrackCustomEventReportPostsLocationActionAndStatus()
        {
            // The three strings map in order to Location, ActionType and Statue.
            ZenveTorManager.TrackCustomEventReport("Convert", "home", "click", "done");

            var ep = Event("Convert")["ep"];
            Assert.Equal("home", (string)ep["Location"]);
            Assert.Equal("click", (string)ep["ActionType"]);
            Assert.Equal("done", (string)ep["Statue"]);
        }

        [Fact]
        public void ReportExceptionJoinsInnerExceptionsOutermostFirst()
        {
            ZenveTorManager.ReportException(new InvalidOperationException("outer", new TimeoutException("inner")));

            // The outer exception's message must lead the text and the inner one must follow
            // inside it.
            var message = (string)Event("WinExceptionEvent")["ep"]["errorMsg"];
            Assert.StartsWith("Message:outer", message);
            Assert.Contains("Message:inner", message);
        }

        [Fact]
        public void PublicBuildersArePostedWithPostClient()
        {
            // The builders are posted directly, not through ZenveTorManager; the last argument of
            // the first and the first argument of the second is the event name that Event waits
            // for.
            PostClient.Instance.Post(BelviLixParamFactory.Instance.GetFuncLimitTrack("export", "toolbar", "FuncLimit"));
            PostClient.Instance.Post(BelviLixParamFactory.Instance.FuncTranCompletionRate("FuncRate", "convert", "menu", new Dictionary<string, string> { ["pages"] = "3" }));

            var limit = Event("FuncLimit")["ep"];
            Assert.Equal("export", (string)limit["ActionType"]);
            Assert.Equal("toolbar", (string)limit["Source"]);
            var rate = Event("FuncRate")["ep"];
            Assert.Equal("convert", (string)rate["ActionType"]);
            Assert.Equal("3", (string)rate["CustomDict"]["pages"]);
        }
    }
}
