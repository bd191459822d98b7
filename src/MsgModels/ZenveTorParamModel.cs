/*
 * Holds the envelope for one tracked event: user, app, device, session and geo context, plus event
 * name, time and a polymorphic event payload. Top-level keys are one or two letters. Nested
 * classes use their own short keys, which can repeat across levels: "g" is both GeoInfo here and
 * IsGenuine inside AppInfoModel. Most top-level setters are internal, so outside the assembly only
 * UserInfo, ChannelName and EventParam can be assigned directly.
 */
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    /// <summary>
    /// With no arguments, [JsonObject] keeps Newtonsoft's opt-out member handling, so every public
    /// property here is serialized unless marked otherwise.
    /// </summary>
    [JsonObject]
    public class ZenveTorParamModel
    {
        [JsonProperty("id")]
        public string UserID { get; internal set; }
        [JsonProperty("u")]
        public UserInfoModel UserInfo { get; set; }
        [JsonProperty("a")]
        public AppInfoModel AppInfo { get; internal set; }
        [JsonProperty("c")]
        public string ChannelName { get; set; }
        [JsonProperty("d")]
        public DeviceInfoModel DeviceInfo { get; internal set; }
        [JsonProperty("s")]
        public string SessionID { get; internal set; }
        [JsonProperty("en")]
        public string EventName { get; internal set; }
        [JsonProperty("et")]
        public long EventTime { get; internal set; }
        /// <summary>
        /// Serialization writes the members of the runtime event type and, since an interface
        /// cannot be created, its type name, which deserializing reads back.
        /// </summary>
        [JsonProperty("ep", TypeNameHandling = TypeNameHandling.Auto)]
        public IEventParamModel EventParam { get; set; }
        [JsonProperty("g")]
        public GeoInfoModel GeoInfo { get; internal set; }
        #region sub class
        /// <summary>
        /// User details, with public setters unlike the device and geo models. IsVip is a real bool
        /// here, while vd and vf stay strings.
        /// </summary>
        public class UserInfoModel
        {
            [JsonProperty("id")]
            public string LoginID { get; set; }
            [JsonProperty("ip")]
            public string UserIP { get; set; }
            [JsonProperty("vd")]
            public string VIPDuration { get; set; }
            [JsonProperty("vf")]
            public string VIPFunctions { get; set; }
            [JsonProperty("v")]
            public bool IsVip { get; set; }
            [JsonProperty("type")]
            public string Type { get; set; }
        }
        /// <summary>
        /// App details with public setters; "g" inside this object is the genuine flag, not geo
        /// data.
        /// </summary>
        public class AppInfoModel
        {
            [JsonProperty("ad")]
            public string AppName { get; set; }
            [JsonProperty("av")]
            public string AppVersionName { get; set; }
            [JsonProperty("vc")]
            public string AppVersionCode { get; set; }
            [JsonProperty("ns")]
            public string InstallSource { get; set; }
            [JsonProperty("fa")]
            public string FirstActiveChannelName { get; set; }
            [JsonProperty("g")]
            public bool IsGenuine { get; set; }
            [JsonProperty("sm")]
            public string SignMd5 { get; set; }
        }
        /// <summary>
        /// Device details with internal setters. Screen size is kept both as separate int height
        /// and width and as a resolution string. The last three keys are full camelCase names
        /// rather than the short codes used elsewhere in this class.
        /// </summary>
        public class DeviceInfoModel
        {
            [JsonProperty("d")]
            public string DeviceID { get; internal set; }
            [JsonProperty("o")]
            public string OAID { get; internal set; }
            [JsonProperty("w")]
            public string WMDeviceID { get; internal set; }
            [JsonProperty("c")]
            public string Category { get; internal set; }
            [JsonProperty("os")]
            public string OS { get; internal set; }
            [JsonProperty("ov")]
            public string OSVersion { get; internal set; }
            [JsonProperty("lg")]
            public string Language { get; internal set; }
            [JsonProperty("db")]
            public string DeviceBrand { get; internal set; }
            [JsonProperty("dm")]
            public string DeviceModels { get; internal set; }
            [JsonProperty("pm")]
            public string PhysicalMemory { get; internal set; }
            [JsonProperty("sh")]
            public int ScreenHeight { get; internal set; }
            [JsonProperty("sw")]
            public int ScreenWidth { get; internal set; }
            [JsonProperty("s")]
            public string ScreenResolution { get; internal set; }
            [JsonProperty("fi")]
            public long FirstInstall { get; internal set; }
            [JsonProperty("lu")]
            public long LastUpdate { get; internal set; }
            [JsonProperty("biosUuid")]
            public string BIOSUUID { get; internal set; }
            [JsonProperty("cpuId")]
            public string CpuId { get; internal set; }
            [JsonProperty("machineGuid")]
            public string MachineGUID { get; internal set; }
        }
        /// <summary>
        /// Location details, all strings including longitude ("lt") and latitude ("lu"). Numeric
        /// coordinates must be formatted before assignment.
        /// </summary>
        public class GeoInfoModel
        {
            [JsonProperty("z")]
            public string Zone { get; internal set; }
            [JsonProperty("c")]
            public string Country { get; internal set; }
            [JsonProperty("p")]
            public string Provice { get; internal set; }
            [JsonProperty("cy")]
            public string City { get; internal set; }
            [JsonProperty("s")]
            public string Street { get; internal set; }
            [JsonProperty("lt")]
            public string Longitude { get; internal set; }
            [JsonProperty("lu")]
            public string Latitude { get; internal set; }
        }
        #endregion
    }
}
