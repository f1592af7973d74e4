namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子（包装）
    /// </summary>
    public class ContainerModels
    {
        /// <summary>
        /// 柜子
        /// </summary>
        public ContainerModel Container { get; set; }
    }
}
