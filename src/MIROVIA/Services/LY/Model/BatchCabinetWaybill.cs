namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量修改卸柜运单备注
    /// </summary>
    public class BatchCabinetWaybill
    {
        /// <summary>
        /// 卸柜运单ID（逗号分隔）
        /// </summary>
        public string Ids { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
    }
}
