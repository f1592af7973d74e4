using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 推送结果
    /// </summary>
    public class WstRequstResult
    {
        /// <summary>
        /// 结果类型
        /// </summary>
        public ResultType Result { get; set; }
        /// <summary>
        /// 推送成功的单号
        /// </summary>
        public List<string> SuccessNumber { get; set; } = new List<string>();
        /// <summary>
        /// 推送失败的单号
        /// </summary>
        public List<string> FailNumber { get; set; } = new List<string>();
        /// <summary>
        /// 失败单号及原因
        /// </summary>
        public Dictionary<string, string> FailNumberInfo { get; set; } = new Dictionary<string, string>();
    }
}
