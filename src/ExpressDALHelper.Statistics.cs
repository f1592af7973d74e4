/*
 * Writes derived values back to the delivery-express table: totals from volume detail rows, the
 * image count from image rows, and the clearing of a split link. The two statistics methods open
 * their own connection. RestoreSplitExpress runs on the caller's connection and transaction.
 */
using System.Data;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 到货快递的统计回写：件数/体积/重量取自体积明细 T_SAL_DELIVERYEXPRESS_V，图片数取自 T_SAL_DELIVERYEXPRESS_I
    /// </summary>
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 用快递的体积明细汇总回写快递的件数、体积和重量
        /// </summary>
        public static void UpdateExpressVolumeStatistics(long expressId)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The exists guard leaves an express with no detail rows at its old totals. Null
                // detail values count as 0.
                conn.Execute(@"update t1 set t1.FQTY=t2.QTY,t1.FVOLUME=isnull(t2.Volume,0),t1.FWEIGHT=t2.Weight from T_SAL_DELIVERYEXPRESS t1 left join
                    (select a.FEXPRESSID,sum(isnull(a.FQTY,0)) QTY,sum(isnull(a.FVOLUME,0)) Volume,sum(isnull(a.FWEIGHT,0)) Weight from T_SAL_DELIVERYEXPRESS_V a where a.FEXPRESSID=@Id group by a.FEXPRESSID) t2
                    on t1.FID=t2.FEXPRESSID where t1.FID=@Id and exists(select 1 from T_SAL_DELIVERYEXPRESS_V v where v.FEXPRESSID=@Id);", new { Id = expressId });
            }
        }

        /// <summary>
        /// 回写快递的图片数
        /// </summary>
        public static void UpdateExpressImageCountStatistics(long expressId)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The count is always overwritten and can be 0.
                conn.Execute(@"update T_SAL_DELIVERYEXPRESS set FIMAGECOUNT=(select count(1) from T_SAL_DELIVERYEXPRESS_I where FEXPRESSID=@Id) where FID=@Id;", new { Id = expressId });
            }
        }

        /// <summary>
        /// 删除拆分出的快递后还原原快递的拆分标记，返回原快递Id（没有时为0）
        /// </summary>
        public static long RestoreSplitExpress(long expressId, IDbConnection conn, IDbTransaction transaction)
        {
            // The original is the express whose split pointer holds this id, or 0 when there is
            // none. If several match, only the first one read is cleared.
            long primaryId = conn.QueryFirstOrDefault<long?>("select FID from T_SAL_DELIVERYEXPRESS where FSPLITEXPRESSID=@Id;", new { Id = expressId }, transaction) ?? 0;
            if (primaryId > 0)
                conn.Execute("update T_SAL_DELIVERYEXPRESS set FSPLITEXPRESSID=null where FID=@Id;", new { Id = primaryId }, transaction);
            return primaryId;
        }
    }
}
