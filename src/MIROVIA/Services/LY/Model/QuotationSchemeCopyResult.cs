/*
 * Reports a quotation scheme copy: whether confirmation is needed, its message, and the old and
 * new scheme ids.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 报价方案复制结果
    /// </summary>
    public class QuotationSchemeCopyResult
    {
        public bool RequiresConfirmation { get; set; }
        public long? OldSchemeId { get; set; }
        public long? NewSchemeId { get; set; }
        public string ConfirmationMessage { get; set; }
    }
}
