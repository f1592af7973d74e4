/*
 * Implements signing for delivery orders, along with lookups, total recalculation and summary
 * export for them. Each method opens its own SqlConnection from ConfigHelper.GetDBConnectionValue
 * and runs SQL through Dapper. The two sign-for methods write status changes inside a local
 * transaction and commit it. DeliveryOrderSignForBatchNumber then writes track rows after the
 * commit, so those rows are not covered by the transaction. The photo rows it stores in T_BD_FILE
 * are the ones QueryDeliveryOrderDetailById later reads back. Failures are logged through the
 * class logger and rethrown to the caller.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 派送运单服务
    /// </summary>
    public partial class DeliveryOrderDALHelper
    {
        /// <summary>
        /// 派送订单签收
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchDeliveryOrder"></param>
        /// <returns></returns>
        public static bool DeliveryOrderSignForBatchNumber(UserSession userSession, BatchDeliveryOrder batchDeliveryOrder)
        {
            // Stays false unless the final status update touches at least one row.
            bool status = false;
            // Declared outside the try block so the catch block can log whatever rows were loaded
            // before the failure.
            List<V_DeliveryOrderModel> ls = new List<V_DeliveryOrderModel>();
            SupportTrackModel supportTrackModel = new SupportTrackModel();
            try
            {
                // Number holds a comma-separated list of delivery order numbers, for example
                // "D1,D2".
                if (string.IsNullOrWhiteSpace(batchDeliveryOrder.Number))
                {
                    throw new Exception("请输入需要签收的单号");
                }

                // A null image list is rejected here. The one-to-ten count range is enforced
                // further down, after the orders have been looked up.
                if (batchDeliveryOrder.ImageList == null || batchDeliveryOrder.ImageList.Count < 0)
                {
                    throw new Exception("请传入签收图片");
                }

                // Parts are not trimmed, so "D1, D2" looks up " D2" and reports it as not found. A
                // repeated number such as "D1,D1" also fails: the loop below removes only one
                // copy, and the copy left over is reported as not found.
                List<string> lsNumber= batchDeliveryOrder.Number.Split(',').ToList();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Every command before Commit must pass this transaction. If an exception
                    // escapes before Commit, disposing the connection rolls back the uncommitted
                    // file, status and log writes.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    IDbTransaction transaction = conn.BeginTransaction();
                    // Dapper expands @Numbers into an IN list. Only rows already in Delivery
                    // status are returned. The left join supplies WaybillId from the waybill with
                    // the same number, or null when there is none.
                    string sql = $@"select sd.FID as Id  ,sd.FSTATUS as Status,sd.FNUMBER Number,sw.FID WaybillId from T_SAL_Deliver sd
                        left join T_SAL_WAYBILL sw on sw.FNUMBER=sd.FNUMBER                     
                        where sd.FNUMBER in @Numbers and sd.FSTATUS=@Status;";
                    ls = conn.Query<V_DeliveryOrderModel>(sql, new { Numbers = lsNumber.ToArray(), Status = DeliveryStatus.Delivery },transaction).ToList();
                    if (ls != null && ls.Count > 0)
                    {
                        string errorNumber = "";
                        // Each returned number is removed from lsNumber, so whatever is left was
                        // either missing or not in Delivery status. Example: input "D1,D2,D3"
                        // where D2 is already signed returns D1 and D3, leaving ["D2"], and D2 is
                        // reported as not found.
                        foreach (var item in ls)
                        {
                            lsNumber.Remove(item.Number);
                            if (item.Status != DeliveryStatus.Delivery)
                            {
                                errorNumber += item.Number;
                            }
                        }

                        if (lsNumber != null && lsNumber.Count > 0)
                        {
                            throw new Exception(string.Format("订单{0}未找到",string.Join(",",lsNumber.ToArray())));
                        }
                        if(!string.IsNullOrWhiteSpace(errorNumber))
                        {
                            throw new Exception(string.Format("派送中的订单才可以签收，订单{0}不是派送中", errorNumber));
                        }
                    }
                    else
                    {
                        // Reached when none of the numbers matched a row in Delivery status.
                        throw new Exception(string.Format("运单{0}未找到", batchDeliveryOrder.Number));
                    }


                    List<string> lsimg = batchDeliveryOrder.ImageList;
                    List<object> lsImgAll = new List<object>();
                    // The image count must be between 1 and 10 inclusive.
                    if (lsimg.Count < 1)
                    {
                        throw new Exception($"签收必须有一张图片才可以操作");
                    }
                    if (lsimg.Count > 10)
                    {
                        throw new Exception($"签收图片不可超过10张");
                    }
                    // Every image is attached to every order in the batch. For example, 3 images
                    // and 4 orders produce 12 file rows, each pointing at one order Id.
                    for (int i = 0; i < lsimg.Count; i++)
                    {
                        string img = lsimg[i];
                        for (int j = 0; j < ls.Count; j++)
                        {
                            var imgModel = new
                            {
                                TableDataId = ls[j].Id,
                                ImageUri = img,
                                ForTable = DBTableName.Deliver,
                                Type = FileType.SignFor
                            };
                            lsImgAll.Add(imgModel);
                        }
                    }

                    sql = $@"insert T_BD_FILE(TABLEDATAID,FORTABLE,FILEURL,TYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);";
                    // Given a list, Dapper runs the insert once for each element, all inside the
                    // transaction.
                    int result1 = conn.Execute(sql, lsImgAll, transaction);

                    string remark = "";
                    // When Remarks is given, the SET clause appends it to the existing
                    // FSIGNFORREMARKS, with a space before and after it.
                    if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.Remarks))
                    {
                        remark =",FSIGNFORREMARKS+=' '+@Remarks+' '";
                    }
                    // The ids come straight from the query, so the inlined IN list below holds
                    // only numeric text and is never empty, because ls has at least one row at
                    // this point.
                    List<long> lsId = ls.Select(s => s.Id.GetValueOrDefault()).ToList();
                    sql =$@"update T_SAL_DELIVER set FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId
                                                        ,FSTATUS=@Status {remark},FSIGNFORDATE=getdate(),FSIGNFORID=@ModifierId
                                                        where FId in({string.Join(",", lsId.ToArray())});";
                    // All matched orders move to SignFor in one statement, recording the current
                    // user and server time as the modifier and signer.
                    int result = conn.Execute(sql, new { ModifierId = userSession.UserId, Status = DeliveryStatus.SignFor, Remarks = batchDeliveryOrder.Remarks }, transaction);
                    status = result > 0;
                    if (status)
                    {
                        List<OperationLogModel> logModelList = new List<OperationLogModel>();

                        var lsNumberAll = ls.Select(s => s.Number).ToList();

                        // One log entry covers the whole batch. BillId is the first order's Id,
                        // and Contents lists every signed number.
                        logModelList.Add(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = lsId[0],
                            TableName = DBTableName.Deliver,
                            OperateDate =DateTime.Now.ToString(),
                            OperateType = OperationLogType.ContainerWaybillSignFor,
                            Contents =$"派送订单{string.Join(",", lsNumberAll.ToArray())}签收成功",
                            JsonData = "",
                            Remarks = ""
                        });
                        // The log is written in the same transaction, so it commits or rolls back
                        // together with the status change.
                        CommonDALHelper.WriteOperateLog_D(logModelList, conn, transaction);
                        logger.Info("派送订单签收成功，参数：" + JsonConvert.SerializeObject(batchDeliveryOrder) + ",查询得到信息：" + JsonConvert.SerializeObject(ls));
                        // Commit happens before the track writes below. A failure after this point
                        // is still logged and rethrown, but the signing stays committed.
                        transaction.Commit();
                        // Support info is read from the cache by this code. When it is null or its
                        // Id is not positive, no track rows or waybill tracks are written.
                        var supportInfo= CommonCache.GetSupportInfoBySupportInfoNumber("YPS");
                        List<long> faid=new List<long>();
                        foreach (var item in ls)
                        {
                            if(supportInfo!=null&& supportInfo.Id>0)
                            {
                                if(item.WaybillId>0)
                                {
                                    // Only orders that have a linked waybill contribute to the
                                    // waybill track batch.
                                    faid.Add(Convert.ToInt32(item.WaybillId));
                                }
                                if (item.Id>0)
                                {
                                    // Runs after the commit without a transaction, one insert per
                                    // order. The values are inlined, and the date is DateTime.Now
                                    // formatted in the current culture.
                                    var deliverSql = $@"insert T_SAL_DELIVER_T(FDELIVERID,FTRACKID,FCREATERID,FCREATEDATE)
                                             values({item.Id} ,{supportInfo.Id},{userSession.UserId},'{DateTime.Now.ToString()}');";

                                    if (!string.IsNullOrWhiteSpace(deliverSql))
                                        conn.Execute(deliverSql);
                                }
                            }
                        }
                        // faid can only be non-empty when supportInfo was non-null with a positive
                        // Id, so supportInfo is non-null here.
                        if (faid != null && faid.Count > 0)
                        {
                            supportTrackModel = new SupportTrackModel();
                            supportTrackModel.TrackId = supportInfo.Id;
                            supportTrackModel.ids = string.Join(",", faid.ToArray());
                            supportTrackModel.CreateDate = DateTime.Now.ToString();
                            supportTrackModel.Remarks = batchDeliveryOrder.Remarks;
                            // Passes the comma-joined waybill ids and the sign-for remarks to
                            // TrackDALHelper.BatchAddWayBillTrack as a single batch.
                            TrackDALHelper.BatchAddWayBillTrack(supportTrackModel, userSession);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the request and the rows loaded so far, then rethrows so the caller
                // receives the original message.
                logger.Info("派送订单签收失败，参数：" + JsonConvert.SerializeObject(batchDeliveryOrder) + ",查询得到信息：" + JsonConvert.SerializeObject(ls) + ",错误：" + ex.Message);
                throw ex;
            }
            return status;
        }

        /// <summary>
        /// 派送订单签收
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchDeliveryOrder"></param>
        /// <returns></returns>
        public static bool BatchDeliveryOrderSignFor(UserSession userSession, BatchDeliveryOrder batchDeliveryOrder)
        {
            bool status = false;
            V_DeliveryOrderModel model = new V_DeliveryOrderModel();
            SupportTrackModel supportTrackModel = new SupportTrackModel();
            try
            {
                // Ids is a comma-separated list of delivery order ids rather than numbers.
                if (string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids))
                {
                    throw new Exception("请选择需要签收的单号");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    IDbTransaction transaction = conn.BeginTransaction();
                    // long.Parse throws FormatException for any blank or non-numeric part, for
                    // example "1,,2", and the request then fails in the catch block.
                    var ids = batchDeliveryOrder.Ids.Split(',').Select(long.Parse).ToList();
                    // Unlike the number-based method, this query applies no status filter, so
                    // orders in any status can be signed.
                    string sql = $@"select sd.FID as Id  ,sd.FSTATUS as Status,sd.FNUMBER Number
                                               from T_SAL_Deliver sd
                                                left join T_BD_SUPPORTINFO psbs on sd.FDeliveryMethodId=psbs.FID --派送方式
                                                where sd.FId in @Ids;";
                    var ls = conn.Query<V_DeliveryOrderModel>(sql, new { Ids = ids }, transaction).ToList();
                    // Proceeds if at least one id matched. Ids that match no row are skipped
                    // without an error, because the update below filters on the same id list.
                    if (ls.Count > 0)
                    {
                        sql = $@"update T_SAL_Deliver set FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId
                                                        ,FSTATUS=@Status ,FSIGNFORDATE=getdate(),FSIGNFORID=@ModifierId
                                                        where FID in @Ids;";
                        // Sets only status, modifier and sign-for fields. No photos or remarks are
                        // stored on this path.
                        int result = conn.Execute(sql, new { ModifierId = userSession.UserId, Status = DeliveryStatus.SignFor, Ids = ids }, transaction);
                        status = result > 0;
                        // Commits straight after the update, before any logging.
                        transaction.Commit();
                        if (status)
                        {
                            // One log entry is written per order, and its BillId and Contents use
                            // the order Id rather than its number.
                            foreach (var item in ls)
                            {
                                supportTrackModel.WayBillId= item.Id;
                                List<OperationLogModel> logModelList = new List<OperationLogModel>();
                                logModelList.Add(new OperationLogModel
                                {
                                    UserId = userSession.UserId,
                                    BillId = item.Id,
                                    TableName = DBTableName.Deliver,
                                    OperateDate = DateTime.Now.ToString(),
                                    OperateType = OperationLogType.ContainerWaybillSignFor,
                                    Contents = $"派送订单{item.Id}签收成功",
                                    JsonData = "",
                                    Remarks = ""
                                });
                                CommonDALHelper.WriteOperateLog_D(logModelList, conn, transaction);
                                logger.Info("派送订单签收成功，参数：" + JsonConvert.SerializeObject(batchDeliveryOrder) + ",查询得到信息：" + JsonConvert.SerializeObject(ls));
                            }
                        }
                    }
                    else
                    {
                        throw new Exception($"运单未找到");
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the request and the error message, then rethrows the exception to the
                // caller.
                logger.Info("派送订单签收失败，参数：" + JsonConvert.SerializeObject(batchDeliveryOrder) + ",查询得到信息：" + JsonConvert.SerializeObject(model) + ",错误：" + ex.Message);
                throw ex;
            }
            return status;
        }

        /// <summary>
        /// 汇总
        /// </summary>
        /// <param name="Id"></param>
        public static void SummaryOrderVolume(long Id)
        {
            // Runs outside any transaction and ignores the affected-row count.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {

                // Recalculates quantity, weight and volume on delivery row Id by summing the
                // T_SAL_DeliveryORDER_V rows whose FWAYBILLID equals that row's FID. Weight and
                // volume are converted to decimal(23,3). ISNULL turns a missing set of rows into
                // 0, so a delivery with no lines ends up with 0 in all three fields.
                int result = conn.Execute($@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_DeliveryORDER_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_DeliveryORDER_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_DeliveryORDER_V e where e.FWAYBILLID=t1.FID),0)
                                                        from T_SAL_Deliver t1 where t1.FID=@Id;
                                                       ", new { Id = Id });
            }

        }

        /// <summary>
        /// Loads an image file from disk and returns it as a new Bitmap.
        /// </summary>
        public static Bitmap ReadImageFile(string path)
        {
            FileStream fs = File.OpenRead(path);
            int filelength = 0;
            // The length is cast to int, so the whole file has to fit in one byte array.
            filelength = (int)fs.Length; //获得文件长度 
            byte[] image = new byte[filelength]; //建立一个字节数组 
            fs.Read(image, 0, filelength); //把数据读入字节数组 

            // Decodes the image from an in-memory copy of the bytes rather than from the file
            // stream itself.
            System.Drawing.Image result1 = System.Drawing.Image.FromStream(new MemoryStream(image));
            fs.Close();

            // The Bitmap(Image) constructor creates a new bitmap from the decoded image, so the
            // caller receives a separate Bitmap object.
            return new System.Drawing.Bitmap(result1);
        }

        /// <summary>
        /// 通过派送订单id查询图片详情
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static object QueryDeliveryOrderImgById(DeliveryOrderModel model, UserSession user)
        {
            try
            {
                // The lookup is by model.Number, a waybill number, not by an id.
                if (string.IsNullOrWhiteSpace(model.Number))
                {
                    throw new Exception("请传入运单号");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                     // Collects express images through the waybill's express links. Because every
                     // join is a left join, a waybill that has no express images still yields one
                     // row with an empty string, while an unknown number yields an empty list.
                     string sql = $@"select  isnull(e.FIMAGEURI,'') ImageUri 
                                                 from  T_SAL_WAYBILL b 
                                                 left join T_SAL_WAYBILL_E c on c.FWAYBILLID=b.FID
                                                 left join T_SAL_DELIVERYEXPRESS d on c.FEXPRESSID=d.FID
                                                 left join T_SAL_DELIVERYEXPRESS_I e on e.FEXPRESSID=d.FID
                                               where b.FNUMBER=@number;";
                    List<string> lsImg = conn.Query<string>(sql, new { number = model.Number }).ToList();

                     // Waybill images from T_SAL_WAYBILL_I, with the same empty-string and
                     // empty-list behaviour as the express query.
                     sql = $@"select  isnull(c.FIMAGEURI,'')  from  T_SAL_WAYBILL b 
                                               left join T_SAL_WAYBILL_I c on c.FWAYBILLID=b.FID
                                               where b.FNUMBER=@number;";
                    List<string> lsWaybillImages = conn.Query<string>(sql, new { number = model.Number }).ToList();
                    // Both lists are returned together in one anonymous object, with waybill
                    // images first and delivery images second.
                    var reObj = new {
                        WayBillImgList = lsWaybillImages,
                        DeliveryImgList = lsImg
                    };

                    return reObj;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 通过派送订单id查询详情
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static V_DeliveryOrderModel QueryDeliveryOrderDetailById(string Id)
        {
            V_DeliveryOrderModel ls = new V_DeliveryOrderModel();
            try
            {
                // Id is the delivery row's FID, passed as a string and sent as a query parameter.
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("请传入运单号");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Each isnull takes the delivery row's own value first and falls back to the
                    // container-waybill line. That line is found through the waybill with the same
                    // number and the container whose inside number equals the delivery's container
                    // number. Example: sd.FQTY null and scw.FQTY 12 gives QTY 12.
                    string sql = $@"select sd.FID Id,sd.FSTATUS Status,sd.FNUMBER Number,isnull(sd.FVOLUME, scw.FDELIVERVOLUME) DeliverVolume,isnull(sd.FISSHOWADDRESS, scw.FISSHOWADDRESS) IsShowAddress
                                           ,isnull(sd.FQTY,scw.FQTY) as QTY,isnull(sd.FWeight,scw.FWeight) Weight,isnull(sd.FMARKS,sw.FMARKS) Marks,sd.FSOURCENUMBER SourceNumber
                                            --,ForbidStatus,ForbidderName,Forbiddate
                                            ,mbs.FNAME ModiferName,Convert(nvarchar,sd.FModifyDate,20) ModifyDate,cbs.FNAME CreaterName,Convert(nvarchar,sd.FCREATEDATE,20) CreateDate
                                            ,sd.FShipToCountry ShipToCountry,cbsi.FNAME ShipToCountryName ,sd.FSHIPTOSTATE ShipToState,sd.FSHIPTOCITY ShipToCity,sd.FSHIPTOADDR ShipToADDR
                                            ,sd.FSHIPTOCONTACT ShipToContact,sd.FSHIPTOTEL ShipToTel,sd.FShipToPostCode ShipToPostCode,sd.FREMARKS Remarks
                                            ,Convert(nvarchar,sd.FSTORAGEDATE,20) StorageDate--,bsd.FNAME StartDeliveryName,Convert(nvarchar,sd.FSTARTDELIVERYDATE,20) StartDeliveryDate
                                            --,bsa.FNAME AbnormalName,Convert(nvarchar,sd.FAbnormalDATE,20) AbnormalDate,bsq.FNAME SignForName,Convert(nvarchar,sd.FSignForDATE,20) SignForDate
                                            --,psbs.FNAME DeliveryMethodName ,FDeliveryMethodId DeliveryMethodId,FPARTITIONAREA PartitionArea,sd.FISDEDUCTION IsDeduction
                                            ,sd.FContainerNo as ContainerNo,sd.FCOMPANYID CompanyId ,Convert(nvarchar,sd.FPICKUPTIME,20) PickUpTime
                                            ,sd.FORDERTYPE OrderType
                                            from T_SAL_Deliver sd
                                            left join T_BD_STAFF cbs on sd.FCREATERID=cbs.FId --创建人
                                            left join T_BD_STAFF mbs on sd.FMODIFIERID=mbs.FId --修改人
                                            left join T_BD_SUPPORTINFO cbsi on sd.FShipToCountry=cbsi.FID --收件人国家
                                            left join T_SAL_WAYBILL sw on sw.FNUMBER=sd.FNUMBER
											left join T_SAL_CONTAINER sc on sc.FINSIDENO=sd.FCONTAINERNO
											left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID and scw.FCONTAINERID=sc.FID
                                            --left join T_BD_STAFF bsa on sd.FABNORMALID=bsa.FId --异常操作人
                                            --left join T_BD_STAFF bsd on sd.FSTARTDELIVERYID=bsd.FId --开始派送
                                            --left join T_BD_STAFF bsq on sd.FSIGNFORID=bsq.FId --签收
                                            --left join T_BD_SUPPORTINFO psbs on sd.FDeliveryMethodId=psbs.FID --派送方式
                                                where  sd.FId=@Id  order by sd.FId desc;";
                    // Returns null when no row matches. In that case null is returned to the
                    // caller instead of an empty model.
                    ls = conn.QueryFirstOrDefault<V_DeliveryOrderModel>(sql, new { Id = Id });
                    if (ls != null)
                    {
                        if (ls != null && ls.Id > 0)
                        {
                            // These literals must match the values DeliveryOrderSignForBatchNumber
                            // writes through DBTableName.Deliver and FileType.SignFor, or the
                            // signing photos will not appear in OrderPhotos.
                            sql = $@"select a.FID as Id,a.FILEURL as ImageUri,a.TABLEDATAID from T_BD_FILE a  
                                        where a.TABLEDATAID=@Id and FORTABLE='T_SAL_DELIVER' and TYPE='SignFor' ;";
                            ls.OrderPhotos = conn.Query<DeliveryOrderPhotoModel>(sql, new { Id = ls.Id }).ToList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ls;
        }

        /// <summary>
        /// 派送中订单导出派送单汇总
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string ExportSendListSummary(UserSession userSession, BatchDeliveryOrder batchDeliveryOrder)
        {
            string filePath = "";
            try
            {
                string customerCode = "";
                List<long> ids = new List<long>();
                // Orders are chosen by an id list or by a container number. When both are given,
                // the container filter replaces the id filter because it is assigned second.
                if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids))
                {
                    ids = batchDeliveryOrder.Ids.Split(',').Select(long.Parse).ToList();
                    customerCode = $"sd.FID in @Ids";
                }
                if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.ContainerNo))
                {
                    customerCode = $"sd.FCONTAINERNO = @ContainerNo";
                }
                if (string.IsNullOrWhiteSpace(customerCode))
                {
                    throw new Exception("请选择要导出的派送订单");
                }
                List<V_DeliveryOrderModel> ls = new List<V_DeliveryOrderModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string exportFileRoot = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string exportPath = exportFileRoot + "\\" + ExportFilePath.ExportPath;
                    string templatePath = exportFileRoot + "\\" + ExportFilePath.DeliverySendListSummaryTemplate;
                    // In container mode the container template is used, and LoginType on the
                    // caller's session object is set before it is passed to the Excel export.
                    if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.OperationType) && batchDeliveryOrder.OperationType == "柜子导派送单汇总")
                    {
                        templatePath = exportFileRoot + "\\" + ExportFilePath.DeliveryContainerSendListSummaryTemplate;
                        userSession.LoginType = "柜子";
                    }
                    // FileHelper.DeleteSpecialDirectoryData is called on the export folder with 5
                    // before the new file is written.
                    FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                    string sql = "";
                    // Uses the same fallbacks to the container-waybill line as the detail query,
                    // and also adds goods name, urgency, external container number and unloading
                    // date.
                    sql = $@"select sd.FID Id,sd.FSTATUS Status,sd.FNUMBER Number,isnull(sd.FVOLUME, scw.FDELIVERVOLUME) DeliverVolume,isnull(sd.FISSHOWADDRESS, scw.FISSHOWADDRESS) IsShowAddress
                                            ,isnull(sd.FMARKS,sw.FMARKS) Marks,isnull(sd.FQTY,scw.FQTY) as QTY,isnull(sd.FWeight,scw.FWeight) Weight 
                                            ,mbs.FNAME ModiferName,Convert(nvarchar,sd.FModifyDate,20) ModifyDate,cbs.FNAME CreaterName,Convert(nvarchar,sd.FCREATEDATE,20) CreateDate
                                            ,sd.FShipToCountry ShipToCountry,cbsi.FNAME ShipToCountryName ,sd.FSHIPTOSTATE ShipToState,sd.FSHIPTOCITY ShipToCity,sd.FSHIPTOADDR ShipToADDR
                                            ,sd.FSHIPTOCONTACT ShipToContact,sd.FSHIPTOTEL ShipToTel,sd.FShipToPostCode ShipToPostCode,{(userSession.LoginCompany == "示例物流" ? "sd.FREMARKS" : "sd.FREMARKS")} Remarks
                                            ,Convert(nvarchar,sd.FSTORAGEDATE,20) StorageDate,isnull(sd.FGOODSNAME,sw.FGOODSNAME) GoodsName
                                            ,sd.FCONTAINERNO as ContainerNo,isnull(sd.FUrgentLevel,99) UrgentLevel,sc.FExternalNO ExternalNO
                                            ,Convert(nvarchar,sd.FUnloadingDate,20) UnloadingDate
                                            from T_SAL_DELIVER sd
                                            left join T_BD_STAFF cbs on sd.FCREATERID=cbs.FId --创建人
                                            left join T_BD_STAFF mbs on sd.FMODIFIERID=mbs.FId --修改人
                                            left join T_BD_SUPPORTINFO cbsi on sd.FShipToCountry=cbsi.FID --收件人国家
											left join T_SAL_WAYBILL sw on sw.FNUMBER=sd.FNUMBER
											left join T_SAL_CONTAINER sc on sc.FINSIDENO=sd.FCONTAINERNO
											left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID and scw.FCONTAINERID=sc.FID
                                            where {customerCode} order by isnull(sd.FUrgentLevel,99), sd.FId desc";
                    // Both parameters are always supplied, and the one not named in the filter is
                    // ignored.
                    ls = conn.Query<V_DeliveryOrderModel>(sql, new { Ids = ids, ContainerNo = batchDeliveryOrder.ContainerNo }).ToList();
                    // The file name carries a millisecond timestamp, for example
                    // 派送单汇总_20240101120000123.xlsx, to tell exports apart.
                    filePath = "派送单汇总_" + $"{DateTime.Now.ToString("yyyyMMddHHmmssfff")}.xlsx";
                    if (batchDeliveryOrder.OperationType == "柜子导派送单汇总")
                    {
                        // Container mode names the file after the first row's container number
                        // after ExcelHeper.RemoveSpecialCharacter. This needs at least one row: an
                        // empty result raises ArgumentOutOfRangeException, which is caught and
                        // rethrown.
                        filePath = "派送单汇总_" + ExcelHeper.RemoveSpecialCharacter(ls[0].ContainerNo, "-") + "_" + $"{DateTime.Now.ToString("yyyyMMddHHmmssfff")}.xlsx";
                    }

                    // The workbook is written to exportPath\filePath from the chosen template,
                    // using the session and the queried rows.
                    string result = ExcelHeper.ExportDeliverySendListSummary(userSession, templatePath, $@"{exportPath}\{filePath}", ls);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Returns only the file name. The file itself sits under the configured export folder.
            return filePath;
        }
    }
}
