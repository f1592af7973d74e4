namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 需推送轨迹的运单（按客户所属公司简称筛选）
    /// </summary>
    public class SyviZoPushStatusModel
    {
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WaybillId { get; set; }

        /// <summary>
        /// 运单号
        /// </summary>
        public string WaybillNumber { get; set; }

        /// <summary>
        /// 公司简称
        /// </summary>
        public string CompanyShortName { get; set; }
    }
}
