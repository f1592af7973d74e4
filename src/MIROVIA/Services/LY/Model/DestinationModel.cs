namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 目的地（省市区）
    /// </summary>
    public class DestinationModel
    {

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 上级
        /// </summary>
        public string parent { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public string value { get; set; }
    }
}
