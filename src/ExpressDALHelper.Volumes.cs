/*
 * Records length, width, height, quantity and weight for an express parcel that has already been
 * received, stores the computed volume in T_SAL_DELIVERYEXPRESS_V and carries it into the waybill
 * volume and total tables. Both entry methods find the parcel by its express number through
 * QueryExpress, set ExpressId on the volume model and clear ExpressNO before GetSearchFormate
 * builds the SQL from that model. The volume row and the follow-up waybill sync share one
 * SqlConnection and transaction. That transaction is handed to UpdateEVolumeToWVoluem or
 * SyncExpressToWayvillVolume, so their writes commit or roll back with the row. After the commit,
 * UpdateExpressVolumeStatistics refreshes the parcel's totals, and further steps, such as a push
 * record or waybill recalculation, run only for particular LoginCompany values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using log4net.Core;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {

        #region 操作快递体积 
        /// <summary>
        /// 添加快递体积
        /// </summary>
        /// <param name="expressVModel"></param>
        /// <returns></returns>
        public static bool AddExpressVolume(ExpressVModel expressVModel, UserSession userSession)
        {
            // Each call inserts a new volume row and never updates an existing one, so two calls
            // for the same parcel leave two rows.
            bool isSuccess = false;
            IDbTransaction trans = null;
            ExpressModel myExpressModel = null;
            try
            {
                if (expressVModel == null)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }

                // A blank or whitespace-only express number is rejected before any database call.
                if (string.IsNullOrWhiteSpace(expressVModel.ExpressNO))
                {
                    throw new Exception(string.Format("快递单号不可为空 "));
                }

                //根据快递单号查询快递是否入库 没有入库就返回提示录体积，要先录入入库才能录体积
                myExpressModel = QueryExpress(new ExpressModel { ExpressNO = expressVModel.ExpressNO }).FirstOrDefault();
                // Only the first match from QueryExpress is used; no match means the parcel has
                // not been received, and volume entry is refused.
                if (myExpressModel == null)
                {
                    throw new Exception(string.Format("快递单号{0}未入库，请入库后再录体积 ", expressVModel.ExpressNO));
                }

                // The number is cleared from the model once the lookup is done; later steps read
                // myExpressModel.ExpressNO instead.
                expressVModel.ExpressNO = null;

                // For three LoginCompany values, a parcel whose IsOrder is 已下单 cannot get a
                // volume; for other companies the order state is not checked here.
                if (!string.IsNullOrWhiteSpace(myExpressModel.IsOrder) && myExpressModel.IsOrder == "已下单" && (userSession.LoginCompany == "KEC" || userSession.LoginCompany == "天齐" || userSession.LoginCompany == "润峯"))
                {
                    throw new Exception(string.Format("已下单快递不可添加体积", expressVModel.ExpressNO));
                }
                

                // ExpressId ties the volume row to the parcel and comes from the looked-up record,
                // never from the caller.
                expressVModel.ExpressId = myExpressModel.Id;

                // Stops a record with a null or non-positive Id from producing a volume row with
                // no valid parent; the message reuses the empty-number text.
                if (expressVModel.ExpressId == null || expressVModel.ExpressId <= 0)
                {
                    throw new Exception(string.Format("快递单号不可为空 "));
                }

                // Dimensions are taken as given; unlike AddModifyExpressVolume, this method does
                // not reject zero values.
                decimal length = (decimal)expressVModel.Length;
                decimal width = (decimal)expressVModel.Width;
                decimal height = (decimal)expressVModel.Height;

                // A missing, zero or negative QTY counts as one piece, so the weight and volume
                // below are multiplied by at least 1.
                if (expressVModel.QTY == null || expressVModel.QTY <= 0)
                {
                    expressVModel.QTY = 1;
                }
                // Weight changes only when it is present and the company name contains either of
                // two substrings. The entered figure is then kept as UnitWeight and Weight becomes
                // the total, e.g. 2.5 with QTY 4 gives UnitWeight 2.5 and Weight 10.
                if (expressVModel.Weight!=null )
                {
                    if (userSession.LoginCompany.Contains("威达")|| userSession.LoginCompany.Contains("Exteam"))
                    {
                        expressVModel.UnitWeight = expressVModel.Weight;
                        expressVModel.Weight = expressVModel.Weight * expressVModel.QTY;
                    }
                }
                // Each dimension is divided by 100 before multiplying, and the product is scaled
                // by the piece count: 50, 40 and 30 with QTY 2 give 0.5 * 0.4 * 0.3 * 2 = 0.12.
                expressVModel.Volume = (length / 100.00M) * (width / 100.00M) * (height / 100.00M) * (int)expressVModel.QTY;
                // Rounding defaults to three places; a positive DecimalPlace on the parcel record
                // overrides it, e.g. 2 turns 0.1234 into 0.12.
                int decimalPlace = 3;
                if (myExpressModel.DecimalPlace != null && myExpressModel.DecimalPlace > 0)
                {
                    decimalPlace = Transformation.ToInt(myExpressModel.DecimalPlace);
                }
                // Math.Round without a mode rounds midpoints to even, so 0.0125 at three places
                // becomes 0.012.
                expressVModel.Volume = Math.Round(expressVModel.Volume.ToDecimall(), decimalPlace);
                // Built only after the model is completed above; the field and value lists it
                // returns are spliced into the insert below.
                SearchFormateModel SearchFormate = CommonFunctionHelper.GetSearchFormate<ExpressVModel>(expressVModel);

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    // The transaction covers the insert, the large-parcel update and the
                    // push-status read.
                    trans = oDapper.BeginTransaction();

                    #region 录体积时体积表增加快递数据
                    // The column and value lists come from SearchFormate, and expressVModel is
                    // passed as the parameter object for the statement.
                    string sqlInsert = string.Format(@"insert T_SAL_DELIVERYEXPRESS_V {0}
                                                                values {1};", SearchFormate.InsertField, SearchFormate.InsertValue);
                    int insertCount = oDapper.Execute(sqlInsert, expressVModel, trans);

                    // Large-parcel marking and copying to waybill volumes run only when a row was
                    // inserted, inside the same transaction, for this one parcel id.
                    if (insertCount > 0)
                    {
                        List<string> Ids = new List<string>();
                        Ids.Add(expressVModel.ExpressId.ToString());
                        UpdateEVolumeToWVoluem(Ids, oDapper, trans, userSession);
                    }
                    #endregion


                    //查询该快递的入库推送记录，防止重复推送
                    int wuKongResult = 100;
                    // The LIKE pattern looks for JSON text that holds this parcel's number under
                    // the key expressno. That is the same shape that serializing WuKongPushData
                    // produces further down.
                    string sqlPush = "select ISPUSH from T_BD_PUSH where  FCONTENT like @Content and FPUSHTYPE='入库'";
                    // Only the first matching ISPUSH value is read, so several push records for
                    // one parcel yield a single status.
                    string pushStatus = oDapper.QueryFirstOrDefault<string>(sqlPush, new { Content = "%\"expressno\":\"" + myExpressModel.ExpressNO + "\"%" }, trans);
                    // No push record, or a blank status, counts as not yet pushed.
                    if (string.IsNullOrWhiteSpace(pushStatus))
                    {
                        pushStatus = "未推送";
                    }

                    // The commit happens here, so the push record, the statistics refresh and the
                    // SqlHelper batch that follow are not covered by this transaction.
                    trans.Commit();

                    // A push record is created only for one LoginCompany, and only when the parcel
                    // is in stock, has no earlier 入库 push and has positive weight.
                    // Convert.ToDecimal turns a null weight into 0, which skips the push.
                    if (myExpressModel.Status == ExpressStatus.Instock && pushStatus == "未推送" && Convert.ToDecimal(myExpressModel.Weight) > 0 && userSession.LoginCompany == "集豹")
                    {
                        wuKongResult = 99;
                        // The payload carries the customer, the express number and the 已入库 status.
                        // Its JSON is passed to InsertPushData with push type 入库 and the express
                        // number as key.
                        WuKongPushData wpdd = new WuKongPushData();
                        wpdd.customerid = myExpressModel.CustomerId;
                        wpdd.expressno = myExpressModel.ExpressNO;
                        wpdd.status = "已入库";
                        string httpPostDatastr2 = Newtonsoft.Json.JsonConvert.SerializeObject(wpdd);
                        string pushType = "入库";
                        string hkey = myExpressModel.ExpressNO;
                        wuKongResult = WuKongDALHelper.InsertPushData(httpPostDatastr2, pushType, hkey, userSession.Company.ToString());
                    }
                  
                        //录体积时，因为体积表是动态插入的，所以用快递表的总体积更新快递体积统计表的总体积和件数
                        UpdateExpressVolumeStatistics((long)(expressVModel.ExpressId));

                        #region 录体积时同步更新运单体积统计
                        // For one LoginCompany, a fixed SQL batch rebuilds waybill volumes across
                        // all open waybills, not just the waybills of this parcel.
                        if (userSession != null && userSession.LoginCompany == "大管家")
                        {
                            // Copies every volume row of each linked parcel into T_SAL_WAYBILL_V,
                            // but only for waybills that are neither cancelled nor shipped and
                            // have no volume rows yet. Waybills that already have rows keep them
                            // unchanged.
                            string waybillVolumeSql = @"INSERT INTO T_SAL_WAYBILL_V (FWAYBILLID, FLENGTH,FWIDTH,FWEIGHT,FHEIGHT,FVOLUME,FQTY,FEXPRESSNUMBER)
select b.FWAYBILLID,a.FLENGTH,a.FWIDTH,a.FWEIGHT,a.FHEIGHT,a.FVOLUME,a.FQTY,c.FEXPRESSNO from T_SAL_DELIVERYEXPRESS_V a 
left join T_SAL_WAYBILL_E b on a.FEXPRESSID=b.FEXPRESSID
left join T_SAL_DELIVERYEXPRESS c on c.fid= b.FEXPRESSID
where FWAYBILLID in(select a.fid from T_SAL_WAYBILL a left join T_SAL_WAYBILL_V b on a.FID=b.FWAYBILLID where   a.FSTATUS<>'已取消' and b.FID is null and a.FSTATUS!='已出货');";//插入运单体积表
                            // Totals are recomputed only for waybills whose weight and volume are
                            // both still zero and whose status is one of three open states. QTY
                            // falls back to 1 when the sum is zero or missing. Declared value and
                            // comma-joined distinct goods names are replaced only when FCOMPANYID
                            // is 2.
                            waybillVolumeSql += @"
 update t1  set 
            t1.FQTY =case when ISNULL(t2.qty,0)= 0 then 1 else t2.qty end,
            t1.FWEIGHT = ISNULL(t2.FWEIGHT, 0),
 t1.FVOLUME = ISNULL(t2.FVOLUME, 0),
 t1.fActualDeclaredValue =case when t1.FCOMPANYID=2 then ISNULL(t3.FGOODSVALUE, 0) else t1.fActualDeclaredValue end ,
 t1.FGOODSNAME =case when t1.FCOMPANYID=2 then ISNULL((
 select STUFF((select ',' + b.FGOODSNAME from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID = b.FID  where t1.fid = a.FWAYBILLID and b.FGOODSNAME <> ''  group by b.FGOODSNAME for xml path('')),1,1,'')
 ),'')  else t1.FGOODSNAME end 
 from T_SAL_WAYBILL t1
 left join (select FWAYBILLID,sum(a.FQTY) qty,sum(a.FWEIGHT)FWEIGHT,SUM(a.FVOLUME)FVOLUME from T_SAL_WAYBILL_V a group by a.FWAYBILLID) t2 on t1.FID = t2.FWAYBILLID
 
 left join (select FWAYBILLID,SUM(b.FGOODSVALUE) FGOODSVALUE from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID = b.FID group by a.FWAYBILLID) t3 on t1.FID = t3.FWAYBILLID
 where t1.FWEIGHT=0 and t1.FVOLUME=0 and t1.FSTATUS in('已到齐','处理中','待出货');";//更新运单合计体积

                            // Waybills in 已到齐 status get their arrival time set to the latest
                            // storage date among their linked parcels.
                            waybillVolumeSql += @"update t1 set t1.FARRIVALTIME=t2.STORAGEDATE   from t_sal_waybill t1 
left join (select a.FWAYBILLID,MAX(FSTORAGEDATE) STORAGEDATE from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID group by a.FWAYBILLID)  t2 on t1.FID=t2.FWAYBILLID 
where t1.FSTATUS='已到齐'";

                            // SqlHelper.ExecuteSQL is not given the transaction opened above, so
                            // this batch commits or fails separately from the volume row.
                            SqlHelper.ExecuteSQL(waybillVolumeSql);
                        }
                        #endregion

                        #region 同步当前快递体积到关联运单
                        // Unlike the batch above, this one is scoped by @ExpressId. Repeated calls
                        // therefore replace this parcel's waybill rows instead of duplicating
                        // them, and totals are recomputed whatever the current weight.
                        if (userSession != null && userSession.LoginCompany == "Exteam")
                        {

                            string Repository = @"
                            -- 1. 清除当前快递在关联运单中的旧体积数据
                            DELETE wv
                            FROM T_SAL_WAYBILL_V wv
                            INNER JOIN T_SAL_WAYBILL_E we ON we.FWAYBILLID = wv.FWAYBILLID
                            INNER JOIN T_SAL_DELIVERYEXPRESS e ON e.FID = we.FEXPRESSID
                            WHERE we.FEXPRESSID = @ExpressId
                              AND wv.FEXPRESSNUMBER = e.FEXPRESSNO;

                            -- 2. 重新同步当前快递的全部体积数据
                            INSERT INTO T_SAL_WAYBILL_V (FWAYBILLID, FLENGTH, FWIDTH, FWEIGHT, FHEIGHT, FVOLUME, FQTY, FEXPRESSNUMBER)
                            SELECT we.FWAYBILLID, ev.FLENGTH, ev.FWIDTH, ev.FWEIGHT, ev.FHEIGHT, ev.FVOLUME, ev.FQTY, e.FEXPRESSNO
                            FROM T_SAL_DELIVERYEXPRESS_V ev
                            INNER JOIN T_SAL_WAYBILL_E we ON we.FEXPRESSID = ev.FEXPRESSID
                            INNER JOIN T_SAL_WAYBILL w ON w.FID = we.FWAYBILLID
                            INNER JOIN T_SAL_DELIVERYEXPRESS e ON e.FID = ev.FEXPRESSID
                            WHERE ev.FEXPRESSID = @ExpressId
                              AND w.FSTATUS NOT IN ('已取消', '已出货');

                            -- 3. 更新当前快递关联运单的数量、重量、体积、品名
                            UPDATE w
                            SET w.FQTY = CASE WHEN ISNULL(v.FQTY, 0) <= 0 THEN 1 ELSE v.FQTY END,
                                w.FWEIGHT = ISNULL(v.FWEIGHT, 0),
                                w.FVOLUME = ISNULL(v.FVOLUME, 0),
                                w.FGOODSNAME = ISNULL(g.FGOODSNAME, '')
                            FROM T_SAL_WAYBILL w
                            INNER JOIN (SELECT DISTINCT FWAYBILLID FROM T_SAL_WAYBILL_E WHERE FEXPRESSID = @ExpressId) tw ON tw.FWAYBILLID = w.FID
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

                            // The anonymous object supplies the value for every @ExpressId in the
                            // three statements.
                            oDapper.Execute(Repository, new { ExpressId = expressVModel.ExpressId }, trans);
                        }
                    #endregion
                    // Reached on every path that does not throw, so the method returns true or
                    // raises an exception, never false.
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// 添加/修改快递体积
        /// 就是通过快递单号查询快递单，如果没有 返回提示快递还未入库录体积的功能在收费录单之后，如果有就新增或修改快递体积
        /// </summary>
        /// <param name="expressVModel"></param>
        /// <returns></returns>
        public static bool AddModifyExpressVolume(ExpressVModel expressVModel, UserSession userSession)
        {
            // Unlike AddExpressVolume, this method can update an existing volume row, rejects zero
            // dimensions, keeps a caller-supplied positive Volume and writes an operation log. It
            // also returns true or throws.
            bool isSuccess = false;
            IDbTransaction trans = null;
            ExpressModel myExpressModel = null;
            try
            {
                // expressNO keeps the number after the model field is cleared, for the waybill
                // sync and both log entries.
                string expressNO = "";
                if (expressVModel == null)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }

                if (string.IsNullOrWhiteSpace(expressVModel.ExpressNO))
                {
                    throw new Exception(string.Format("快递单号不可为空 "));
                }

                //根据快递单号查询快递是否入库 没有入库就返回提示录体积，要先录入入库才能录体积
                myExpressModel = QueryExpress(new ExpressModel { ExpressNO = expressVModel.ExpressNO }).FirstOrDefault();
                if (myExpressModel == null)
                {
                    throw new Exception(string.Format("快递单号{0}未入库，请入库后再录体积 ", expressVModel.ExpressNO));
                }
                expressNO = expressVModel.ExpressNO;
                expressVModel.ExpressNO = null;

                expressVModel.ExpressId = myExpressModel.Id;

                if (expressVModel.ExpressId == null || expressVModel.ExpressId <= 0)
                {
                    throw new Exception(string.Format("快递单号不可为空 "));
                }
                // For one LoginCompany the request must carry one specific form number; any other
                // FormNO is rejected with a message asking the user to clear the browser cache and
                // reload.
                if (userSession.LoginCompany == "志通" && expressVModel.FormNO != "ExpressDetail_AMEV0820")
                {
                    throw new Exception(string.Format($"确保数据正确，请清除浏览器缓存，并刷新页面后重试"));
                }
                decimal length = (decimal)expressVModel.Length;
                decimal width = (decimal)expressVModel.Width;
                decimal height = (decimal)expressVModel.Height;
                decimal weight = (decimal)(expressVModel.Weight ?? 0);

                // Any zero dimension is rejected; negative values are not checked here.
                if (length == 0 || width == 0 || height == 0)
                {
                    throw new Exception(string.Format("长宽高不能为0"));
                }

                if (expressVModel.QTY == null || expressVModel.QTY <= 0)
                {
                    expressVModel.QTY = 1;
                }

                // A positive Volume sent by the caller is kept; otherwise it is computed as in
                // AddExpressVolume, e.g. 60, 40 and 50 with QTY 1 give 0.6 * 0.4 * 0.5 = 0.12.
                if (expressVModel.Volume == null || expressVModel.Volume <= 0.00M)
                {
                    expressVModel.Volume = (length / 100.00M) * (width / 100.00M) * (height / 100.00M) * (int)expressVModel.QTY;
                }

                int decimalPlace = 3;
                if (myExpressModel.DecimalPlace != null && myExpressModel.DecimalPlace > 0)
                {
                    decimalPlace = Transformation.ToInt(myExpressModel.DecimalPlace);
                }
                // Even a supplied Volume is rounded to DecimalPlace, three places by default.
                expressVModel.Volume = Math.Round(expressVModel.Volume.ToDecimall(), decimalPlace);

                SearchFormateModel SearchFormate = CommonFunctionHelper.GetSearchFormate<ExpressVModel>(expressVModel);

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    trans = oDapper.BeginTransaction();

                    //如果快递体积主键为null或空 代表新增
                    if (expressVModel.Id == null || expressVModel.ExpressId <= 0)
                    {
                        // ExpressId was already checked to be positive, so the choice between
                        // insert and update depends on Id alone: a null Id inserts, any other
                        // value updates.
                        string sqlInsert = string.Format(@"insert T_SAL_DELIVERYEXPRESS_V {0}
                                                                values {1};", SearchFormate.InsertField, SearchFormate.InsertValue);
                        int insertCount = oDapper.Execute(sqlInsert, expressVModel, trans);

                        // Waybill sync runs only after a row was written and only for two
                        // LoginCompany values, using the saved express number inside the same
                        // transaction.
                        if (insertCount > 0 && (userSession.LoginCompany == "志通" || userSession.LoginCompany == "六象"))
                        {
                            SyncExpressToWayvillVolume(expressNO.ToString(), oDapper, trans,userSession);
                        }
                    }
                    else
                    {

                        // An update that matches no row leaves UpdateCount at 0, skips the sync
                        // and still commits and reports success.
                        string sqlUpdate = string.Format(@"Update T_SAL_DELIVERYEXPRESS_V set {0}
                                                                where  {1};", SearchFormate.UpdateField, SearchFormate.PKField);
                        int UpdateCount = oDapper.Execute(sqlUpdate, expressVModel, trans);
                        if (UpdateCount > 0 && (userSession.LoginCompany == "志通" || userSession.LoginCompany == "六象"))
                        {
                            SyncExpressToWayvillVolume(expressNO.ToString(), oDapper, trans, userSession);
                        }
                    }
                    // The statistics refresh after this commit runs outside the transaction and is
                    // not undone with the volume change.
                    trans.Commit();

                    //录体积时，因为体积表是动态插入的，所以用快递表的总体积更新快递体积统计表的总体积和件数
                    UpdateExpressVolumeStatistics((long)(expressVModel.ExpressId));

                    isSuccess = true;

                    CommonDALHelper.WriteOperateLog(new OperationLogModel() { UserId = userSession.UserId, BillId = expressVModel.ExpressId, TableName = MIROVIA.Services.LY.Model.DBTableName.DeliveryExpress_V, OperateDate = DateTime.Now.ToString(), OperateType = OperationLogType.ModifyExpress, Contents = string.Format("添加/修改快递体积成功:{0}", expressNO), JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(expressVModel) }, oDapper, trans);
                    // The logged model has ExpressNO set to null by now, so the number appears
                    // only through expressNO.
                    logger.Info(string.Format("添加/修改快递体积成功{0},所传参数：{1}", string.Join(",", expressNO), Newtonsoft.Json.JsonConvert.SerializeObject(expressVModel)));

                   
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        #endregion

        #region 录大件货体积同步体积到子母件表

        /// <summary>
        /// 录大件货体积同步将体积同步到子母件
        /// </summary>
        /// <param name="ExpressIds">新加的ExpressId（注意老的没有）</param>
        /// <param name="oDapper"></param>
        /// <param name="oDbTransaction"></param>
        /// <param name="userSession"></param>
        public static void UpdateEVolumeToWVoluem(List<string> ExpressIds, SqlConnection oDapper, IDbTransaction oDbTransaction, UserSession userSession)
        {
            // Takes parcel ids as strings, and Dapper expands each in @Ids into one parameter per
            // item; an empty list matches no rows. Parcels are marked 大件货 first. Then every id
            // whose parcel is 大件货, newly marked or already so, has its waybill volume rows deleted
            // and copied again, all on the caller's transaction.
            string sqlStr = "";
            // isAllSet2LargeParcel decides per company whether every given parcel counts as 大件货
            // whatever its size.
            if (isAllSet2LargeParcel(userSession.LoginCompany))
            {
                sqlStr = $@"update T_SAL_DELIVERYEXPRESS set FEXPRESSTYPE = '大件货' where FId in @Ids";
            }
            //定义的大件货，长宽高30 30 20或30 20 30或20 30 30的为大件货
            else
            {
                // Thresholds are strict and checked in three orientations: 31 × 31 × 21 qualifies,
                // 30 × 30 × 20 does not, and 25 × 25 × 40 fails all three. A parcel qualifies if
                // any one of its volume rows does.
                sqlStr = $@"update T_SAL_DELIVERYEXPRESS set FEXPRESSTYPE='大件货' where FId in @Ids 
                        and FId in (select FExpressId from T_SAL_DELIVERYEXPRESS_V where FExpressId in @Ids
                        and((FLENGTH > 30 and FWIDTH > 30 and FHEIGHT > 20)or(FLENGTH > 20 and FWIDTH > 30 and FHEIGHT > 30)or(FLENGTH > 30 and FWIDTH > 20 and FHEIGHT > 30)) group by FExpressId )";

            }

            oDapper.Execute(sqlStr, new { Ids = ExpressIds }, oDbTransaction);//大件货更新

            // Earlier copies of these large parcels' volume rows in their linked waybills are
            // removed first, so the rows below replace them rather than add to them.
            sqlStr = $@"delete wv from T_SAL_WAYBILL_V wv
                                                inner join T_SAL_WAYBILL_E t3 on t3.FWAYBILLID=wv.FWAYBILLID
                                                inner join T_SAL_DELIVERYEXPRESS t1 on t1.FID=t3.FEXPRESSID
                                                where t1.FID in @Ids and t1.FEXPRESSTYPE='大件货'
                                                    and wv.FEXPRESSNUMBER=t1.FExpressNo ";
            oDapper.Execute(sqlStr, new { Ids = ExpressIds }, oDbTransaction);

            // One row is written for each pair of linked waybill and volume row, so a parcel with
            // two volume rows on one waybill adds two rows. FWAYBILLNUMBER is filled with a single
            // space.
            sqlStr = $@"insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FEXPRESSNUMBER,FWAYBILLNUMBER)
                                        select t3.FWAYBILLID as FWAYBILLID, t2.FLENGTH as Length,t2.FWIDTH as Width,t2.FHEIGHT as Height
                                                ,t2.FVOLUME as Volume,t2.FWeight as Weight,t2.FQTY as QTY,t2.FISFULLVOLUME as IsFullVolume 
                                                ,FExpressNo as ExpressNumber,' ' as WayBillNumber
                                                from T_SAL_DELIVERYEXPRESS t1 
                                                inner join T_SAL_WAYBILL_E t3 on t1.FID=t3.FEXPRESSID 
                                                inner join T_SAL_DELIVERYEXPRESS_V t2 on t1.FID=t2.FEXPRESSID  
                                                
                                                where t1.FID in @Ids and t1.FEXPRESSTYPE='大件货' 
                                                    and isnull(t3.FEXPRESSID,0)>0 ";
            oDapper.Execute(sqlStr, new { Ids = ExpressIds }, oDbTransaction);//子母件运单体积也需要插入
        }
        #endregion



    }
}
