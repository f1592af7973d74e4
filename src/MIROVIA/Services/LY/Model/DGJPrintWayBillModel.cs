using System;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// DGJ报关单运单模型
    /// </summary>
    public class DGJPrintWayBillModel
    {
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 区域
        /// </summary>
        public string Area { get; set; }

        /// <summary>
        /// 城市
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// 收件人
        /// </summary>
        public string Consignees { get; set; }

        /// <summary>
        /// 快递单号
        /// </summary>
        public string ExpressNumber { get; set; }

        /// <summary>
        /// 柜号
        /// </summary>
        public string InsideNO { get; set; }

        /// <summary>
        /// 装柜日期
        /// </summary>
        public DateTime? LoadingDate { get; set; }

        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }

        /// <summary>
        /// 邮编
        /// </summary>
        public string Postcode { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }

        /// <summary>
        /// 州
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// 税费
        /// </summary>
        public decimal? Tax { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }

        /// <summary>
        /// 提单号
        /// </summary>
        public string TitleNO { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }
    }
}
