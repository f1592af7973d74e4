/*
 * Extends BaseModel with an Id and an area assignment that holds both a Mark and a Marks string.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 唛头区域
    /// </summary>
    public class MarkAreaModel : BaseModel
    {
        public long? Id { get; set; }
        public string Mark { get; set; }
        public string Marks { get; set; }
        public string Area { get; set; }
    }
}
