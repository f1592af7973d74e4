namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 面单打印运单模型
    /// </summary>
    public class PRINELORPrintFaceSheetWaybillModel
    {
        /// <summary>
        /// 件数
        /// </summary>
        public int? Qty { get; set; }
    }
}
