/*
 * Holds a purchase event payload for ZenveTorParamModel.EventParam, with snake_case keys for
 * amount, length, unit, discount, order and timing data. Most setters are public. TotalCount,
 * Days, Purchased and IsVip have internal setters, which deserializing still reaches through
 * [JsonProperty]. Install and update times are kept as long values.
 */
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    public class PurchaseEventParamModel : IEventParamModel
    {
        [JsonProperty("purchase_amount")]
        public int PurchaseAmount { get; set; }
        [JsonProperty("purchase_length")]
        public string PurchaseLength { get; set; }
        [JsonProperty("purchase_unit")]
        public string PurchaseUnit { get; set; }
        [JsonProperty("purchase_discount")]
        public double PurchaseDiscount { get; set; }
        [JsonProperty("purchase_times")]
        public int PurchaseTime { get; set; }
        [JsonProperty("purchase_state")]
        public string PurchaseState { get; set; }
        [JsonProperty("purchase_source")]
        public string PurchaseSource { get; set; }
        [JsonProperty("purchase_mode")]
        public string PurchaseMode { get; set; }
        [JsonProperty("purchase_type")]
        public string PurchaseType { get; set; }
        [JsonProperty("purchase_order")]
        public string PurchaseOrder { get; set; }
        [JsonProperty("purchase_origin_order")]
        public string PurchaseOriginOrder { get; set; }
        [JsonProperty("install_time")]
        public long InstallTime { get; set; }
        [JsonProperty("last_update_time")]
        public long LastUpdateTime { get; set; }
        /// <summary>
        /// The key here is "SerialNo" with a capital S. The page, launch and exception models use
        /// "serialNo", so readers must match case for this type.
        /// </summary>
        [JsonProperty("SerialNo")]
        public int SerialNo { get; set; }
        [JsonProperty("totalCount")]
        public long TotalCount { get; internal set; }

        /// <summary>
        /// This goes out as "Days"; [JsonProperty] lets reading JSON use its internal setter.
        /// </summary>
        [JsonProperty]
        public long Days { get; internal set; } //表示购买的有效天数
        [JsonProperty]
        public string Purchased { get; internal set; }//表示是否购买过"boolean"
        [JsonProperty]
        public string IsVip { get; internal set; }//表示是否vip“boolean”

        /// <summary>
        /// The numbers are set explicitly and do not follow declaration order: (PurchaseCategory)3
        /// gives three_month and 13 gives permanent. An int with no member, such as 5, casts to an
        /// unnamed value instead of failing. Newtonsoft writes the number unless a string enum
        /// converter is configured.
        /// </summary>
        public enum PurchaseCategory
        {
            one_week = 7,
            one_month = 1,
            three_month = 3,
            one_year = 12,
            permanent = 13,
            unknow = 0,
        }
    }
}
