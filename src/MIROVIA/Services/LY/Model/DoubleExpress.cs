namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 重复的快递单号
    /// </summary>
    public class DoubleExpress
    {
        /// <summary>
        /// 快递单号
        /// </summary>
        public string ExpressNO { get; set; }
    }
}
