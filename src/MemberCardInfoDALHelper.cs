/*
 * Reads and assigns member cards with Dapper, opening and disposing one SqlConnection per call
 * from the configured connection string. The two query methods share one select and differ only in
 * their optional filters; GiveMemberCard writes the customer-to-card link.
 */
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
                // Each filter is skipped when its parameter is null, and a null model makes all
                // three null so every card is returned; a null FFORBIDSTATUS reads back as "0".
                // The company filter wraps FCOMPANYIDS in commas so only a whole ID matches:
                // CompanyId 2 matches "1,2,3" but not "12", and a null FCOMPANYIDS yields a null
                // pattern target, excluding the row.
                return conn.Query<MemberCardInfoModel>(@"select FID as Id,FNUMBER as Number,FNAME as Name,FAMOUNT as Amount,FDISCOUNT as Discount,
                                                         convert(nvarchar,isnull(FFORBIDSTATUS,0)) as ForbidStatus
                                                         from T_BD_MEMBERCARDINFO
                                                         where (@ForbidStatus is null or isnull(FFORBIDSTATUS,0)=@ForbidStatus)
                                                         and (@Forfree is null or isnull(FFORFREE,0)=@Forfree)
                                                         and (@CompanyId is null or ',' + FCOMPANYIDS + ',' like '%,' + cast(@CompanyId as varchar) + ',%')
                                                         order by FAMOUNT",
                    new { ForbidStatus = model?.ForbidStatus, Forfree = model?.Forfree, CompanyId = model?.CompanyId }).ToList();
            }
        }

        /// <summary>
        /// 按折扣、禁用状态和公司查询会员卡（注册体验卡），按金额升序
        /// </summary>
        public static List<MemberCardInfoModel> QueryMemberCard_YDAPI(MemberCardInfoModel model)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Filters on exact FDISCOUNT instead of FFORFREE; model must not be null, since
                // its members are read without a null check.
                return conn.Query<MemberCardInfoModel>(@"select FID as Id,FNUMBER as Number,FNAME as Name,FAMOUNT as Amount,FDISCOUNT as Discount,
                                                         convert(nvarchar,isnull(FFORBIDSTATUS,0)) as ForbidStatus
                                                         from T_BD_MEMBERCARDINFO
                                                         where (@ForbidStatus is null or isnull(FFORBIDSTATUS,0)=@ForbidStatus)
                                                         and (@Discount is null or FDISCOUNT=@Discount)
                                                         and (@CompanyId is null or ',' + FCOMPANYIDS + ',' like '%,' + cast(@CompanyId as varchar) + ',%')
                                                         order by FAMOUNT",
                    new { model.ForbidStatus, model.Discount, model.CompanyId }).ToList();
            }
        }

        /// <summary>
        /// 把会员卡给客户：客户已有卡记录则换卡，否则新增（消费金额从 0 起）
        /// </summary>
        public static bool GiveMemberCard(CustomerMemberCardModel model)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The exists check and the write run in one batch; the result is true when the
                // update or insert touched a row, and the update changes every row for that
                // customer while leaving FCOSTAMOUNT as it was.
                return conn.Execute(@"if exists(select 1 from T_BD_CUSTOMER_CARD where FCUSTOMERID=@CustomerId)
                                          update T_BD_CUSTOMER_CARD set FMEMBERCARDID=@MemberCardId where FCUSTOMERID=@CustomerId
                                      else
                                          insert T_BD_CUSTOMER_CARD (FCUSTOMERID,FMEMBERCARDID,FCOSTAMOUNT) values (@CustomerId,@MemberCardId,0)",
                    new { model.CustomerId, model.MemberCardId }) > 0;
            }
        }
    }
}
