using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 关注者 openid 列表
    /// </summary>
    public class FollowUserData
    {
        /// <summary>
        /// openid
        /// </summary>
        public List<string> openid { get; set; }
    }
}
