namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子扩展信息（T_SAL_CONTAINER_ZG_EXTEND）
    /// </summary>
    public class ContainerExtendModel
    {
        /// <summary>
        /// 订舱公司
        /// </summary>
        public string BookingCompany { get; set; }

        /// <summary>
        /// 清关公司
        /// </summary>
        public string ClearanceCompany { get; set; }

        /// <summary>
        /// 发货方
        /// </summary>
        public string Shipments { get; set; }

        /// <summary>
        /// 工厂
        /// </summary>
        public string Plant { get; set; }
    }
}
