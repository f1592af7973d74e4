using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 货运小标签
    /// </summary>
    public class HySmallLABELModel
    {
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// DeclarationInformation
        /// </summary>
        public List<DeclarationInformation> DeclarationInformation { get; set; }
        /// <summary>
        /// ExpressModels
        /// </summary>
        public List<ExpressModel> ExpressModels { get; set; }
        /// <summary>
        /// NumberChannel
        /// </summary>
        public string NumberChannel { get; set; }
        /// <summary>
        /// NumberSupplier
        /// </summary>
        public string NumberSupplier { get; set; }
        /// <summary>
        /// PayMentMethod
        /// </summary>
        public string PayMentMethod { get; set; }
        /// <summary>
        /// 目的港
        /// </summary>
        public string PortName { get; set; }
        /// <summary>
        /// Qty
        /// </summary>
        public int? Qty { get; set; }
        /// <summary>
        /// SendToAddress
        /// </summary>
        public string SendToAddress { get; set; }
        /// <summary>
        /// ShipToAddress
        /// </summary>
        public string ShipToAddress { get; set; }
        /// <summary>
        /// ShipToContact
        /// </summary>
        public string ShipToContact { get; set; }
        /// <summary>
        /// ShipToPostCode
        /// </summary>
        public string ShipToPostCode { get; set; }
        /// <summary>
        /// ShipToTel
        /// </summary>
        public string ShipToTel { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 跟踪号
        /// </summary>
        public string TrackNo { get; set; }
        /// <summary>
        /// WayBill_V_S
        /// </summary>
        public List<WAYBILL_V> WayBill_V_S { get; set; }
        /// <summary>
        /// WayBillNumber
        /// </summary>
        public string WayBillNumber { get; set; }
        /// <summary>
        /// wayBillSubOrders
        /// </summary>
        public List<WayBillSubOrderModel> wayBillSubOrders { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal Weight { get; set; }
        /// <summary>
        /// WayBillId
        /// </summary>
        public long? WayBillId { get; set; }
    }
}
