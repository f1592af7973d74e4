/*
 * Pairs a price scheme ID with the path of the file to import.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 空运价目表导入
    /// </summary>
    public class ImportAirPriceListModel
    {
        public long? SchemeId { get; set; }
        public string FilePath { get; set; }
    }
}
