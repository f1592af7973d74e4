/*
 * Builds packing-list Excel workbooks for a chosen set of containers. Each method checks that at
 * least one container number was given and opens a SQL Server connection. It then loads waybill
 * rows for those containers through Dapper, binding the numbers as one list parameter, and passes
 * the rows to an ExcelHeper routine along with a template path and a timestamped output path. The
 * methods differ in the tables they join, how they combine rows and which template they use; one
 * also rejects waybills shared by several customers and builds per-customer totals. Every call
 * first prunes the export folder and returns only the new file's name, so the caller must combine
 * it with that folder.
 */
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// Exports a packing list built from express records linked to waybills in the chosen
        /// containers, plus per-customer totals and one container header. Returns the workbook file
        /// name, not its full path.
        /// </summary>
        public static string PrintPackingList_CALNENOR(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string exportPackingList = "";
            // The filter starts as " 1=1 " so conditions can be appended with "and"; its trailing
            // space is needed because the appended text has no leading space.
            string where = " 1=1 ";
            try
            {
                // A null model or an empty collection stops the export before any connection is
                // opened.
                if (insideNOCollectionModel == null || !(insideNOCollectionModel.InsideNOCollection.Count > 0))
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                // The comma-joined numbers are used only in the file name and in error messages;
                // the queries bind the array parameter instead.
                string InsideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                where += "and d.InsideNO in @InsideNOList";
                // Dapper expands the array into one parameter per element, so two containers turn
                // "in @InsideNOList" into "in (@InsideNOList1,@InsideNOList2)". The same object
                // feeds both queries below.
                var queryParam = new { InsideNOList = insideNOCollectionModel.InsideNOCollection.ToArray() };
                List<ExpressModel> expressModelList = new List<ExpressModel>();
                List<ExpressModel> SendWaybillModelgroupList = new List<ExpressModel>();
                ContainerModel containerModel = new ContainerModel();
                //拿出查询记录

                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // Returns one row per express record. The inner join to T_SAL_WAYBILL drops
                    // express records that are not linked through T_SAL_WAYBILL_E, and a.FQTY
                    // repeats on every express row of the same waybill. StorageDate falls back to
                    // the creation date when the storage date is null.
                    sql = $@"
                          select b.SalerName,isnull( ex.FStorageDate,ex.FCREATEDATE) as StorageDate,ex.FMarks as Marks,ex.FGOODSNAME GoodsName,a.FQTY as QTY ,ex.FVOLUME as Volume,ex.FWEIGHT Weight,ex.FEXPRESSNO as ExpressNO,ex.FNUMBER as Number,
                                ex.FExpressTel as ExpressTel,ex.FPackagType as PackagType,u.FNUMBER as CustomerNumber,ex.FEXPRESSCOMPANY as ExpressCompany,a.FID as WaybillID,ex.FGoodsEnName as GoodsEnName
                                                from T_SAL_DELIVERYEXPRESS ex 
                                                left join  T_SAL_WAYBILL_E t1 on ex.FID = t1.FEXPRESSID
                                                INNER join T_SAL_WAYBILL a  on a.FID=t1.FWAYBILLID
						                                        left join V_SAL_WAYBILL b on a.FID=b.Id						
                                                left join T_BD_CUSTOMER u on u.FID=ex.FCUSTOMERID				
                                                left join V_SAL_ContrainerEntry c on a.FID =c.BillId  
                                                left join V_SAL_Container d on c.ContainerId=d.Id 
                                                where {where}   ORDER BY a.FID";
                    expressModelList = conn.Query<ExpressModel>(sql, queryParam).ToList();
                    // Collects waybill IDs whose rows carry more than one distinct CustomerNumber.
                    // For example, waybill 10 with rows for customers C1 and C2 is collected,
                    // while waybill 11 with two rows both for C1 is not.
                    var groups = expressModelList.GroupBy(x => x.WaybillID)
                                 .Where(g => g.Select(x => x.CustomerNumber).Distinct().Count() > 1)
                                 .Select(g => g.Key)
                                 .ToList();

                    if (groups.Any())
                    {
                        // The offending IDs are joined with a full-width comma, and the exception
                        // aborts the export before any file is written.
                        string groupList = string.Join("，", groups);
                        throw new Exception("检测到以下运单ID中存在多个客户，不允许导出：" + groupList);
                    }
                    // Builds one summary per customer. Fields other than Marks, QTY and Volume
                    // come from that customer's first row in FID order, because GroupBy keeps the
                    // order in which items first appear.
                    SendWaybillModelgroupList = expressModelList
                   .GroupBy(x => x.CustomerNumber)
                   .Select(g => new ExpressModel
                   {
                       //按客户分组
                       CustomerNumber = g.Key,
                       SalerName = g.First().SalerName,
                       StorageDate = g.First().StorageDate,
                       GoodsName = g.First().GoodsName,
                       Marks = string.Join("，", g.Select(x => x.Marks).Where(m => !string.IsNullOrEmpty(m)).Distinct()),
                       QTY = g.GroupBy(x => new { x.CustomerNumber, x.WaybillID }).Select(x => x.First().QTY).Sum(),
                       Volume = g.Sum(x => x.Volume),
                       ExpressTel = g.First().ExpressTel,
                       ExpressCompany = g.First().ExpressCompany,
                   }).ToList();

                    // Container header query that reuses the same filter and parameter object, so
                    // it matches the same containers as the row query.
                    string sql2 = $@"
                                                    select  d.LoadingDate, d.InsideNO ,d.EstimatedArrivalDate,d.LadingNo,e.Name as ShipCompanyName,
                                                    d.ShipCompanyId
                                                    from V_SAL_ContrainerEntry c 
                                                    left join V_SAL_Container d on c.ContainerId = d.Id
                                                    left join V_BD_SupportInfo e on d.ShipCompanyId = e.Id 
                                                    where {where}";
                    // QueryFirstOrDefault keeps only the first row. With several containers
                    // selected, the header shows one of them (the query has no ORDER BY), and it
                    // is null when nothing matches.
                    containerModel = conn.QueryFirstOrDefault<ContainerModel>(sql2, queryParam);

                    #region 导出逻辑
                    // An empty row list reaches this branch only after the customer check and the
                    // header query have run; it then throws with the container numbers.
                    if (expressModelList != null && expressModelList.Count > 0)
                    {
                        string ExportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportFilePath = $@"{ExportPath}\{ExportFilePath.ExportPath}";
                        string templateFilePath = $@"{ExportPath}\{ExportFilePath.PrintPackingListTemplate}";
                        //导出前先删除临时文件夹内五分钟中之前生成的文件
                        FileHelper.DeleteSpecialDirectoryData(exportFilePath, 5);
                        // The file name joins the container numbers (run through
                        // RemoveSpecialCharacter with "-"), a fixed label, and a 14-digit
                        // timestamp down to the second. Exporting the same selection twice within
                        // one second produces the same name.
                        exportPackingList = $"{ExcelHeper.RemoveSpecialCharacter(InsideNOs, "-")}_报关清单_" + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                        string sheetName = "";
                        // The returned sheet name is not used further; the method returns only the
                        // file name.
                        sheetName = ExcelHeper.PrintPackingList_CALNENOR(userSession, templateFilePath, $"{exportFilePath}\\{exportPackingList}", expressModelList, SendWaybillModelgroupList, containerModel);
                    }
                    else
                    {
                        throw new Exception($"{InsideNOs}等柜未选择任何运单，不能打印清单！！");
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                // Passes every exception on to the caller, including the validation messages
                // thrown above.
                throw e;
            }
            return exportPackingList;
        }

        /// <summary>
        /// Exports a packing list with one row per waybill-to-container link for the chosen
        /// containers. Each row includes customer name, packaging type and freight converted by
        /// exchange rate. Returns the file name.
        /// </summary>
        public static string PrintPackingList_LX(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string exportPackingList = "";
            string where = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || !(insideNOCollectionModel.InsideNOCollection.Count > 0))
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string InsideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                where += "and d.InsideNO in @InsideNOList";
                List<SendWaybillModel> writeOffDetailmodelList = new List<SendWaybillModel>();
                //拿出查询记录
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // The freight subquery sums receivables of the expense type numbered 'YDYF'
                    // per waybill, treating an exchange rate of 0 as 1. For example, amounts 100
                    // at rate 0 and 50 at rate 2 give Freight = 100 + 100 = 200. Because of the
                    // filter on d.InsideNO, waybills without a matching container drop out despite
                    // the left joins.
                    sql = $@"select d.InsideNO,
                                                  a.FNumber              Number,
                                                  a.FBRAND              Brand,
                                                  a.FGoodsName           GoodsName,
                                                  a.FGoodsEnName         GoodsEnName,
                                                  a.FConsignees          Consignees,
                                                  a.FTel                 Tel,
                                                  a.FRemarks             Remarks,
                                                  a.FQTY            as   QTY,
                                                  a.FWEIGHT         as   Weight,
                                                  a.FVolume              Volume,
                                                  d.EstimatedArrivalDate StartDate,
                                                  a.FMARKS          AS   Marks,
                                                  d.ExternalNo,
                                                  cus.FNAME         as   CustomerName,
                                                  pack.FNAME        as   PackagingTypeName,
                                                  freight.UnitPrice as   UnitPrice,
                                                  freight.Amount    as   Freight,
                                                  a.FQUALITY        as   Quality
                                           from T_SAL_WAYBILL a
                                                    left join T_BD_SUPPORTINFO pack on pack.FID = a.FPACKAGINGTYPEID
                                                    left join (select FWAYBILLID,
                                                                      sum(FUNITPRICE * iif(FEXCHANGERATE = 0, 1, FEXCHANGERATE)) as UnitPrice,
                                                                      sum(FAMOUNT * iif(FEXCHANGERATE = 0, 1, FEXCHANGERATE))    as Amount
                                                               from T_AR_RECEIVABLE r
                                                                        inner join T_BD_SUPPORTINFO ydyf on ydyf.FNUMBER = 'YDYF' and r.FEXPENSETYPEID = ydyf.FID
                                                               group by FWAYBILLID) freight on freight.FWAYBILLID = a.FID
                                                    left join T_BD_CUSTOMER cus on cus.FID = a.FCUSTOMERID
                                                    left join V_SAL_ContrainerEntry c on a.FID = c.BillId
                                                    left join V_SAL_Container d on c.ContainerId = d.Id							
                                           where {where}  ORDER BY a.FID;";
                    // Binds the container numbers as a list parameter, which Dapper expands into
                    // one parameter per element.
                    writeOffDetailmodelList = conn.Query<SendWaybillModel>(sql, new { InsideNOList = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    #region 导出逻辑
                    if (writeOffDetailmodelList != null && writeOffDetailmodelList.Count > 0)
                    {
                        string ExportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportFilePath = $@"{ExportPath}\{ExportFilePath.ExportPath}";
                        // Uses a fixed relative template path under the export root instead of a
                        // configured template name.
                        string templateFilePath = $@"{ExportPath}\{@"Template\IxmeVia_PrintPackingListTemplate.xlsx"}";
                        //导出前先删除临时文件夹内五分钟中之前生成的文件
                        FileHelper.DeleteSpecialDirectoryData(exportFilePath, 5);
                        exportPackingList = $"{ExcelHeper.RemoveSpecialCharacter(InsideNOs, "-")}_报关清单_" + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";

                        string sheetName = "";
                        // The sheet name returned here is ignored; only exportPackingList reaches
                        // the caller.
                        sheetName = ExcelHeper.PrintPackingList_LX(userSession, templateFilePath, $"{exportFilePath}\\{exportPackingList}", writeOffDetailmodelList);
                    }
                    else
                    {
                        throw new Exception($"{InsideNOs}等柜未选择任何运单，不能打印清单！！");
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return exportPackingList;
        }



        /// <summary>
        /// Exports a packing list read from the container tables directly through FINSIDENO. Each
        /// waybill row carries summed dimensions, its fees and its own list of per-piece dimension
        /// rows. Returns a file name that contains only a timestamp.
        /// </summary>
        public static string PrintPackingList_Pelvolin(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string exportPackingList = "";
            string where = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || !(insideNOCollectionModel.InsideNOCollection.Count > 0))
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string InsideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                where += " and t3.FINSIDENO in @InsideNOList ";
                List<SendWaybillModel> sendWaybillModelList = new List<SendWaybillModel>();
                //拿出查询记录
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Length, width, height, volume and weight are summed per waybill, so pieces
                    // 50 and 30 long give Length 80. OtherFee is the total minus freight, so a
                    // total of 120 with freight 100 gives 20; it is null when no fee row exists.
                    // LoadingDate uses style 23, giving "yyyy-mm-dd". The query has no ORDER BY.
                    string sql = $@" select  t1.CustomerName,t1.CustomerNumber,t1.Marks,t1.Number,t1.Id as WaybillId,t1.QTY as QTY ,t5.FTEL Tel,t5.FADDRESS Address,t3.FInsideNO InsideNO,t3.FEXTERNALNO as ExternalNo ,t1.GoodsName,
					    ii.Length,ii.Width,ii.Height,ii.Volume ,ii.Weight ,t5.FCORPORATENAME CompanyName,t2.FDELIVERYNO DeliveryNo,t2.FINVOICENO InvoiceNo,
                        t2.FContainerId ContainerId,Convert(varchar,t3.FLoadingDate,23) LoadingDate,t5.FCONSIGNEES Consignees,t1.CompanyId,
                        t1.Id WaybillId,
                        fee.FFREIGHT as Freight,
                        fee.FTOTALAMOUNT - fee.FFREIGHT as OtherFee
                        from V_SAL_WayBill t1 
                        left join (select i.FWAYBILLID,sum(i.FLENGTH) Length, sum(i.FWIDTH)  Width, sum(i.FHEIGHT) Height,sum(i.FVOLUME) Volume,sum(i.FWEIGHT) Weight
                                     from T_SAL_WAYBILL_V i
                                     group by i.FWAYBILLID) ii on ii.FWAYBILLID = t1.Id
                        
                        LEFT JOIN T_SAL_WayBill_FEE fee ON fee.FWAYBILLID= t1.Id
						left join T_SAL_Container_W t2 on t1.Id =t2.FWAYBILLID  
                        left join T_SAL_Container t3 on t2.FContainerId=t3.FId                                                    
                        left join T_BD_Customer t5 on t5.FID=t1.CustomerId
                        where  {where}  
                      ";
                    sendWaybillModelList = conn.Query<SendWaybillModel>(sql, new { InsideNOList = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    if (sendWaybillModelList != null && sendWaybillModelList.Count > 0)
                    {
                        // Distinct waybill IDs from the loaded rows; rows with a null WaybillId
                        // are skipped.
                        List<long> waybillIds = sendWaybillModelList.Where(e => e.WaybillId.HasValue).Select(e => e.WaybillId.Value).Distinct().ToList();
                        string sqlVolume = @"select i.FWAYBILLID as WayBillId,i.FLENGTH Length, i.FWIDTH  Width,i.FHEIGHT Height,i.FVOLUME Volume
                                    from T_SAL_WAYBILL_V i
                                    where FWAYBILLID in @WaybillIds";
                        // Second query that returns every piece row unsummed, so the workbook can
                        // list each piece under its waybill.
                        var volumes = conn.Query<WayBillVolumeModel>(sqlVolume, new { WaybillIds = waybillIds }).ToList();
                        foreach (var item in sendWaybillModelList)
                        {
                            // Each row gets the piece rows of its own waybill by a linear scan, or
                            // an empty list when none match.
                            item.VolumeInfos = volumes.Where(e => e.WayBillId == item.WaybillId).ToList();
                        }

                        #region 导出逻辑
                        string ExportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportFilePath = $@"{ExportPath}\{ExportFilePath.ExportPath}";
                        string templateFileName = @"Template\东马_Packlist.xlsx";
                        string templateFilePath = $@"{ExportPath}\{templateFileName}";
                        //导出前先删除临时文件夹内五分钟中之前生成的文件
                        FileHelper.DeleteSpecialDirectoryData(exportFilePath, 5);
                        // Unlike the other exports, this name has no container numbers, only a
                        // 14-digit timestamp.
                        exportPackingList = $"PackList_{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                        string sheetName = "";
                        // Passes the rows with their attached VolumeInfos; the returned sheet name
                        // is not used.
                        sheetName = ExcelHeper.ExportPackingList_DM(userSession, templateFilePath, $"{exportFilePath}\\{exportPackingList}", sendWaybillModelList);
                        #endregion
                    }
                    else
                    {
                        throw new Exception($"{InsideNOs}等柜未选择任何运单，不能打印清单！！");
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return exportPackingList;
        }

        /// <summary>
        /// Exports a packing list of waybills in the chosen containers, with distinct goods names
        /// per waybill and image URIs. It uses the configured template. Returns the file name.
        /// </summary>
        public static string PrintPackingList(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string exportPackingList = "";
            string where = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || !(insideNOCollectionModel.InsideNOCollection.Count > 0))
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string InsideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                where += "and d.InsideNO in @InsideNOList";
                List<WayBillVolumeModel> writeOffDetailmodelList = new List<WayBillVolumeModel>();
                //拿出查询记录
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // STUFF with FOR XML PATH concatenates the distinct, non-empty goods names of
                    // each waybill's pieces and strips the leading comma. For example, pieces
                    // named Shoes, Bags and Shoes give a two-name list such as "Bags,Shoes". The
                    // image join yields one row per matching image record. CreateDate uses style
                    // 20, "yyyy-mm-dd hh:mi:ss".
                    sql = $@"select d.InsideNO,Convert(nvarchar,a.FCREATEDATE,20) as CreateDate,b.CustomerNumber,
										t2.GoodsName,t2.GoodsEnName,
										a.FQTY as QTY,a.FWEIGHT as Weight,
										e.FIMAGEURI as Picture ,b.CustomerName,d.InsideNO,d.CreateDate as ContainerCreateDate
                                        from T_SAL_WAYBILL a 
										left join V_SAL_WAYBILL b on a.FID=b.Id
                                        left join V_SAL_ContrainerEntry c on a.FID =c.BillId  
                                        left join V_SAL_Container d on c.ContainerId=d.Id 
										left join T_SAL_WAYBILL_I e on e.FWAYBILLID = a.FID
										left join (select t3.FWAYBILLID,  STUFF((select ',' + a.FGOODSNAME from T_SAL_WAYBILL_V a
                                        where a.FWAYBILLID = t3.FWAYBILLID and  isnull(FGOODSNAME,'')<>'' group by a.FGOODSNAME for xml path('')),1,1,'') as GoodsName,
										STUFF((select ',' + a.FGOODSENNAME from T_SAL_WAYBILL_V a
                                        where a.FWAYBILLID = t3.FWAYBILLID and  isnull(FGOODSENNAME,'')<>'' group by a.FGOODSENNAME for xml path('')),1,1,'') as GoodsEnName
                                        from T_SAL_WAYBILL_V t3  group by t3.FWAYBILLID )  t2 on a.FID =t2.FWAYBILLID
                                        where {where}  ORDER BY a.FID;";
                    // Rows are mapped into WayBillVolumeModel, the type the matching ExcelHeper
                    // routine receives.
                    writeOffDetailmodelList = conn.Query<WayBillVolumeModel>(sql, new { InsideNOList = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    #region 导出逻辑
                    if (writeOffDetailmodelList != null && writeOffDetailmodelList.Count > 0)
                    {
                        string ExportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportFilePath = $@"{ExportPath}\{ExportFilePath.ExportPath}";
                        string templateFilePath = $@"{ExportPath}\{ExportFilePath.PrintPackingListTemplate}";
                        //导出前先删除临时文件夹内五分钟中之前生成的文件
                        FileHelper.DeleteSpecialDirectoryData(exportFilePath, 5);
                        // Same naming scheme as the first export: cleaned container numbers, a
                        // fixed label and a timestamp down to the second.
                        exportPackingList = $"{ExcelHeper.RemoveSpecialCharacter(InsideNOs, "-")}_报关清单_" + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                        string sheetName = "";
                        // Writes the workbook to the export folder; its returned sheet name is not
                        // used further.
                        sheetName = ExcelHeper.PrintPackingList(userSession, templateFilePath, $"{exportFilePath}\\{exportPackingList}", writeOffDetailmodelList);
                    }
                    else                                                         
                    {
                        // Reached when the selected containers match no waybills, so no empty
                        // workbook is produced.
                        throw new Exception($"{InsideNOs}等柜未选择任何运单，不能打印清单！！");
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return exportPackingList;
        }
    }
}
