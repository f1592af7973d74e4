/*
 * Records inspection photos against delivery-express records in T_SAL_DELIVERYEXPRESS, loads them
 * back, and copies an express's volume lines onto its linked waybill. The three inspection methods
 * split ImageUri on the "@@#" separator and write one T_SAL_DELIVERYEXPRESS_I row per piece, keyed
 * by the express FID. ExpressInspection and GroupExpressInspection replace the photos of an
 * existing express. ExpressInspectionInStock first creates the express row. Each of the three then
 * calls UpdateExpressImageCountStatistics once its writes are done. UpdateExpressVolumeToWaybill
 * rebuilds T_SAL_WAYBILL_V rows from the express volume rows and recomputes the waybill totals,
 * all inside one transaction.
 */
using System;
using System.Collections.Generic;
using Dapper;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using System.Linq;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 快递验货
        /// </summary>
        /// <param name="expressPhotoModel"></param>
        /// <returns></returns>
        public static bool ExpressInspection(ExpressPhotoModel expressPhotoModel)
        {
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(expressPhotoModel.ExpressNO))
                {
                    throw new Exception("快递号不允许为空！");
                }
                if (string.IsNullOrWhiteSpace(expressPhotoModel.ImageUri))
                {
                    throw new Exception("图片链接地址不允许为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = $@"select FID as Id from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@Number ;";
                    // Dapper returns default(long), which is 0, when no row matches, so the check
                    // below treats 0 as not found.
                    var expressId = conn.QueryFirstOrDefault<long>(sql, new { Number = expressPhotoModel.ExpressNO });

                    if (expressId <= 0)
                    {
                        string message = string.Format("快递号为{0}的运单不存在！", expressPhotoModel.ExpressNO);
                        throw new Exception(message);
                    }
                    // StringSplitOptions.None keeps empty pieces. For example, "a.jpg@@# b.jpg@@#"
                    // yields "a.jpg", " b.jpg" and "", and after Trim these become three rows:
                    // "a.jpg", "b.jpg" and an empty URI.
                    var imageUriList = expressPhotoModel.ImageUri.Split(new string[] { "@@#" }, StringSplitOptions.None).ToList<string>();
                    var expressPhotoList = new List<object>();
                    for (int i = 0; i < imageUriList?.Count; i++)
                    {
                        string item = imageUriList[i];
                        var pic = new
                        {
                            ExpressNO = expressPhotoModel.ExpressNO,
                            ExpressId = expressId,
                            ImageUri = item.Trim()
                        };
                        expressPhotoList.Add(pic);
                    }
                    // The express's existing photo rows are deleted before the insert, so the new
                    // list replaces the old one rather than adding to it.
                    sql = $@"delete T_SAL_DELIVERYEXPRESS_I where FEXPRESSID=@ExpressId;";
                    conn.Execute(sql, new { ExpressId = expressId });
                    sql = $@"insert T_SAL_DELIVERYEXPRESS_I(FEXPRESSID,FEXPRESSNO,FIMAGEURI) values(@ExpressId,@ExpressNO,@ImageUri);";
                    // Passing a list makes Dapper run the insert once per element and return the
                    // summed row count, so three images give 3.
                    var resultInt = conn.Execute(sql, expressPhotoList);
                    // This count only decides whether the remarks update runs. The value returned
                    // to the caller is set unconditionally further down.
                    result = resultInt > 0 ? true : false;
                    if (result)
                    {
                        //更新快递备注
                        if (!string.IsNullOrWhiteSpace(expressPhotoModel.Remarks))
                        {
                            // The remarks are appended to FREMARKS, so calling this again repeats
                            // the text. A NULL FREMARKS is treated as an empty string.
                            sql = $@"Update T_SAL_DELIVERYEXPRESS set FREMARKS=ISNULL(FREMARKS,'') + @Remarks where FId = @ExpressId ;";
                            var res = conn.Execute(sql, new { ExpressId = expressId, Remarks = expressPhotoModel.Remarks });
                        }
                    }
                    UpdateExpressImageCountStatistics(expressId);
                    // Reaching this point means every statement succeeded, so true is returned
                    // even if the insert count was zero.
                    result = true;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            return result;
        }
        /// <summary>
        /// 快递验货-入库
        /// </summary>
        /// <param name="expressPhotoModel"></param>
        /// <returns></returns>
        public static bool ExpressInspectionInStock(ExpressModel expressPhotoModel, UserSession userSession)
        {
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(expressPhotoModel.ExpressNO))
                {
                    throw new Exception("仓库序号不允许为空！");
                }
                if (string.IsNullOrWhiteSpace(expressPhotoModel.ImageUri))
                {
                    throw new Exception("图片链接地址不允许为空！");
                }
                // QTY and PLT must both be present and positive, so a null value and zero are
                // rejected by the same check.
                if (expressPhotoModel.QTY == null || expressPhotoModel.QTY <= 0)
                {
                    throw new Exception("件数不允许为空！");
                }
                if (expressPhotoModel.PLT == null || expressPhotoModel.PLT <= 0)
                {
                    throw new Exception("托数不允许为空！");
                }
                if (string.IsNullOrWhiteSpace(expressPhotoModel.CustomerNumber))
                {
                    throw new Exception("入仓单号不允许为空！");
                }
                // Only the first customer returned for the number is used. The customer's Company
                // value is converted to an int and kept as CompanyId.
                var customer = CustomerDALHelper.QueryCustomerNumber(new CustomerModel() { Number = expressPhotoModel.CustomerNumber }, userSession)?.FirstOrDefault();
                if (customer == null)
                {
                    throw new Exception("入仓单号未找到！");

                }
                expressPhotoModel.CustomerId = customer.Id;
                expressPhotoModel.CompanyId = ToolClass.Transformation.ToInt(customer.Company);//客户编码id
                expressPhotoModel.CustomerNumber = null;//清空客户编号

                IDbTransaction transaction = null;
                long _expressId = 0;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The transaction is passed explicitly to every command below. Dapper requires
                    // this when the connection has an open transaction.
                    transaction = conn.BeginTransaction();
                    string sql = $@"select FID as Id from T_SAL_DELIVERYEXPRESS where FNUMBER=@Number ;";
                    // The duplicate check matches FNUMBER, not FEXPRESSNO as ExpressInspection
                    // does. A warehouse number that already exists aborts the call before anything
                    // is written.
                    _expressId = conn.QueryFirstOrDefault<long>(sql, new { Number = expressPhotoModel.ExpressNO }, transaction: transaction);

                    if (_expressId > 0)
                    {
                        string message = string.Format("仓库序号为{0}的包裹已存在！", expressPhotoModel.ExpressNO);
                        // The throw leaves the transaction uncommitted. Disposing the connection
                        // at the end of the using block then rolls it back.
                        throw new Exception(message);
                    }

                    //自己模拟新增到T_SAL_DELIVERYEXPRESS 表
                    ExpressModel expressData = new ExpressModel();
                    expressData.Number = expressPhotoModel.ExpressNO;
                    expressData.StockId = WayBillDALHelper.QueryStockId(userSession, Convert.ToInt64(expressData.StockId));
                    expressData.CustomerId = expressPhotoModel.CustomerId;
                    expressData.CompanyId = expressPhotoModel.CompanyId;
                    expressData.ExpressNO = expressPhotoModel.ExpressNO;
                    expressData.QTY = expressPhotoModel.QTY;
                    expressData.PLT = expressPhotoModel.PLT;
                    expressData.Remarks= expressPhotoModel.Remarks;
                    expressData.Status = MIROVIA.Services.LY.Model.ExpressStatus.Instock;
                    // GetSearchFormate builds the column and values clauses of the insert from
                    // expressData. expressData is also the parameter object, so its properties
                    // bind the values.
                    var searchFormateModel = CommonFunctionHelper.GetSearchFormate<ExpressModel>(expressData);
                    sql = $@"insert T_SAL_DELIVERYEXPRESS {searchFormateModel.InsertField}
                                            values {searchFormateModel.InsertValue};SELECT SCOPE_IDENTITY();";
                    // SELECT SCOPE_IDENTITY() returns the FID generated by this insert in the same
                    // scope. It is read as an int and becomes the key for the photo rows.
                    var resId = conn.QueryFirstOrDefault<int>(sql, expressData, transaction: transaction);
                    if (resId > 0)
                    {
                        _expressId = resId;
                    }
                    else
                    {
                        throw new Exception("收货拍照入库失败，添加包裹信息失败");
                    }
                    // The split and trim follow the same rules as in ExpressInspection. No delete
                    // is needed here because the express row was created just above.
                    var imageUriList = expressPhotoModel.ImageUri.Split(new string[] { "@@#" }, StringSplitOptions.None).ToList<string>();
                    var expressPhotoList = new List<object>();
                    for (int i = 0; i < imageUriList?.Count; i++)
                    {
                        string item = imageUriList[i];
                        var pic = new
                        {
                            ExpressNO = expressPhotoModel.ExpressNO,
                            ExpressId = _expressId,
                            ImageUri = item.Trim()
                        };
                        expressPhotoList.Add(pic);
                    }
                    sql = $@"insert T_SAL_DELIVERYEXPRESS_I(FEXPRESSID,FEXPRESSNO,FIMAGEURI) values(@ExpressId,@ExpressNO,@ImageUri);";
                    var resultInt = conn.Execute(sql, expressPhotoList, transaction: transaction);
                    result = resultInt > 0 ? true : false;

                    // The express row and its photos become visible together only at this commit.
                    transaction.Commit();

                    result = true;
                }
                // The statistics update runs after the connection is disposed, outside the
                // committed transaction, and receives the new FID.
                if (result)
                    UpdateExpressImageCountStatistics(_expressId);
            }
            catch (Exception err)
            {
                throw err;
            }
            return result;
        }

        /// <summary>
        /// 拼团快递验货
        /// </summary>
        /// <param name="expressPhotoModel"></param>
        /// <returns></returns>
        public static bool GroupExpressInspection(ExpressPhotoModel expressPhotoModel)
        {
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(expressPhotoModel.ExpressNO))
                {
                    throw new Exception("快递号不允许为空！");
                }
                if (string.IsNullOrWhiteSpace(expressPhotoModel.ImageUri))
                {
                    throw new Exception("图片链接地址不允许为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    IDbTransaction transaction = conn.BeginTransaction();
                    // The FStatus filter excludes express rows still in Waitstock status. A number
                    // that exists but has not been received is therefore reported the same way as
                    // a missing one.
                    string sql = $@"select FID as Id from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@Number and FStatus<>@Status;";
                    var expressId = conn.QueryFirstOrDefault<long>(sql, new { Number = expressPhotoModel.ExpressNO, Status = MIROVIA.Services.LY.Model.ExpressStatus.Waitstock }, transaction: transaction);

                    if (expressId <= 0)
                    {
                        string message = string.Format("快递号为{0}的运单不存在或未入库！", expressPhotoModel.ExpressNO);
                        throw new Exception(message);
                    }
                    var imageUriList = expressPhotoModel.ImageUri.Split(new string[] { "@@#" }, StringSplitOptions.None).ToList<string>();
                    var expressPhotoList = new List<object>();
                    for (int i = 0; i < imageUriList?.Count; i++)
                    {
                        string item = imageUriList[i];
                        var pic = new
                        {
                            ExpressNO = expressPhotoModel.ExpressNO,
                            ExpressId = expressId,
                            ImageUri = item
                        };
                        expressPhotoList.Add(pic);
                    }
                    sql = $@"delete T_SAL_DELIVERYEXPRESS_I where FEXPRESSID=@ExpressId;";
                    conn.Execute(sql, new { ExpressId = expressId }, transaction: transaction);
                    sql = $@"insert T_SAL_DELIVERYEXPRESS_I(FEXPRESSID,FEXPRESSNO,FIMAGEURI) values(@ExpressId,@ExpressNO,@ImageUri);";
                    var resultInt = conn.Execute(sql, expressPhotoList, transaction: transaction);
                    result = resultInt > 0 ? true : false;
                    if (result)
                    {
                        //更新快递备注
                        string groupIdStr = "";
                        // Any non-null GroupId of 0 or more is written as a literal. For example,
                        // GroupId 12 adds ",FGROUPID=12" to the SET list, and a negative GroupId
                        // leaves FGROUPID unchanged.
                        if (expressPhotoModel.GroupId != null && expressPhotoModel.GroupId >= 0)
                        {
                            groupIdStr = $",FGROUPID={expressPhotoModel.GroupId}";
                        }
                        sql = $@"Update T_SAL_DELIVERYEXPRESS set FREMARKS=ISNULL(FREMARKS,'') + @Remarks {groupIdStr} where FId = @ExpressId ;";
                        // Remarks default to an empty string here, so FREMARKS is not changed by a
                        // null value. A NULL FREMARKS is treated as an empty string.
                        var res = conn.Execute(sql, new { ExpressId = expressId, Remarks = expressPhotoModel.Remarks ?? "" }, transaction: transaction);
                        // The log is written only when at least one photo row was inserted,
                        // because it sits inside the same branch as the update.
                        logger.Info("拼团快递验货，参数：" + JsonConvert.SerializeObject(expressPhotoModel)+ "快递Id:"+ expressId.ToString());
                    }
                    // The commit covers the delete, the photo insert and the remarks/group update.
                    // Statistics are updated afterwards, outside the transaction.
                    transaction.Commit();

                    UpdateExpressImageCountStatistics(expressId);

                    result = true;
                }
            }
            catch (Exception err)
            {
                // The failure path logs the serialized input before rethrowing, so failed calls
                // can be matched to their parameters.
                logger.Info("拼团快递验货失败，参数：" + JsonConvert.SerializeObject(expressPhotoModel));
                throw err;
            }
            return result;
        }
        /// <summary>
        /// 根据Id查询验货照片信息
        /// </summary>
        /// <param name="ExpressId"></param>
        /// <returns></returns>
        public static List<ExpressPhotoModel> QueryExpressPhotoById(long? ExpressId)
        {
            List<ExpressPhotoModel> result = new List<ExpressPhotoModel>();
            try
            {
                if (ExpressId == null)
                {
                    throw new Exception("传入参数不对，快递Id必传！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = $@"select a.FID as Id,FIMAGEURI as ImageUri from T_SAL_DELIVERYEXPRESS_I a  
                                        where FEXPRESSID=@Id;";
                    result = conn.Query<ExpressPhotoModel>(sql, new { Id = ExpressId }).ToList();
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            return result;
        }
        /// <summary>
        /// 重量复核更新产品明细
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="GoodsName"></param>
        /// <param name="ModifierId"></param>
        /// <returns></returns>
        public static bool UpdateExpressGoodsName(long? Id, string GoodsName, long? ModifierId)
        {
            if (Id == null || Id <= 0)
            {
                throw new Exception("传入参数不对，快递Id必传！");
            }
            // Names longer than 50 characters are cut to their first 50. For example, a
            // 60-character name keeps characters 0–49. A null or empty name is written as given.
            if (!string.IsNullOrEmpty(GoodsName) && GoodsName.Length > 50)
            {
                GoodsName = GoodsName.Substring(0, 50);
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = @"update T_SAL_DELIVERYEXPRESS set FGOODSNAME=@GoodsName,FMODIFIERID=@ModifierId,FMODIFYDATE=getdate() where FID=@Id;";
                // Returns true only when a row with that FID exists and was updated.
                return conn.Execute(sql, new { Id, GoodsName, ModifierId }) > 0;
            }
        }
        /// <summary>
        /// 根据单号快递单号
        /// </summary>
        /// <param name="ExpressNO"></param>
        /// <returns></returns>
        public static ExpressModel QueryExpressPhotoByExpressNO(string ExpressNO)
        {
            ExpressModel result = new ExpressModel();
            try
            {
                if (string.IsNullOrWhiteSpace(ExpressNO))
                {
                    throw new Exception("传入参数不对，快递单号必传！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = $@"select FID Id,FRemarks Remarks,FSHELFNO ShelfNO from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO";
                    // When no row matches, QueryFirstOrDefault returns null and that null replaces
                    // the initial empty model. The caller must therefore handle a null result.
                    result = conn.QueryFirstOrDefault<ExpressModel>(sql, new { ExpressNO });
                    // Photos are loaded only for a found express, so PhotoCollection stays unset
                    // when there is no match.
                    if (result != null && result.Id > 0)
                    {
                        sql = $@"select a.FID as Id,FIMAGEURI as ImageUri from T_SAL_DELIVERYEXPRESS_I a  
                                        where FEXPRESSID=@Id;";
                        result.PhotoCollection = conn.Query<ExpressPhotoModel>(sql, new { Id = result.Id }).ToList();
                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            return result;
        }
        /// <summary>
        /// 获取体积信息同步运单
        /// </summary>
        /// <param name="ExpressId"></param>
        /// <returns></returns>
        public static bool UpdateExpressVolumeToWaybill(long ExpressId, UserSession userSession)
        {
            List<WayBillVolumeModel> expressVolumeList = new List<WayBillVolumeModel>();
            bool result = false;
            if (ExpressId <= 0)
            {
                throw new Exception("请传入快递单号");
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (conn.State == ConnectionState.Closed) conn.Open();
                IDbTransaction transaction = conn.BeginTransaction();
                // By default only express rows with FEXPRESSTYPE '大件货' are synced. The filter is
                // dropped when the login company is found in the fixed list below. Because the
                // match uses LastIndexOf on the whole list text, any login company that is a
                // substring of that text qualifies.
                var extFie = " and t1.FEXPRESSTYPE='大件货' ";
                if ("鑫宏,鑫成,集豹,众易航,603,好线鹿,飞越,大管家,志通".LastIndexOf(userSession.LoginCompany) > -1)
                {
                    extFie = "";
                }
                // Returns one row per volume line joined to each waybill link of the express.
                // WayBillNumber is filled with a single space, which is what gets stored in
                // FWAYBILLNUMBER.
                var sql = $@"select t3.FWAYBILLID as WayBillId, t1.FID as ExpressId, t2.FLENGTH as Length,t2.FWIDTH as Width,t2.FHEIGHT as Height
                                                            ,t2.FVOLUME as Volume,t2.FWeight as Weight,t2.FQTY as QTY,t2.FISFULLVOLUME as IsFullVolume 
                                                            ,FExpressNo as ExpressNumber,' ' as WayBillNumber
                                                            from T_SAL_DELIVERYEXPRESS t1 
                                                            inner join T_SAL_DELIVERYEXPRESS_V t2 on t1.FID=t2.FEXPRESSID  
                                                            inner join T_SAL_Waybill_E  t3 on t3.FEXPRESSID=t1.FId
                                                            where t1.FID = @ExpressId {extFie}";

                expressVolumeList = conn.Query<WayBillVolumeModel>(sql, new { ExpressId = ExpressId }, transaction: transaction).ToList();
                long waybillId = 0;
                if (expressVolumeList != null && expressVolumeList.Count > 0)
                {
                    // Totals are recomputed only for the waybill in the first returned row,
                    // although the delete and insert below run for every row.
                    waybillId = Convert.ToInt64(expressVolumeList[0].WayBillId);
                    //先删除体积信息再更新
                    sql = $@"delete  T_SAL_WAYBILL_V  where FWAYBILLID=@WayBillId and FEXPRESSNUMBER= @ExpressNumber";
                    // Runs once per row, clearing earlier copies for that waybill and express
                    // number, so repeated syncs do not duplicate lines.
                    conn.Execute(sql, expressVolumeList, transaction: transaction);
                    conn.Execute(@"insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FEXPRESSNUMBER,FWAYBILLNUMBER)
                                    values(@WayBillId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume,@ExpressNumber,@WayBillNumber);", expressVolumeList, transaction: transaction);
                    // For these login companies, a full-volume line counts as one piece. For
                    // example, lines (FQTY 5, full) and (FQTY 3, not full) give FQTY 1+3=4 here,
                    // while the other branch gives 8.
                    if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "正奇" || userSession.LoginCompany == "迦德利")
                    {
                        //返回合计
                        conn.Execute(@"update t1 set FQTY=ISNULL((select sum(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0),
                                                        FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = waybillId }, transaction: transaction);
                    }
                    else
                    {
                        // The totals here are plain sums of FQTY, FWEIGHT and FVOLUME over the
                        // waybill's lines. FCUSTOMERVOLUME receives the same volume sum, and
                        // ISNULL turns a waybill with no lines into zeros.
                        conn.Execute(@"update t1 set FQTY=ISNULL((select sum(FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0),
                                                        FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = waybillId }, transaction: transaction);
                    }
                }
                // The transaction is committed even when no volume rows matched, in which case
                // nothing was written and true is still returned.
                transaction.Commit();
                result = true;
                if (waybillId > 0)
                {
                    // UpdateSubOrder runs after the commit and outside the transaction, and only
                    // when a waybill was found.
                    WayBillDALHelper.UpdateSubOrder(waybillId, userSession);
                }
            }
            // result is true once the sync is committed; a failure reaches the caller as an
            // exception.
            return result;
        }
    }
}
