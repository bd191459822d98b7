/*
 * Queues event models and uploads them on a background thread. The constructor re-queues today's
 * failed uploads from DBHelper as ReSend items and then starts the thread. Post enqueues under a
 * lock and signals the AutoResetEvent. The thread dequeues one item at a time and hands each to a
 * thread-pool task that tries Send up to three times. Success removes the stored copy of a resent
 * item, a failed first send is stored for later, and Health items are never stored. Send flattens
 * the model, merges UserAngle into UserInfo, gzips the JSON and posts it as multipart data.
 */
using ZenveTor.MsgModels;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZenveTor.Utils
{
    public class PostClient
    {
        /// <summary>
        /// The kind decides persistence after the send attempts: ReSend items are deleted from the
        /// store on success, FirstSend items are saved on failure, and Health items are neither.
        /// </summary>
        public enum MsgKind
        {
            ReSend,
            FirstSend,
            Health,
        }

        private object lockObj = new object();
        /// <summary>
        /// Starts signaled, so the worker's first wait returns immediately and it checks the queue
        /// once.
        /// </summary>
        private AutoResetEvent autoReset = new AutoResetEvent(true);
        Queue<Tuple<MsgKind, ZenveTorParamModel>> objMsg = new Queue<Tuple<MsgKind, ZenveTorParamModel>>();

        /// <summary>
        /// The endpoint base comes from the ZENVETOR_URL environment variable, or from the built-in
        /// default when it is unset.
        /// </summary>
        static readonly string url = Environment.GetEnvironmentVariable("ZENVETOR_URL") ?? "https://warehouse.analytics.example";
        const string url1 = "http://203.0.113.37"; 

        const string api = "/api/log/gzip/receive";
        private static PostClient instance;
        private Thread postThread;

        public static PostClient Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PostClient();
                }
                return instance;
            }
        }

        public PostClient()
        {
            // Only messages that failed today are reloaded; each one is queued as ReSend.
            var cachedMsg = DBHelper.GetUploadFailStringForToday();
            if (cachedMsg.Length > 0)
            {
                foreach (var str in cachedMsg)
                {
                    lock (lockObj)
                    {
                        var obj = JsonConvert.DeserializeObject<ZenveTorParamModel>(str);
                        objMsg.Enqueue(new Tuple<MsgKind, ZenveTorParamModel>(MsgKind.ReSend, obj));
                    }
                }
            }
            postThread = new Thread(PostJsonString) { IsBackground = true, Name = "PostThread" };
            postThread.Start();
        }

        public void Post(ZenveTorParamModel obj)
        {
            lock (lockObj)
            {
                MsgKind kind = MsgKind.FirstSend;
                // A heartbeat is recognized as a "page_event" whose PageURL is "Health".
                if (obj.EventName == "page_event")
                {
                    var pageParam = obj.EventParam as PageEventParamModel;
                    if (pageParam != null && pageParam.PageURL == "Health")
                    {
                        kind = MsgKind.Health;
                    }
                }
                objMsg.Enqueue(new Tuple<MsgKind, ZenveTorParamModel>(kind, obj));
                // An AutoResetEvent holds at most one signal, but the worker drains the queue
                // before waiting again, so several Posts between waits do not lose items.
                autoReset.Set();
            }
        }

        private void PostJsonString()
        {
            while (true)
            {
                ZenveTorParamModel sendMsg = null;
                MsgKind kind = MsgKind.FirstSend;
                lock (lockObj)
                {
                    if (objMsg.Count > 0)
                    {
                        var tuple = objMsg.Dequeue();
                        sendMsg = tuple.Item2;
                        kind = tuple.Item1;
                    }
                }
                
                if (sendMsg != null)
                {
                    // The task is not awaited, so several uploads can run at once and their order
                    // is not kept.
                    Task.Run(() =>
                    {
                        bool success = false;
                        // Up to three attempts, one after another with no delay between them.
                        for (int i = 0; i < 3; i++)
                        {
                            success = Send(sendMsg);
                            if (success)
                            {
                                break;
                            }
                        }

                        if (success && kind == MsgKind.ReSend)
                        {
                            DBHelper.DeleteUploadFailString(JsonConvert.SerializeObject(sendMsg));
                        }

                        if (!success && kind == MsgKind.FirstSend)
                        {
                            // A saved failure is picked up by a later PostClient constructor on
                            // the same day, which re-queues it as ReSend.
                            DBHelper.SetUploadFailString(JsonConvert.SerializeObject(sendMsg));
                        }
                    });
                }
                else
                {
                    autoReset.WaitOne();
                }
            }
        }
        private bool Send(ZenveTorParamModel msg)
        {
            bool success = false;
            try
            {
                // Marks every outgoing message by changing the caller's model. A null UserInfo
                // throws here, which the catch reports, and Send returns false.
                msg.UserInfo.Type = "b";
                var client = new RestClient(url);
                client.Timeout = 10000;
                client.ThrowOnAnyError = false;
                var request = new RestRequest(api);
                var dict = DataHandle.ObjectToMap(msg);
                dict.TryGetValue("UserInfo",out var userInfo); 
                // Round-trips UserInfo through JSON into a plain dictionary, so the UserAngle
                // entries can be added and the result written back under the same key.
                var userInfoMap = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(userInfo));
                DataHandle.AddRange(userInfoMap, BelviLixParamFactory.UserAngle);
                dict["UserInfo"] = userInfoMap;
                DataHandle.ChangeDicKey(dict);
                var json = JsonConvert.SerializeObject(dict);
                // The gzipped JSON goes as a multipart file part named "body".
                request.AddFileBytes("body", GZipCompressString(json), "", "multipart/form-data");
                var res = client.Execute<object>(request, Method.POST);
                // Only a completed request with HTTP 200, IsSuccessful set and no error message
                // counts as success; anything else is reported and the method returns false.
                if (res.ResponseStatus == ResponseStatus.Completed && res.StatusCode == HttpStatusCode.OK
                    && res.IsSuccessful && string.IsNullOrEmpty(res.ErrorMessage))
                {
                    success = true;
                }
                else
                {
                    ZenveTorManager.ExceptionAction?.Invoke(new Exception(res.ErrorMessage));
                }
            }
            catch (Exception e)
            {
                ZenveTorManager.ExceptionAction?.Invoke(e);
            }

            return success;
        }

        #region GZip压缩传输
        /// <summary>
        /// 使用GZip压缩字符串
        /// </summary>
        /// <param name="rawString">待压缩的字符串</param>
        /// <returns>压缩后的字符串(流)</returns>
        public static byte[] GZipCompressString(string rawString)
        {
            // A null or empty string returns null instead of an empty gzip stream.
            if (string.IsNullOrEmpty(rawString))
            {
                return null;
            }
            else
            {
                return Compress(Encoding.UTF8.GetBytes(rawString));
            }
        }

        public static byte[] Compress(byte[] rawData)
        {
            MemoryStream ms = new MemoryStream();
            // With leaveOpen set, closing the GZipStream flushes the gzip footer into ms without
            // disposing it, and ToArray must come after Close to include that footer.
            GZipStream compressedzipStream = new GZipStream(ms, CompressionMode.Compress, true);
            compressedzipStream.Write(rawData, 0, rawData.Length);
            compressedzipStream.Close();
            return ms.ToArray();
        }
        #endregion
    }
}
