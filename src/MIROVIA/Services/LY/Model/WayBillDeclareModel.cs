namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单申报
    /// </summary>
    public class WayBillDeclareModel
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
    }
}
