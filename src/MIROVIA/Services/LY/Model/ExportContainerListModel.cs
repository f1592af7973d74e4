namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 装柜清单导出行（一票运单一行，带柜子信息）
    /// </summary>
    public class ExportContainerListModel
    {
        /// <summary>
        /// 自编名称
        /// </summary>
        public string InsideNO { get; set; }

        /// <summary>
        /// 柜号
        /// </summary>
        public string ExternalNO { get; set; }

        /// <summary>
        /// 提单号
        /// </summary>
        public string TitleNO { get; set; }

        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }

        /// <summary>
        /// 完成装柜日期
        /// </summary>
        public string FinishDate { get; set; }

        /// <summary>
        /// 装柜日期
        /// </summary>
        public string LoadingDate { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }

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
        /// 入仓日期
        /// </summary>
        public string StorageDate { get; set; }

        /// <summary>
        /// 运单备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 柜子备注
        /// </summary>
        public string ContainerRemarks { get; set; }
    }
}
