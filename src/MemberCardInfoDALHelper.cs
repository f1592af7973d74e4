using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 会员卡（T_BD_MEMBERCARDINFO）
    /// </summary>
    public partial class MemberCardInfoDALHelper
    {
        /// <summary>
        /// 查询会员卡，按禁用状态过滤（ForbidStatus 为空时不过滤），按金额升序
        /// </summary>
        public static List<MemberCardInfoModel> QueryMemberCard(MemberCardInfoModel model, UserSession userSession = null)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                return conn.Query<MemberCardInfoModel>(@"select FID as Id,FNUMBER as Number,FNAME as Name,FAMOUNT as Amount,FDISCOUNT as Discount,
                                                         convert(nvarchar,isnull(FFORBIDSTATUS,0)) as ForbidStatus
                                                         from T_BD_MEMBERCARDINFO
                                                         where (@ForbidStatus is null or isnull(FFORBIDSTATUS,0)=@ForbidStatus) order by FAMOUNT",
                    new { ForbidStatus = model?.ForbidStatus }).ToList();
            }
        }
    }
}
