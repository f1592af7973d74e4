namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 员工下拉选项
    /// </summary>
    public class ConditonModel
    {

        public long? Id { get; set; }
        public string Name { get; set; }
    }
}
