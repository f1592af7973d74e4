/*
 * Exports an incoming list of waybills for selected containers to an Excel workbook, reads and
 * saves each waybill's share of a container fee, unbinds a fee from a payment request, and lists,
 * replaces and zips the files attached to a container. Each database method opens its own
 * SqlConnection from the configured connection string, runs Dapper queries on it and lets
 * exceptions reach the caller. Both export methods write into one export directory under the
 * configured root, prune it through FileHelper.DeleteSpecialDirectoryData first, and return a file
 * name relative to that directory. StartDistribution and CabinetUploadFile group their writes in
 * one transaction committed after the last step. CombineInsideDirectory keeps every downloaded
 * file path inside the zip staging folder.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 柜子表数据访问层
    /// </summary>
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 导出入仓清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string ExportPackingIncoming(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // Set only once rows are found. Every other path throws, so a returned name is never
            // empty.
            string fileName = "";
            //柜子的查询条件
            string cabinetWhere = " 1=1 ";
            // Filter for the first union branch (T_SAL_CABINETWAYBILL, alias a), matching its
            // FCONTAINERNO against the same inside numbers. The " 1=1 " start lets each clause be
            // appended with " and ".
            string containerWhere = " 1=1 ";
            try
            {
                // An empty selection is rejected before any connection or file work happens.
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                // Joined and split again, so ["C1","C2"] becomes "C1,C2" and then the array
                // {"C1","C2"}. An entry holding a comma turns into several values. The quoted form
                // innerStickerWhere, C1','C2, is used only in the error message.
                string stickerNoStr = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                //表示筒数据连接字符
                string innerStickerWhere = stickerNoStr.Replace(",", "','");
                string[] insideNOList = stickerNoStr.Split(',');
                // Dapper expands "in @InsideNOList" into one parameter per array element, so the
                // numbers are sent as values, not as SQL text.
                cabinetWhere += " and sc.FINSIDENO in @InsideNOList ";
                containerWhere += " and a.FCONTAINERNO in @InsideNOList ";
                // The connection is not opened here. Dapper opens a closed connection for the
                // query and closes it again.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //设置导出文件存放根目录路径
                    string fileTopDirectoryPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    //Asn文件存放的目录，注意，配置在目录最底层
                    string exportDirectoryPath = $"{fileTopDirectoryPath}\\{ExportFilePath.ExportPath}";
                    //Asn模板文件所在的目录
                    string exportTempDirectoryPath = $"{fileTopDirectoryPath}\\{ExportFilePath.ExportPackingIncomingTemplate}";
                    //删除导出文件夹内所有5分钟前的N天前文件      
                    FileHelper.DeleteSpecialDirectoryData(exportDirectoryPath, 5);
                    List<PackingIncoming> packingIncomings = new List<PackingIncoming>();
                    // The first branch takes waybills already forecast ('已预报') for the containers.
                    // The second takes waybills loaded into completed containers created within
                    // the last 93 days. The left join to T_SAL_CABINETWAYBILL, with "scwb.FID is
                    // null", drops any waybill that already has a forecast row, matched on
                    // container number and FDONO equal to the waybill FID as text. State comes
                    // from the postcode range table. Result column names come from the first
                    // select, and UNION also removes duplicate rows.
                    string sql = string.Format(@"select a.FDONO StickerNo,FCUSTNAME Cust,a.FEXTERNALNO ContainerNo,a.FCONTAINERNO ReferenceNo,a.FSTATUS Status
,FMARKNO Marking,a.FCTN Qty,a.FCBM M3,a.FWEIGHTA KGS,a.FADDRESS Area,a.FSTATE State,a.FPOSTCODE PC ,a.FREMARKS Remark
  from T_SAL_CABINETWAYBILL a where a.FSTATUS='已预报' and {0}
union 
select sw.FNUMBER StickerNo,'' Cust,sc.FEXTERNALNO ContainerNo,sc.FINSIDENO ReferenceNo,'' Status,sw.FMARKS FMARKNO,
scw.FQTY Qty,scw.FVOLUME M3,scw.FWEIGHT KGS,sw.FADDRESS FADDRESS ,bps.FSTATENAME FSTATE,sw.FPOSTCODE FPOSTCODE,sw.FREMARKS Remark
 from T_SAL_CONTAINER sc left join T_SAL_CONTAINER_W scw on scw.FCONTAINERID=sc.FID
left join T_SAL_WAYBILL sw on sw.FID=scw.FWAYBILLID 
left join T_SAL_CABINETWAYBILL scwb on scwb.FCONTAINERNO=sc.FINSIDENO and scwb.FDONO=convert(varchar,sw.FID)
left join T_BD_POSTCODE_STATE bps on bps.FPOSTCODEEND >=sw.FPOSTCODE and bps.FPOSTCODESTART <=sw.FPOSTCODE
where sc.FSTATUS='已完成' and scwb.FID is null and DateDiff(dd,sc.FCREATEDATE,getdate())<=93  and {1}", containerWhere, cabinetWhere);
                    // Dapper maps each column alias onto the PackingIncoming property of the same
                    // name.
                    packingIncomings = conn.Query<PackingIncoming>(sql, new { InsideNOList = insideNOList }).ToList();
                    if (packingIncomings.Count > 0)
                    {
                        // The name carries a yyyyMMddHHmmss stamp, so two exports in the same
                        // second get the same name.
                        fileName = "Incoming_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                        // Fills the workbook from the template directory and writes it into the
                        // export directory. The caller gets only the bare name back and must
                        // resolve it against that directory.
                        var excelResult = ExcelHeper.ExportPackingIncoming(userSession, exportTempDirectoryPath, string.Format("{0}\\{1}", exportDirectoryPath, fileName), packingIncomings);

                    }
                    else
                    {
                        // Thrown when neither union branch returns a row, naming the selected
                        // containers.
                        throw new Exception($"{innerStickerWhere}等未选择任何运单，不能打印清单！！");
                    }
                }
                return fileName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 获取导出成本明细的数据
        /// </summary>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static List<DistributionModel> QueryDistributionList(UserSession oUserSession, DistributionModel distributionModel)
        {
            // Returned as the query left it; no matching rows give an empty list.
            List<DistributionModel> distributionModelList = new List<DistributionModel>();
            // A positive FeeId is required because every query below filters on b.FID.
            if (distributionModel == null || distributionModel.FeeId <= 0)
            {
                throw new Exception("请至少选择一条数据！");
            }
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // "未分摊" means not yet allocated: compute the shares live. Any other status
                    // reads the shares already saved in T_BD_DISTRIBUTION.
                    if (distributionModel.FtStatus == "未分摊")
                    {
                        // Subquery f sums volume and weight over every waybill line of the fee's
                        // container. When total weight divided by 500 exceeds total volume, weight
                        // is the basis, otherwise volume. Example: Weights 6000 and Volumes 10
                        // give 12 > 10, so weight is used. A waybill of 1500 then gets Proportion
                        // 0.25, DistributionVolume 3, and for a fee amount of 1000 a
                        // DistributionAmount of 250.
                        sql = $@"select b.FID as FeeId,c.FWAYBILLID as WayBillId, a.FINSIDENO as InsideNO,d.FNUMBER as WayBillNumber,d.FMARKS as Marks,e.FNAME as GoodsNatureName
					,c.FVOLUME as Volume ,c.FWEIGHT as Weight ,f.Weights   --,f.Volumes
                    ,case when (f.Weights/500)> f.Volumes then (f.Weights/500) else f.Volumes end as Volumes
                    ,case when (f.Weights/500)> f.Volumes then (c.FWEIGHT/500) else c.FVOLUME end as DistributionVolume
					,case when (f.Weights/500)> f.Volumes then c.FWEIGHT/f.Weights else c.FVOLUME/f.Volumes end as Proportion
                    ,b.FAMOUNT,b.FAMOUNT*(case when (f.Weights/500)> f.Volumes then c.FWEIGHT/f.Weights else c.FVOLUME/f.Volumes end) as DistributionAmount
					from T_SAL_CONTAINER a
	                left join T_SAL_CONTAINER_FEE b on a.FID=b.FCONTAINERID
					left join T_SAL_CONTAINER_W c on a.FID = c.FCONTAINERID
					left join T_SAL_WAYBILL d on d.FID = c.FWAYBILLID
					left join T_BD_SUPPORTINFO e on e.FID = d.FGOODSNATUREID
					left join (select t2.FID, SUM(FVOLUME) as Volumes ,SUM(FWEIGHT) as Weights 
						from T_SAL_CONTAINER t1 
						left join T_SAL_CONTAINER_FEE t2 on t1.FID=t2.FCONTAINERID
						left join T_SAL_CONTAINER_W t3 on t1.FID = t3.FCONTAINERID
						where t2.FID = {distributionModel.FeeId} group by t2.FID) f on f.FID = b.FID
					where 1=1 and  b.FID = {distributionModel.FeeId}";

                    }
                    else
                    {
                        // DistributionVolume and Proportion come from the saved T_BD_DISTRIBUTION
                        // row for the fee and waybill. DistributionAmount is recomputed from the
                        // current fee amount times the saved proportion. A waybill with no saved
                        // row gets nulls through the left join.
                        sql = $@"select b.FID as FeeId,c.FWAYBILLID as WayBillId, a.FINSIDENO as InsideNO,d.FNUMBER as WayBillNumber,
					d.FMARKS as Marks,e.FNAME as GoodsNatureName
					,f.Volumes,f.Weights
					,c.FVOLUME as Volume ,c.FWEIGHT as Weight 
					,g.FVOLUME as DistributionVolume,g.FPROPORTION as Proportion
                    ,b.FAMOUNT,b.FAMOUNT*g.FPROPORTION as DistributionAmount
					from T_SAL_CONTAINER a
	                left join T_SAL_CONTAINER_FEE b on a.FID=b.FCONTAINERID
					left join T_SAL_CONTAINER_W c on a.FID = c.FCONTAINERID
					left join T_SAL_WAYBILL d on d.FID = c.FWAYBILLID
					left join T_BD_SUPPORTINFO e on e.FID = d.FGOODSNATUREID
					left join (select t2.FID, SUM(t3.FVOLUME) as Volumes ,SUM(t3.FWEIGHT) as Weights 
						from T_SAL_CONTAINER t1 
						left join T_SAL_CONTAINER_FEE t2 on t1.FID=t2.FCONTAINERID
						left join T_SAL_CONTAINER_W t3 on t1.FID = t3.FCONTAINERID
						where t2.FID = {distributionModel.FeeId} group by t2.FID) f on f.FID = b.FID
					left join T_BD_DISTRIBUTION g on g.FCONTAINERFEEID = b.FID and g.FWAYBILLID = c.FWAYBILLID
					where 1=1 and  b.FID = {distributionModel.FeeId}";
                    }

                    // One row per waybill line of the fee's container, mapped by column alias onto
                    // DistributionModel.
                    distributionModelList = conn.Query<DistributionModel>(sql).ToList();
                }
                return distributionModelList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 保存分摊数据
        /// </summary>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static bool StartDistribution(UserSession oUserSession, StartDistributionModel startDistributionModel)
        {
            // Becomes true as soon as one row has been written, so it is true whenever the list
            // was non-empty and nothing threw.
            bool result = false;
            if (startDistributionModel == null || startDistributionModel.distributionModelList.Count <= 0)
            {
                throw new Exception("请至少选择一条数据！");
            }
            try
            {
                IDbTransaction oTran = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // SqlClient requires every command run on a connection with a pending
                    // transaction to carry that transaction. That is why oTran is passed to each
                    // Query and Execute below.
                    oTran = conn.BeginTransaction();
                    // Each waybill row is replaced in turn, delete then insert. All rows are
                    // written in one transaction, so a failure partway changes nothing.
                    foreach (var item in startDistributionModel.distributionModelList)
                    {
                        //查询是否存在分摊数据
                        sql = $@"select FID,FCONTAINERFEEID, FWAYBILLID,FDISTRIBUTIONVOLUME,FPROPORTION 
                        from T_BD_DISTRIBUTION where FCONTAINERFEEID = { item.FeeId} and FWAYBILLID = {item.WayBillId}";

                        // Checks for an earlier saved allocation of this fee to this waybill.
                        var distributionModel = conn.Query<DistributionModel>(sql, null, oTran).ToList();

                        if (distributionModel.Count > 0)
                        {
                            //先删除分摊控本明细数据
                            sql = $@"delete T_BD_DISTRIBUTION 
                                      where FCONTAINERFEEID = {item.FeeId} and FWAYBILLID = {item.WayBillId}";

                            // Removes the earlier rows so the insert below leaves exactly one
                            // allocation per fee and waybill.
                            int res = conn.Execute(sql, null, oTran);
                        }

                        //重新添加分摊数据
                        sql = $@"insert T_BD_DISTRIBUTION 
                            (FCONTAINERFEEID, FWAYBILLID,FDISTRIBUTIONVOLUME,FPROPORTION,FVOLUME,FWEIGHT,FTOTALVOLUME,FTOTALWEIGHT) 
                            values ({item.FeeId},{item.WayBillId},{item.DistributionVolume},{item.Proportion},{item.Volume},{item.Weight},{item.Volumes},{item.Weights})";

                        // Stores the allocation volume and proportion together with the waybill's
                        // own volume and weight and the container totals.
                        conn.Execute(sql, null, oTran);

                        result = true;
                    }
                    // There is no explicit Rollback. If any statement throws, the using block
                    // disposes the connection before Commit runs, and SQL Server rolls the open
                    // transaction back.
                    oTran.Commit();
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 删除费用明细的付款申请费用绑定
        /// </summary>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static bool DeletePaymentReqyestFeeData(UserSession oUserSession, PrintRequestPayment requestPayment)
        {
            bool result = false;
            // A zero FEEID is rejected. FPAYMENTREQUESTID is not checked and goes straight into
            // the lookup.
            if (requestPayment == null || requestPayment.FEEID == 0)
            {
                throw new Exception("请至少选择一条数据！");
            }
            try
            {
                IDbTransaction oTran = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //根据id和付款申请id查询是否存在数据
                    var sql = $@"select FID,FCONTAINERID,FFEETYPEID,FCURRENCYID,FEXCHANGERATE,	FAMOUNT,	
                        FPAYMENTMETHOD,	FSERVIECEID,	FREMARKS,	FPAYSTATUS, FSUPPLIERID,	FPAYMENTREQUESTID,	FMODE
						from T_SAL_CONTAINER_FEE a where FID = {requestPayment.FEEID} and FPAYMENTREQUESTID = {requestPayment.FPAYMENTREQUESTID}";
                    // A fee row is found only when both its id and its current payment request id
                    // match. A fee already moved to another request is left alone.
                    var requestPaymentModelList = conn.Query<PrintRequestPayment>(sql).ToList();

                    if (requestPaymentModelList.Count > 0)
                    {
                        // Setting FPAYMENTREQUESTID to 0 unbinds the fee. oTran is still null
                        // here, so the update runs on its own without a transaction.
                        sql = $@"update T_SAL_CONTAINER_FEE set FPAYMENTREQUESTID=0  where FID = {requestPaymentModelList[0].FID}  and FPAYMENTREQUESTID = {requestPaymentModelList[0].FPAYMENTREQUESTID} ";
                        int res = conn.Execute(sql, null, oTran);
                    }

                    // True whether or not a matching row was found and updated.
                    result = true;
                }

                return result;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// 查询柜子详情
        /// </summary>
        /// <param name="cabinetPhotoModel"></param>
        /// <returns></returns>
        public static List<CabinetPhotoModel> QueryCabinetPhoto(CabinetPhotoModel cabinetPhotoModel)
        {
            string sqlcommand = "";
            List<CabinetPhotoModel> cabinetPhotoModelList;
            string where = " 1=1 ";
            // InsideNO is required, although both queries look up only by ContainerId. It appears
            // in the not-found message.
            if (string.IsNullOrWhiteSpace(cabinetPhotoModel.InsideNO))
            {
                throw new Exception("柜号不允许为空！");
            }
            if (cabinetPhotoModel.ContainerId == null || cabinetPhotoModel.ContainerId <= 0)
            {
                throw new Exception("柜子Id不允许为空！");
            }


            // A comma-separated type list such as "A,B" is matched with an IN list that Dapper
            // expands from the split array. A single value uses plain equality.
            if (!string.IsNullOrWhiteSpace(cabinetPhotoModel.AnnexTypeNumber) && cabinetPhotoModel.AnnexTypeNumber.Contains(","))
            {
                where += " and  TYPE in @AnnexTypes";
            }
            else
            {
                // A blank type defaults to "CONTAINER". The default is written back into the
                // caller's model object.
                if (string.IsNullOrWhiteSpace(cabinetPhotoModel.AnnexTypeNumber))
                    cabinetPhotoModel.AnnexTypeNumber = "CONTAINER";
                where += " and TYPE=@AnnexTypeNumber";
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                //判断数据库是否已经打开，否则将其打开
                if (conn.State == ConnectionState.Closed)
                    conn.Open();
                // Confirms the container exists, so a bad id gives a clear error instead of an
                // empty list.
                sqlcommand = string.Format("select FID as Id from T_SAL_CONTAINER where FID=@ContainerId  ;");
                var container = CommonDALHelper.QueryData(sqlcommand, new { ContainerId = cabinetPhotoModel.ContainerId }).ToList();
                if (container == null || container.Count <= 0)
                {
                    var errormsg = string.Format("自编名称为{0}的柜子不存在！", cabinetPhotoModel.InsideNO);

                    throw new Exception(errormsg);
                }
                sqlcommand = string.Format(@"select TABLEDATAID as ContainerId,FILEURL as ImageUri ,TYPE AnnexTypeNumber
                                    from T_BD_FILE where {0} and TABLEDATAID=@Id and FORTABLE='T_SAL_CONTAINER';", where);
                // Both AnnexTypes and AnnexTypeNumber are supplied, so whichever clause the where
                // string holds finds its value.
                cabinetPhotoModelList = conn.Query<CabinetPhotoModel>(sqlcommand, new { Id = container[0].Id, AnnexTypes = cabinetPhotoModel.AnnexTypeNumber.Split(','), AnnexTypeNumber = cabinetPhotoModel.AnnexTypeNumber }).ToList();
            }
            return cabinetPhotoModelList;
        }

        /// <summary>
        /// 柜子上传文件
        /// </summary>
        /// <param name="cabinetPhotoModel"></param>
        /// <returns></returns>
        public static bool CabinetUploadFile(UserSession userSession, CabinetPhotoModel cabinetPhotoModel)
        {
            bool result = false;
            try
            {
                // The update is keyed on ContainerId alone. InsideNO is used only in messages.
                if (cabinetPhotoModel.ContainerId == null || cabinetPhotoModel.ContainerId <= 0)
                {
                    throw new Exception("请传入需要上传文件的自编名称Id！");
                }
                // Only a null list is rejected here. An empty list passes on to the check inside
                // the transaction.
                if (cabinetPhotoModel.ImageList == null || cabinetPhotoModel.ImageList.Count < 0)
                {
                    throw new Exception("请传入文件");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // The delete, the insert and the operation log below all run in this one
                    // transaction.
                    IDbTransaction oTran = conn.BeginTransaction();

                    //根据批次信息获取柜子列表
                    var sqlcommand = string.Format(@"select FID as Id ,FInsideNO as InsideNO ,FSTATUS as Status,FREMARKS Remarks from T_SAL_CONTAINER 
                                                where FId = @ContainerId ;");
                    // Loads the container inside the transaction. Its Id and InsideNO feed the
                    // file rows and the log.
                    var container = conn.Query<ContainerModel>(sqlcommand, new { ContainerId = cabinetPhotoModel.ContainerId }, oTran).FirstOrDefault();
                    if (container == null)
                    {

                        throw new Exception(string.Format("自编名称{0}未找到", cabinetPhotoModel.InsideNO));
                    }
                    else
                    {
                        #region 更新照片信息

                        List<string> imageList = cabinetPhotoModel.ImageList;
                        List<object> paramobj = new List<object>();
                        //影响行数统计
                        int res = 0;

                        // An empty list is allowed only when FormNO is "删除". That call then only
                        // deletes the existing files of the type.
                        if (imageList.Count < 1 && cabinetPhotoModel.FormNO != "删除")
                        {

                            throw new Exception(string.Format("上传文件必须有文件路径才可以操作"));
                        }
                        //把原来的送货回复图片删除
                        sqlcommand = "delete T_BD_FILE where TABLEDATAID=@TableDataId and FORTABLE='T_SAL_CONTAINER' and TYPE=@Type;";
                        // Files of the same TYPE for this container are deleted first, so an
                        // upload replaces that type's set instead of adding to it. A null type is
                        // sent as "".
                        res = conn.Execute(sqlcommand, new { TableDataId = container.Id, Type = cabinetPhotoModel.AnnexTypeNumber ?? "" }, oTran);
                        //整理送货回复图片数据
                        if (imageList != null && imageList.Count > 0)
                        {
                            // Builds one parameter object per URI, all with the same container id,
                            // table name and type.
                            for (int i = 0; i < imageList.Count; i++)
                            {
                                string imageUri = imageList[i];
                                var param = new { TableDataId = container.Id, ImageUri = imageUri, ForTable = "T_SAL_CONTAINER", Type = cabinetPhotoModel.AnnexTypeNumber };
                                paramobj.Add(param);
                            }
                            //执行送货回复图片的入库操作
                            sqlcommand = string.Format("insert T_BD_FILE(TABLEDATAID,FORTABLE,FILEURL,TYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);");
                            // Given a list, Dapper runs the insert once per element and returns
                            // the summed affected row count.
                            res = conn.Execute(sqlcommand, paramobj, oTran);
                        }
                        // After an upload, res counts inserted rows. In delete-only mode it counts
                        // deleted rows, so deleting from an empty type returns false even though
                        // the commit succeeds.
                        result = res > 0 ? true : false;
                        #endregion
                        #region  操作记录
                        List<OperationLogModel> operaLogList = new List<OperationLogModel>();
                        // Records who attached files to which container and keeps the full request
                        // as JSON.
                        operaLogList.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = container.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.ReceiptPhotograph,
                            Contents = string.Format("自编名称{0}拍照成功", container.InsideNO.Trim()),
                            JsonData = JsonConvert.SerializeObject(cabinetPhotoModel),
                            Remarks = ""
                        });
                        // Written on the same connection and transaction, so the log commits or
                        // disappears together with the file changes.
                        CommonDALHelper.WriteOperateLog_E(operaLogList, conn, oTran);
                        #endregion

                        // Committed only when the container exists. Every failure path throws
                        // before this line.
                        oTran.Commit();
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
        /// 柜子下所有图片
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string DownloadCabinetAllFile(UserSession userSession, ContainerModel containerModel)
        {
            string filename = "";
            try
            {
                // A missing or non-positive container id is rejected before any file work.
                if (containerModel == null || containerModel.Id == null || containerModel.Id <= 0)
                {
                    throw new Exception("请至少选择一个批次！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    List<ContainerSendModel> containerSendModelList = new List<ContainerSendModel>();
                    //设置导出文件存放根目录路径
                    string fileTopDirectoryPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    //Asn文件存放的目录，注意，配置在目录最底层
                    string exportDirectoryPath = $"{fileTopDirectoryPath}\\{ExportFilePath.ExportPath}";
                    //Asn模板文件所在的目录
                    string exportTempDirectoryPath = $"{fileTopDirectoryPath}\\{ExportFilePath.PackingListTemplate}";
                    //删除导出文件夹内所有5分钟前的N天前文件      
                    FileHelper.DeleteSpecialDirectoryData(exportDirectoryPath, 5);

                    string fileDirectory = "";

                    // Loads the container detail by id as a string. Its two collections supply the
                    // file URLs to download.
                    V_ContainerModel cereContainerModel = QueryContainerDetail(Convert.ToString(containerModel.Id), "");
                    if (cereContainerModel == null)
                    {
                        throw new Exception($"未找到所选择柜子的信息！");
                    }
                    List<string> fileUriList = new List<string>();
                    // A fresh staging folder per call, named from the inside number and a seconds
                    // timestamp under the export path.
                    string zipCerePath = $"{fileTopDirectoryPath}\\{ExportFilePath.ExportPath + "\\" + cereContainerModel.InsideNO + DateTime.Now.ToString("yyyyMMddHHmmss")}";
                    if (!Directory.Exists(zipCerePath))
                    {
                        Directory.CreateDirectory(zipCerePath);
                    }
                    // The zip name uses only the inside number, so repeated downloads of one
                    // container produce the same file name.
                    string zipName = $"{exportDirectoryPath}\\{string.Format("{0}.zip", cereContainerModel.InsideNO)}";

                    string CerefileName = cereContainerModel.InsideNO + "_装箱单_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    // Throws only when both collections are null or empty. A container with just
                    // photos or just files goes on.
                    if ((cereContainerModel.CabinetPhotoModelCollection == null || cereContainerModel.CabinetPhotoModelCollection.Count <= 0) && (cereContainerModel.FileCollection == null || cereContainerModel.FileCollection.Count <= 0))
                    {
                        throw new Exception($"所选柜子未上传文件！");
                    }
                    // Photos are saved into one subfolder per AnnexTypeNumber inside the staging
                    // folder.
                    foreach (var item in cereContainerModel.CabinetPhotoModelCollection)
                    {
                        string fileTypeDirectoryPath = CombineInsideDirectory(zipCerePath, item.AnnexTypeNumber);
                        if (!Directory.Exists(fileTypeDirectoryPath))
                        {
                            Directory.CreateDirectory(fileTypeDirectoryPath);
                        }
                        // The last URL segment is the file name. For ".../a%20b.jpg" the local
                        // file keeps "a%20b.jpg", while the decoded "a b.jpg" is passed to
                        // OSSHelper.GetObject as the object name.
                        string[] fileArray = item.ImageUri.ToString().Split('/');
                        string fileInfo = CombineInsideDirectory(fileTypeDirectoryPath, fileArray[fileArray.Length - 1]);
                        string fileName = HttpUtility.UrlDecode(fileArray[fileArray.Length - 1], System.Text.Encoding.UTF8);
                        bool result = OSSHelper.GetObject(fileName, fileInfo);
                    }
                    // Other attached files follow the same per-type folder layout as the photos.
                    foreach (var item in cereContainerModel.FileCollection)
                    {
                        string fileTypeDirectoryPath = CombineInsideDirectory(zipCerePath, item.AnnexTypeNumber);
                        if (!Directory.Exists(fileTypeDirectoryPath))
                        {
                            Directory.CreateDirectory(fileTypeDirectoryPath);
                        }
                        string[] fileArray = item.ImageUri.ToString().Split('/');
                        string fileInfo = CombineInsideDirectory(fileTypeDirectoryPath, fileArray[fileArray.Length - 1]);
                        string fileName = HttpUtility.UrlDecode(fileArray[fileArray.Length - 1], System.Text.Encoding.UTF8);
                        bool result = OSSHelper.GetObject(fileName, fileInfo);
                    }
                    if (!Directory.Exists(zipName))
                    {
                        File.Delete(zipName);
                    }

                    // With the default options the archive holds the contents of the staging
                    // folder, with type subfolders at its root, not the folder itself.
                    ZipFile.CreateFromDirectory(zipCerePath, zipName);
                    // Returns the name relative to the export directory. The staging folder is
                    // left in place for the next pruning pass.
                    filename = $"{cereContainerModel.InsideNO}.zip";
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return filename;
        }

        /// <summary>
        /// 拼接路径，并确认结果位于指定目录之内
        /// </summary>
        private static string CombineInsideDirectory(string baseDirectory, string relativePath)
        {
            // A trailing separator is added so that a base "C:\x\ab" does not also accept a
            // sibling path such as "C:\x\abc".
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd('\\', '/') + "\\";
            // GetFullPath resolves ".." segments, so a relative part like "..\..\name" resolves
            // outside the base and fails the check below.
            string fullPath = Path.GetFullPath($"{baseDirectory}\\{relativePath}");
            // The second test accepts a path that resolves to the base itself, e.g. relativePath
            // ".". Case is ignored, as Windows paths are case-insensitive.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) && !string.Equals(fullPath + "\\", basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("文件路径无效！");
            }
            return fullPath;
        }
    }
}
