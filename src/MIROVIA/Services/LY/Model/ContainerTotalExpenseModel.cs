using System;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子总费用模型（月报表）
    /// </summary>
    public class ContainerTotalExpenseModel
    {
        /// <summary>
        /// 实付款
        /// </summary>
        public decimal? ActualPayment { get; set; }

        /// <summary>
        /// ActualPayment_r
        /// </summary>
        public decimal? ActualPayment_r { get; set; }

        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? ExchangeRate { get; set; }

        /// <summary>
        /// 柜号
        /// </summary>
        public string InsideNO { get; set; }

        /// <summary>
        /// 装柜日期
        /// </summary>
        public string LoadingDate { get; set; }

        /// <summary>
        /// TotalCost
        /// </summary>
        public decimal? TotalCost { get; set; }

        /// <summary>
        /// TotalCost_r
        /// </summary>
        public decimal? TotalCost_r { get; set; }
    }
}
