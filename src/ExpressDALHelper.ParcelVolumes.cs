/*
 * Static data-access methods for express volume and parcel volume records, run against SQL Server
 * through Dapper on a new SqlConnection per call. The write methods validate input, open a
 * transaction, run parameterized SQL, write an operation log on the same connection and
 * transaction where they log at all, and commit. Every exception is rethrown to the caller.
 * DeleteExpressVolume also rebuilds waybill volume data for certain login companies and refreshes
 * express totals after its commit. The query methods build their WHERE clauses from optional
 * filters bound to the model's own properties.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 删除快递体积
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="expressVModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool DeleteExpressVolume(UserSession userSession, ExpressVModel expressVModel)
        {
            // The result only becomes true after commit; every failure path throws, so this method
            // never returns false.
            bool result = false;
            IDbTransaction transaction = null;
            try
            {
                string strSQL = "";
                // Both the volume row Id and the parent ExpressId must be positive, with nulls
                // rejected before the comparisons. The ExpressId given here can still be replaced
                // by the lookup below.
                if (expressVModel == null || expressVModel.Id == null || expressVModel.Id < 1 || expressVModel.ExpressId == null || expressVModel.ExpressId < 1)
                {
                    throw new Exception($"{ "传入的参数不对，快递Id不允许为空！"}");
                }
                if (string.IsNullOrWhiteSpace(expressVModel.ExpressNO))
                {
                    throw new Exception($"{"传入的参数不对，快递单号不允许为空！"}");
                }
                strSQL = "";
                // Finds volume rows whose parent express has this number, with single quotes
                // doubled because the value is inlined. When rows exist, ExpressId is overwritten
                // with the first row's FEXPRESSID. For example, a caller sending ExpressId 5 for a
                // number that belongs to express 9 with volume rows continues with 9. With no
                // rows, the caller's ExpressId is kept.
                strSQL = "select b.FID,a.FEXPRESSID from T_SAL_DELIVERYEXPRESS_V a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID " +
                    "where b.fExpressNO='" + expressVModel.ExpressNO.Replace("'", "''") + "'";
                // This lookup goes through SqlHelper rather than the transaction opened below.
                DataTable dr_T_SAL_DELIVERYEXPRESS = (DataTable)SqlHelper.Query(strSQL).Tables[0];
                if (dr_T_SAL_DELIVERYEXPRESS.Rows.Count > 0)
                {
                    expressVModel.ExpressId = Convert.ToInt64(dr_T_SAL_DELIVERYEXPRESS.Rows[0]["FEXPRESSID"].ToInt());
                }
                using (SqlConnection mycon = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A freshly constructed connection is Closed, so this opens it.
                    if (mycon.State == ConnectionState.Closed) mycon.Open();
                    transaction = mycon.BeginTransaction();
                    //检测id 和 单号是否对应
                    strSQL = $@"select t1.FID,isnull(FISORDER,'') IsOrder,FExpressNO from T_SAL_DELIVERYEXPRESS t1 
                                                where t1.FID = @Id and FExpressNO =@ExpressNO ";
                    // Confirms the (possibly replaced) ExpressId and the number belong to the same
                    // express row. FISORDER is turned into an empty string when null.
                    // QueryFirstOrDefault gives null when no row matches, so the ?. reads below
                    // yield null and the number check throws.
                    var CheckExpressRecord = mycon.QueryFirstOrDefault<dynamic>(strSQL, new { Id = expressVModel.ExpressId, ExpressNO = expressVModel.ExpressNO }, transaction);
                    string FExpressNO = CheckExpressRecord?.FExpressNO;
                    string IsOrder = CheckExpressRecord?.IsOrder;

                    if (string.IsNullOrWhiteSpace(FExpressNO))
                    {
                        throw new Exception($"{"快递单号不存在。"}");
                    }

                    // 检测 下单操作
                    if (!string.IsNullOrWhiteSpace(IsOrder) && IsOrder == "已下单" && userSession.LoginCompany == "KEC")
                    {
                        throw new Exception($"{"已下单快递单号不能直接删除。"}");
                    }


                    // The delete needs both the volume Id and the ExpressId, so a volume Id that
                    // belongs to a different express removes nothing. result1 is the deleted row
                    // count. When it is 0, both sync branches are skipped, but the log is still
                    // written and the transaction committed.
                    strSQL = $@"delete T_SAL_DELIVERYEXPRESS_V  where FID = @Id and FExpressId=@ExpressId;";
                    var result1 = mycon.Execute(strSQL, new { Id = expressVModel.Id, ExpressId = expressVModel.ExpressId, ExpressNO = expressVModel.ExpressNO }, transaction);
                    // For these three companies, the waybill sync runs on the same connection and
                    // transaction, so it commits or rolls back with the delete.
                    if (result1 > 0 &&
                        ((userSession.LoginCompany == "志通") || (userSession.LoginCompany == "大管家") || userSession.LoginCompany == "六象"))
                    {
                        SyncExpressToWayvillVolume(expressVModel.ExpressNO.ToString(), mycon, transaction, userSession);
                    }

                    // The match uses Contains, so any company name that includes Exteam takes this
                    // branch.
                    if (result1 > 0 && userSession.LoginCompany.Contains("Exteam"))
                    {
                        // The batch runs in this order. First it removes this express number's
                        // rows from T_SAL_WAYBILL_V on every linked waybill. Then it reinserts the
                        // express's remaining volume rows onto each linked waybill whose status is
                        // neither 已取消 nor 已出货. Finally it recomputes those waybills' totals from
                        // the rebuilt rows. Running the delete before the insert avoids duplicate
                        // rows, and summing last picks up the new rows. Only the delete step has
                        // no status filter. FQTY never drops below 1: sums of 0 or no rows give 1,
                        // while a sum of 3 stays 3. Goods names are the distinct non-empty names,
                        // comma-joined, with STUFF removing the leading comma, so A and B become
                        // "A,B".
                        strSQL = @"
                            -- 清空当前快递在运单体积表中的旧数据
                            DELETE wv
                            FROM T_SAL_WAYBILL_V wv
                            INNER JOIN T_SAL_WAYBILL_E we ON we.FWAYBILLID = wv.FWAYBILLID
                            WHERE we.FEXPRESSID = @ExpressId
                              AND wv.FEXPRESSNUMBER = @ExpressNO;

                            -- 将当前快递删除后剩余的体积数据重新同步到运单体积表
                            INSERT INTO T_SAL_WAYBILL_V (FWAYBILLID, FLENGTH, FWIDTH, FWEIGHT, FHEIGHT, FVOLUME, FQTY, FEXPRESSNUMBER)
                            SELECT we.FWAYBILLID, ev.FLENGTH, ev.FWIDTH, ev.FWEIGHT, ev.FHEIGHT, ev.FVOLUME, ev.FQTY, e.FEXPRESSNO
                            FROM T_SAL_DELIVERYEXPRESS_V ev
                            INNER JOIN T_SAL_WAYBILL_E we ON we.FEXPRESSID = ev.FEXPRESSID
                            INNER JOIN T_SAL_WAYBILL w ON w.FID = we.FWAYBILLID
                            INNER JOIN T_SAL_DELIVERYEXPRESS e ON e.FID = ev.FEXPRESSID
                            WHERE ev.FEXPRESSID = @ExpressId
                              AND w.FSTATUS NOT IN ('已取消', '已出货');

                            -- 重新汇总运单件数、重量、体积、品名
                            UPDATE w
                            SET w.FQTY = CASE WHEN ISNULL(v.FQTY, 0) <= 0 THEN 1 ELSE v.FQTY END,
                                w.FWEIGHT = ISNULL(v.FWEIGHT, 0),
                                w.FVOLUME = ISNULL(v.FVOLUME, 0),
                                w.FGOODSNAME = ISNULL(g.FGOODSNAME, '')
                            FROM T_SAL_WAYBILL w
                            INNER JOIN
                            (
                                SELECT DISTINCT FWAYBILLID
                                FROM T_SAL_WAYBILL_E
                                WHERE FEXPRESSID = @ExpressId
                            ) tw ON tw.FWAYBILLID = w.FID
                            LEFT JOIN
                            (
                                SELECT FWAYBILLID, SUM(ISNULL(FQTY, 0)) FQTY, SUM(ISNULL(FWEIGHT, 0)) FWEIGHT, SUM(ISNULL(FVOLUME, 0)) FVOLUME
                                FROM T_SAL_WAYBILL_V
                                GROUP BY FWAYBILLID
                            ) v ON v.FWAYBILLID = w.FID
                            LEFT JOIN
                            (
                                SELECT we.FWAYBILLID,
                                       STUFF((
                                           SELECT ',' + x.FGOODSNAME
                                           FROM
                                           (
                                               SELECT DISTINCT e2.FGOODSNAME
                                               FROM T_SAL_WAYBILL_E we2
                                               INNER JOIN T_SAL_DELIVERYEXPRESS e2 ON e2.FID = we2.FEXPRESSID
                                               WHERE we2.FWAYBILLID = we.FWAYBILLID
                                                 AND ISNULL(e2.FGOODSNAME, '') <> ''
                                           ) x
                                           FOR XML PATH(''), TYPE
                                       ).value('.', 'nvarchar(max)'), 1, 1, '') FGOODSNAME
                                FROM T_SAL_WAYBILL_E we
                                GROUP BY we.FWAYBILLID
                            ) g ON g.FWAYBILLID = w.FID
                            WHERE w.FSTATUS NOT IN ('已取消', '已出货');";
                        // Runs the batch inside the open transaction, so a failure in any
                        // statement leaves the whole delete uncommitted.
                        mycon.Execute(strSQL, new
                        {
                            ExpressId = expressVModel.ExpressId,
                            ExpressNO = expressVModel.ExpressNO
                        }, transaction);
                    }

                    //插入日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = expressVModel.ExpressId,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除快递体积",
                        Contents = $"快递{expressVModel.ExpressNO}已删除",
                        JsonData = JsonConvert.SerializeObject(expressVModel),
                        Remarks = "删除快递体积"
                    }, mycon, transaction);

                    // Commit comes after the log write, so the deletes, the waybill sync and the
                    // log entry are stored together.
                    transaction.Commit();

                    //更新快递总体积
                    UpdateExpressVolumeStatistics(Convert.ToInt64(expressVModel.ExpressId));
                    // UpdateExpressVolumeStatistics is called after commit and without this
                    // connection, so it reads committed rows. If it throws, the delete is already
                    // saved.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Rethrows whatever failed. A throw before Commit leaves the transaction
                // uncommitted when the connection is disposed.
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// 保存包裹体积
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="parcelVModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool AddParcelVolume(UserSession userSession, ParcelVModel parcelVModel)
        {
            bool result = false;
            IDbTransaction transaction = null;
            try
            {
                if (parcelVModel == null)
                {
                    throw new Exception($"{ "传入的参数不可为空 "}");
                }
                if (userSession == null || userSession.UserId <= 0)
                {
                    throw new Exception($"{ "请先登录 "}");
                }
                if (string.IsNullOrWhiteSpace(parcelVModel.ParcelNO))
                {
                    throw new Exception($"{"请输入包裹单号 "}");
                }
                // All three dimensions must be present and positive; this is what makes the
                // decimal casts below succeed.
                if (parcelVModel.Length == null || parcelVModel.Length <= 0 || parcelVModel.Width == null || parcelVModel.Width <= 0 || parcelVModel.Height == null || parcelVModel.Height <= 0)
                {
                    throw new Exception($"{ "长宽高不可为空 "}");
                }
                var Length = (decimal)parcelVModel.Length;
                var Width = (decimal)parcelVModel.Width;
                var Height = (decimal)parcelVModel.Height;
                // A missing or non-positive quantity becomes 1 on the model itself, so the insert
                // stores the default.
                if (parcelVModel.QTY == null || parcelVModel.QTY <= 0)
                {
                    //数量默认1
                    parcelVModel.QTY = 1;
                }
                // Creator and staff are both the session user. The staff id is what
                // DeleteParcelVolume and QueryParcelByParcelNO filter on.
                parcelVModel.CreaterId = userSession.UserId;
                parcelVModel.StaffId = userSession.UserId;
                // Each dimension is divided by 100 before multiplying, then the product is
                // multiplied by the quantity. For example, 50×40×30 with QTY 2 gives 0.5×0.4×0.3×2
                // = 0.12. The value is then rounded to 3 decimals with Math.Round's default
                // to-even rule, so 33×33×33 gives 0.035937 and is stored as 0.036.
                parcelVModel.Volume = (Length / 100 * (Width / 100) * (Height / 100)) * parcelVModel.QTY;
                parcelVModel.Volume = Math.Round((decimal)parcelVModel.Volume, 3);
                //拼接insert动态语句


                SearchFormateModel searchFormat = CommonFunctionHelper.GetSearchFormate<ParcelVModel>(parcelVModel);
                using (SqlConnection mycon = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (mycon.State == ConnectionState.Closed) mycon.Open();
                    transaction = mycon.BeginTransaction();


                    // The column list and values clause come from GetSearchFormate over the model.
                    // The model itself is the Dapper parameter object, so the placeholders bind to
                    // its properties.
                    var strSQL = string.Format(@"insert T_SAL_PARCEL_V {0}
                                                                values {1};", searchFormat.InsertField, searchFormat.InsertValue);
                    int result1 = mycon.Execute(strSQL, parcelVModel, transaction);

                    // Commits the insert; no operation log is written on this path.
                    transaction.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 修改包裹体积
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="parcelVModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool ModifyParcelVolume(UserSession userSession, ParcelVModel parcelVModel)
        {
            bool result = false;
            IDbTransaction transaction = null;
            try
            {
                if (parcelVModel == null)
                {
                    throw new Exception($"{ "传入的参数不可为空 "}");
                }
                // Ids are converted to long and non-positive ones are dropped, so ["3","0","7"]
                // becomes [3, 7]. A non-numeric entry makes Convert throw and ends the call.
                var idList = parcelVModel.IdCollection.Select(i => Convert.ToInt64(i)).Where(x => x > 0).ToList();
                if (!(idList.Count > 0))
                {
                    throw new Exception($"{"传入的参数不对，包裹ID不允许为空！"}");
                }

                if (userSession == null || userSession.UserId <= 0)
                {
                    throw new Exception($"{ "请先登录 "}");
                }
                parcelVModel.ModifierId = userSession.UserId;
                using (SqlConnection mycon = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (mycon.State == ConnectionState.Closed) mycon.Open();
                    transaction = mycon.BeginTransaction();
                    string strSQL = "";
                    strSQL = $"select FID as Id from T_SAL_PARCEL_V  where FId in @Ids ";
                    // Dapper expands "in @Ids" into one parameter per id. Any requested id that is
                    // missing from the table aborts the call before anything is updated: asking
                    // for [3, 7] when only 3 exists leaves noId as [7] and throws.
                    List<long> dbId = mycon.Query<long>(strSQL, new { Ids = idList }, transaction, true).ToList();

                    //筛选出不存在的Ids
                    List<long> noId = idList.Except(dbId).ToList();
                    if (noId != null && noId.Count > 0)
                    {
                        //传入的参数有已经删除的，终止执行
                        throw new Exception($"{ "传入的包裹Id有已经删除的，请检查"}");
                    }
                    // Only one column changes per call. Remarks wins when both Remarks and Tag are
                    // given, and Tag is used only when Remarks is blank. If both are blank, strSQL
                    // still holds the SELECT above, and Execute reports -1 for a SELECT, so the
                    // call ends in the failure exception.
                    if (!string.IsNullOrWhiteSpace(parcelVModel.Remarks))
                    {
                        strSQL = $"update T_SAL_PARCEL_V set FREMARKS=@Remarks where FID in @Ids";
                    }
                    else if (!string.IsNullOrWhiteSpace(parcelVModel.Tag))
                    {
                        strSQL = $"update T_SAL_PARCEL_V set FTAG=@Tag where FID in @Ids";
                    }
                    var res1 = mycon.Execute(strSQL, new { Ids = idList, Remarks = parcelVModel.Remarks, Tag = parcelVModel.Tag }, transaction);
                    // Commits only when at least one row changed; otherwise it throws, leaving the
                    // transaction uncommitted.
                    if (res1 > 0)
                    {
                        transaction.Commit();
                        result = true;
                    }
                    else
                    {
                        throw new Exception($"{"修改失败"}");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 删除包裹体积
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="parcelVModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool DeleteParcelVolume(UserSession userSession, ParcelVModel parcelVModel)
        {
            bool result = false;
            IDbTransaction transaction = null;
            try
            {
                // Ids are converted to Int32 here, and non-positive ones are dropped before the
                // empty-list check.
                var idList = parcelVModel.IdCollection.Select(i => Convert.ToInt32(i)).Where(x => x > 0).ToList();
                if (!(idList.Count > 0))
                {
                    throw new Exception($"{"传入的参数不对，包裹ID不允许为空！"}");
                }
                string strSQL = "";
                using (SqlConnection mycon = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (mycon.State == ConnectionState.Closed) mycon.Open();
                    transaction = mycon.BeginTransaction();

                    // Only rows whose staff id equals the session user are deleted, so other
                    // users' ids are skipped without error. The row count is not checked, so the
                    // call commits and returns true even when nothing was deleted.
                    strSQL = $"delete T_SAL_PARCEL_V  where FID in  @Ids  and FstaffId=@StaffId ;";
                    var result1 = mycon.Execute(strSQL, new { Ids = idList, StaffId = userSession.UserId }, transaction);

                    //插入日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = parcelVModel.Id,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除包裹体积",
                        Contents = $"包裹{parcelVModel.ParcelNO}已删除",
                        JsonData = JsonConvert.SerializeObject(parcelVModel),
                        Remarks = "删除包裹体积"
                    }, mycon, transaction);

                    // The log entry, which records the model's single Id and ParcelNO, commits
                    // together with the delete.
                    transaction.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 根据包裹单号查询包裹体积
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="parcelVModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static List<ParcelVModel> QueryParcelByParcelNO(UserSession userSession, ParcelVModel parcelVModel)
        {
            List<ParcelVModel> returnModel = new List<ParcelVModel>();
            try
            {
                // Starting from "1=1" lets every optional filter append an " and ..." clause.
                var sqlWhere = @" 1=1 ";
                //根据创建人Id查询本人的体积
                if (((parcelVModel.StaffId ?? 0) > 0))
                {
                    sqlWhere += string.Format(" and FStaffId=@StaffId");
                }
                if (!string.IsNullOrWhiteSpace(parcelVModel.ParcelNO))
                {
                    sqlWhere += string.Format(" and FParcelNO=@ParcelNO");
                }
                if (!string.IsNullOrWhiteSpace(parcelVModel.BegEndDate))
                {
                    // The range text is split on " - " into a start day and an end day, both
                    // inlined with quotes doubled. DATEDIFF against the start being <= 0 keeps
                    // rows created on or after that day, and DATEDIFF against the end being >= 0
                    // keeps rows created on or before that day. Text without the separator has no
                    // second element, so reading a[1] throws.
                    var a = parcelVModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    sqlWhere += string.Format(" and DATEDIFF(dd,FCreateDate,'{0}')<=0 and DATEDIFF(dd,FCreateDate,'{1}')>=0 ", a[0].Replace("'", "''"), a[1].Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(parcelVModel.Keywords))
                {
                    // Keywords, Remarks and Tag are wrapped in % on the caller's model, because
                    // the model is also the parameter object. For example, "AB" becomes "%AB%" for
                    // a contains match. ParcelNO and Keywords can both apply at once.
                    parcelVModel.Keywords = string.Format("%{0}%", parcelVModel.Keywords);
                    sqlWhere += string.Format(" and FParcelNO like @Keywords");
                }
                if (!string.IsNullOrWhiteSpace(parcelVModel.Remarks))
                {
                    parcelVModel.Remarks = string.Format("%{0}%", parcelVModel.Remarks);
                    sqlWhere += string.Format(" and FRemarks like @Remarks");
                }
                if (!string.IsNullOrWhiteSpace(parcelVModel.Tag))
                {
                    parcelVModel.Tag = string.Format("%{0}%", parcelVModel.Tag);
                    sqlWhere += string.Format(" and FTag like @Tag");
                }
                using (SqlConnection mycon = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The column aliases match ParcelVModel property names so Dapper maps them.
                    // CreateDate is formatted with CONVERT style 20, and the newest rows come
                    // first by FID.
                    var strSql = string.Format(@" select FID as Id ,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height,FParcelNO ParcelNO
																						,FVOLUME as Volume,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume ,FRemarks Remarks,Ftag Tag
                                                        ,Convert(nvarchar,FCREATEDATE,20) as CreateDate,FVOLUMEFACTOR VolumeFactor,FBULKWEIGHT BulkWeight
																						from T_SAL_PARCEL_V
																						where {0} order by FID desc;", sqlWhere);
                    returnModel = mycon.Query<ParcelVModel>(strSql, parcelVModel, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnModel;
        }

        /// <summary>
        /// Returns home-page counts by running SQL text that QueryExpressSpeed builds for this
        /// filter model.
        /// </summary>
        public static List<HomePageModel> QueryExpressCount(ExpressModel expressModel, UserSession userSession)
        {
            List<HomePageModel> returnModel = new List<HomePageModel>();
            try
            {
                int totalCount = 0;
                using (SqlConnection mycon = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Sets platform to "count" before calling QueryExpressSpeed. The SQL to run is
                    // then read from the platform property of the first item it returns, and that
                    // SQL runs with expressModel as its parameters.
                    expressModel.platform = "count";
                    string sql = QueryExpressSpeed(expressModel, ref totalCount, userSession)[0].platform;
                    returnModel = mycon.Query<HomePageModel>(sql, expressModel, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnModel;
        }
    }
}
