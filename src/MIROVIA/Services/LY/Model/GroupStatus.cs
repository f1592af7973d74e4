/*
 * Defines the group status texts as constants; status checks are exact string matches, so these
 * texts must stay unchanged.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 拼团状态（T_SAL_GROUP.FSTATUS），拼团中也是拼团运单的状态
    /// </summary>
    public static class GroupStatus
    {
        public const string Untruncated = "未截团";
        public const string Truncated = "已截团";
        public const string OutOfWarehouse = "已出仓";
        public const string SignedIn = "已签收";
        public const string GroupFinish = "完成拼团";
        public const string InGroup = "拼团中";
    }
}
