/*
 * Static entry point for reporting analytics events. ReportAppLaunch must run first: it
 * initializes BelviLixParamFactory with app and user details, posts a launch event, and starts an
 * endless background loop that posts a "Health" tracking event at growing intervals. Every other
 * method builds one event model from BelviLixParamFactory.Instance and passes it to
 * PostClient.Instance.Post. Most of them return silently while BelviLixParamFactory.IsInitialized
 * is false. Several also drop calls with an empty name, or fill a missing purchase source with
 * "直接购买".
 */
using CommonLibrary.Enums;
using ZenveTor.MsgModels;
using ZenveTor.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenveTor
{
    /// <summary>
    /// 数据分析管理类
    /// </summary>
    public static class ZenveTorManager
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public static bool Inited { get; set; }
        /// <summary>
        /// 异常处理
        /// </summary>
        public static Action<Exception> ExceptionAction { get; set; }

        /// <summary>
        /// 初始化上报渠道信息
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="appVersion"></param>
        /// <param name="channelName"></param>
        public static void ReportAppLaunch(string appName,string appVersion,DataServicesPlatform channelName,long firstInstall,long lastUpdate,bool isVip, Dictionary<string, object> userAngle)
        {
            //初始化公共参数类
            BelviLixParamFactory.Initialize(appName, appVersion, channelName.ToString(), firstInstall, lastUpdate, isVip, userAngle);
            // new client and send message.
            ZenveTorParamModel launchEvtParam = BelviLixParamFactory.Instance.GetModelByLaunchEvent();
            // The launch event is posted before the health loop starts.
            PostClient.Instance.Post(launchEvtParam);
            // Each pass posts "Health", then waits 1.1^pow seconds, with pow starting at 2. The
            // waits are 1,210 ms, then 1,331 ms, and by pow 50 about 117 s, so reports thin out as
            // the day goes on.
            new Task(async () =>
            {
                var now = EnvironmentHelper.GetBeijingTimeNow;
                DateTime curDay = now.Date;
                float factor = 1.1f;//指数底
                int pow = 1;//次数
                while (true)
                {
                    ReportTracking("Health");
                    pow += 1;
                    int intval = (int)(Math.Pow(factor, pow) * 1000);
                    DateTime offset = EnvironmentHelper.GetBeijingTimeNow.AddMilliseconds(intval);
                    //跨天时改变
                    if (offset.Date > curDay)
                    {
                        var offtime = (curDay.AddDays(1) - EnvironmentHelper.GetBeijingTimeNow);
                        intval = (int)Math.Abs(offtime.TotalMilliseconds);
                    }
                    // Because of the midnight cap above, a single wait can never reach a full day,
                    // so the int interval stays in range.
                    await Task.Delay(intval);
                    //跨天时改变
                    if (EnvironmentHelper.GetBeijingTimeNow.Date > curDay)
                    {
                        curDay = EnvironmentHelper.GetBeijingTimeNow.Date;
                        // On a new day pow resets to 1, so the next wait is 1,210 ms again and
                        // reports are frequent again at the start of each day.
                        pow = 1;
                    }
                }
            }, TaskCreationOptions.LongRunning).Start();
            // Inited is set after the loop task is started; the other methods check
            // BelviLixParamFactory.IsInitialized, not this flag.
            Inited = true;
        }
        /// <summary>
        /// 页面访问量埋点
        /// </summary>
        /// <param name="name"></param>
        public static void ReportTracking(string name)
        {
            if (!BelviLixParamFactory.IsInitialized)
                return;
            var pageevt = BelviLixParamFactory.Instance.GetModelByPageLoaded(name);
            PostClient.Instance.Post(pageevt);
        }
        /// <summary>
        /// 自定义事件埋点，户数变更属性事件
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void ReportyCustomPropertyTracking(string name,string value)
        {
            if (!BelviLixParamFactory.IsInitialized)
                return;
            var pageevt = BelviLixParamFactory.Instance.GetModelByCustomNewProperty(name, value);
            PostClient.Instance.Post(pageevt);
        }
        /// <summary>
        /// 自定义时间埋点，带自定义包列参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="Purchased"></param>
        /// <param name="Source"></param>
        public static void ReportyParamesTracking(string name, string Purchased, string Source)
        {
            // An empty name drops the call even before the initialization check.
            if (string.IsNullOrEmpty(name))
                return;
            if (!BelviLixParamFactory.IsInitialized)
                return;
            var pageevt = BelviLixParamFactory.Instance.GetCustomEventParam(name, new Dictionary<string, string> { { "Purchased", Purchased }, { "Source", Source } });
            PostClient.Instance.Post(pageevt);
        }
        /// <summary>
        /// 回访购买入口
        /// </summary>
        public static void ReportEnterVip(string purchaseSource,bool IsVip,bool succ)
        {
            // Only null is replaced; an empty string is passed through as it is.
            if (purchaseSource == null)
                purchaseSource = "直接购买";
            if (!BelviLixParamFactory.IsInitialized)
                return;
            var reportEnterVip = BelviLixParamFactory.Instance.GetVipBackPurchase(purchaseSource, IsVip, succ);
            PostClient.Instance.Post(reportEnterVip);
        }
        /// <summary>
        /// 自定义登录埋点
        /// </summary>
        /// <param name="Statue"></param>
        /// <param name="FailReason"></param>
        /// <param name="Source"></param>
        public static void ReportLoginTrack(string ActionType, string Statue, string FailReason, string Source)
        {
            if (!BelviLixParamFactory.IsInitialized)
                return;
            var pageevt = BelviLixParamFactory.Instance.GetLoginTrack(ActionType, Statue, FailReason, Source);
            PostClient.Instance.Post(pageevt);
        }
        /// <summary>
        /// 购买事件埋点
        /// </summary>
        /// <param name="category"></param>
        /// <param name="amount"></param>
        /// <param name="channel"></param>
        /// <param name="orderNo"></param>
        /// <param name="suc"></param>
        public static void ReportPurchase(PurchaseEventParamModel.PurchaseCategory category,  int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource)
        {
            if (purchaseSource == null)
                purchaseSource = "直接购买";
            if (!BelviLixParamFactory.IsInitialized)
                return;
            var pageevt = BelviLixParamFactory.Instance.GetModelByPurchase(category, amount, unit, channel, orderNo, suc, purchaseSource);
            PostClient.Instance.Post(pageevt);
        }
        /// <summary>
        /// 自定义事件埋点
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="name"></param>
        public static void SpecialCustomEventTrack(string eventName, string name)
        {
            // Both name and eventName must be non-empty, or nothing is posted.
            if (string.IsNullOrEmpty(name))
                return;
            if (!BelviLixParamFactory.IsInitialized)
                return;
            if (!string.IsNullOrEmpty(eventName))
            {
                var pageevt = BelviLixParamFactory.Instance.GetSpecialCustomEventLoaded(eventName, name);
                PostClient.Instance.Post(pageevt);
            }
        }
        /// <summary>
        /// 会员页自定义事件
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="actionType"></param>
        /// <param name="launchDays"></param>
        /// <param name="launchTimes"></param>
        /// <param name="isVip"></param>
        public static void TrackVipVisitEventReport(string eventName, string actionType, int launchDays, int launchTimes, bool isRenewal, bool paidSucc, bool isVip, string vipSource = "")
        {
            // An empty eventName or actionType drops the call, and a null or empty vipSource gets
            // the default source.
            if (string.IsNullOrEmpty(eventName))
                return;
            if (string.IsNullOrEmpty(actionType))
                return;

            if (string.IsNullOrEmpty(vipSource))
                vipSource = "直接购买";
            // This method does not check BelviLixParamFactory.IsInitialized before using Instance.
            var pageevt = BelviLixParamFactory.Instance.GetModelByVipEventProperty(eventName, actionType, launchDays, launchTimes, isRenewal, paidSucc, isVip, vipSource);
            PostClient.Instance.Post(pageevt);
        }
        /// <summary>
        /// 打开app自定事件
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="launchDays"></param>
        /// <param name="launchTimes"></param>
        /// <param name="isVip"></param>
        public static void TrackAppLaunchEventReport(string eventName, int launchDays, int launchTimes, bool isVip)
        {
            if (string.IsNullOrEmpty(eventName))
                return;
            // Like TrackVipVisitEventReport, this goes straight to Instance without checking
            // IsInitialized.
            var pageevt = BelviLixParamFactory.Instance.GetModelByLaunchEventProperty(eventName, launchDays, launchTimes, isVip);
            PostClient.Instance.Post(pageevt);
        }
        /// <summary>
        /// 自定义事件
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="Location"></param>
        /// <param name="ActionType"></param>
        /// <param name="EventStatus"></param>
        public static void TrackCustomEventReport(string eventName,string Location,string ActionType,string EventStatus="")
        {
            if (string.IsNullOrEmpty(eventName))
                return;
            // Null Location and ActionType become ""; EventStatus is passed on as given and may be
            // null.
            if (string.IsNullOrEmpty(Location))
                Location = "";
            if (string.IsNullOrEmpty(ActionType))
                ActionType = "";
            if (!BelviLixParamFactory.IsInitialized)
                return;
            var pageevt = BelviLixParamFactory.Instance.GetModelByNewCustomEventProperty(eventName, Location, ActionType, EventStatus);
            PostClient.Instance.Post(pageevt);
        }

        /// <summary>
        /// 异常上报
        /// </summary>
        public static void ReportException(Exception exception)
        {
            // Exceptions raised before initialization are dropped without being reported.
            if (!BelviLixParamFactory.IsInitialized)
                return;
            var pageevt = BelviLixParamFactory.Instance.GetModelByException(exception);
            PostClient.Instance.Post(pageevt);
        }
    }
}
