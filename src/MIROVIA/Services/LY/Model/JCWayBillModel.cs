using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 井程运单模型
    /// </summary>
    public class JCWayBillModel
    {
        /// <summary>
        /// 申报价值
        /// </summary>
        public decimal? ActualDeclaredValue { get; set; }

        /// <summary>
        /// 实付款
        /// </summary>
        public decimal? ActualPayment { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// 收件人
        /// </summary>
        public string Consignees { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }

        /// <summary>
        /// ForkliftFee
        /// </summary>
        public decimal? ForkliftFee { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }

        /// <summary>
        /// 运单号
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Phone
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 邮编
        /// </summary>
        public string Postcode { get; set; }

        /// <summary>
        /// STOCKNAME
        /// </summary>
        public string STOCKNAME { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string Supplier { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }

        /// <summary>
        /// 单件重量
        /// </summary>
        public decimal? UnitWeight { get; set; }

        /// <summary>
        /// wayBillDetailModel
        /// </summary>
        public List<JCWayBillDetailModel> wayBillDetailModel { get; set; }

        /// <summary>
        /// waybillPhotoModel
        /// </summary>
        public List<WaybillPhotoModel> waybillPhotoModel { get; set; }
    }
}
