/*
 * Reads and writes file attachments linked to waybill records in SQL Server through Dapper.
 * QueryWaybillPhoto matches a waybill by number, id text or express number, then returns its image
 * rows and copies header fields onto the first row, or builds a row when there are none.
 * QueryWayBillFile and WayBillUploadFile run the same lookup by id or number against
 * T_SAL_WAYBILL, then read or replace T_BD_FILE rows tagged with FORTABLE 'T_SAL_WAYBILL' and a
 * type. The upload path deletes, inserts and writes its operation log in one transaction on one
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dapper;
using System.Data.SqlClient;
using System.Data;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 查询运单的底部小票(在那样面条码打印的运单数据)【Post方式】
        /// </summary>
        public static List<WaybillPhotoModel> QueryWaybillPhoto(WaybillPhotoModel waybillPhotoModel)
        {
            var sql = "";
            List<WaybillPhotoModel> lstRet;
            string strWhere = " 1=1 ";
            // The number is checked before any connection is opened, so a blank input fails
            // without touching the database.
            if (string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber))
            {
                throw new Exception("运单号不允许为空！");
            }
            using (SqlConnection sqlConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();
                // The same input is tried as waybill number, as the id converted to text, and as
                // FEXPRESSNO, so a caller may pass any of the three.
                sql = string.Format(@"select sw.FID as Id,sw.FREMARKS Remarks,bsch.FNAME ShippingChannelName,sw.FNUMBER Number 
                                    ,sw.FSTATUS Status from T_SAL_WAYBILL sw
                                    left join T_SAL_WAYBILL_E swe on sw.FID=swe.FWAYBILLID
                                    left join T_SAL_DELIVERYEXPRESS sde on swe.FEXPRESSID=sde.FID
                                    left join T_BD_SHIPPINGCHANNELENTRY bsch on sw.FSHIPPINGCHANNELID=bsch.FID
                                    where sw.FNUMBER=@Number or convert(varchar,sw.FID)=@Number or FEXPRESSNO=@Number;");
                var existList = CommonDALHelper.QueryData(sql, new { Number = waybillPhotoModel.WaybillNumber }).ToList();
                string remark = "";
                string shippingChannelName = "";
                string number = "";
                string status = "";
                if (existList == null || !(existList.Count > 0))
                {
                    string msg = string.Format(@"运单号为{0}的运单不存在！",waybillPhotoModel.WaybillNumber);
                    throw new Exception(msg);
                }
                else
                {
                    // When several waybills match, for example one whose number equals another's
                    // id text, only the first returned row is used.
                    remark = existList[0].Remarks;
                    shippingChannelName = existList[0].ShippingChannelName;
                    number = existList[0].Number;
                    status = existList[0].Status;
                }

                // Image rows are looked up by the resolved waybill id, not by the text the caller
                // passed in.
                sql = string.Format(@"select FWAYBILLID as WaybillId,FWaybillNumber as  WaybillNumber,FIMAGEURI as ImageUri from T_SAL_WAYBILL_I where FWAYBILLID=@Id ;");
                lstRet = sqlConn.Query<WaybillPhotoModel>(sql, new { Id = existList[0].Id }).ToList();
                // Header values overwrite only the first image row, and only when they are
                // non-blank; any later rows keep their stored FWaybillNumber and get no remarks,
                // channel or status.
                if (lstRet!=null && lstRet.Count>0)
                {
                    if (!string.IsNullOrWhiteSpace(remark)) lstRet[0].Remarks = remark;
                    if (!string.IsNullOrWhiteSpace(shippingChannelName)) lstRet[0].ShippingChannelName = shippingChannelName;
                    if (!string.IsNullOrWhiteSpace(number)) lstRet[0].WaybillNumber = number;
                    if (!string.IsNullOrWhiteSpace(status)) lstRet[0].Status = status;
                }
                else
                {
                    // With no image rows, a single row carrying the header data and no ImageUri is
                    // returned, so a found waybill still yields one element; Status is not set on
                    // this row.
                    lstRet.Add(new WaybillPhotoModel
                    {
                        WaybillId = existList[0].Id,
                        WaybillNumber = number,
                        Remarks = remark,
                        ShippingChannelName = shippingChannelName,
                    });
                }
            }
            return lstRet;
        }

        /// <summary>
        /// 根据运单id或运单号查询附件信息
        /// </summary>
        /// <param name="waybillPhotoModel">要查询数据为WaybillId或WaybillNumber字段</param>
        public static List<WaybillPhotoModel> QueryWayBillFile(WaybillPhotoModel waybillPhotoModel)
        {
            List<WaybillPhotoModel> lstResult = new List<WaybillPhotoModel>();
            try
            {
                // && binds tighter than ||, so this fails on a null model or when the id is
                // missing or not positive and the number is blank; either one alone is enough.
                if (waybillPhotoModel == null || (waybillPhotoModel.WaybillId ?? 0) <= 0 && string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber))
                {
                    throw new Exception("请传入需要查询文件的运单Id或运单号！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The @WaybillId > 0 and non-empty number guards disable the matching branch,
                    // so an id of 0 or an empty number never matches a row.
                    var sql = string.Format(@"select top 1 FID as WaybillId,FNUMBER as WaybillNumber from T_SAL_WAYBILL
                                                where (@WaybillId > 0 and FID=@WaybillId)
                                                or (@WaybillNumber is not null and @WaybillNumber <> '' and FNUMBER=@WaybillNumber);");
                    // GetValueOrDefault turns a null id into 0, which switches off the id branch
                    // of the query.
                    var waybill = conn.Query<WaybillPhotoModel>(sql, new { WaybillId = waybillPhotoModel.WaybillId.GetValueOrDefault(), WaybillNumber = waybillPhotoModel.WaybillNumber }).FirstOrDefault();
                    if (waybill == null)
                    {
                        // The message shows the number when one was given, otherwise the id.
                        throw new Exception(string.Format("运单{0}未找到", string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber) ? waybillPhotoModel.WaybillId.ToString() : waybillPhotoModel.WaybillNumber));
                    }
                    var dynamicParameters = new DynamicParameters();
                    dynamicParameters.Add("WaybillId", waybill.WaybillId);
                    sql = string.Format(@"select TABLEDATAID as WaybillId,FILEURL as ImageUri,TYPE as AnnexTypeNumber
                                        from T_BD_FILE
                                        where TABLEDATAID=@WaybillId and FORTABLE='T_SAL_WAYBILL'");
                    // AnnexTypeNumber is a comma-separated type filter: " A, ,B" becomes
                    // ["A","B"], and Dapper expands @Types into one parameter per item.
                    if (!string.IsNullOrWhiteSpace(waybillPhotoModel.AnnexTypeNumber))
                    {
                        List<string> annexNumbers = waybillPhotoModel.AnnexTypeNumber.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
                        // If every entry is blank, for example ", ,", no filter is added and files
                        // of all types are returned.
                        if (annexNumbers.Count > 0)
                        {
                            sql += " and TYPE in @Types";
                            dynamicParameters.Add("Types", annexNumbers);
                        }
                    }
                    sql += " order by FID desc;";
                    lstResult = conn.Query<WaybillPhotoModel>(sql, dynamicParameters).ToList();
                    // T_BD_FILE stores only the waybill id, so each row gets the number of the
                    // resolved waybill.
                    foreach (var item in lstResult)
                    {
                        item.WaybillNumber = waybill.WaybillNumber;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return lstResult;
        }

        /// <summary>
        /// 运单上传文件
        /// </summary>
        /// <param name="userSession">查用户信息，使用里面UserId字段，可以为Null</param>
        /// <param name="waybillPhotoModel">运单信息，查找运单使用里面WaybillId或WaybillNumber字段，上传文件路径使用里面ImageList字段，文件类型使用AnnexTypeNumber,不传时默认为运单附件WayBillFile</param>
        public static bool WayBillUploadFile(UserSession userSession, WaybillPhotoModel waybillPhotoModel)
        {
            bool isSuccess = false;
            try
            {
                if (waybillPhotoModel == null)
                {
                    throw new Exception("请传入需要上传文件的运单信息！");
                }
                if ((waybillPhotoModel.WaybillId ?? 0) <= 0 && string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber))
                {
                    throw new Exception("请传入需要上传文件的运单Id或运单号！");
                }
                // FormNO equal to "删除" marks a delete request, which may come without files; it
                // only relaxes validation and changes the log text.
                bool isDelete = string.Equals(waybillPhotoModel.FormNO, "删除", StringComparison.OrdinalIgnoreCase);
                if (!isDelete && (waybillPhotoModel.ImageList == null || !(waybillPhotoModel.ImageList.Count > 0)))
                {
                    throw new Exception("请传入文件");
                }
                // Both the delete and the insert below use this trimmed type, defaulting to
                // "WayBillFile", so only files of that one type are replaced.
                var annexTypeNumber = string.IsNullOrWhiteSpace(waybillPhotoModel.AnnexTypeNumber) ? "WayBillFile" : waybillPhotoModel.AnnexTypeNumber.Trim();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The transaction is opened before the lookup, so every later command must
                    // pass it, because SqlClient rejects commands on a connection with a pending
                    // local transaction that do not enlist it.
                    System.Data.IDbTransaction transaction = conn.BeginTransaction();
                    var sql = string.Format(@"select top 1 FID as WaybillId,FNUMBER as WaybillNumber from T_SAL_WAYBILL
                                                where (@WaybillId > 0 and FID=@WaybillId)
                                                or (@WaybillNumber is not null and @WaybillNumber <> '' and FNUMBER=@WaybillNumber);");
                    var waybill = conn.Query<WaybillPhotoModel>(sql, new { WaybillId = waybillPhotoModel.WaybillId.GetValueOrDefault(), WaybillNumber = waybillPhotoModel.WaybillNumber },transaction).FirstOrDefault();
                    if (waybill == null)
                    {
                        // Throwing here leaves the transaction uncommitted, and disposing the
                        // connection rolls it back.
                        throw new Exception(string.Format("运单{0}未找到",string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber) ? waybillPhotoModel.WaybillId.ToString() : waybillPhotoModel.WaybillNumber));
                    }
                    List<object> lstPar = new List<object>();
                    // A null list is tolerated only in delete mode; blank entries are skipped and
                    // the others are trimmed.
                    foreach (var item in waybillPhotoModel.ImageList ?? new List<string>())
                    {
                        if (string.IsNullOrWhiteSpace(item))
                        {
                            continue;
                        }
                        var addLis = new 
                        {
                            TableDataId = waybill.WaybillId,
                            ImageUri = item.Trim(),
                            ForTable = "T_SAL_WAYBILL",
                            Type = annexTypeNumber
                        };
                        lstPar.Add(addLis);
                    }
                    // A non-delete call whose entries are all blank, such as ["", " "], passes the
                    // earlier check but stops here before any change.
                    if (!(lstPar.Count > 0) && !isDelete)
                    {
                        throw new Exception("上传文件必须有文件路径才可以操作");
                    }
                    // Existing files of this waybill and type are always removed first, so an
                    // upload replaces the set instead of adding to it.
                    sql = string.Format(@"delete T_BD_FILE where TABLEDATAID=@TableDataId and FORTABLE='T_SAL_WAYBILL' and TYPE=@Type;");
                    SqlMapper.Execute(conn, sql, new { TableDataId = waybill.WaybillId,Type  = annexTypeNumber }, transaction);
                    //插入新的数据到附件表
                    if (lstPar.Count > 0)
                    {
                        sql = string.Format(@"insert T_BD_FILE(TABLEDATAID,FORTABLE,FILEURL,TYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);");
                        // Dapper runs the insert once per list element and returns the summed row
                        // count, e.g. 3 paths give 3.
                        var rtn = SqlMapper.Execute(conn, sql, lstPar, transaction);
                        isSuccess = rtn > 0;
                    }
                    else
                    {
                        // With nothing to insert (delete mode only), success is reported even if
                        // the delete removed no rows.
                        isSuccess = true;
                    }


                    // In delete mode a non-empty ImageList is still inserted above, so the log
                    // says deleted while new rows were added.
                    var logData = new List<OperationLogModel>();
                    logData.Add(new OperationLogModel()
                    {
                        UserId = userSession?.UserId,
                        BillId = waybill.WaybillId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.ReceiptPhotograph,
                        Contents = string.Format("运单{0}{1}附件成功", waybill.WaybillNumber, isDelete ? "删除" : "上传"),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(waybillPhotoModel),
                        Remarks = ""
                    });
                    // The log is written inside the same transaction, so if it fails the delete
                    // and insert are rolled back with it.
                    CommonDALHelper.WriteOperateLog_E(logData,conn, transaction);
                    // Commit happens only after the log write, so the file changes and their log
                    // entry are saved together or not at all.
                    transaction.Commit();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return isSuccess;
        }

    }
}
