/*
 * Carries only the path of the file to import.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 导入文件
    /// </summary>
    public class ImportDataModel
    {
        public string FilePath { get; set; }
    }
}
