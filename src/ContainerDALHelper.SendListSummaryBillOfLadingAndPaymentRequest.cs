/*
 * Builds Excel exports for shipping containers: a send list of grouped waybills for selected
 * containers, a delivery summary per container, a bill of lading, and a printed payment or
 * collection request. Each method checks its input, opens its own SqlConnection and runs a header
 * query through Dapper. It then runs one detail query per header row on the same connection to
 * fill a child collection. It reads the export root from configuration, calls
 * FileHelper.DeleteSpecialDirectoryData on the export directory and passes template path, output
 * path and loaded models to an ExcelHeper writer. Each returns only the bare file name, not the
 * full path.
 */
using System;
using System.Linq;
using MIROVIA.Services.LY.Model;
using System.Data.SqlClient;
using System.IO;
using System.Collections.Generic;
using MIROVIA.Services.LY.Library;
using Dapper;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {

        /// <summary>
        /// 导出柜号关联运单模板
        /// </summary>
        public static string ExportSendListToMarks_DGJ(UserSession userSession, ContainerModel containerModel)
        {
            // Holds only the file name relative to the export directory, so the caller must
            // combine it with that directory to reach the workbook.
            string filePath = "";
            try
            {
                // A missing model and a container with Id 0 are both rejected before any query
                // runs. The blank check on InsideNO below guarantees at least one character for
                // the Substring call further down.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！"); 
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }
                #region 查询柜子及派送单数据
                // "1=1" lets each optional filter be appended with a leading "and", and the
                // surrounding spaces keep the appended text separated.
                string sqlWhere = $" 1=1 ";
                string insideNo = "";
                List<long?> ids = new List<long?>();
                List<string> insideNos = new List<string>();
                // Selected waybills take precedence: when WayBillCollection has items, the query
                // is limited to those Ids and Marks is not used as a filter. Marks filters only
                // when the collection is null or empty and Marks is set. If neither applies, only
                // the container filter remains.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    sqlWhere += $"and t1.Id in @Ids";
                    // Ids are nullable, and Dapper expands the list parameter into one parameter
                    // per element for "in @Ids".
                    ids = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (ids.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if(!string.IsNullOrEmpty(containerModel.Marks)) {
                    sqlWhere += "and t1.Marks =@Marks ";
                }
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    insideNo = containerModel.InsideNO;
                    // Only one leading comma is stripped, e.g. ",C1,C2" becomes "C1,C2" and splits
                    // into ["C1","C2"]; a trailing comma would add an empty entry.
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        insideNo = insideNo.Substring(1);
                    }
                    insideNos = insideNo.Split(',').ToList();
                    // This changes the caller's model: "C1,C2" becomes "(C1,C2)" and then
                    // "('C1','C2')". The queries filter on the split list insideNos, and the local
                    // insideNo keeps the unquoted text used for the file name.
                    containerModel.InsideNO = "(" + insideNo + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    sqlWhere += " and t3.InsideNO in @InsideNOs   ";
                }
                List<ContainerSendWayBillModel> containerSendWayBillCollection = new List<ContainerSendWayBillModel>();
                using (var sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {                                                                   
                    // Returns one row per distinct combination of address, contact, postcode,
                    // marks, customer, company, container, waybill number, company profile, port
                    // and arrival date. Id is the largest waybill Id in the group and QTY the
                    // summed quantity. Rows are sorted by Marks. Because of the left joins, a
                    // missing company profile leaves CompanyName null, and the loop below fills it
                    // in.
                    string sql = $@" select Max(t1.Id) as Id,t1.Number,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,
                                                        t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t1.CompanyId,t3.InsideNO,t5.FNUMBER as PortNumber
                                                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel,t3.ExternalNO,t5.FNAME as PortName
                                                        ,t3.EstimatedArrivalDate
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId 
                                                        left join T_BD_SUPPORTINFO t5 on t5.FID = t1.PortId
                                                       where  {sqlWhere}  group by t1.Address,Tel,t1.Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId,t3.InsideNO,t1.Number
                                                            ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t3.ExternalNO,t5.FNAME,t5.FNUMBER
                                                            ,t3.EstimatedArrivalDate order by t1.Marks";
                    containerSendWayBillCollection = sqlConnection.Query<ContainerSendWayBillModel>(sql, new { InsideNO = containerModel.InsideNO, Ids = ids, Marks = containerModel.Marks, InsideNOs = insideNos }).ToList();
                    #endregion
                    if (containerSendWayBillCollection != null && containerSendWayBillCollection.Count > 0)
                    {
                        string notFillAddress = "";
                        for (int i = 0; i < containerSendWayBillCollection.Count; i++)
                        {
                            #region 查询addessId对应的体积信息
                            // The parcel lines for a group are matched on Marks and Address across
                            // all selected containers, and on the chosen waybill Ids when given. A
                            // container entry of one size row yields only that row; an entry of a
                            // whole waybill (no FVOLUMEID) yields all of its size rows.
                            sql = $@"select t5.FLENGTH as Length,t5.FWIDTH as Width,t5.FHEIGHT as Height,t5.FVOLUME as Volume,t3.UnitPrice,t3.StorageDate,t1.InsideNO
                                                ,t2.FWEIGHT as Weight,t2.FQTY as QTY,t5.FGOODSNAME as GoodsName,t3.Remarks ,t3.Id as WaybillId,t5.FEXPRESSNUMBER as ExpressNumber
                                                ,t3.QTY as TQTY,t3.VOLUME as TVolume,t3.WEIGHT as TWeight,FBILLINGMETHOD BillingMethod,t3.ChargeVolume,t3.Number
                                                from   V_SAL_Container t1 left join T_SAL_CONTAINER_W t2 on t1.Id =t2.FCONTAINERID 
						                                        left join  V_SAL_WayBill t3 on t3.Id=t2.FWAYBILLID 
						                                        left join T_SAL_WAYBILL_V t5 on t5.FWAYBILLID=t3.Id and (t2.FVOLUMEID is null or t5.FID=t2.FVOLUMEID)
                                                left join T_BD_SHIPPINGCHANNELENTRY t6 on t6.FId=t3.ShippingChannelId
                                                where t1.InsideNO in @InsideNOs and t3.Marks=@Marks and t3.Address=@Address {(ids.Count > 0 ? " and t3.Id in @Ids" : "")};";                          
                            // The detail query compares t3.Address with =, so in SQL Server a
                            // group whose ShipAddress is null matches no rows and gets an empty
                            // volume list.
                            containerSendWayBillCollection[i].WayBillVolumeCollection = sqlConnection.Query<ContainerWayBillVolumeModel>(sql,new { Marks= containerSendWayBillCollection[i].Marks, InsideNO = containerModel.InsideNO ,Address=containerSendWayBillCollection[i].ShipAddress, InsideNOs = insideNos, Ids = ids }).ToList();
                            #endregion
                            // Groups with a blank address are collected by Id into a
                            // comma-terminated string such as "12,15,".
                            if (containerSendWayBillCollection[i].ShipAddress == null || string.IsNullOrWhiteSpace(containerSendWayBillCollection[i].ShipAddress))
                            {
                                notFillAddress += containerSendWayBillCollection[i].Id + ",";
                            }
                            // A group with no company profile from the join takes one from the
                            // peers list. With a positive CompanyId, it uses the peer whose
                            // Remarks equals the cached company's ShortName, and otherwise the
                            // first peer.
                            if (containerSendWayBillCollection[i].CompanyName == null || string.IsNullOrWhiteSpace(containerSendWayBillCollection[i].CompanyName))
                            {
                                // If CompanyId is missing or not positive, this new empty model is
                                // kept and is not null. The copy below then takes the field values
                                // of a fresh PeersInfoModel instead of throwing.
                                PeersInfoModel model = new PeersInfoModel();
                                //获取往来单位信息
                                List<PeersInfoModel> list = CommonDALHelper.QueryPeersInfo(model);
                                //根据当前客户ID查询受票公司配置信息
                                if (containerSendWayBillCollection[i].CompanyId.HasValue && containerSendWayBillCollection[i].CompanyId > 0 )
                                {
                                    V_CompanyInfoModel v_CompanyInfo = CommonCache.GetCompanyInfo(containerSendWayBillCollection[i].CompanyId.ToString());
                                    model= list.Where(x => x.Remarks == v_CompanyInfo.ShortName).FirstOrDefault();
                                    // If nothing matches, the first peer is used. When the list is
                                    // empty, model stays null and the exception below is thrown.
                                    if (list.Count > 0 && model == null)
                                    {
                                        model = list[0];
                                    }
                                }
                                if(model != null)
                                {
                                    // CompanyId is also replaced with the peer's Id, so from here
                                    // on the group carries the peer's identity and not the
                                    // original company's.
                                    containerSendWayBillCollection[i].CompanyId = model.Id;
                                    containerSendWayBillCollection[i].CompanyName = model.CompanyName;
                                    containerSendWayBillCollection[i].CompanyLogo = model.CompanyLogo;
                                    containerSendWayBillCollection[i].CompanyAddr = model.ShipToAddr;
                                    containerSendWayBillCollection[i].CompanyTel = model.ShipToTel;
                                }
                                else
                                {
                                    throw new Exception("没有找到公司信息！！！");
                                }                              
                            }
                        }
                        List<string> files = new List<string>();
                        // The export and template paths are joined with backslash separators under
                        // the configured root.
                        string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportPath = $"{rootPath}\\{ExportFilePath.ExportPath}";
                        string sendListTmplPath = $"{rootPath}\\{ExportFilePath.SendListTemplate}";
                        // The export directory goes to FileHelper.DeleteSpecialDirectoryData
                        // before the new workbook is written, so whatever it removes cannot
                        // include this export's file.
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                        string marksNumber = "";
                        // The marks part of the name comes from the first group, which has the
                        // lowest Marks under the query's sort. A blank Marks leaves it empty,
                        // giving a name ending in "_.xlsx".
                        if (!string.IsNullOrWhiteSpace(containerSendWayBillCollection[0].Marks))
                        {
                            marksNumber = ExcelHeper.RemoveSpecialCharacter(containerSendWayBillCollection[0].Marks, "-");
                        }
                        // This checks only for null, so a non-null but empty WayBillCollection,
                        // which filtered by Marks above, is still named by marks. Otherwise the
                        // group count is used: three groups give "<containers>_3.xlsx".
                        if (containerModel.WayBillCollection != null)
                        {
                            filePath = ExcelHeper.RemoveSpecialCharacter(insideNo, "-") + "_" + $"{marksNumber}.xlsx";
                        }
                        else
                        {
                            filePath = ExcelHeper.RemoveSpecialCharacter(insideNo, "-") + "_" + $"{containerSendWayBillCollection.Count}.xlsx";
                        }
                        // The writer receives the full output path, but the method returns only
                        // filePath.
                        string zipFileName = ExcelHeper.ExportSendList_DGJ(userSession, sendListTmplPath, $"{exportPath}\\{filePath}", containerSendWayBillCollection);

                    }
                    else
                    {
                        // An empty result raises this message whether the container is wrong or
                        // the filters exclude every waybill.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception e)
            {

                // The catch only rethrows, so callers receive the validation or database exception
                // raised above.
                throw e; ;
            }

            return filePath;
        }

        /// <summary>
        /// 导出派送汇总表
        /// </summary>
        public static string ExportSendListSummary(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // filePath is reassigned for each container, so the returned name belongs to the last
            // container's workbook. "" is returned without an exception when no container matches.
            string filePath = "";
            string sqlWhere = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                // The selected numbers are joined and then re-split on commas for the Dapper list
                // parameter, so an entry that itself contains a comma becomes several values.
                string insideNO = String.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                sqlWhere += "and d.InsideNO in @InsideNOs";
                List<ContainerSendModel> containerSendCollection = new List<ContainerSendModel>();
                using (var sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Grouping collapses the waybill rows to one header per container. The query
                    // starts from V_SAL_WayBill, so a container with no waybill entries yields no
                    // header and no workbook.
                    string sql = $@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.InsideNO ,d.CreateDate 
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {sqlWhere}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate
                                        ,d.InsideNO ,d.CreateDate ;";
                    #region 查询柜子及派送单数据
                    containerSendCollection = sqlConnection.Query<ContainerSendModel>(sql, new { InsideNOs = insideNO.Split(',') }).ToList();
                    if (containerSendCollection != null && containerSendCollection.Count > 0)
                    {
                        string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportPath = $"{rootPath}\\{ExportFilePath.ExportPath}";
                        string sendSummaryTmplPath = $"{rootPath}\\{ExportFilePath.SendListSummaryTemplate}";
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                        for (int i = 0; i < containerSendCollection.Count; i++)
                        {
                            // Each container gets its own detail query and its own workbook, both
                            // inside this loop.
                            containerSendCollection[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // The remarks column depends on the login company: one specific
                            // company reads a.PsRemarks and all others read a.Remarks, in both the
                            // select and the group by. Subquery b sums quantity, weight and volume
                            // of entry rows per waybill and container. ShipAddress is built as
                            // Address,Tel(Consignees), e.g. "A,123(B)"; under SQL Server's default
                            // null concatenation it becomes null if any part is null. Rows follow
                            // entry SerialNumber, then waybill Number.
                            sql = $@"select 
                                        d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address+','+a.Tel+'('+a.Consignees+')' as ShipAddress,a.Tel ,a.Postcode,a.Consignees ,a.CustomerName,a.Address,
                                        a.GoodsName,{(userSession.LoginCompany == "蓝翼" ? "a.PsRemarks" : "a.Remarks")} Remarks,b.Weight,b.QTY,b.Volume,a.Number,max(a.QTY) DeclareQTY,max(a.TotalAmount) Amount,isnull(c.IsShowAddress,0) IsShowAddress
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID,sum(FDELIVERVOLUME) AS DeliverVolume
                                          from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                                         where d.InsideNO=@InsideNO group by a.GoodsName,{(userSession.LoginCompany == "蓝翼" ? "a.PsRemarks" : "a.Remarks")},b.Weight,b.QTY,b.Volume,a.Number,c.IsShowAddress,
						 d.InsideNO  ,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees ,a.CustomerName ,c.SerialNumber order by c.SerialNumber,a.Number ";
                            containerSendCollection[i].SendWayBillCollection = sqlConnection.Query<SendWaybillModel>(sql, new { InsideNO = containerSendCollection[i].InsideNO }).ToList();
                            // The name joins the container's inside and external numbers with "_",
                            // each passed through RemoveSpecialCharacter with "-".
                            filePath = ExcelHeper.RemoveSpecialCharacter(containerSendCollection[i].InsideNO, "-") + "_" + $"{ExcelHeper.RemoveSpecialCharacter(containerSendCollection[i].ExternalNO, "-")}.xlsx";
                            // One specific login company gets the _DM summary writer, and all
                            // others use the default writer with the same template.
                            if (userSession.LoginCompany == "大马物流")
                            {
                                var fileName = ExcelHeper.ExportSendListSummary_DM(userSession, sendSummaryTmplPath, $"{exportPath}\\{filePath}", containerSendCollection[i]);
                            }
                            else
                            {
                                var fileName = ExcelHeper.ExportSendListSummary(userSession, sendSummaryTmplPath, $"{exportPath}\\{filePath}", containerSendCollection[i]);
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {

                throw e; ;
            }
            return filePath;
        }

        /// <summary>
        /// 导出提单
        /// </summary>
        public static string ExportBillOfLading(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // One workbook covers every selected container and is named after the first returned
            // row.
            string filePath = "";
            string sqlWhere = " ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string insideNO = String.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // sqlWhere starts as a single space and is appended after "sc.FID is not null", so
                // its leading "and" joins that condition.
                sqlWhere += "and sc.FInsideNO in @InsideNOs";
                List<V_WayBillModel> waybillCollection = new List<V_WayBillModel>();
                List<string> files = new List<string>();
                using (var sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // No grouping is applied, so one row is returned for each container entry row
                    // that links a waybill to a selected container. TotalAmount is the waybill's
                    // summed receivables. CONVERT style 23 turns CreateDate into yyyy-mm-dd text.
                    string sql = $@"select sw.FID Id, sw.FNUMBER Number,sc.FInsideNO InsideNO,sc.FExternalNO ExternalNO,bc.FNUMBER CustomerNumber,bc.FNAME CustomerName,
                          sw.FConsignees Consignees,bs.FNAME SalerName,sw.FREMARKS Remarks ,receive.Amount TotalAmount,cny.FNUMBER CurrencyNumber,
                          Convert(varchar,sw.FCreateDate,23) CreateDate
                          from T_SAL_WAYBILL sw left join T_SAL_Container_W scw on scw.FWAYBILLID=sw.FID 
                          left join T_SAL_Container sc on sc.FID=scw.FContainerId left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID 
                          left join T_BD_Currency cny on cny.FID=bc.FCurrencyId left join T_BD_STAFF bs on bs.FID=sw.FSalerID 
                          left join (select  FWAYBILLID,sum(FAMOUNT) Amount from  T_AR_RECEIVABLE group by  FWAYBILLID ) as receive on receive.FWAYBILLID=sw.FID
                            where sc.FID is not null {sqlWhere};";
                    #region 查询柜子及运单数据
                    waybillCollection = sqlConnection.Query<V_WayBillModel>(sql, new { InsideNOs = insideNO.Split(',') }).ToList();
                    // When nothing matches, no file is written and "" is returned without an
                    // exception.
                    if (waybillCollection != null && waybillCollection.Count > 0)
                    {
                        string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportPath = $"{rootPath}\\{ExportFilePath.ExportPath}";
                        // The BillOfLadingTemplate_JiaJia template is used whatever the login
                        // company.
                        string tmplPath = $"{rootPath}\\{ExportFilePath.BillOfLadingTemplate_JiaJia}";
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                        for (int i = 0; i < waybillCollection.Count; i++)
                        {
                            // Each row loads its delivery express lines (marks, pieces, weight,
                            // volume) by waybill Id, so a waybill repeated across rows is queried
                            // once per row.
                            waybillCollection[i].ExpressCollection = new List<WayBillExpressModel>();
                            sql = $@" select FMARKS Marks,FPCS PCS,FWEIGHT Weight,FVOLUME Volume from T_SAL_DELIVERYEXPRESS sde  
                                left join T_SAL_WAYBILL_E swe on swe.FEXPRESSID=sde.FID where swe.FWAYBILLID=@WaybillId ";
                            waybillCollection[i].ExpressCollection = sqlConnection.Query<WayBillExpressModel>(sql, new { WaybillId = waybillCollection[i].Id }).ToList();
                        }
                        // The first row's container numbers name the file, even when several
                        // containers were selected.
                        filePath = ExcelHeper.RemoveSpecialCharacter(waybillCollection[0].InsideNO, "-") + "_" + $"{ExcelHeper.RemoveSpecialCharacter(waybillCollection[0].ExternalNO, "-")}.xlsx";
                        var fileName = ExcelHeper.ExportBillOfLading(userSession, tmplPath, $"{exportPath}\\{filePath}", waybillCollection);
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {

                throw e; ;
            }
            return filePath;
        }


        /// <summary>
        /// 打印请款单
        /// </summary>
        public static string PrintPaymentRequest(UserSession userSession, PrintRequestPayment printRequestPayment)
        {
            string filePath = "";

            try
            {
                // Only FID from the caller's model drives the queries. FMODE later chooses the
                // template and part of the file name, and FNUMBER appears only in the not-found
                // message.
                if (printRequestPayment == null || printRequestPayment.FID <= 0)
                {
                    throw new Exception("请至少选择一个请款单！");
                }

                PrintRequestPayment requestPayment = new PrintRequestPayment();
                using (var sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    #region 查询打印请款单运单数据
                    // The inner query collapses fee rows to one row per payment request, since FID
                    // is in the group by. FPAYSTATUS is '已付款' when any linked fee has a supplier
                    // Id above 0, and '未付款' when fees exist and the largest supplier Id is 0. It
                    // is '' when there are no fees or all supplier Ids are null. Currency, service
                    // name and service remarks are the MAX over the fees, so mixed values show
                    // only one.
                    string sql = $@" select  a.FID, a.FNUMBER,a.FPAYTIME,a.FPAYAMOUNT,a.FSTAFFID,a.FREMAKE,a.FCREATEDATE
					,a.FPAYSTATUS,a.FCURRENCYID,a.CURRENCYNAME, a.SERVIECENAME, a.STAFFName,a.SERVIECEREMARKS from  
                    (select  MAX(a.FID) as FID,	a.FNUMBER,	a.FPAYTIME,	a.FPAYAMOUNT,	a.FSTAFFID,	a.FREMAKE,	a.FCREATEDATE
					,case when MAX(b.FSUPPLIERID)>0 then '已付款' when MAX(b.FID)>0 and MAX(b.FSUPPLIERID)=0 then '未付款' else '' end  FPAYSTATUS,MAX(b.FCURRENCYID) as FCURRENCYID
					,MAX(d.FNAME) as CURRENCYNAME,MAX(e.FNAME) SERVIECENAME ,f.FNAME as STAFFName,MAX(e.FREMARKS) as SERVIECEREMARKS
					from  T_BD_PAYMENTREQUEST a
                    left join T_SAL_CONTAINER_FEE b on a.FID = b.FPAYMENTREQUESTID
                    left join T_SAL_CONTAINER c on c.FID = b.FCONTAINERID
                    left join T_BD_Currency d on d.FID = b.FCURRENCYID
                    left join T_BD_SUPPORTINFO e on b.FSERVIECEID=e.FID
					left join T_BD_STAFF f on f.FID = a.FSTAFFID
                    group by  a.FID, a.FNUMBER,a.FPAYTIME,a.FPAYAMOUNT,a.FSTAFFID,a.FREMAKE,a.FCREATEDATE,f.FNAME
                     ) a
                    where  1=1 and a.FID = {printRequestPayment.FID} ;";

                    // FirstOrDefault yields null when the Id matches no request, which leads to
                    // the exception at the end.
                    requestPayment = sqlConnection.Query<PrintRequestPayment>(sql).FirstOrDefault();

                    #endregion

                    #region 打印清款单查柜子数据
                    if (requestPayment != null)
                    {
                        string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportPath = $"{rootPath}\\{ExportFilePath.ExportPath}";

                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

                        requestPayment.pContainerFee = new List<PContainerFee>();
                        // Returns one row per fee of this request per waybill entry in the fee's
                        // container. Amount is the fee times that waybill's distribution
                        // proportion: FAMOUNT 1000 with FPROPORTION 0.25 gives 250. Amount is null
                        // when no distribution row exists for that waybill and fee. Rows are
                        // ordered by container FID descending.
                        sql = $@"select b.FID, a.FJOBNO as JobNo,a.FLADINGNO as LadingNo,a.FStartDate as StartDate,
                        c.FNAME as FeeTypeName,d.FNAME as CurrencyName,b.FREMARKS as Remarks
						,i.FNUMBER as WayBillNumber,h.FWAYBILLID as WayBillId,(FAMOUNT*j.FPROPORTION) as Amount,j.FPROPORTION
                        ,k.FNAME as CabinetTypeName,a.FCMHC as CMHC,a.FEstimatedArrivalDate as EstimatedArrivalDate
                        ,l.FNAME as FromPortName,m.FNAME as EndPortName,j.FPROPORTION as Proportion,b.FAMOUNT as FeeAmount
                        ,j.FVOLUME as DisVolume,j.FWEIGHT as DisWeight,j.FTOTALVOLUME as TotalVolume,j.FTOTALWEIGHT as  TotalWeight,a.FINSIDENO as Insideno
					    from T_SAL_CONTAINER a
	                    left join T_SAL_CONTAINER_FEE b on a.FID=b.FCONTAINERID
	                    left join T_BD_SUPPORTINFO c on b.FFEETYPEID=c.FID
	                    left join T_BD_Currency d on b.FCURRENCYID=d.FID
	                    left join T_BD_SUPPORTINFO e on b.FSERVIECEID=e.FID
                        left join T_BD_SUPPLIER f on b.FSUPPLIERID=f.FID
                        left join T_BD_PAYMENTREQUEST g on b.FPAYMENTREQUESTID=g.FID
						left join T_SAL_CONTAINER_W h on h.FCONTAINERID = a.FID
						left join T_SAL_WAYBILL i on i.FID = h.FWAYBILLID
						left join T_BD_DISTRIBUTION j on j.FWAYBILLID =h.FWAYBILLID and j.FCONTAINERFEEID = b.FID
                        left join T_BD_SUPPORTINFO k on a.FCABINETTYPE = k.FID
                        left join T_BD_SUPPORTINFO l on a.FFromPortId = l.FID
                        left join T_BD_SUPPORTINFO m on a.FEndPortId = m.FID
					    where  1=1    and b.FPAYMENTREQUESTID = {requestPayment.FID}  order by a.FID desc";
                        requestPayment.pContainerFee = sqlConnection.Query<PContainerFee>(sql).ToList();
                        // The name is the database request number cleaned by
                        // RemoveSpecialCharacter, then "_", the file-name part of FMODE plus "D_",
                        // and a local yyyyMMddHHmmss timestamp. FMODE "SK" gives
                        // "<number>_SKD_<timestamp>.xlsx", so prints of one request made in
                        // different seconds get different names.
                        filePath = ExcelHeper.RemoveSpecialCharacter(requestPayment.FNUMBER, "-") + "_" + $"{Path.GetFileName(printRequestPayment.FMODE)}D_" + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                        string fileName = "";
                        //收款单
                        string tmplPath = "";
                        // Only the exact mode "SK" takes the collection template and
                        // PrintPaymentRequest_SK. Any other value, null included, takes the
                        // payment request template.
                        if (printRequestPayment.FMODE == "SK")
                        {
                            tmplPath = $"{rootPath}\\{ExportFilePath.PrintCollectionRequestTemplate}";
                            fileName = ExcelHeper.PrintPaymentRequest_SK(userSession, tmplPath, $"{exportPath}\\{filePath}", requestPayment);
                        }
                        else//请款单
                        {
                            tmplPath = $"{rootPath}\\{ExportFilePath.PrintPaymentRequestTemplate}";
                            fileName = ExcelHeper.PrintPaymentRequest(userSession, tmplPath, $"{exportPath}\\{filePath}", requestPayment);
                        }

                    }
                    else
                    {
                        // This message uses the caller's FNUMBER, while the file name above uses
                        // the number read from the database.
                        throw new Exception($"{printRequestPayment.FNUMBER}柜未选择任何运单，不能打印清单！！");
                    }

                    #endregion
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return filePath;
        }
    }
}
