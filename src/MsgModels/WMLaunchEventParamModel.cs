/*
 * Launch event payload carrying first launch, first install and last update as long values, plus
 * serial number and total count. All setters are internal, filled by deserializing or in-assembly
 * code.
 */
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    public class WMLaunchEventParamModel : IEventParamModel
    {
        [JsonProperty("first_launch")]
        public long FirstLauch { get; internal set; }
        [JsonProperty("first_install")]
        public long FirstInstall { get; internal set; }
        [JsonProperty("last_update")]
        public long LastUpdate { get; internal set; }
        [JsonProperty("serialNo")]
        public long SerialNo { get; internal set; }
        [JsonProperty("totalCount")]
        public long TotalCount { get; internal set; }
    }
}
