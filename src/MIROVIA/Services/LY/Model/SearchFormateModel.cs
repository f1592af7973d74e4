namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 由实体生成的SQL片段（参数名为属性名）
    /// </summary>
    public class SearchFormateModel
    {
        /// <summary>
        /// 主键条件，如 FID=@Id（Id 有值时）
        /// </summary>
        public string PKField { get; set; }
        /// <summary>
        /// 查询条件，如 Number=@Number and Name=@Name
        /// </summary>
        public string QueryField { get; set; }
        /// <summary>
        /// 插入字段，如 (FNumber,FName)
        /// </summary>
        public string InsertField { get; set; }
        /// <summary>
        /// 插入值，如 (@Number,@Name)
        /// </summary>
        public string InsertValue { get; set; }
        /// <summary>
        /// 更新字段，如 FNumber=@Number,FName=@Name
        /// </summary>
        public string UpdateField { get; set; }
    }
}
