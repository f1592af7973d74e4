namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 重置柜子的DO/IO号
    /// </summary>
    public class RemoveNoModel
    {
        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? ContianerId { get; set; }

        /// <summary>
        /// 号码类型（DO/IO）
        /// </summary>
        public string NoType { get; set; }
    }
}
