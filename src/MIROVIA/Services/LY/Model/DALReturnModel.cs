/*
 * Carries a data-layer outcome as a bool flag, a nullable failure count and a message.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 数据层返回结果
    /// </summary>
    public class DALReturnModel
    {
        public bool result { get; set; }
        public int? failCount { get; set; }
        public string failMsg { get; set; }
    }
}
