/*
 * Builds Excel exports from waybill data and returns the generated file name. Each public method
 * rejects an empty selection, turns the caller's ids into a quoted SQL IN filter and queries SQL
 * Server, through Dapper or SqlHelper. The rows then go to an ExcelHeper method that fills a
 * template and writes the file into the export folder. ExportWayBill returns one row per waybill
 * and picks the express-number source and template from the session's LoginCompany.
 * PrintStockList_HS returns one row per volume line that still has something left to load.
 * PrintCountingCabinetList_WD runs a two-statement batch and passes the whole DataSet on.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.DAL.ToolClass;
using System.Data;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 导出运单
        /// </summary>
        /// <returns></returns>
        public static string ExportWayBill(UserSession userSession, BatchOperateById batchOperateById)
        {
            // Stays empty unless the template step is reached, but every failure throws, so
            // callers get either a name or an exception.
            string fileName = "";
            try
            {
                // A null model, a null list or zero ids all end here, before any connection is
                // opened.
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count < 1)
                {
                    throw new Exception("没有选择任何库存，请重新选择！");
                }
                // Each id is quoted and has its single quotes doubled. Example: ids 5 and 7 give "
                // where a.Id in( '5','7'," after the loop; the Substring then drops the trailing
                // comma and ")" closes the list.
                string whereStr = " where a.Id in( ";
                for (int i = 0; i < batchOperateById.IdCollection.Count; i++)
                {
                    whereStr += "'" + $"{batchOperateById.IdCollection[i]}".Replace("'", "''") + "',";
                }
                whereStr = whereStr.Substring(0, whereStr.Length - 1);
                whereStr += ")";

                List<V_WayBillModel> ResultData;
                // The connection is disposed before any Excel work starts, so every query on it
                // must finish inside this block.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                   
                    string joinStr = "";
                    string joinFilds = "";
                    // For this LoginCompany, express numbers come from the per-piece volume rows
                    // rather than the delivery-express links. FOR XML PATH concatenates the
                    // non-blank values with a leading comma, and STUFF removes that first comma.
                    // The result is aliased ExpressNo so it maps onto the same model property.
                    if (userSession.LoginCompany == "syterex")
                    {
                        joinStr = $@"-- ⭐ 新增：拼接 T_SAL_WAYBILL_V.FEXPRESSNUMBER
                                                        LEFT JOIN (
                                                            SELECT 
                                                                v1.FWAYBILLID,
                                                                STUFF((
                                                                    SELECT ',' + CONVERT(varchar(50), v2.FEXPRESSNUMBER)
                                                                    FROM T_SAL_WAYBILL_V v2
                                                                    WHERE v2.FWAYBILLID = v1.FWAYBILLID
                                                                      AND v2.FEXPRESSNUMBER IS NOT NULL
                                                                      AND LTRIM(RTRIM(v2.FEXPRESSNUMBER)) <> ''
                                                                    FOR XML PATH(''), TYPE
                                                                ).value('.', 'varchar(max)'), 1, 1, '') AS VExpressNumbers
                                                            FROM T_SAL_WAYBILL_V v1
                                                            GROUP BY v1.FWAYBILLID
                                                        ) vexp ON a.Id = vexp.FWAYBILLID";
                        joinFilds = ",vexp.VExpressNumbers as ExpressNo";
                    }
                    else
                    {
                        // joinStr stays empty here, so its placeholder in the main query adds
                        // nothing; the e subquery is joined in every case.
                        joinFilds = ",e.ExpressNo";
                    }

                    // For each selected waybill, FIRST_VALUE takes the name of its newest tracking
                    // row by FCREATEDATE. That value repeats on every row of the partition, so
                    // DISTINCT collapses it to one row per waybill. whereStr is reused with the
                    // column renamed, so the CTE scans only the selected waybills.
                    string sqlWith = $@"With LatestTrack AS (
                                                    SELECT DISTINCT
                                                        swt.FWAYBILLID,
                                                        FIRST_VALUE(b.FNAME) OVER (
                                                            PARTITION BY swt.FWAYBILLID 
                                                            ORDER BY swt.FCREATEDATE DESC
                                                        ) as LatestTrack
                                                    FROM T_SAL_WAYBILL_T swt 
                                                    LEFT JOIN T_BD_SUPPORTINFO b ON swt.FTRACKID = b.FID
                                                    {whereStr.Replace("a.Id", "swt.FWAYBILLID")} 
                                                )";
                    // QTY, Weight and Volume are what remains after subtracting the
                    // container-loading sums in d, with a missing d row counted as 0. Example: Qty
                    // 10 with 4 loaded gives 6, while TotalQty stays 10. IsEstimated is non-null
                    // only when d has loading rows. Size lists each volume row as
                    // L*W*H*qty*weight. EstimatedArrivalDate comes from the container in
                    // FCONTAINERID_MAX, formatted with style 20.
                    string sqlStr = $@"select a.StorageDate, a.Id,a.Number,CustomerNumber,CustomerName,a.Volume as TotalVolume,a.Qty as TotalQty,a.Weight as TotalWeight,
                        (a.QTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(a.Weight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(a.Volume-(isnull(d.cVolume,0)))) as Volume
                        ,CombineNO,CustomerId,GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,Status,a.Remarks
                        ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                        ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,ConfirmVolume
                        ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark
                        ,ChannelSupplierId,a.CompanyId                                                         
                        ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.OrderType,PackedDate,b.ChannelName ChannelSupplierName  
                        ,a.DELIVERYEXPRESSNO, lt.LatestTrack,CONVERT(nvarchar,container.FEstimatedArrivalDate,20)  as EstimatedArrivalDate
                        ,Postcode,Address,Tel,Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,d.IsEstimated,f.Size
                        ,t13.FINSIDENO InsideNO {joinFilds}
                        from V_SAL_WayBill a 
                        left join LatestTrack lt on lt.FWAYBILLID=a.Id
                        left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id 
                        left join V_BD_SupportInfo c on a.PortId=c.Id  
                        left join (select FWAYBILLID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                        case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID) as d
                        on a.Id=d.FWAYBILLID left join (select t3.FWAYBILLID,  STUFF((select ',' + t1.FEXPRESSNO from T_SAL_DELIVERYEXPRESS t1 left join T_SAL_WAYBILL_E t2 
                                on t1.FID = t2.FEXPRESSID where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as ExpressNo
                                from T_SAL_WAYBILL_E t3 group by t3.FWAYBILLID ) e on a.Id = e.FWAYBILLID  
                        left join (select t3.FWAYBILLID,  STUFF((select  ',' + Convert(varchar, Convert(float, t2.FLENGTH))+'*'+Convert(varchar, Convert(float, t2.FWidth))+'*'+Convert(varchar, Convert(float, t2.FHEIGHT))+ '*' + Convert(varchar, Convert(float, t2.FQTY)) + '*' + CONVERT ( VARCHAR, CONVERT ( FLOAT, t2.FWEIGHT ) ) + '，'
                        from  T_SAL_WAYBILL_V t2  where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as Size -- 长*宽*高*数量*重量
                                from T_SAL_WAYBILL_V t3 group by t3.FWAYBILLID ) f on a.Id = f.FWAYBILLID 
                        {joinStr}
                                left join T_SAL_WAYBILL_STATISTICS t13 on a.Id=t13.FWAYBILLID
                                left join T_SAL_CONTAINER container on container.FID = t13.FCONTAINERID_MAX
                        {whereStr}  order by CreateDate ,Marks desc, a.Id desc;";//加载运单主表信息
                    // sqlWith is prepended to sqlStr, so the CTE and the select run as one
                    // statement. Dapper maps columns to V_WayBillModel by name, so the aliases
                    // above must match property names.
                    ResultData = conn.Query<V_WayBillModel>(sqlWith + sqlStr).ToList();
                    if (userSession.LoginCompany == "syterex")
                    {
                        // Dapper expands "IN @IdCollection" from the IdCollection property of
                        // batchOperateById into one parameter per id. This query is parameterised,
                        // unlike the concatenated filter above.
                        string fileSql = string.Format(@"SELECT FLENGTH AS Length,FWIDTH as Width,FHEIGHT as Height,FGOODSNAME as GoodsName ,FExpressNumber AS ExpressNumber,FWAYBILLID AS Id,FQTY AS QTY,FVolume AS Volume  FROM T_SAL_WAYBILL_V 
                          where FWAYBILLID IN @IdCollection");
                        var volumeList = conn.Query<WayBillVolumeModel>(fileSql, batchOperateById).ToList();
                        // 将List<WayBillVolumeModel>按WayBillId进行分组
                        var groupedVolumesDict = volumeList.GroupBy(x => x.Id).ToDictionary(g => g.Key, g => g.ToList());
                        // Every waybill gets a list, empty when it has no volume rows, so
                        // VolumeCollection is never null on this path.
                        foreach (var item in ResultData)
                        {
                            if (groupedVolumesDict.ContainsKey(item.Id))
                            {
                                item.VolumeCollection = groupedVolumesDict[item.Id];
                            }
                            else
                            {
                                item.VolumeCollection = new List<WayBillVolumeModel>();
                            }
                        }
                    }
                }
                // Ids that match no waybill leave the list empty, and the export stops here.
                if (ResultData.Count < 1)
                {
                    throw new Exception("没有运单可以导出！");
                }
                // The name is "WayBill" plus a timestamp to the second. It is relative to the
                // ExportPath subfolder under the configured root, which is where the file is
                // written.
                fileName = "WayBill" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                string exportFile = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string exportfilePath = string.Format("{0}\\{1}", exportFile, ExportFilePath.ExportPath);
                string isSuccess = "";
                // The template and filler depend on LoginCompany. These two values share a
                // template whose name is built by formatting WaitShipTemplate_DZ with a fixed
                // argument.
                if (userSession.LoginCompany == "东马" || userSession.LoginCompany == "菲律宾测试")
                {
                    //东马的待发货模板与其他公司的不一样
                    string excelPath = string.Format("{0}\\{1}", exportFile, string.Format(ExportFilePath.WaitShipTemplate_DZ, "Pelvolin"));
                    isSuccess = ExcelHeper.ExportWayBill_Pelvolin(userSession, excelPath, string.Format("{0}\\{1}", exportfilePath, fileName), ResultData, batchOperateById);
                }
                else if (userSession.LoginCompany == "syterex")
                {
                    // LINQ OrderBy is stable, so waybills with equal CreateDate keep the SQL tie
                    // order of Marks desc, then Id desc.
                    ResultData = ResultData.OrderBy(x => x.CreateDate).ToList();
                    string excelPath = string.Format("{0}\\{1}", exportFile, ExportFilePath.WaitShipTemplate);
                    isSuccess = ExcelHeper.ExportWayBill_SYD(userSession, excelPath, string.Format("{0}\\{1}", exportfilePath, fileName), ResultData);
                }
                else if (userSession.LoginCompany == "vellazo")
                {
                    string excelPath = string.Format("{0}\\{1}", exportFile, ExportFilePath.WaitShipTemplate);
                    // This filler and the default one also receive batchOperateById, while the
                    // branch above does not.
                    isSuccess = ExcelHeper.ExportWayBill_YH(userSession, excelPath, string.Format("{0}\\{1}", exportfilePath, fileName), ResultData, batchOperateById);
                }
                else
                {
                    string excelPath = string.Format("{0}\\{1}", exportFile, ExportFilePath.WaitShipTemplate);
                    isSuccess = ExcelHeper.ExportWayBill(userSession, excelPath, string.Format("{0}\\{1}", exportfilePath, fileName), ResultData, batchOperateById);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the validation messages above, reaches the caller as an
                // exception.
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 打印库存清单
        /// </summary>
        /// <returns></returns>
        public static string PrintStockList_HS(UserSession userSession, BatchOperateById batchOperateById)
        {
            string fileName = "";
            try
            {
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count < 1)
                {
                    throw new Exception("没有选择任何库存，请重新选择！");
                }
                // The filter is on f.FID, so the ids here are volume-line ids from
                // T_SAL_WAYBILL_V, not waybill ids. The quoting matches ExportWayBill.
                string whereStr = " where f.FID in( ";
                for (int i = 0; i < batchOperateById.IdCollection.Count; i++)
                {
                    whereStr += "'" + $"{batchOperateById.IdCollection[i]}".Replace("'", "''") + "',";
                }
                whereStr = whereStr.Substring(0, whereStr.Length - 1);
                whereStr += ")";

                List<V_WayBillModel> ResultData;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Each row is one volume line. QTY, Weight and Volume are the line's values
                    // minus the loaded sums grouped by waybill and volume id, while TotalQty and
                    // TotalVolume stay at waybill level. The clause after the filter keeps a line
                    // only if its remaining qty or remaining volume is above zero. Example: FQTY 3
                    // with 3 loaded and volume 0.5 with 0.5 loaded is dropped. Size here has no
                    // weight part.
                    string sqlStr = string.Format(@"select a.StorageDate, a.Id,a.Number,CustomerNumber,CustomerName,a.Volume as TotalVolume,a.Qty as TotalQty,
                                                    (f.FQTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(f.FWeight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(f.FVOLUME-(isnull(d.cVolume,0)))) as Volume
                                                    ,CombineNO,CustomerId,GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,Status,a.Remarks
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,ChannelSupplierId,b.ChannelName ChannelSupplierName                                                               
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.OrderType,PackedDate
                                                    ,Postcode,Address,Tel,Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,d.IsEstimated,e.ExpressNo, Convert(varchar, Convert(float, f.FLENGTH))+'*'+Convert(varchar, Convert(float, f.FWidth))+'*'+Convert(varchar, Convert(float, f.FHEIGHT))+'*'+ Convert(varchar, Convert(float, f.FQTY)) Size
                                                    from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id left join V_BD_SupportInfo c on a.PortId=c.Id  
                                                    left join (select t3.FWAYBILLID,  STUFF((select ',' + t1.FEXPRESSNO from T_SAL_DELIVERYEXPRESS t1 left join T_SAL_WAYBILL_E t2 
                                                            on t1.FID = t2.FEXPRESSID where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as ExpressNo
                                                            from T_SAL_WAYBILL_E t3 group by t3.FWAYBILLID ) e on a.Id = e.FWAYBILLID  
                                                    left join T_SAL_WAYBILL_V f on a.Id = f.FWAYBILLID 
													 left join (select FWAYBILLID,FVOLUMEID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID,FVOLUMEID) as d
                                                    on a.Id=d.FWAYBILLID and f.FID=d.FVOLUMEID
                                                    {0} and ((f.FQTY - (isnull(d.cQty, 0)) > 0 or f.FVolume - (isnull(d.cVolume, 0)) > 0) ) order by CreateDate ,Marks desc, a.Id desc;", whereStr);//加载运单主表信息
                    // Dapper maps the rows to V_WayBillModel by column name.
                    ResultData = conn.Query<V_WayBillModel>(sqlStr).ToList();
                }
                // Reached when the ids match nothing or when every selected line is fully loaded.
                if (ResultData.Count < 1)
                {
                    throw new Exception("没有库存可以导出！");
                }
                // The same export folder and default WaitShipTemplate as ExportWayBill are used,
                // with a "Stock" prefix.
                fileName = "Stock" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                string exportFile = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string exportfilePath = string.Format("{0}\\{1}", exportFile, ExportFilePath.ExportPath);
                string excelPath = string.Format("{0}\\{1}", exportFile, ExportFilePath.WaitShipTemplate);
                string isSuccess = "";
                isSuccess = ExcelHeper.PrintStockList(userSession, excelPath, string.Format("{0}\\{1}", exportfilePath, fileName), ResultData, batchOperateById);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }
        /// <summary>
        /// 打印清点柜单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string PrintCountingCabinetList_WD(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string fileName = "";
            string whereStr = "";
            try
            {
                string whStr = "";
                // This is a relative path; it is joined to the configured root only after rows are
                // found.
                string excelpath = ExportFilePath.CountingCabinetListTemplate;
                // IdCollection wins; InsideNOCollection is used only when IdCollection is null or
                // empty. The join, quote doubling and comma replacement turn ["A","B"] into
                // "A','B", which gives in('A','B'). If both are empty, whStr stays "" and no
                // filter is added.
                if (insideNOCollectionModel.IdCollection != null && insideNOCollectionModel.IdCollection.Count > 0)
                {
                    whStr = string.Join(",", insideNOCollectionModel.IdCollection.ToArray()).Replace("'", "''").Replace(",", "','");
                    whereStr = " and  b.fid in('" + whStr + "') ";
                }
                else if (insideNOCollectionModel.InsideNOCollection != null && insideNOCollectionModel.InsideNOCollection.Count > 0)
                {
                    whStr = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray()).Replace("'", "''").Replace(",", "','");
                    whereStr = " and  h.FINSIDENO in('" + whStr + "') ";
                }
                // Used for waybills linked to delivery-express records. Dimensions come from
                // T_SAL_DELIVERYEXPRESS_V, falling back to the express record's qty, volume and
                // weight, and to 0 for dimensions. Material quality uses the waybill's text when
                // it is not blank, or else the lookup name. The constant columns hold positions
                // the template expects.
                string fieldStr = @"isnull(t3.FSTORAGEDATE,isnull(b.FSTORAGEDATE,b.FCREATEDATE)) FSTORAGEDATE,t3.FREMARKS,t3.FSHELFNO,b.FMARKS,'' 箱号,
'模板里折叠起来占位置用' 批次,b.FDELIVERYEXPRESSCOMPANY,t3.FEXPRESSNO,b.FNUMBER,t3.FGOODSNAME,
c.FNAME PACKAGINGNAME, iif(isnull(b.FMATERIALQUALITY,'')='', d.FNAME, b.FMATERIALQUALITY) MATERIALQUALITYNAME, isnull( t4.FQTY,t3.FQTY) FQTY,isnull(t4.FLENGTH,0) FLENGTH,
isnull(t4.FWIDTH,0) FWIDTH,isnull(t4.FHEIGHT,0) FHEIGHT,isnull(t4.FVOLUME,t3.FVOLUME) FVOLUME,
isnull(t4.FWEIGHT,isnull(t3.FWEIGHT,0)) FWEIGHT,e.FNAME GOODSNATURENAME,
f.FTOTALAMOUNT,'' 货柜序号";
                // Used for waybills with no express links, with values taken from T_SAL_WAYBILL_V.
                // It has the same 21 columns in the same order as fieldStr because UNION combines
                // by position and takes its names from the first select, so the export column is
                // FEXPRESSNO.
                string fieldStr2 = @"isnull(b.FSTORAGEDATE,b.FCREATEDATE) FSTORAGEDATE,t3.FREMARKS,b.FSHELFNO,b.FMARKS,'' 箱号,
'模板里折叠起来占位置用' 批次,b.FDELIVERYEXPRESSCOMPANY,t3.FEXPRESSNUMBER,b.FNUMBER,t3.FGOODSNAME,
c.FNAME PACKAGINGNAME, iif(isnull(b.FMATERIALQUALITY,'')='', d.FNAME, b.FMATERIALQUALITY) MATERIALQUALITYNAME, t3.FQTY,t3.FLENGTH,t3.FWIDTH,t3.FHEIGHT,t3.FVOLUME,t3.FWEIGHT,e.FNAME GOODSNATURENAME,
f.FTOTALAMOUNT,'' 货柜序号";
                // This client type switches to the WD template and a field list where quantities
                // come from the container-loading rows. Dimensions are 0, and inside number and
                // loading date are added. Results are limited to the session user's customer id,
                // and the UNION below is skipped.
                if (insideNOCollectionModel.type == "集运PC客户端")
                {
                    excelpath = ExportFilePath.WDCountingCabinetListTemplate;
                    fieldStr = @"isnull(t3.FSTORAGEDATE,isnull(b.FSTORAGEDATE,b.FCREATEDATE)) FSTORAGEDATE,b.FREMARKS,FSHELFNO,b.FMARKS,b.FDELIVERYEXPRESSCOMPANY,b.FDELIVERYEXPRESSNO,b.FNUMBER,b.FGOODSNAME,c.FNAME PACKAGINGNAME,iif(isnull(b.FMATERIALQUALITY,'')='', d.FNAME, b.FMATERIALQUALITY) MATERIALQUALITYNAME,g.FQTY,0 as FLENGTH,0 as  FWIDTH,0 as FHEIGHT,g.FVOLUME,g.FWEIGHT,e.FNAME GOODSNATURENAME,f.FTOTALAMOUNT,h.FINSIDENO,h.FLOADINGDATE";
                    whereStr += " and b.FCUSTOMERID=" + userSession.UserId;
                }
                if (!string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                {
                    // The value is expected as "start - end". Without the separator Split returns
                    // one element, and dt[1] then throws an IndexOutOfRangeException.
                    string[] dt = System.Text.RegularExpressions.Regex.Split(insideNOCollectionModel.time, " - ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    // " 23:59:59" extends the end bound so the whole last day is included.
                    whereStr += " and isnull(t3.FSTORAGEDATE,isnull(b.FSTORAGEDATE,b.FCREATEDATE))>='" + dt[0].Replace("'", "''") + "' and isnull(t3.FSTORAGEDATE,isnull(b.FSTORAGEDATE,b.FCREATEDATE)) <='" + dt[1].Replace("'", "''") + " 23:59:59'";
                }

                // The first statement becomes Tables[0]. It matches whStr against FINSIDENO
                // whichever collection filled whStr.
                string sqlStr = "select * from T_SAL_CONTAINER a where a.FINSIDENO in('" + whStr + "');";

                // The second statement becomes Tables[1]. Requiring t2.FWAYBILLID to be non-null
                // keeps only waybills that have express links.
                sqlStr += @"select " + fieldStr + @"
                from T_SAL_WAYBILL  b     
                left join T_BD_SUPPORTINFO c on b.FPACKAGINGTYPEID=c.FID
                left join T_BD_SUPPORTINFO d on b.FMATERIALQUALITYID=d.FID
                left join T_BD_SUPPORTINFO e on b.FGOODSNATUREID=e.FID			
                left join T_SAL_WAYBILL_FEE f on b.FID=f.FWAYBILLID
                left join T_SAL_CONTAINER_W g on b.FID=g.FWAYBILLID
                left join T_SAL_CONTAINER h on g.FCONTAINERID=h.FID
				left join T_SAL_WAYBILL_E t2 on b.FID=t2.FWAYBILLID
                left join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                left join T_SAL_DELIVERYEXPRESS_V t4 on t4.FEXPRESSID=t3.FID
			    left join T_BD_SUPPORTINFO ee on t3.FGOODSNATUREID=ee.FID
                 where 1=1 " + whereStr + " and t2.FWAYBILLID is not null ";
                // An ORDER BY after a UNION sorts the combined result, so both branches end sorted
                // by FMARKS.
                if (insideNOCollectionModel.type == "集运PC客户端")
                {
                    sqlStr += " order by b.FMARKS asc ";
                }
                else
                {
                    // This branch covers waybills without express links. Plain UNION also removes
                    // rows that are identical across both selects.
                    sqlStr += @" union select " + fieldStr2 + @"
                    from T_SAL_WAYBILL  b     
                    left join T_BD_SUPPORTINFO c on b.FPACKAGINGTYPEID=c.FID
                    left join T_BD_SUPPORTINFO d on b.FMATERIALQUALITYID=d.FID
                    left join T_BD_SUPPORTINFO e on b.FGOODSNATUREID=e.FID			
                    left join T_SAL_WAYBILL_FEE f on b.FID=f.FWAYBILLID
                    left join T_SAL_CONTAINER_W g on b.FID=g.FWAYBILLID
                    left join T_SAL_CONTAINER h on g.FCONTAINERID=h.FID
				    left join T_SAL_WAYBILL_E t2 on b.FID=t2.FWAYBILLID
                    left join T_SAL_WAYBILL_V t3 on b.FID=t3.FWAYBILLID
			        left join T_BD_SUPPORTINFO ee on b.FGOODSNATUREID=ee.FID
                     where 1=1 " + whereStr + " and t2.FWAYBILLID is null  order by b.FMARKS asc ";
                }
                // SqlHelper.Query runs both statements in one batch, so the table indexes follow
                // statement order.
                DataSet dataSet = SqlHelper.Query(sqlStr);
                // Only the goods table is checked, so an export can go ahead when no container
                // matched.
                if (dataSet.Tables[1].Rows.Count > 0)
                {
                    string exportFile = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string exportfilePath = string.Format("{0}\\{1}", exportFile, ExportFilePath.ExportPath);
                    string excelTemplatePath = string.Format("{0}\\{1}", exportFile, excelpath);
                    // Unlike the other exports, this name has no prefix, only the timestamp.
                    fileName = string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    //删除5天前的数据
                    LY.Library.FileHelper.DeleteSpecialDirectoryData(exportfilePath, 5);
                    // The whole DataSet and the request model are passed, so the filler can read
                    // both the container table and the goods table.
                    ExcelHeper.PrintCountingCabinetList_WD(userSession, excelTemplatePath, exportfilePath + "\\" + fileName, dataSet, insideNOCollectionModel);
                }
                else
                {
                    // Reached when no goods rows match the filters, including the time range and
                    // the customer limit.
                    throw new Exception(string.Format("查询不到运单数据，导出失败！！"));
                }
            }
            catch (Exception ex)
            {
                // No file name is returned on failure; the exception goes to the caller.
                throw ex;
            }
            return fileName;
        }

    }
}
