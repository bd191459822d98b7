/*
 * Keeps small pieces of local state in a LiteDB file under the user's application-data folder,
 * inside a subfolder named by AppName: a first-launch timestamp, messages whose upload failed, and
 * per-name daily counters. The static constructor makes the subfolder before any member is used.
 * Each public method then opens the database, does one short read or write and disposes it again
 * before returning. Dates for failed messages and counters come from
 * EnvironmentHelper.GetBeijingTimeNow, so "today" means the calendar day at UTC+8, not in the
 * machine's own zone. SetUploadFailString stores a message, GetUploadFailStringForToday reads back
 * the current day's messages, and DeleteUploadFailString removes one matching row per call.
 */
using LiteDB;
using ZenveTor.MsgModels;
using System;
using System.IO;
using System.Linq;

namespace ZenveTor.Utils
{
    public class DBHelper
    {
        /// <summary>
        /// Row of the "UploadFailMsg" collection; Id is the key LiteDB fills in on insert, and it
        /// is what DeleteUploadFailString deletes by.
        /// </summary>
        private class UploadFailMsg
        {
            public int Id { get; set; }
            public string GUID { get; set; }
            public string Msg { get; set; }
            public DateTime CreateTime { get; set; }
        }
        /// <summary>
        /// Key/value row of the "Config" collection; in this class only the "FirstInstall" row is
        /// used, holding Unix seconds as text.
        /// </summary>
        private class Config
        {
            public int id { get; set; }
            /// <summary>
            /// Key
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// Value
            /// </summary>
            public string Value { get; set; }
        }
        /// <summary>
        /// Row of the "IncreaseNo" collection: one counter per Name, with RecordDate telling which
        /// day the current Value belongs to.
        /// </summary>
        private class IncreaseNo
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int Value { get; set; }
            public DateTime RecordDate { get; set; }
        }

        private static string AppName = "PDFConvert";
        private static string DBName = "TorlavexAnalysis.db";
        /// <summary>
        /// Roaming application-data folder; the Create option asks GetFolderPath to create it if it
        /// is absent. The database path is savePath/AppName/DBName.
        /// </summary>
        private static string savePath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);

        /// <summary>
        /// Every method takes this lock, so only one LiteDatabase is open on the file at a time.
        /// </summary>
        private static object  DBLocker = new object();
        /// <summary>
        /// Runs once before the first use of any member, so every method's path already has its
        /// AppName folder.
        /// </summary>
        static DBHelper()
        {
            if (!System.IO.Directory.Exists(savePath + "/" + AppName))
            {
                System.IO.Directory.CreateDirectory(savePath + "/" + AppName);
            }
        }
        /// <summary>
        /// 获取首次启动的时间戳
        /// </summary>
        /// <returns></returns>
        public static long GetFirstLauchTime()
        {
            var firstInstallTime = 0L;
            lock (DBLocker)
            using(var db = new LiteDatabase(savePath + "/" + AppName + "/" + DBName))
            {
                var collection = db.GetCollection<Config>("Config");
                // The first call ever inserts the current Unix seconds, and later calls read that
                // same row back. So the value is fixed at first launch: if it was stored as 1000,
                // every later call returns 1000.
                var configFirstInstall = collection.FindOne(v => v.Name == "FirstInstall");
                if (configFirstInstall == null)
                {

                    configFirstInstall = new Config()
                    {
                        Name = "FirstInstall",
                        Value = new DateTimeOffset(DateTime.Now.ToUniversalTime()).ToUnixTimeSeconds().ToString()
                    };
                    collection.Insert(configFirstInstall);
                }
                // The stored text is parsed with long.Parse, so a Value that is not numeric throws
                // here.
                firstInstallTime = long.Parse(configFirstInstall.Value);
            }
            return firstInstallTime;

        }

        /// <summary>
        /// 获取上传埋点失败数据
        /// </summary>
        /// <returns></returns>
        public static string[] GetUploadFailStringForToday()
        {
            lock (DBLocker)
            using (LiteDatabase db = new LiteDatabase(savePath + "/" + AppName + "/" + DBName))
            {
                var col = db.GetCollection<UploadFailMsg>("UploadFailMsg");
                // Only rows whose CreateTime falls on the current UTC+8 date match. Rows from
                // earlier days stay in the collection but are not returned.
                var res = col.Find(x => x.CreateTime.Date == EnvironmentHelper.GetBeijingTimeNow.Date);
                // When nothing matches, an empty array is returned, never null.
                if (res.Count() > 0)
                {
                    return res.Select(v => v.Msg).ToArray();
                }
                return new string[] { };
            }
        }
        /// <summary>
        /// 写入失败的上传信息
        /// </summary>
        /// <param name="msg"></param>
        public static void SetUploadFailString(string msg)
        {
            lock (DBLocker)
            {
                using (LiteDatabase db = new LiteDatabase(savePath + "/" + AppName + "/" + DBName))
                {
                    var col = db.GetCollection<UploadFailMsg>("UploadFailMsg");
                    // Each insert gets a fresh GUID, so storing the same msg twice makes two
                    // separate rows.
                    var model = new UploadFailMsg()
                    {
                        GUID = Guid.NewGuid().ToString(),
                        Msg = msg,
                        CreateTime = EnvironmentHelper.GetBeijingTimeNow
                    };
                    col.Insert(model);
                }
            }
        }
        /// <summary>
        ///  删除之前的上传失败的信息
        /// </summary>
        /// <param name="msg"></param>
        public static void DeleteUploadFailString(string msg)
        {
            lock (DBLocker)
            {
                using (var db = new LiteDatabase(savePath + "/" + AppName + "/" + DBName))
                {
                    var col = db.GetCollection<UploadFailMsg>("UploadFailMsg");
                    // FindOne picks just the first row with exactly this Msg. Duplicates need one
                    // call each, and a message with no match is ignored.
                    var model = col.FindOne(v => v.Msg == msg);
                    if (model != null)
                    {
                        col.Delete(model.Id);
                    }
                }
            }
        }


        /// <summary>
        /// 获取连续序列号
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static int GetUpdateSerialNo(string name)
        {
            // Returns a per-name counter that restarts at 0 every UTC+8 day. Example for "x": the
            // first call ever inserts 0 and returns 0. Later calls on the same day return 1, then
            // 2. The first call on a following day resets the counter, stores the new date and
            // returns 0.
            lock (DBLocker)
            using (LiteDatabase db = new LiteDatabase(savePath + "\\" + AppName + "\\" + DBName))
            {
                //增加连续序列表
                var collection = db.GetCollection<IncreaseNo>("IncreaseNo");
                //根据key获取该行数据
                var model = collection.FindOne(v => v.Name == name);
                //未生成
                if (model == null)
                {
                    collection.Insert(new IncreaseNo() { Name = name, Value = 0, RecordDate = EnvironmentHelper.GetBeijingTimeNow });
                    return 0;
                }
                else
                {
                    // Only the date part is compared, so any time earlier on the same UTC+8 day
                    // counts as today.
                    if (model.RecordDate.Date == EnvironmentHelper.GetBeijingTimeNow.Date)
                    {
                        model.Value += 1;
                        collection.Update(model);
                        return model.Value;
                    }
                    else
                    {
                        model.Value = 0;
                        model.RecordDate = EnvironmentHelper.GetBeijingTimeNow;
                        collection.Update(model);
                        return 0;
                    }
                }
            }

        }
    }
}
