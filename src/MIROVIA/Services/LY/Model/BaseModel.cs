namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 查询公共参数：单据类型、关键字、日期范围、分页
    /// </summary>
    public class BaseModel
    {
        /// <summary>
        /// 单据（菜单）编号
        /// </summary>
        public string FormNO { get; set; }
        /// <summary>
        /// 关键字
        /// </summary>
        public string Keywords { get; set; }
        /// <summary>
        /// 日期范围，格式 "开始 - 结束"
        /// </summary>
        public string BegEndDate { get; set; }
        /// <summary>
        /// 页码（从1开始）
        /// </summary>
        public int page { get; set; }
        /// <summary>
        /// 每页条数
        /// </summary>
        public int limit { get; set; }
        /// <summary>
        /// 接口令牌
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 所属公司
        /// </summary>
        public string Company { get; set; }
        /// 运输方式名称
        /// </summary>
        public string MethodTypeName { get; set; }
    }
}
