namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// ASIA 轨迹节点
    /// </summary>
    public class ASIAExpressTrack
    {
        /// <summary>
        /// 时间
        /// </summary>
        public string Time { get; set; }
        /// <summary>
        /// 状态：0在途 1揽件 2问题件 3签收 4退签 5派件 6退件
        /// </summary>
        public int? State { get; set; }
        /// <summary>
        /// 轨迹描述
        /// </summary>
        public string Rem { get; set; }
    }
}
