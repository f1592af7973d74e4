using System.Data.SqlClient;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
	/// <summary>
	/// 信息模板
	/// </summary>
    public class WxPushRpaTemplate_YC : WxPushRpaTemplateBase
    {
        public override string GetUrl()
        {
            return "https://erp.northwind-cargo.example/login";
        }
    }
}
