namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 重复的快递单号
    /// </summary>
    public class DoubleExpress
    {
        public string ExpressNO { get; set; }
    }
}
