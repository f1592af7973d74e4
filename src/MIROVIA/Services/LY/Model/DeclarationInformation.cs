namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 申报信息
    /// </summary>
    public class DeclarationInformation
    {
        /// <summary>
        /// 件数
        /// </summary>
        public string QTY { get; set; }
    }
}
