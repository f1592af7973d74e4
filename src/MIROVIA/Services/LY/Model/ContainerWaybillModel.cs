namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子装柜运单（T_SAL_CONTAINER_W）
    /// </summary>
    public class ContainerWaybillModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? ContainerId { get; set; }

        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }

        /// <summary>
        /// 运单ID
        /// </summary>
        public long? BillId { get; set; }

        /// <summary>
        /// 运单号
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public decimal? SerialNumber { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public decimal? QTY { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }

        /// <summary>
        /// 是否扫描
        /// </summary>
        public string IsScan { get; set; }

        /// <summary>
        /// 是否加装
        /// </summary>
        public string IsAppend { get; set; }

        /// <summary>
        /// 扫描时间
        /// </summary>
        public string ScanDate { get; set; }

        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }

        /// <summary>
        /// IV号
        /// </summary>
        public string InvoiceNo { get; set; }

        /// <summary>
        /// DO号
        /// </summary>
        public string DeliveryNo { get; set; }

        /// <summary>
        /// IV/DO流水号
        /// </summary>
        public string IvDoSerailNumber { get; set; }

        /// <summary>
        /// 派送体积
        /// </summary>
        public decimal? DeliverVolume { get; set; }

        /// <summary>
        /// 是否显示地址
        /// </summary>
        public string IsShowAddress { get; set; }

        /// <summary>
        /// 运单体积ID
        /// </summary>
        public long? VolumeId { get; set; }
    }
}
