namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 服务商
    /// </summary>
    public class ServersModel : BaseModel
    {
    }
}
