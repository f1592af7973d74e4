/*
 * Has the same shape as ImportAirPriceListModel: a scheme ID and a file path.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 海运价目表导入
    /// </summary>
    public class ImportMarinePriceListModel
    {
        public long? SchemeId { get; set; }
        public string FilePath { get; set; }
    }
}
