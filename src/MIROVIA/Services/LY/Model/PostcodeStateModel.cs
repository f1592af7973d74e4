namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 邮编州属
    /// </summary>
    public class PostcodeStateModel
    {
        public string PostCode { get; set; }
    }
}
