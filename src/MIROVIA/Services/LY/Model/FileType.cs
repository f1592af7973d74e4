/*
 * Its single constant's value equals the constant's own name.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 附件类型（T_BD_FILE.TYPE）
    /// </summary>
    public static class FileType
    {
        public const string SignFor = "SignFor";
    }
}
