/*
 * Holds three waybill write paths. AcceptWaybillInfo saves a base64 signature image as a PNG,
 * uploads it to OSS, records its URL against a waybill found by number, and overwrites that
 * waybill's weight and volume. RefreshExpress_DGJ takes a table of old and new domestic express
 * numbers and reads the affected parcels in one query. It builds one SQL batch that renames or
 * merges parcels and links them to a single waybill, then runs a second batch that recalculates
 * fees, totals and arrival times, adds tracks and writes an operation log. UserCouponAndIntergral
 * binds a coupon and a points deduction to a waybill and recomputes its actual payment.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Web;
using Dapper;
using System.Data;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.DAL.JYWMS;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
		/// <summary>
        /// web推荐订单使用
        /// </summary>
        /// <param name="wayBillMode"></param>
        /// <returns></returns>
        public static HttpResponseModel AcceptWaybillInfo(WayBillModel wayBillMode)
        {
            // code starts at 1 (failure) and becomes 0 only when the insert/update batch reports
            // affected rows, so early returns and the catch all report failure.
            HttpResponseModel modelRes = new HttpResponseModel();
            modelRes.code = 1;
            try
            {
                logger.Info(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff")+" 开始存文件");
                string path1 = HttpContext.Current.Server.MapPath("~/Image/");
                // The name combines the waybill number with a timestamp to hundredths of a second.
                // For example, number A1 gives XC_A1_<yyyyMMddHHmmssff>.png. GetFileName drops any
                // directory part the number might carry.
                string filename = System.IO.Path.GetFileName(string.Format("XC_{0}_{1}.png", wayBillMode.Number, System.DateTime.Now.ToString("yyyyMMddHHmmssff")));
                // Decoding happens before any file work, so an invalid base64 string goes straight
                // to the catch with nothing saved or uploaded.
                Bitmap signPic = CommonFunctionDALHelper.ImageBase64ConvertBitMap(wayBillMode.Img);
                if (!System.IO.Directory.Exists(path1))
                {
                    System.IO.Directory.CreateDirectory(path1);
                }

                // The local file exists only so OSSHelper can upload it. It is deleted once the
                // upload call has returned.
                signPic.Save(path1 + filename);
                logger.Info(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " 文件存完，开始上传oss");
                OSSHelper.PutObject(filename,path1 + filename);
                logger.Info(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " oss上传完成");
                fileoperate.DeleteFile(path1 + filename);
                long fid = 0;
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue())) 
                { 
                 string sql = "";
                 sql = "select FId from T_SAL_WAYBILL where FNUMBER =@Number";
                 // QueryFirstOrDefault<long> yields 0 when no waybill has this number, so fid <= 0
                 // means not found. By this point the image is already in OSS.
                 fid = Dapper.SqlMapper.QueryFirstOrDefault<long>(conn, sql, param: new { Number = wayBillMode.Number }, transaction: null, commandTimeout: null, commandType: null);
                    if (fid <= 0)
                    {
                        modelRes.msg = string.Format("运单号{0}不存在", wayBillMode.Number);

                        return modelRes;
                    }

                 // fid comes from the database and is formatted into the text, while the number
                 // and URI are bound as parameters. The insert and the weight/volume update run as
                 // one batch, so res is the combined affected-row count of both.
                 sql = string.Format("insert T_SAL_WAYBILL_I (FWAYBILLID, FWAYBILLNUMBER, FIMAGEURI, FCREATERID, FCREATEDATE) " +
                            "select {0}, @Number, @ImageUri, '0', getdate() ", fid);
                    sql = sql + "update T_SAL_WAYBILL set FWEIGHT=" + wayBillMode.Weight.ToString()+",FVOLUME=" + wayBillMode.Volume.ToString()+"  where FNUMBER=@Number;";

                    // The stored URI is the OSS base URL plus the same file name that was
                    // uploaded.
                    int res = Dapper.SqlMapper.Execute(conn, sql, param: new { Number = wayBillMode.Number, ImageUri = (OSSHelper.GetUrl() + filename).Trim() }, transaction: null, commandTimeout: null, commandType: null);
                    logger.Info(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " oss保存完成");
                    if (res > 0)
                    {
                        modelRes.msg = "上传成功";
                        modelRes.code = 0;
                    }
                    else
                    {
                        // The base64 image is swapped for a short marker before the model is
                        // serialized, so the error log keeps the other parameters without the
                        // image data.
                        if (!string.IsNullOrWhiteSpace(wayBillMode.Img))
                        {
                            wayBillMode.Img = "有图片";
                        }
                        logger.Error("上传失败！上传参数：" + StringUtils.JsonToString(wayBillMode));
                        modelRes.msg = "上传失败";
                    }
                } 
            }
            catch (Exception e)
            {
                // The exception text is appended to the message while code stays 1.
                modelRes.msg = "服务器发生错误"+e.Message;
            }
            logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " 返回API层");
            return modelRes;
        }

        /// <summary>
        /// 更新快递
        /// </summary>
        /// <param name="oTable"></param>
        /// <param name="CustomerId"></param>
        /// <returns></returns>
        public static int RefreshExpress_DGJ(DataTable oTable,long? CustomerId,UserSession oUserSession,string Token)
        {
            // Both lists start with "0" so the IN clause is never empty. For example, rows A and B
            // build "0,A,B". Replacing commas gives "0','A','B", which the query wraps into
            // IN('0','A','B').
            string NoteInfo = "0";

            string NoteInfo2 = "0";

            string sql = "";
            string OldExpressNo = "";
            string NewExpressNo = "";
            // Column headers may be in Chinese or English. The English check runs second, so it
            // wins when both exist. If neither exists, the name stays empty and indexing a row
            // with it fails.
            if (oTable.Columns.Contains("旧国内快递单号"))
            {
                OldExpressNo = ("旧国内快递单号");
            }
            if (oTable.Columns.Contains("OldExpressNo"))
            {
                OldExpressNo = ("OldExpressNo");
            }

            if (oTable.Columns.Contains("新国内快递单号"))
            {
                NewExpressNo = ("新国内快递单号");
            }
            if (oTable.Columns.Contains("NewExpressNo"))
            {
                NewExpressNo = ("NewExpressNo");
            }

            for (int k = 0; k < oTable.Rows.Count; k++)
            {
                DataRow Row = oTable.Rows[k];
                // Single quotes are doubled because these values are concatenated into SQL string
                // literals.
                NoteInfo = NoteInfo + "," + Row[OldExpressNo].ToString().Trim().Replace("'", "''");
                NoteInfo2 = NoteInfo2 + "," + Row[NewExpressNo].ToString().Trim().Replace("'", "''");
            }
            NoteInfo = NoteInfo.Replace(",", "','");
            NoteInfo2 = NoteInfo2.Replace(",", "','");
            // The first result set holds the old parcels of this customer, with payment status
            // defaulting to 待更新运费 when no fee row exists. The second holds the new parcels for any
            // customer, with their waybill status and the fields that get merged.
            sql = "select a.FID,a.FEXPRESSNO,isnull(FPAYMENTSTATUS,'待更新运费') FPAYMENTSTATUS,b.FWAYBILLID from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FID=b.FEXPRESSID " +
                  "left join T_SAL_WAYBILL_FEE c on b.FWAYBILLID=c.FWAYBILLID where a.FEXPRESSNO in('" + NoteInfo + "') and a.FCUSTOMERID=" + CustomerId + ";";
            sql = sql + "select a.FID,a.FEXPRESSNO,a.FISORDER,a.FSTATUS,a.FWEIGHT,a.FVOLUME,a.FQTY,a.FShelfNO,a.fStorageDate,b.FWAYBILLID,c.FSTATUS WaybillStatus," +
            "a.订单表GUID from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on b.FEXPRESSID=a.FID left join  T_SAL_WAYBILL c on b.FWAYBILLID=c.FID where a.FEXPRESSNO in('" + NoteInfo2 + "') ;";
           

            DataSet oDataSite = ToolClass.SqlHelper.Query(sql);
            if (oDataSite == null || oDataSite.Tables.Count <= 0)
            {
                throw new Exception("包裹数据未找到");
            }
            // The code reads Tables[1] directly, so the batch is expected to return both result
            // sets.
            DataTable oTable1 = oDataSite.Tables[0];
            DataTable oTable2= oDataSite.Tables[1];
            sql = "";
            List<Int64> waybillid = new List<Int64>();
            // This loop only appends statements to sql. Nothing is written until the
            // single-waybill checks after the loop pass.
            for (int k = 0; k < oTable.Rows.Count; k++)
            {

                DataRow Row = oTable.Rows[k];
                string oldexpressno = Row[OldExpressNo].ToString().Trim().Replace("'", "''");
                string newexpressno = Row[NewExpressNo].ToString().Trim().Replace("'", "''");
                var waybillnumber = (long)0;
                // A value such as "DGJ123" becomes 123, and a missing column leaves 0. Every
                // distinct value, including 0, goes into waybillid for the later one-waybill
                // check.
                if (oTable.Columns.Contains("WaybillNumber")) { waybillnumber = StringHelper.ToLong(Row["WaybillNumber"].ToString().Trim().Replace("DGJ", "")); }
                if (!waybillid.Contains(waybillnumber)) waybillid.Add(waybillnumber);
                DataRow[] query = oTable1.Select(" FEXPRESSNO='" + oldexpressno + "' ");
                
                // An unknown old number with a waybill given becomes a new 待入库 parcel under the
                // old number, linked to that waybill. The FID subquery resolves when the batch
                // runs, after the insert before it. The rest of the row is skipped.
                if (query.Count() == 0 && waybillnumber>0)
                {

                    sql = sql + "INSERT INTO T_SAL_DELIVERYEXPRESS(FCUSTOMERID,FEXPRESSNO,FSTATUS,FSTOCKID,FREMARKS,FCREATERID,FCREATEDATE,FEXPRESSTYPE,FPCS,FCOMPANYID,FTYPE) " +
                        "values (" + CustomerId + ",'" + oldexpressno + "','待入库',1,'接口刷新包裹'," + CustomerId + ",GETDATE(),'小件货',1,1,'刷新包裹');";
                    string expressid = " (select FID from T_SAL_DELIVERYEXPRESS where FEXPRESSNO='" + oldexpressno + "') ";
                    sql = sql + " INSERT INTO [dbo].[T_SAL_WAYBILL_E]([FWAYBILLID],[FEXPRESSID]) VALUES (" + waybillnumber.ToString() + "," + expressid + " ) ;";
                    continue;
                }
                if (query.Count() == 0) throw new Exception("该快递单号：" + oldexpressno + "，包裹数据未找到");
                DataRow Expressno = query[0];
                // A refresh is allowed only while the fee is still pending (待更新运费), including when
                // no fee row exists.
                if (Expressno["FPAYMENTSTATUS"].ToString() != "待更新运费") throw new Exception("该快递单号：" + oldexpressno + "，已算好运费，不能再刷新了");
                
                string ss = "";
                List<string> ls = new List<string>();
                // The new number may hold several comma-separated numbers. " x1, x2" becomes X1
                // and X2 after the trim and upper-casing below.
                if (newexpressno.LastIndexOf(',') > -1)
                {
                    ls = newexpressno.Split(',').ToList();
                }
                else
                {
                    ls.Add(newexpressno);
                }
                for (int i=0;i<ls.Count;i++)
                {
                    string expno = ls[i].Trim().ToUpper();
                    DataRow[] query2 = oTable2.Select(" FEXPRESSNO='" + expno + "' ");
                    string deliveryid = "";
                    if (query2.Count()>0)
                    {
                        DataRow expNo = query2[0];
                        // A new parcel already marked 已下单 is skipped for this number entirely.
                        // When it is the first number, the old parcel is not renamed either.
                        if (expNo["FISORDER"].ToString()=="已下单") continue;
                        // This is a substring test on "未到齐,已到齐". An empty status (a parcel on no
                        // waybill) does not return -1, so it passes as well.
                        if ("未到齐,已到齐".LastIndexOf(expNo["WaybillStatus"].ToString())==-1) throw new Exception("只允许未到齐和已到齐的运单进行刷新");
                        deliveryid = expNo["FID"].ToString();
                        // The new parcel's images, product lines and non-zero volume rows are
                        // copied onto the old parcel's FID. Its volume rows are also added to the
                        // waybill's volume list, tagged with the new number.
                        sql = sql + "INSERT INTO T_SAL_DELIVERYEXPRESS_I(FEXPRESSID,FEXPRESSNO,FIMAGEURI,FCREATERID,FCREATEDATE,FMODIFIERID,FMODIFYDATE,FIMGTYPE) select " +
                            Transformation.ToInt(Expressno["FID"]) + ",'" + expno + "',FIMAGEURI,FCREATERID,FCREATEDATE,FMODIFIERID,FMODIFYDATE,FIMGTYPE from T_SAL_DELIVERYEXPRESS_I " +
                            " where FEXPRESSID=" + deliveryid + ";";
                        sql = sql + " INSERT INTO [dbo].[T_SAL_DELIVERYEXPRESS_P]([FEXPRESSID] ,[FPRODUCTNAME] ,[FUNITPRICE] ,[FQTY])" +
                            "  select " + Transformation.ToInt(Expressno["FID"]) + " ,[FPRODUCTNAME] ,[FUNITPRICE] ,[FQTY] " +
                            "from[T_SAL_DELIVERYEXPRESS_P] where FEXPRESSID=" + deliveryid + ";";
                        sql = sql + "INSERT INTO [dbo].[T_SAL_DELIVERYEXPRESS_V]([FEXPRESSID] ,[FLENGTH] ,[FWIDTH] ,[FHEIGHT] ,[FVOLUME] ,[FWEIGHT] ,[FQTY] ,[FISFULLVOLUME]) " +
                            "select  " + Transformation.ToInt(Expressno["FID"]) + " ,[FLENGTH] ,[FWIDTH] ,[FHEIGHT] ,[FVOLUME] ,[FWEIGHT] ,[FQTY] ,[FISFULLVOLUME] " +
                            "from T_SAL_DELIVERYEXPRESS_V where FEXPRESSID=" + deliveryid + " and (FWEIGHT>0 or FVOLUME>0) ;";
                        sql = sql + "INSERT INTO T_SAL_WAYBILL_V (FWAYBILLID, FLENGTH,FWIDTH,FWEIGHT,FHEIGHT,FVOLUME,FQTY,FEXPRESSNUMBER) " +
                            "select  " + waybillnumber.ToString() + " ,[FLENGTH] ,[FWIDTH] ,[FWEIGHT] ,[FHEIGHT] ,[FVOLUME] ,[FQTY] ,'" + expno + "' " +
                            "from T_SAL_DELIVERYEXPRESS_V where FEXPRESSID=" + deliveryid + " and (FWEIGHT>0 or FVOLUME>0) ;";
                        // Only the first new number is merged. Its status, shelf and storage date
                        // replace the old parcel's values, its weight, volume and quantity are
                        // added, and its own parcel rows are deleted. Later numbers remain
                        // separate parcels.
                        if (i == 0)
                        {
                            // ss starts with a comma because it is appended to the SET clause of
                            // the rename statement below.
                            ss = ss + ",FSTATUS='"+ expNo["FSTATUS"].ToString() +"',FWEIGHT=FWEIGHT+" + Transformation.ToDecimal(expNo["FWEIGHT"]).ToString()+
                                ",FVOLUME=FVOLUME+" + Transformation.ToDecimal(expNo["FVOLUME"]).ToString() + ",FQTY=FQTY+" + Transformation.ToInt(expNo["FQTY"]).ToString() +
                                ",FShelfNO='"+ expNo["FShelfNO"]?.ToString() +"',fStorageDate='"+ expNo["fStorageDate"]?.ToString() + "'";
                            sql = sql + "delete from T_SAL_DELIVERYEXPRESS where FID=" + deliveryid + ";";
                            sql = sql + "delete from T_SAL_DELIVERYEXPRESS_I where FEXPRESSID=" + deliveryid + ";";
                            sql = sql + "delete from T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=" + deliveryid + ";";
                            sql = sql + "delete from T_SAL_DELIVERYEXPRESS_V where FEXPRESSID=" + deliveryid + ";";
                        }
                    }
                    // The old parcel takes the first new number, and operation-log entries of the
                    // deleted parcel are re-pointed to it.
                    if (i == 0)
                    {
                        sql = sql + "update T_SAL_DELIVERYEXPRESS set FEXPRESSNO='" + expno + "'" + ss + " where FID='" + Expressno["FID"].ToString() + "';";
                        sql = sql + "update T_SAL_DELIVERYEXPRESS_I set FEXPRESSNO='" + expno + "' where FEXPRESSID='" + Expressno["FID"].ToString() + "';";
                        if (deliveryid != "")
                        {
                            sql = sql + "update T_BD_OPERATIONLOG_E set FBILLID=" + Expressno["FID"].ToString() + " where FBILLID=" + deliveryid + ";";
                        }
                    }
                    else
                    {
                        // A later number that is not yet a parcel is created as 待入库. deliveryid
                        // becomes a subquery so the link below finds it when the batch runs.
                        if (string.IsNullOrWhiteSpace(deliveryid))
                        {
                            sql = sql + "INSERT INTO T_SAL_DELIVERYEXPRESS(FCUSTOMERID,FEXPRESSNO,FSTATUS,FSTOCKID,FREMARKS,FCREATERID,FCREATEDATE,FEXPRESSTYPE,FPCS,FCOMPANYID,FTYPE) " +
                        "values (" + CustomerId + ",'" + expno + "','待入库',1,'接口刷新包裹'," + CustomerId + ",GETDATE(),'小件货',1,1,'刷新包裹');";
                            deliveryid = " (select FID from T_SAL_DELIVERYEXPRESS where FEXPRESSNO='" + expno + "') ";
                        }
                        sql = sql + " INSERT INTO [dbo].[T_SAL_WAYBILL_E]([FWAYBILLID],[FEXPRESSID]) VALUES (" + Expressno["FWAYBILLID"]?.ToString() + "," + deliveryid + " ) ;";
                    }

                    if (!string.IsNullOrWhiteSpace(Expressno["FWAYBILLID"].ToString()))
                    {
                        // The waybill moves to 已到齐 once none of its linked parcels is 待入库. The
                        // count is evaluated when the batch executes, after the renames and links
                        // before it.
                        sql = sql + "update T_SAL_WAYBILL set FSTATUS =case when(select count(FSTATUS) from T_SAL_DELIVERYEXPRESS a" +
                    "\r\n            left join T_SAL_WAYBILL_E b on a.FID = b.FEXPRESSID where FWAYBILLID = " + Expressno["FWAYBILLID"]?.ToString() + " and a.FSTATUS = '待入库') = 0 then '已到齐' else FSTATUS end  where FID = " + Expressno["FWAYBILLID"]?.ToString() + ";";
                    }
                }
            }
            // Exactly one distinct waybill value is required across all rows. Rows without a
            // WaybillNumber column all contribute 0 and pass as that one value.
            if (waybillid == null || waybillid.Count==0)
            {
                throw new Exception("运单号必须传入值");
            }
            if (waybillid != null && waybillid.Count > 1)
            {
                throw new Exception("一次只能刷新一个运单");
            }
            // re is the affected-row count of the main batch. It is logged and returned.
            int re = ToolClass.SqlHelper.ExecuteSQL(sql, null);
            // The second batch first creates a pending fee row for the waybill if it has none and
            // is not 已取消.
            sql = "INSERT INTO T_SAL_WAYBILL_FEE (FWAYBILLID, FCUSTOMERID,fcompanyid,FPAYMENTSTATUS,fCustomerType)\r\n" +
            "select a.FID,a.FCUSTOMERID,a.fcompanyid,'待更新运费','customer' from  T_SAL_WAYBILL a left join   T_SAL_WAYBILL_FEE b on a.fid=b.FWAYBILLID " +
            "where b.FWAYBILLID is null and FSTATUS<>'已取消'and a.FID=" + waybillid[0].ToString() + ";";
            // This delete has no waybill or parcel filter, so it removes zero-weight, zero-volume
            // parcel volume rows table-wide.
            sql = sql + "delete from T_SAL_DELIVERYEXPRESS_V where FWEIGHT=0 and FVOLUME=0;";
            string waybill = "0";
            // AdditionalExpress runs for every new number of every row between the two batches. It
            // therefore sees the merged state but not the fee, total and flag updates still queued
            // in sql.
            for (int k = 0; k < oTable.Rows.Count; k++)
            {
                DataRow Row = oTable.Rows[k];

                if (!oTable.Columns.Contains("WaybillNumber"))
                {
                    break;
                }
                
                string expno = Row[NewExpressNo].ToString().Trim();
                List<string> ls = new List<string>();
                if (expno.LastIndexOf(',') > -1)
                {
                    ls = expno.Split(',').ToList();
                }
                else
                {
                    ls.Add(expno);
                }
                for (int i = 0; i < ls.Count; i++)
                {
                    string waybillnumber = Row["WaybillNumber"].ToString().Trim();
                    if (!string.IsNullOrWhiteSpace(waybillnumber))
                    {
                        AdditionalPackageModel oAdditionalPackageModel1 = new AdditionalPackageModel();
                        oAdditionalPackageModel1.BatchExpressNO = ls[i];
                        oAdditionalPackageModel1.WayBillId = StringHelper.ToLong(waybillnumber.Replace("DGJ", ""));
                        AdditionalExpress(oUserSession, oAdditionalPackageModel1);
                        waybill = waybill + "," + oAdditionalPackageModel1.WayBillId.ToString();
                    }
                }
            }
            // Every blank-flag parcel linked to any waybill is marked 已下单, not only the parcels in
            // this table.
            sql = sql+"update a set a.FISORDER='已下单'from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on b.FEXPRESSID=a.FID where isnull(a.FISORDER,'')='' and b.FWAYBILLID is not null;";
            // The waybill's quantity, weight, volume, declared value and goods names are rebuilt
            // only while its weight and volume are both 0 and its status is 已到齐, 处理中 or 待出货.
            // Quantity is at least 1.
            sql = sql + "update t1  set \r\n            t1.FQTY =case when ISNULL(t2.qty,0)= 0 then 1 else t2.qty end,\r\n" +
            "            t1.FWEIGHT = ISNULL(t2.FWEIGHT, 0),\r\n t1.FVOLUME = ISNULL(t2.FVOLUME, 0),\r\n t1.fActualDeclaredValue = ISNULL(t3.FGOODSVALUE, 0),\r\n" +
            " t1.FGOODSNAME = ISNULL((\r\n select STUFF((select ',' + b.FGOODSNAME from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID = b.FID " +
            " where t1.fid = a.FWAYBILLID and b.FGOODSNAME <> ''  group by b.FGOODSNAME for xml path('')),1,1,'')\r\n ),'')\r\n" +
            "from T_SAL_WAYBILL t1\r\n left join (select FWAYBILLID,sum(a.FQTY) qty,sum(a.FWEIGHT)FWEIGHT,SUM(a.FVOLUME)FVOLUME from T_SAL_WAYBILL_V a group by a.FWAYBILLID) t2 on t1.FID = t2.FWAYBILLID\r\n " +
            "left join (select FWAYBILLID,SUM(b.FGOODSVALUE) FGOODSVALUE from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID = b.FID group by a.FWAYBILLID) t3 on t1.FID = t3.FWAYBILLID\r\n " +
            "where t1.FWEIGHT=0 and t1.FVOLUME=0 and t1.FSTATUS in('已到齐','处理中','待出货') and t1.FID=" + waybillid[0].ToString() + ";";
            // Arrival time is set to the latest parcel storage date for every 已到齐 waybill.
            sql = sql + "update t1 set t1.FARRIVALTIME=t2.STORAGEDATE   from t_sal_waybill t1 \r\n" +
                "left join (select a.FWAYBILLID,MAX(FSTORAGEDATE) STORAGEDATE from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID group by a.FWAYBILLID)  t2 on t1.FID=t2.FWAYBILLID \r\n\r\nwhere t1.FSTATUS='已到齐'";

            ToolClass.SqlHelper.ExecuteSQL(sql, null);
            SupportInfoModel oSupportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK");
            // This returns the waybill once per matching new parcel when it is past 未到齐 and has no
            // track row yet. Each returned row triggers its own AddWayBillTrack call with the
            // fixed support entry looked up above.
            sql = "select b.FWAYBILLID,c.FSTATUS from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on b.FEXPRESSID=a.FID left join  T_SAL_WAYBILL c on b.FWAYBILLID=c.FID  " +
                "\r\nleft join T_SAL_WAYBILL_T d on c.FID=d.FWAYBILLID where a.FEXPRESSNO in('" + NoteInfo2 + "')  and c.FSTATUS!='未到齐' and d.FTRACKID is null and c.FID is not null and c.FID=" + waybillid[0].ToString() + ";";
            DataSet oDS = ToolClass.SqlHelper.Query(sql);
            DataTable Info = oDS.Tables[0];
            for (int u = 0; u < Info.Rows.Count; u++)
            {
                TrackDALHelper.AddWayBillTrack(new Model.SupportTrackModel
                {
                    WayBillId = StringHelper.ToLong(Info.Rows[u]["FWAYBILLID"]),
                    TrackId = oSupportInfoModel.Id,
                    Token = Token
                }, oUserSession);
            }

            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                    conn.Open();
                // The log entry uses BillId 0 and stores the whole input table as JSON.
                OperationLogModel oOperationLogModel = new OperationLogModel();
                oOperationLogModel.UserId = CustomerId;
                oOperationLogModel.BillId = 0;
                oOperationLogModel.TableName = DBTableName.DeliveryExpress;
                oOperationLogModel.OperateDate = DateTime.Now.ToString();
                oOperationLogModel.OperateType = OperationLogType.Create;
                oOperationLogModel.Contents = "刷新单号执行结果：" + re.ToString();
                oOperationLogModel.JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(oTable);
                CommonDALHelper.WriteOperateLog(oOperationLogModel, conn, null);
            }
            return re;
        }
        /// <summary>
        /// 优惠卷和积分抵消
        /// </summary>
        /// <param name="type"></param>
        /// <param name="WAYBILLID"></param>
        /// <param name="CustomerCouponId"></param>
        /// <param name="UserIntegral"></param>
        /// <param name="CustomerId"></param>
        /// <param name="DELIVERY"></param>
        /// <param name="Coupon"></param>
        /// <param name="PointsAmount"></param>
        public static void UserCouponAndIntergral(string type,string WAYBILLID,long? CustomerCouponId,int? UserIntegral, int? CustomerId,decimal? DELIVERY,decimal? Coupon, decimal? PointsAmount)
        {
            // Null arguments become 0. A null coupon id therefore still passes the > -1 check, and
            // only a negative id leaves coupon bindings untouched.
            CustomerCouponId = CustomerCouponId == null ? 0 : CustomerCouponId;
            UserIntegral = UserIntegral == null ? 0 : UserIntegral;
            CustomerId = CustomerId == null ? 0 : CustomerId;
            DELIVERY = DELIVERY == null ? 0 : DELIVERY;
            Coupon = Coupon == null ? 0 : Coupon;
            PointsAmount = PointsAmount == null ? 0 : PointsAmount;
            
            var status = "";
            string sql = "";
            if (CustomerCouponId > -1)
            {
                // Any coupon already on this waybill is released before the given coupon is bound,
                // so a waybill keeps at most the one chosen here.
                sql = sql + "update T_BD_CUSTOMER_COUPON set FWAYBILLID =0 where FWAYBILLID =@WaybillId;";
                sql = sql + "update T_BD_CUSTOMER_COUPON set FWAYBILLID=@WaybillId where FId=" + CustomerCouponId.ToString() + ";";
            }
            if (UserIntegral > 0)
            {
                // Earlier negative (deduction) point records for the waybill are removed first, so
                // repeated calls leave only the latest deduction of -UserIntegral.
                sql = sql + "delete from T_BD_POINTSRECORD where FWAYBILLID=@WaybillId and FINTEGRAL<0";//避免算两遍，只算最新的一遍
                sql = sql + string.Format("INSERT INTO [dbo].[T_BD_POINTSRECORD] ([FWAYBILLID] ,[FTOTAL]  ,[FINTEGRAL] ,[FCUSTOMERID],[FTYPE] ) " +
                         "VALUES (@WaybillId,0,-{0},{1},'抵扣'); ", UserIntegral, CustomerId);
            }
            // type only chooses an extra SET clause for the fee row. 余额付款 and unrecognized types
            // add nothing.
            if (type == "代收货款")
            {
                status = ",FPAYMENTSTATUS='已付款'";
                sql = sql + "update t_sal_waybill_fee set  FPAYMENTDATE=getdate() where fwaybillid=@WaybillId;";
            }
            else if (type == "水单审核")
            {
                status = ",FWRITEOFFSTATUS='水单审核中'";
            }
            else if (type == "余额付款")
            {
            }
            // Actual payment is the total minus coupon minus points, computed in SQL. For example,
            // total 100, coupon 10 and points 5 give 85.
            sql = sql + string.Format("update T_SAL_WAYBILL_FEE set FACTUALPAYMENT=FTOTALAMOUNT-{0}-{1} ,FCOUPON={2},FPointsAmount={3} {4}" +
                "  where FWAYBILLID =@WaybillId  ;", Coupon,PointsAmount,Coupon,PointsAmount,status);
            logger.Info("积分优惠卷以及更新费用表：入口：" + type+";执行sql"+ sql);
            int result;
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                result = Dapper.SqlMapper.Execute(conn, sql, param: new { WaybillId = WAYBILLID }, transaction: null, commandTimeout: null, commandType: null);
            }
            
        }

    }
}
