using System;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 出货发票模型
    /// </summary>
    public class ShippingInvoice
    {
        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }

        /// <summary>
        /// ExportIoDate
        /// </summary>
        public DateTime? ExportIoDate { get; set; }

        /// <summary>
        /// 柜号
        /// </summary>
        public string InsideNO { get; set; }

        /// <summary>
        /// 发票号
        /// </summary>
        public string InvoiceNo { get; set; }

        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }

        /// <summary>
        /// 计费体积
        /// </summary>
        public decimal? ChargeVolume { get; set; }

        /// <summary>
        /// DeliveryCharge
        /// </summary>
        public decimal? DeliveryCharge { get; set; }

        /// <summary>
        /// ExtrasAmount
        /// </summary>
        public decimal? ExtrasAmount { get; set; }

        /// <summary>
        /// 运费
        /// </summary>
        public decimal? Freight { get; set; }

        /// <summary>
        /// InsuranceCost
        /// </summary>
        public decimal? InsuranceCost { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }

        /// <summary>
        /// SST
        /// </summary>
        public decimal? SST { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }

        /// <summary>
        /// BillRemarks
        /// </summary>
        public string BillRemarks { get; set; }

        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? ContainerId { get; set; }

        /// <summary>
        /// CorporateName
        /// </summary>
        public string CorporateName { get; set; }

        /// <summary>
        /// CustomerAddress
        /// </summary>
        public string CustomerAddress { get; set; }

        /// <summary>
        /// CustomerContact
        /// </summary>
        public string CustomerContact { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// CustomerTel
        /// </summary>
        public string CustomerTel { get; set; }

        /// <summary>
        /// DeliveryNo
        /// </summary>
        public string DeliveryNo { get; set; }

        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// PayCharge
        /// </summary>
        public decimal? PayCharge { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// Unit
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 运单号
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }

        /// <summary>
        /// 重量单价
        /// </summary>
        public decimal? WeightPrice { get; set; }
    }
}
