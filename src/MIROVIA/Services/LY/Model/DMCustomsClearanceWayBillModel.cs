using System;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 大马清关运单模型
    /// </summary>
    public class DMCustomsClearanceWayBillModel
    {
        /// <summary>
        /// 申报价值
        /// </summary>
        public string ActualDeclaredValue { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 收件人
        /// </summary>
        public string Consignees { get; set; }

        /// <summary>
        /// 目的港
        /// </summary>
        public string EndPortName { get; set; }

        /// <summary>
        /// 英文品名
        /// </summary>
        public string GoodsEnName { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 装柜日期
        /// </summary>
        public string LoadingDate { get; set; }

        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }

        /// <summary>
        /// 运单号
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// 邮编
        /// </summary>
        public string Postcode { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public string QTY { get; set; }

        /// <summary>
        /// ShippingMethodNumber
        /// </summary>
        public string ShippingMethodNumber { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        public string Volume { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public string Weight { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 柜号
        /// </summary>
        public string ExternalNO { get; set; }
    }
}
