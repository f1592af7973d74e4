/*
 * Builds Excel exports from waybill and container data, querying SQL Server through Dapper and
 * handing the rows to ExcelHeper writers under the configured export folder. PrintCabinetList_DY
 * loads header rows for the selected containers and then, for each container, its waybill lines,
 * and for one LoginCompany value also its loading photos; it writes one workbook per container.
 * PrintStockList loads the selected waybills with quantities reduced by what is already assigned
 * to containers, and the LoginCompany value decides both the query shape and the writer.
 * PrintStockList_PELVOLIN runs a single query and always uses one writer. Each method returns only
 * the generated file name, not a full path.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {

        /// <summary>
        ///  打印柜子清单（出柜清单）
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string PrintCabinetList_DY(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string fileName = "";
            string sql = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                // Joined only for the error message, so a selection of A1 and A2 reads "A1,A2"
                // there.
                string conValue = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // The result is " 1=1 and d.InsideNO in @InsideNOCollection"; the leading space on
                // the first fragment keeps "1=1" apart from "and".
                sql += "and d.InsideNO in @InsideNOCollection";
                List<ContainerSendModel> dataList = new List<ContainerSendModel>();
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // One header row per container. a.StorageDate is in the GROUP BY, so a
                    // container whose waybills have different storage dates comes back as one row
                    // per date, and the loop below handles that container once per row. Remarks
                    // gets " JOB NO:" plus JobNo appended only when JobNo is neither null nor
                    // empty.
                    string cabinetSql = string.Format(@"select d.Id,d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,a.StorageDate,
                                       d.CreateDate ,d.LoadingDate,d.Remarks+case when isnull(d.JobNo,'')='' then '' else 'JOB NO:'+d.JobNo end as   Remarks
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks,a.StorageDate,d.Id
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate,d.JobNo ;",sql);
                    // Dapper expands the list parameter into a parameterized IN list, so each
                    // selected InsideNO becomes its own SQL parameter and no value is pasted into
                    // the SQL text.
                    dataList = cn.Query<ContainerSendModel>(cabinetSql, new { InsideNOCollection = insideNOCollectionModel.InsideNOCollection }).ToList();
                    if (dataList != null && dataList.Count > 0)
                    {
                        string fileUrl = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string path = string.Format(@"{0}\{1}", fileUrl, ExportFilePath.ExportPath);
                        string templatePath = string.Format(@"{0}\{1}", fileUrl, ExportFilePath.DYCabinetListTemplate);
                        // Called on the export folder before any workbook for this request is
                        // written, so it cannot touch the files created below.
                        FileHelper.DeleteSpecialDirectoryData(path, 5);

                        // The same open connection serves every per-container query, and each
                        // item's SendWayBillCollection and PhotoCollection are filled in place
                        // before that item goes to the writer.
                        for (int i = 0; i < dataList.Count; i++)
                        {
                            // Detail lines for one container. Subquery b sums the container rows
                            // per waybill and container, and t2 joins each waybill's distinct
                            // goods names with ',' and its volume quantities with '+', so
                            // quantities 3 and 5 become "3+5". STUFF(...,1,1,'') removes the
                            // leading separator. Rows are sorted by SerialNumber and then Number;
                            // RowNumber follows SalerName order instead.
                            cabinetSql = string.Format(@"
                                select ROW_NUMBER() OVER (ORDER BY a.SalerName) AS RowNumber,
					            a.CustomerName,a.CustomerNumber as CustNumer,a.Marks as ShippingMarksNumber,t2.QTY_V, b.QTY, t2.GoodsName,convert(decimal(18,3),b.Volume) as Volume,
					            a.Remarks,
                                d.InsideNO,a.Address as ShipAddress,a.Tel as ShipToTel,a.Postcode,a.Consignees as ShipToContact,
                                a.GoodsName,convert(int,b.Weight) as Weight,a.Number,a.StorageDate,c.SerialNumber,a.SalerName,
                                a.GoodsNatureName
                                from V_SAL_WayBill a  
                                left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                left join V_SAL_Container d on c.ContainerId=d.Id 
                                left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                from T_SAL_CONTAINER_W group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id 
					            left join (select t3.FWAYBILLID,  STUFF((select ',' + t1.FGOODSNAME from T_SAL_WAYBILL_V t1 where t1.FWAYBILLID = t3.FWAYBILLID and  isnull(FGOODSNAME,'')<>'' group by t1.FGOODSNAME for xml path('')),1,1,'') as GoodsName
                                ,STUFF((SELECT '+' + CONVERT(varchar, t1.FQTY)  FROM T_SAL_WAYBILL_V t1 
                                WHERE t1.FWAYBILLID = t3.FWAYBILLID  FOR XML PATH('')), 1, 1, '') AS QTY_V FROM T_SAL_WAYBILL_V t3  group by t3.FWAYBILLID )  t2 on a.Id =t2.FWAYBILLID 
					            where d.InsideNO=@InsideNO
					            group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.SalerName,a.GoodsNatureName,t2.GoodsName,t2.QTY_V,a.CustomerNumber,
					            d.InsideNO  ,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.StorageDate,c.SerialNumber order by c.SerialNumber,a.Number");
                            // Filtered by this header row's InsideNO, so duplicate header rows for
                            // one container load the same lines again.
                            dataList[i].SendWayBillCollection = cn.Query<SendWaybillModel>(cabinetSql, new { InsideNO = dataList[i].InsideNO }).ToList();
                            if (dataList[i].SendWayBillCollection.Count > 0)
                            {
                                // The name joins the InsideNO after RemoveSpecialCharacter with
                                // "-", the "_ZQD_" tag and a timestamp with second precision.
                                fileName = ExcelHeper.RemoveSpecialCharacter(dataList[i].InsideNO,"-")+"_ZQD_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                Boolean isPrintExpress = false;//柜子清单打印是否显示快递单号,0-不显示，1显示
                                // Only an explicit 0 hides express numbers. Null, 1 or any other
                                // value shows them.
                                if (insideNOCollectionModel.IsPrintExpress != null && insideNOCollectionModel.IsPrintExpress == 0)
                                {
                                    isPrintExpress = false;
                                }
                                else
                                {
                                    isPrintExpress = true;
                                }
                                // Loading photos are attached only for one LoginCompany value.
                                // T_BD_FILE rows linked to this container Id are loaded first, and
                                // the list is then narrowed in memory to rows whose Type is
                                // WayBillStatus.ContainerLoading.
                                if (userSession != null && userSession.LoginCompany == "德羽")
                                {
                                    string sql1 = string.Format(@"select TABLEDATAID as Id,FILEURL as ImageUri,TYPE Type from T_BD_FILE  
                                             where TABLEDATAID=@Id and FORTABLE ='T_SAL_CONTAINER' ;");
                                    List<SignForModel> listModel = cn.Query<SignForModel>(sql1, new { Id =  dataList[i].Id}).ToList();
                                    List<SignForModel> list2Model = listModel.Where(w => w.Type == WayBillStatus.ContainerLoading).ToList();
                                    dataList[i].PhotoCollection = list2Model;
                                }
                                string errStr = "";
                                // The writer gets the whole container model, header fields plus
                                // its lines and photos, and writes to the export folder under the
                                // name built above.
                                errStr = ExcelHeper.PrintCabinetList_DY(userSession, templatePath, string.Format(@"{0}\{1}", path, fileName), dataList[i], isPrintExpress);
                            }
                            else
                            {
                                // Stops the whole request at the first container with no lines,
                                // even though containers earlier in the loop were already passed
                                // to the writer.
                                throw new Exception(string.Format("{0}柜未选择任何运单，不能打印清单！！", dataList[i].InsideNO));
                            }
                        }
                    }
                    else
                    {
                        // Reached when no header row matched any selected InsideNO.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", conValue));
                    }
                }
                // fileName is overwritten on each pass, so with several containers only the last
                // container's file name is returned.
                return fileName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Exports the selected waybills as a stock list. The Id list drives the main query, and
        /// for one LoginCompany value also a second query for per-package volume rows. The workbook
        /// is named "Stock" plus a timestamp, and the writer is chosen by LoginCompany.
        /// </summary>
        public static string PrintStockList(UserSession userSession, BatchOperateById batchOperateById)
        {
            string fileName = "";
            string sql = " ";
            try
            {
                // A null model, a null Id list or an empty Id list all lead to the "nothing
                // selected" exception further down.
                if (batchOperateById != null && batchOperateById.IdCollection != null && batchOperateById.IdCollection.Count >= 1)
                {
                    // The leading "where" is part of the fragment, so it is pasted straight after
                    // the joins. The branch below rewrites the column name in this same fragment.
                    sql = " where a.Id in @Ids ";
                    List<V_WayBillModel> dataList = new List<V_WayBillModel>();
                    using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string tmpSql = "";
                        // This query left-joins T_SAL_WAYBILL_V row by row, so a waybill with
                        // three package rows comes back three times. Each copy carries that row's
                        // QTY, Width, Height and Length, while Volume stays the waybill's
                        // remaining volume.
                        if (userSession.LoginCompany == "中运")
                        {
                            // Subquery d sums what each waybill already has in T_SAL_CONTAINER_W.
                            // Remaining Volume is a.Volume minus that sum, or a.Volume when there
                            // are no container rows. IsEstimated holds the label for waybills that
                            // have container rows and is NULL through the left join for those that
                            // have none. ExpressNo is the comma-joined list of linked delivery
                            // express numbers.
                            tmpSql = string.Format(@"select a.StorageDate, a.Id, a.Number, CustomerNumber, CustomerName, a.Volume as TotalVolume, a.Qty as TotalQty, a.Weight as TotalWeight,
                               wv.FQTY AS QTY,wv.FWidth AS Width,wv.FHEIGHT as Height,wv.FLength AS Length,
                               Convert(decimal(23, 3), (a.Volume - (isnull(d.cVolume, 0)))) as Volume,
                               CombineNO, CustomerId, GoodsName, ShippingMethodNumber, ShippingMethodName, ShippingMethodId, a.GoodsNatureName, Status, a.Remarks,
                               a.GoodsNatureId, IsCombine, a.CreateDate, ShippingChannelId, ShippingChannelNumber, ShippingChannelName,b.ChannelName ChannelSupplierName  ,
                               WriteOffStatus, WriteOffAmount, Freight, Tax, ExtrasAmount, PrintFormatId, PrintFormatName, c.Name as PortName,
                               DeliveryCharge, PackingCharge, SpecialOperationFee, PayCharge, TotalAmount, ChannelRemark, ChannelSupplierRemark, ChannelSupplierId,
                               CustomerVolume, UnitPrice, PreferentialAmount, ChargeVolume, a.TrackNo, a.OrderType, PackedDate, a.DELIVERYEXPRESSNO,
                               Postcode, Address, Tel, Marks, Consignees, a.PortId, a.SalerName, a.SalerId, d.IsEstimated, e.ExpressNo,
                               t13.FINSIDENO InsideNO
                        from V_SAL_WayBill a
                        left join V_BD_Channel_supplier b on a.ChannelSupplierId = b.Id
                        left join V_BD_SupportInfo c on a.PortId = c.Id
                        left join (
                            select FWAYBILLID, sum(FQTY) as cQty, sum(FWeight) as cWeight, sum(FVOLUME) as cVolume,
                                   case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated
                            from T_SAL_CONTAINER_W
                            group by FWAYBILLID
                        ) as d on a.Id = d.FWAYBILLID
                        left join (
                            select t3.FWAYBILLID,
                                   STUFF((
                                       select ',' + t1.FEXPRESSNO
                                       from T_SAL_DELIVERYEXPRESS t1
                                       left join T_SAL_WAYBILL_E t2 on t1.FID = t2.FEXPRESSID
                                       where t2.FWAYBILLID = t3.FWAYBILLID
                                       for xml path('')
                                   ), 1, 1, '') as ExpressNo
                            from T_SAL_WAYBILL_E t3
                            group by t3.FWAYBILLID
                        ) e on a.Id = e.FWAYBILLID
                        left join T_SAL_WAYBILL_V wv on wv.FWAYBILLID=a.Id
                        left join T_SAL_WAYBILL_STATISTICS t13 on a.Id = t13.FWAYBILLID
                        {0}
                        order by CreateDate, Marks desc, a.Id desc;", sql);
                        }
                        else
                        {
                            // Both branches set " a.Id  asc ", so every company on this path gets
                            // rows in ascending Id order.
                            string orderBy = "";
                            if (userSession.LoginCompany == "顺意达"|| userSession.LoginCompany == "ETA")
                            {
                                orderBy = " a.Id  asc ";
                            }
                            else
                            {
                                orderBy = " a.Id  asc ";
                            }
                            // Remaining QTY, Weight and Volume are totals minus the container sums
                            // in d. For example, a.QTY 10 with 4 already in containers gives QTY
                            // 6, and with no container rows isnull gives 0, so QTY stays 10. Size
                            // joins each package row as length*width*height*qty plus a trailing
                            // full-width comma. Convert(float) drops trailing zeros, so two rows
                            // give "50*40*30*2，,60*40*30*1，".
                            tmpSql = string.Format(@"select a.StorageDate, a.Id,a.Number,CustomerNumber,CustomerName,a.Volume as TotalVolume,a.Qty as TotalQty,a.Weight as TotalWeight,
                                                    (a.QTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(a.Weight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(a.Volume-(isnull(d.cVolume,0)))) as Volume
                                                    ,CombineNO,CustomerId,GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,Status,a.Remarks
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,ChannelSupplierId ,b.ChannelName ChannelSupplierName                                                              
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.OrderType,PackedDate,a.DELIVERYEXPRESSNO
                                                    ,Postcode,Address,Tel,Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,d.IsEstimated,e.ExpressNo,f.Size
                                                     ,t13.FINSIDENO InsideNO
                                                    from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id left join V_BD_SupportInfo c on a.PortId=c.Id  
                                                    left join (select FWAYBILLID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID) as d
                                                    on a.Id=d.FWAYBILLID left join (select t3.FWAYBILLID,  STUFF((select ',' + t1.FEXPRESSNO from T_SAL_DELIVERYEXPRESS t1 left join T_SAL_WAYBILL_E t2 
                                                            on t1.FID = t2.FEXPRESSID where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as ExpressNo
                                                            from T_SAL_WAYBILL_E t3 group by t3.FWAYBILLID ) e on a.Id = e.FWAYBILLID  
                                                    left join (select t3.FWAYBILLID, 
    
                                                        STUFF((select  ',' + Convert(varchar, Convert(float, t2.FLENGTH))+'*'+Convert(varchar, Convert(float, t2.FWidth))+'*'+Convert(varchar, Convert(float, t2.FHEIGHT))+'*'+ Convert(varchar, Convert(float, t2.FQTY))+ '，'

                                                    from  T_SAL_WAYBILL_V t2  where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as Size

                                                            from T_SAL_WAYBILL_V t3 group by t3.FWAYBILLID ) f on a.Id = f.FWAYBILLID 
                                                          left join T_SAL_WAYBILL_STATISTICS t13 on a.Id=t13.FWAYBILLID
                                                    {0}  order by {1}", sql, orderBy);
                        }
                        // The same anonymous object serves every query shape, because each one
                        // names the parameter @Ids.
                        dataList = cn.Query<V_WayBillModel>(tmpSql, new { Ids = batchOperateById.IdCollection }).ToList();

                        // Runs on the same open connection after the main query, so dataList is
                        // already filled when volume rows are matched to it.
                        if (userSession != null && userSession.LoginCompany == "弘丰马来")
                        {
                            // The Id list now filters volume rows by the waybill they belong to,
                            // giving " where a.FWAYBILLID  in @Ids ".
                            sql = sql.Replace("a.Id", "a.FWAYBILLID ");
                            tmpSql = string.Format(
                            @"select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,a.FWAYBILLNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,a.FGOODSNAME as GoodsName
                                        ,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,isnull(FPICTURE,'') as Picture ,FUNITWEIGHT UnitWeight,a.FWAYBILLID WayBillId
                                        from T_SAL_WAYBILL_V a  {0}  ;", sql);
                            List<WayBillVolumeModel> tmpDataList = cn.Query<WayBillVolumeModel>(tmpSql, new { Ids = batchOperateById.IdCollection }).ToList();
                            if (tmpDataList != null && tmpDataList.Count > 0)
                            {
                                foreach (V_WayBillModel c in dataList)
                                {
                                    // Each waybill gets the volume rows whose WayBillId equals its
                                    // Id. When the query returns no rows at all, VolumeCollection
                                    // is not assigned.
                                    c.VolumeCollection = tmpDataList.Where(w => w.WayBillId == c.Id).ToList();
                                }
                            }
                        }
                    }
                    // Checked after the connection closes. It covers Ids that matched no waybill,
                    // since a non-empty Id list can still return nothing.
                    if (dataList.Count < 1)
                    {
                        throw new Exception("没有库存可以导出！");
                    }
                    // The name has a timestamp with second precision and no per-user part.
                    fileName = "Stock" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    string fileUrl = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string path = string.Format(@"{0}\{1}", fileUrl, ExportFilePath.ExportPath);
                    string templatePath = string.Format(@"{0}\{1}", fileUrl, ExportFilePath.WaitShipTemplate);
                    string errStr = "";
                    // The first matching LoginCompany decides the writer, and every branch gets
                    // the same template and output path. Only the first three branches check
                    // userSession for null before reading LoginCompany.
                    if (userSession != null && userSession.LoginCompany == "鑫宏")
                    {
                        errStr = ExcelHeper.PrintStockList_XH(userSession, templatePath, string.Format(@"{0}\{1}", path, fileName), dataList);
                    }
                    else if (userSession != null && userSession.LoginCompany == "弘丰马来")
                    {
                        errStr = ExcelHeper.PrintStockList_HFML(userSession, templatePath, string.Format(@"{0}\{1}", path, fileName), dataList);
                    }
                    else if (userSession != null && userSession.LoginCompany == "陆特")
                    {
                        errStr = ExcelHeper.PrintStockList_LT(userSession, templatePath, string.Format(@"{0}\{1}", path, fileName), dataList);
                    }
                    else if (userSession.LoginCompany == "顺意达")
                    {
                        errStr = ExcelHeper.ExportWayBill_SYD(userSession, templatePath, string.Format(@"{0}\{1}", path, fileName), dataList);
                    }
                    else if (userSession.LoginCompany == "中运")
                    {
                        errStr = ExcelHeper.PrintStockList_ZY(userSession, templatePath, string.Format(@"{0}\{1}", path, fileName), dataList,batchOperateById);
                        }
                    else if (userSession.LoginCompany == "银合")
                    {
                        // Recomputes the same WaitShipTemplate path already held in templatePath.
                        templatePath = string.Format(@"{0}\{1}", fileUrl, ExportFilePath.WaitShipTemplate);
                        errStr = ExcelHeper.ExportWayBill_YH(userSession, templatePath, string.Format(@"{0}\{1}", path, fileName), dataList, batchOperateById);
                    }
                    else
                    {
                        errStr = ExcelHeper.PrintStockList(userSession, templatePath, string.Format(@"{0}\{1}", path, fileName), dataList,batchOperateById);
                    }
                    // The writer's returned string is stored in errStr, and only the file name
                    // goes back to the caller.
                    return fileName;
                }
                else
                {
                    throw new Exception("没有选择任何库存，请重新选择！");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This uses the same remaining-quantity query as the general PrintStockList branch. Rows
        /// are always ordered by CreateDate, then Marks descending, then Id descending, and the
        /// result always goes to the PELVOLIN writer.
        /// </summary>
        public static string PrintStockList_PELVOLIN(UserSession userSession, BatchOperateById batchOperateById)
        {
            string fileName = "";
            string sql = " ";
            try
            {
                if (batchOperateById != null && batchOperateById.IdCollection != null && batchOperateById.IdCollection.Count >= 1)
                {
                    sql = " where a.Id in @Ids ";
                    List<V_WayBillModel> dataList = new List<V_WayBillModel>();
                    using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string tmpSql = "";
                            // This query is built without any LoginCompany check. Remaining QTY,
                            // Weight and Volume and the Size string are derived as in the general
                            // PrintStockList query, for example a.Weight 120 with 45 in containers
                            // gives Weight 75.000.
                            tmpSql = string.Format(@"select a.StorageDate, a.Id,a.Number,CustomerNumber,CustomerName,a.Volume as TotalVolume,a.Qty as TotalQty,a.Weight as TotalWeight,
                                                    (a.QTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(a.Weight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(a.Volume-(isnull(d.cVolume,0)))) as Volume
                                                    ,CombineNO,CustomerId,GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,Status,a.Remarks
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,ChannelSupplierId                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.OrderType,PackedDate,a.DELIVERYEXPRESSNO
                                                    ,Postcode,Address,Tel,Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,d.IsEstimated,e.ExpressNo,f.Size
                                                     ,t13.FINSIDENO InsideNO,b.ChannelName ChannelSupplierName  
                                                    from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id left join V_BD_SupportInfo c on a.PortId=c.Id  
                                                    left join (select FWAYBILLID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID) as d
                                                    on a.Id=d.FWAYBILLID left join (select t3.FWAYBILLID,  STUFF((select ',' + t1.FEXPRESSNO from T_SAL_DELIVERYEXPRESS t1 left join T_SAL_WAYBILL_E t2 
                                                            on t1.FID = t2.FEXPRESSID where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as ExpressNo
                                                            from T_SAL_WAYBILL_E t3 group by t3.FWAYBILLID ) e on a.Id = e.FWAYBILLID  
                                                    left join (select t3.FWAYBILLID,  STUFF((select  ',' + Convert(varchar, Convert(float, t2.FLENGTH))+'*'+Convert(varchar, Convert(float, t2.FWidth))+'*'+Convert(varchar, Convert(float, t2.FHEIGHT))+'*'+ Convert(varchar, Convert(float, t2.FQTY))+ '，'
                                                    from  T_SAL_WAYBILL_V t2  where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as Size
                                                            from T_SAL_WAYBILL_V t3 group by t3.FWAYBILLID ) f on a.Id = f.FWAYBILLID 
                                                          left join T_SAL_WAYBILL_STATISTICS t13 on a.Id=t13.FWAYBILLID
                                                    {0}  order by CreateDate ,Marks desc, a.Id desc;", sql);

                        dataList = cn.Query<V_WayBillModel>(tmpSql, new { Ids = batchOperateById.IdCollection }).ToList();

                        // Volume rows are attached exactly as in PrintStockList, with the where
                        // fragment rewritten to filter by FWAYBILLID.
                        if (userSession != null && userSession.LoginCompany == "弘丰马来")
                        {
                            sql = sql.Replace("a.Id", "a.FWAYBILLID ");
                            tmpSql = string.Format(
                            @"select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,a.FWAYBILLNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,a.FGOODSNAME as GoodsName
                                        ,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,isnull(FPICTURE,'') as Picture ,FUNITWEIGHT UnitWeight,a.FWAYBILLID WayBillId
                                        from T_SAL_WAYBILL_V a  {0}  ;", sql);
                            List<WayBillVolumeModel> tmpDataList = cn.Query<WayBillVolumeModel>(tmpSql, new { Ids = batchOperateById.IdCollection }).ToList();
                            if (tmpDataList != null && tmpDataList.Count > 0)
                            {
                                foreach (V_WayBillModel c in dataList)
                                {
                                    c.VolumeCollection = tmpDataList.Where(w => w.WayBillId == c.Id).ToList();
                                }
                            }
                        }
                    }
                    if (dataList.Count < 1)
                    {
                        throw new Exception("没有库存可以导出！");
                    }
                    fileName = "Stock" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    string fileUrl = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string path = string.Format(@"{0}\{1}", fileUrl, ExportFilePath.ExportPath);
                    string templatePath = string.Format(@"{0}\{1}", fileUrl, ExportFilePath.WaitShipTemplate);
                    string errStr = "";
                    
                    // The Id model is passed through to the writer together with the rows, and the
                    // method still returns only the file name.
                    errStr = ExcelHeper.PrintStockList_PELVOLIN(userSession, templatePath, string.Format(@"{0}\{1}", path, fileName), dataList,batchOperateById);
                    return fileName;
                }
                else
                {
                    throw new Exception("没有选择任何库存，请重新选择！");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


    }
}
