namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 公众号关注者列表
    /// </summary>
    public class FollowUser
    {
        /// <summary>
        /// 关注者总数
        /// </summary>
        public int? total { get; set; }
        /// <summary>
        /// 本次拉取数
        /// </summary>
        public int? count { get; set; }
        /// <summary>
        /// openid 列表
        /// </summary>
        public FollowUserData data { get; set; }
        /// <summary>
        /// 下一个 openid
        /// </summary>
        public string next_openid { get; set; }
    }
}
