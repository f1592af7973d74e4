namespace MIROVIA.Services.LY.DAL.ToolClass.youdao
{
    /// <summary>
    /// 有道批量翻译的单条结果
    /// </summary>
    public class TranslateResult
    {
        /// <summary>
        /// 原文
        /// </summary>
        public string query { get; set; }
        /// <summary>
        /// 译文
        /// </summary>
        public string translation { get; set; }
    }
}
