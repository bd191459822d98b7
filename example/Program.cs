// What a desktop program does with ZenveTor: start it once, report as the user goes, and let the
// background sender post to the server at ZENVETOR_URL.
using System;
using System.Collections.Generic;
using System.Threading;
using CommonLibrary.Enums;
using ZenveTor;
using ZenveTor.MsgModels;
using ZenveTor.Utils;

ZenveTorManager.ExceptionAction = e => Console.WriteLine("ZenveTor: " + e.Message);

var firstLaunch = DBHelper.GetFirstLauchTime();
ZenveTorManager.ReportAppLaunch("ExampleApp", "1.0.0", DataServicesPlatform.Official, firstLaunch, firstLaunch, false,
    new Dictionary<string, object> { ["plan"] = "free", ["theme"] = "dark" });

ZenveTorManager.ReportTracking("Home");
ZenveTorManager.ReportPurchase(PurchaseEventParamModel.PurchaseCategory.one_month, 30, "CNY", "alipay", "order-1001", true, null);
try
{
    throw new InvalidOperationException("Example failure", new TimeoutException("Example cause"));
}
catch (Exception e)
{
    ZenveTorManager.ReportException(e);
}

// The sender is a background thread; give it a few seconds before the program ends.
Thread.Sleep(5000);
