
/*
 * Enumerations with explicit numeric values for export formats, cell data types and response
 * codes.
 */
namespace MIROVIA.Services.LY.DAL.ToolClass
{
    /// <summary>
    /// Values start at 1, so default(ExportType), which is 0, names no member.
    /// </summary>
    public enum ExportType
    {
        Word = 1,
        Excel = 2,
        HTML = 3,
        Pdf = 4,
        JPG = 5
    }

    public enum CellDataType
    {
        Date = 0,
        Time = 1,
        DateTime = 2,
        String = 3
    }
    public enum ResponseCode
    {
        sad = 5,
        success = 0,
        warning = 1,
        error = 2,
        question = 3,
        LockUp = 4
    }
}
