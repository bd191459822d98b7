using Newtonsoft.Json;
using System.Collections.Generic;

namespace ZenveTor.MsgModels
{
    public class PageEventParamModel : IEventParamModel
    {
        [JsonProperty("pageUrl")]
        public string PageURL { get; internal set; }
        [JsonProperty("serialNo")]
        public int SerialNo { get; internal set; }
        [JsonProperty("totalCount")]
        public long TotalCount { get; internal set; }
        /// <summary>
        /// These members have no [JsonProperty], so they serialize under their C# names as written.
        /// Their internal setters are skipped when deserializing.
        /// </summary>
        public string customProperty { get; internal set; }
        public string Source { get; internal set; }
        public string ActionType { get; internal set; }
        public string Statue { get; internal set; }
        public string FailReason { get; internal set; }
        public string Location { get; internal set; }
        /// <summary>
        /// A null dictionary is written as JSON null, not {}.
        /// </summary>
        public Dictionary<string, string> CustomDict { get; internal set; }

    }
}
