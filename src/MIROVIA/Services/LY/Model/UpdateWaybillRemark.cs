namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 修改运单备注
    /// </summary>
    public class UpdateWaybillRemark
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
    }
}
