namespace ZenveTor.MsgModels
{
    public class AdEventParamModel
    {
        /// <summary>
        /// 广告平台，英文小写
        /// </summary>
        public string ADPlatform { get; set; }

        /// <summary>
        /// 广告类型，启动开屏广告使用 AppOpen，插屏类型广告插屏类型广告使用 Interstitial，原生类型广告使用 Native，
        /// 激励类型广告使用 Rewarded，横幅类型广告使用 Banner
        /// </summary>
        public string ADType { get; set; }

        /// <summary>
        /// 广告状态，LOAD, LOADED, SHOW, FAILED_TO_LOAD, FAILED_TO_SHOW, CLICKED
        /// </summary>
        public string ADStatus { get; set; }
        /// <summary>
        /// 拉取来源
        /// </summary>
        public string ADSource { get; set; }
    }
}
