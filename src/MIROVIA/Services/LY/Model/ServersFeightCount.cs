namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 服务商运费统计
    /// </summary>
    public class ServersFeightCount
    {
    }
}
