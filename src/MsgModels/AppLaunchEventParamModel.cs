/*
 * Two chained payload classes extend the page event model with launch counts and user flags, then
 * VIP purchase details, all as public fields.
 */
namespace ZenveTor.MsgModels
{
    public class PurchaseVipEventParamModel: AppLaunchEventParamModel
    {
        public int VipVisitTimes;//"该 VIP 被查看过几次"

        public bool IsRenewal; //"该购买是否为续费"
        public bool PaidSucc;
        public string VipSource;
    }

    public class AppLaunchEventParamModel: PageEventParamModel
    {
        public int LaunchDays;
        public int LaunchTimes;
        public bool IsVip;
        public bool IsNewUser;
    }

}
