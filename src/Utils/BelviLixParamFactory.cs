/*
 * Builds the event records that the upload client sends, each a ZenveTorParamModel. Initialize
 * must run first: it stores app-wide values in static fields and sets the flag that Instance
 * checks before it will return the factory. Every public builder calls GetStandardModel to fill
 * app, user, device and geo details from LocalInfoReader and those statics. It then stamps the
 * shared session id, an event name, the current Unix time in seconds, and an event-specific
 * parameter object. Counters in those objects come from DBHelper.GetUpdateSerialNo, always with
 * "TotalCount" and usually with a per-event key.
 */
using ZenveTor.MsgModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ZenveTor.Utils
{
    public class BelviLixParamFactory
    {
        /// <summary>
        /// Only Initialize sets this, and it never resets it, so once initialized the factory stays
        /// available for the rest of the process.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// PostClient.Send passes this dictionary to DataHandle.AddRange together with every
        /// upload's UserInfo map, so replacing it affects messages sent afterwards, including
        /// queued ones.
        /// </summary>
        public static Dictionary<string, object> UserAngle
        { 
            get => userAngle;
            set
            { 
                userAngle = value; 
            }
        }

        public static BelviLixParamFactory Instance
        {
            get
            {
                // Calling Instance before Initialize always throws; there is no fallback instance.
                if (!IsInitialized)
                {
                    throw new InvalidOperationException("Can't Get Factory Before Initialized");
                }

                // The instance has no fields of its own and every builder reads the static fields,
                // so one shared object is enough.
                if (instance == null)
                {
                    instance = new BelviLixParamFactory();
                }

                return instance;
            }
        }

        private static int _appID;
        private static string _appName;
        private static string _appVersion;
        private static bool _isVip;
        private static string _channelName;
        private static long _firstInstall;
        private static long _lastUpdate;
        /// <summary>
        /// Assigned once when the type is initialized, so every event built during this run carries
        /// the same session id.
        /// </summary>
        private static string session = Guid.NewGuid().ToString();
        private static Dictionary<string, object> userAngle;
        private static BelviLixParamFactory instance;

        public static void Initialize(string appName, string appVersion, string channelName, long firstInstall, long lastUpdate, bool isVip, 
            Dictionary<string, object> userAngleValue)
        {
            // The flag is raised before the fields below are assigned.
            IsInitialized = true;
            _appName = appName;
            _appVersion = appVersion;
            _channelName = channelName;
            _firstInstall = firstInstall;
            _lastUpdate = lastUpdate;
            _isVip = isVip;
            userAngle = userAngleValue;
            // Keeps a random GUID in a file in the temp folder. A missing file is created, a blank
            // one is rewritten, and existing non-blank content is kept, so the value survives
            // restarts. IO failures are swallowed, so Initialize still completes when the folder
            // cannot be written.
            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Guid.xml");
            if (!System.IO.File.Exists(tempPath))
            {
                try
                {
                    // Disposing the stream from Create releases its handle before WriteAllText
                    // opens the same file again.
                    System.IO.File.Create(tempPath).Dispose();
                    System.IO.File.WriteAllText(tempPath, Guid.NewGuid().ToString());
                }
                catch (Exception)
                {

                }
               
            }
            else
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(System.IO.File.ReadAllText(tempPath)))
                        System.IO.File.WriteAllText(tempPath, Guid.NewGuid().ToString());
                }
                catch (Exception)
                {


                }
                
            }
        }

        public static void SetUserID()
        {
        }

        private static string MACAddressToGuid(string macaddress)
        {
            if (IsGuidByReg(macaddress))
            {
                return macaddress;
            }
            var macValue = Convert.ToInt64(string.Join("", macaddress.Split(':')), 16);
            Guid guid = new Guid((uint)macValue, (ushort)(byte)macValue, (ushort)(byte)macValue, (byte)macValue, (byte)macValue, (byte)macValue, (byte)macValue, (byte)macValue, (byte)macValue, (byte)macValue, (byte)macValue);
            return guid.ToString();
        }

        private static bool IsGuidByReg(string strSrc)
        {
            System.Text.RegularExpressions.Regex guidRegex = new System.Text.RegularExpressions.Regex(@"^[A-F0-9]{8}(-[A-F0-9]{4}){3}-[A-F0-9]{12}$",
                                                                                                 System.Text.RegularExpressions.RegexOptions.Compiled);
            return guidRegex.IsMatch(strSrc);
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as lowercase hex. Each byte becomes two digits, for
        /// example 0x0a gives "a", padded to "0a", so 16 bytes make 32 characters and the final
        /// PadLeft changes nothing. A null source makes GetBytes throw.
        /// </summary>
        public static string GetMD5WithString(string source)
        {
            var md5 = new MD5CryptoServiceProvider();

            byte[] bytes = Encoding.UTF8.GetBytes(source);
            byte[] hash = md5.ComputeHash(bytes, 0, bytes.Length);
            md5.Clear();

            var str = string.Empty;
            for (var i = 0; i < hash.Length; i++)
            {
                str += Convert.ToString(hash[i], 16).PadLeft(2, '0');
            }
            str = str.PadLeft(32, '0');

            return str;
        }

        /// <summary>
        /// Any exception while reading local info is reported through
        /// ZenveTorManager.ExceptionAction instead of being thrown. The model is still returned
        /// with whatever sections were assigned before the failure, so later sections such as
        /// UserInfo or GeoInfo can be null.
        /// </summary>
        ZenveTorParamModel GetStandardModel()
        {
            ZenveTorParamModel model = new ZenveTorParamModel();
            try
            {
                // Each char is narrowed to one byte, so only its low 8 bits count.
                model.UserID = Convert.ToBase64String((LocalInfoReader.Instance.MACAddress + _appName).Select(v => (byte)v).ToArray());
                // The channel name is used for ChannelName, InstallSource and
                // FirstActiveChannelName alike.
                model.ChannelName = _channelName;
                // The single version string fills both the version code and the version name, and
                // SignMd5 is just the MD5 of the app name.
                model.AppInfo = new ZenveTorParamModel.AppInfoModel()
                {
                    AppName = _appName,
                    AppVersionCode = _appVersion,
                    AppVersionName = _appVersion,
                    InstallSource = _channelName,
                    FirstActiveChannelName = _channelName,
                    IsGenuine = true,
                    SignMd5 = GetMD5WithString(_appName),
                };
                model.UserInfo = new ZenveTorParamModel.UserInfoModel()
                {
                    UserIP = LocalInfoReader.Instance.IPAddress,
                    IsVip = _isVip
                };
                // DeviceID and OAID both carry the MAC address. FirstInstall and LastUpdate come
                // from Initialize, not from the machine.
                model.DeviceInfo = new ZenveTorParamModel.DeviceInfoModel()
                {
                    DeviceID = LocalInfoReader.Instance.MACAddress,
                    OAID = LocalInfoReader.Instance.MACAddress,
                    WMDeviceID = LocalInfoReader.Instance.Guid,
                    BIOSUUID = LocalInfoReader.Instance.Uuid,
                    MachineGUID = LocalInfoReader.Instance.MachineGUID,
                    CpuId = LocalInfoReader.Instance.CpuId,
                    Category = LocalInfoReader.Instance.Category,
                    OS = LocalInfoReader.Instance.OS,
                    OSVersion = LocalInfoReader.Instance.OSVersion,
                    Language = LocalInfoReader.Instance.Language,
                    DeviceBrand = LocalInfoReader.Instance.DeviceBrand,
                    DeviceModels = LocalInfoReader.Instance.DeviceModels,
                    PhysicalMemory = LocalInfoReader.Instance.PhysicalMemory,
                    ScreenHeight = LocalInfoReader.Instance.ScreenHeight,
                    ScreenWidth = LocalInfoReader.Instance.ScreenWidth,
                    ScreenResolution = LocalInfoReader.Instance.ScreenResolution,
                    FirstInstall = _firstInstall,
                    LastUpdate = _lastUpdate
                };
                model.GeoInfo = new ZenveTorParamModel.GeoInfoModel()
                {
                    Zone = LocalInfoReader.Instance.TimeZone,
                    Country = LocalInfoReader.Instance.Country,
                };

            }
            catch (Exception e)
            {
                ZenveTorManager.ExceptionAction?.Invoke(e);
            }

            return model;
        }
         

        /// <summary>
        /// The builders share one pattern: take the standard model, set the session, event name and
        /// timestamp, then attach a parameter object. FirstLauch is filled with the first-install
        /// value. The launch counter uses the "Launch" key, while "TotalCount" is requested by
        /// every builder, so it spans all event kinds.
        /// </summary>
        public ZenveTorParamModel GetModelByLaunchEvent()
        {
            // DateTime.Now is wrapped with the local offset, so ToUnixTimeSeconds yields true UTC
            // epoch seconds despite the local clock.
            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = "wm_launch_event";
            _paramModel.EventTime = _timeStamp;
            _paramModel.EventParam = new WMLaunchEventParamModel()
            {
                FirstInstall = _firstInstall,
                FirstLauch = _firstInstall,
                LastUpdate = _lastUpdate,
                SerialNo = DBHelper.GetUpdateSerialNo("Launch"),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };

            return _paramModel;
        }

        /// <summary>
        /// Walks the exception chain from the outermost exception inward and concatenates a
        /// "Message: … Stack: …" segment for each. For example, an exception with one inner
        /// exception yields two segments back to back. A null StackTrace contributes an empty
        /// string.
        /// </summary>
        public ZenveTorParamModel GetModelByException(Exception exception)
        {
            var error = string.Empty;
            while (exception != null)
            {
                error += "Message:" + exception.Message + " \r\n Stack:" + exception.StackTrace;
                exception = exception.InnerException;
            }
            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = "WinExceptionEvent";
            _paramModel.EventTime = _timeStamp;
            // The exception counter is converted to a string here because this parameter model
            // takes SerialNo as text.
            _paramModel.EventParam = new WinExceptionEventParamModel()
            {
                ErrorMsg = error,
                SerialNo = DBHelper.GetUpdateSerialNo("Exception").ToString(),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };

            return _paramModel;
        }


        /// <summary>
        /// The serial number is keyed by the page name, so each page keeps its own counter next to
        /// the shared total.
        /// </summary>
        public ZenveTorParamModel GetModelByPageLoaded(string pageName)
        {
            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = "page_event";
            _paramModel.EventTime = _timeStamp;
            _paramModel.EventParam = new PageEventParamModel()
            {
                PageURL = pageName,
                SerialNo = DBHelper.GetUpdateSerialNo(pageName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };

            return _paramModel;
        }

        /// <summary>
        /// Same as GetModelByPageLoaded, except that it also attaches the caller's custom property
        /// string.
        /// </summary>
        public ZenveTorParamModel GetModelByCustomNewProperty(string pageName, string customProperty)
        {
            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = "page_event";
            _paramModel.EventTime = _timeStamp;
            _paramModel.EventParam = new PageEventParamModel()
            {
                customProperty = customProperty,
                PageURL = pageName,
                SerialNo = DBHelper.GetUpdateSerialNo(pageName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };

            return _paramModel;
        }

        /// <summary>
        /// Counters are keyed by the event name. EventStatus defaults to an empty string and is
        /// stored in the Statue field.
        /// </summary>
        public ZenveTorParamModel GetModelByNewCustomEventProperty(string eventName, string location, string ActionType,string EventStatus = "")
        {
            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = eventName;
            _paramModel.EventTime = _timeStamp;
            _paramModel.EventParam = new PageEventParamModel()
            {
                Location = location,
                ActionType = ActionType,
                Statue = EventStatus,
                SerialNo = DBHelper.GetUpdateSerialNo(eventName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };

            return _paramModel;
        }

        public ZenveTorParamModel GetModelByVipEventProperty(string eventName, string actionType,  
            int launchDays, int launchTimes, bool isRenewal, bool paidSucc, bool isVip, string vipSource)
        {
            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = eventName;
            _paramModel.EventTime = _timeStamp;
            // A user counts as new when launchDays is at most 1. For example, 0 and 1 give true
            // and 2 gives false.
            _paramModel.EventParam = new PurchaseVipEventParamModel()
            {
                ActionType = actionType,
                IsNewUser = launchDays <= 1,
                LaunchDays = launchDays,
                LaunchTimes = launchTimes,
                IsRenewal = isRenewal,
                PaidSucc = paidSucc,
                IsVip = isVip,
                VipSource = vipSource,
                SerialNo = DBHelper.GetUpdateSerialNo(eventName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };

            return _paramModel;
        }

        /// <summary>
        /// Reuses the VIP parameter model but fills only the launch fields, so the purchase-related
        /// fields keep their defaults.
        /// </summary>
        public ZenveTorParamModel GetModelByLaunchEventProperty(string eventName,
            int launchDays, int launchTimes, bool isVip)
        {
            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = eventName;
            _paramModel.EventTime = _timeStamp;
            _paramModel.EventParam = new PurchaseVipEventParamModel()
            {
                LaunchDays = launchDays,
                LaunchTimes = launchTimes,
                IsVip = isVip,
                SerialNo = DBHelper.GetUpdateSerialNo(eventName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };

            return _paramModel;
        }

        public ZenveTorParamModel GetSpecialCustomEventLoaded(string eventName, string name)
        {
            // A null or empty event name returns null before any counter is touched, so callers
            // must handle a null result.
            if (string.IsNullOrEmpty(eventName))
            {
                return null;
            }
            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = eventName;
            _paramModel.EventTime = _timeStamp;
            // PageURL and the per-item counter both use name, not eventName, so events with
            // different names but the same name argument share a counter.
            _paramModel.EventParam = new PageEventParamModel()
            {
                PageURL = name,
                SerialNo = DBHelper.GetUpdateSerialNo(name),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };

            return _paramModel;
        }
        public ZenveTorParamModel GetCustomEventParam(string eventName, Dictionary<string, string> dict)
        {
            // As above, an empty event name yields null without incrementing anything.
            if (string.IsNullOrEmpty(eventName))
            {
                return null;
            }
            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = eventName;
            _paramModel.EventTime = _timeStamp;
            _paramModel.EventParam = new PageEventParamModel()
            {
                CustomDict = dict,
                SerialNo = DBHelper.GetUpdateSerialNo(eventName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };

            return _paramModel;
        }
        /// <summary>
        /// Uses a fixed event name and encodes the flags as fixed text values instead of booleans.
        /// Sets no SerialNo, only TotalCount.
        /// </summary>
        public ZenveTorParamModel GetVipBackPurchase(string purchaseSource, bool IsVip, bool suc)
        {
            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = "Vip访问";
            _paramModel.EventTime = _timeStamp;
            // Days treats the install and update times as milliseconds. For example, a difference
            // of 172,800,000 gives 172,800,000 / 86400 / 1000 = 2, and integer division drops any
            // partial day.
            _paramModel.EventParam = new PurchaseEventParamModel()
            {
                PurchaseSource = purchaseSource,
                IsVip = IsVip ? "是" : "否",
                Purchased = suc ? "购买" : "未购买",
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount"),
                Days = (_lastUpdate-_firstInstall)/86400/1000
            };

            return _paramModel;
        }

        /// <summary>
        /// Sets only the shared total, the source and the action type; there is no per-event serial
        /// number.
        /// </summary>
        public ZenveTorParamModel GetFuncLimitTrack(string ActionType, string Source, string eventName)
        {

            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = eventName;
            _paramModel.EventTime = _timeStamp;
            _paramModel.EventParam = new PageEventParamModel()
            {
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount"),
                Source = Source,
                ActionType = ActionType
            };

            return _paramModel;
        }

        /// <summary>
        /// Like GetFuncLimitTrack, but also attaches the caller's dictionary as CustomDict.
        /// </summary>
        public ZenveTorParamModel FuncTranCompletionRate(string eventName, string ActionType, string Source, Dictionary<string, string> dict)
        {

            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = eventName;
            _paramModel.EventTime = _timeStamp;
            _paramModel.EventParam = new PageEventParamModel()
            {
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount"),
                Source = Source,
                ActionType = ActionType,
                CustomDict = dict,
            };

            return _paramModel;
        }

        /// <summary>
        /// Uses a fixed event name; the status, failure reason and source are passed through
        /// unchanged.
        /// </summary>
        public ZenveTorParamModel GetLoginTrack(string ActionType,
            string Statue,
            string FailReason,
            string Source)
        {
            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            ZenveTorParamModel _paramModel = GetStandardModel();
            _paramModel.SessionID = session;
            _paramModel.EventName = "登录注册";
            _paramModel.EventTime = _timeStamp;
            _paramModel.EventParam = new PageEventParamModel()
            {
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount"),
                Source = Source,
                ActionType = ActionType,
                FailReason = FailReason,
                Statue = Statue
            };

            return _paramModel;
        }

        /// <summary>
        /// Overrides the user's VIP flag with the purchase outcome. The try block covers the case
        /// where GetStandardModel failed before it assigned UserInfo, which leaves UserInfo null.
        /// </summary>
        public ZenveTorParamModel GetModelByPurchase(PurchaseEventParamModel.PurchaseCategory category,
            int amount, string unit, string channel, string orderNo, bool suc,string purchaseSource)
        {
            ZenveTorParamModel _paramModel = GetStandardModel();
            try
            {
                _paramModel.UserInfo.IsVip = suc;
            }
            catch (Exception)
            {
            }
            _paramModel.SessionID = session;
            _paramModel.EventName = "purchase";
            var _timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            _paramModel.EventTime = _timeStamp;
            // PurchaseTime is always 1, PurchaseLength is the category's enum name, and the state
            // is "success" or "cancel" depending on suc.
            _paramModel.EventParam = new PurchaseEventParamModel()
            {
                PurchaseAmount = amount,
                PurchaseUnit = unit,
                PurchaseMode = channel,
                PurchaseTime = 1,
                PurchaseSource = purchaseSource,
                PurchaseLength = category.ToString(),
                PurchaseState = suc ? "success" : "cancel",
                PurchaseType = "normal",
                PurchaseOrder = orderNo,
                InstallTime = _firstInstall,
                LastUpdateTime = _lastUpdate,
                SerialNo = DBHelper.GetUpdateSerialNo("Purchase"),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };

            return _paramModel;

        }
    }
}
