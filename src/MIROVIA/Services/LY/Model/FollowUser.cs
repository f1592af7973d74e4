namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 公众号关注者列表
    /// </summary>
    public class FollowUser
    {
        public int? total { get; set; }
        public int? count { get; set; }
        public FollowUserData data { get; set; }
        public string next_openid { get; set; }
    }
}
