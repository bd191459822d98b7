/*
 * Exception event payload with source and message text. Unlike the other event models, serialNo
 * here is a string, and only TotalCount has an internal setter.
 */
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    public class WinExceptionEventParamModel : IEventParamModel
    {
        [JsonProperty("source")]
        public string Source { get; set; }
        [JsonProperty("errorMsg")]
        public string ErrorMsg { get; set; }
        [JsonProperty("serialNo")]
        public string SerialNo { get; set; }
        [JsonProperty("totalCount")]
        public long TotalCount { get; internal set; }
    }
}
