namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子时效统计
    /// </summary>
    public class TimeStatisticsModel : BaseModel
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
        /// 柜子内部编号
        /// </summary>
        public string InsideNo { get; set; }

        /// <summary>
        /// 柜号
        /// </summary>
        public string ExternalNO { get; set; }

        /// <summary>
        /// 目的港
        /// </summary>
        public string PortName { get; set; }

        /// <summary>
        /// 装柜日期
        /// </summary>
        public string LoadingDate { get; set; }

        /// <summary>
        /// 装柜到开船（天）
        /// </summary>
        public decimal? WczgSubtractYkc { get; set; }

        /// <summary>
        /// 开船到到港（天）
        /// </summary>
        public decimal? YdgSubtractYkc { get; set; }

        /// <summary>
        /// 到港到清关（天）
        /// </summary>
        public decimal? QgwcSubtractYdg { get; set; }

        /// <summary>
        /// 清关到仓库拆柜（天）
        /// </summary>
        public decimal? QgwcSubtractYcg { get; set; }

        /// <summary>
        /// 仓库拆柜到派送（天）
        /// </summary>
        public decimal? PswcSubtractYcg { get; set; }

        /// <summary>
        /// 统计阶段（1-5）
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// 天数下限
        /// </summary>
        public int? FormDate { get; set; }

        /// <summary>
        /// 天数上限
        /// </summary>
        public int? ToDate { get; set; }
    }
}
