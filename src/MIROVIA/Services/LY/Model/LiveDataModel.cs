/*
 * Holds one dashboard row linking a department and a channel. It carries capacity figures, an
 * early-warning value, cabinet and sailing details, and cut-order, ETA and ETD dates kept as text.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 看板
    /// </summary>
    public class LiveDataModel
    {
        public long? Id { get; set; }
        public long? DepartmentId { get; set; }
        public string DepartmenName { get; set; }
        public long? ChannelId { get; set; }
        public string ChannelName { get; set; }
        /// <summary>
        /// Warehouse, used and residual capacity are stored separately. Nothing here computes
        /// ResidualCapacity from the other two, so each holds only the value last assigned.
        /// </summary>
        public decimal? WarehouseCapacity { get; set; }
        public decimal? UsedCapacity { get; set; }
        public decimal? ResidualCapacity { get; set; }
        public decimal? EarlyWarning { get; set; }
        public string Cabinets { get; set; }
        public string SailingDate { get; set; }
        public string IsCutOrder { get; set; }
        public string CutOrderDate { get; set; }
        public string ETADate { get; set; }
        public string ETDDate { get; set; }
        public int? FSEQ { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
    }
}
