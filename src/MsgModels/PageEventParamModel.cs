/*
 * Holds the page event payload that fills the EventParam slot of ZenveTorParamModel. Three members
 * use camelCase JSON keys and the rest keep their C# names. Setters are internal, so code outside
 * the assembly sets values only by deserializing. The launch and VIP purchase models inherit these
 * members and add their own fields.
 */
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
        /// These members serialize under their C# names as written; [JsonProperty] lets
        /// deserializing use their internal setters.
        /// </summary>
        [JsonProperty]
        public string customProperty { get; internal set; }
        [JsonProperty]
        public string Source { get; internal set; }
        [JsonProperty]
        public string ActionType { get; internal set; }
        [JsonProperty]
        public string Statue { get; internal set; }
        [JsonProperty]
        public string FailReason { get; internal set; }
        [JsonProperty]
        public string Location { get; internal set; }
        /// <summary>
        /// Serializes as a nested JSON object of string pairs. A null dictionary is written as null
        /// under default settings.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, string> CustomDict { get; internal set; }

    }
}
