namespace MIROVIA.Services.LY.DAL
{
	/// <summary>
	/// 信息模板
	/// </summary>
    public partial class WxPushRpaTemplate_YC : WxPushRpaTemplateBase
    {
    }
}
