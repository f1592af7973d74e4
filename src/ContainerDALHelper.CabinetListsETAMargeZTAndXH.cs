/*
 * Builds container list spreadsheets for a set of selected containers, writing one workbook per
 * container. Each of the four methods first checks that at least one container number was passed.
 * It then loads one header row per container with Dapper, and for each container loads its waybill
 * rows and passes the header, now holding those rows, to an ExcelHeper writer that fills a
 * template into the export folder. FileHelper prunes the export folder once before any workbook is
 * written. The methods share no state: each opens its own connection and returns the file name of
 * the last workbook written.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using ExportFilePath_Model = MIROVIA.Services.LY.Model.ExportFilePath;


namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 柜管理DALHelper类
    /// </summary>
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 打印ETA清单类型
        /// </summary>
        public static string PrintCabinetList_ETA(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // Holds the name (without folder) of the last workbook written. On a normal return it
            // is never empty, because each loop pass either sets it or throws, and an empty header
            // list throws too.
            string xlFileName = "";
            // The leading 1=1 lets the container filter be appended with a plain "and". The
            // trailing space makes the result read " 1=1 and d.InsideNO in @InsideNOList".
            string strWhere = " 1=1 ";

            try
            {
                // A null model or an empty collection is rejected before any connection is opened,
                // so nothing is deleted from the export folder in that case.
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                // A comma-joined copy of the selection, e.g. "C1,C2", used only in the error
                // raised when none of the selected containers has waybills.
                string InsideNOAll = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // Dapper expands the list parameter @InsideNOList into one SQL parameter per
                // element, so the IN clause matches every selected container number.
                strWhere += "and d.InsideNO in @InsideNOList";
                List<ContainerSendModel> containerSendList = new List<ContainerSendModel>();
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The joins start from waybills and the WHERE on d.InsideNO keeps only rows
                    // tied to a selected container. GROUP BY collapses a container's many waybill
                    // rows into one header row. A non-empty JobNo is appended to Remarks, e.g.
                    // Remarks "Fragile" and JobNo "J7" give "FragileJOB NO:J7".
                    string Sql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.CreateDate ,d.LoadingDate,d.Remarks+case when isnull(d.JobNo,'')='' then '' else 'JOB NO:'+d.JobNo end as   Remarks
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks  
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate,d.JobNo ;", strWhere);
                    // A selected container with no waybill rows yields no header row and is
                    // skipped without error. Only when none of the selected containers match does
                    // the else branch below throw.
                    containerSendList = conn.Query<ContainerSendModel>(Sql, new { InsideNOList = insideNOCollectionModel.InsideNOCollection }).ToList();
                    if (containerSendList != null && containerSendList.Count > 0)
                    {
                        string ExportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string xlSrcFilePath = string.Format(@"{0}\{1}", ExportFilePath, ExportFilePath_Model.ExportPath);
                        string xlModeFilePath = string.Format(@"{0}\{1}", ExportFilePath, ExportFilePath_Model.CabinetListTemplate);

                        // Pruning runs once, before the loop, so it cannot remove the workbooks
                        // this call is about to write.
                        FileHelper.DeleteSpecialDirectoryData(xlSrcFilePath, 5);
                        for (int i = 0; i < containerSendList.Count; i++)
                        {
                            containerSendList[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // This query loads the waybill rows of one container. Subquery b sums
                            // QTY, Weight and Volume from T_SAL_CONTAINER_W per waybill and
                            // container, so a waybill loaded as rows of 3 and 2 pieces into this
                            // container shows QTY 5. Subquery f joins the waybill's non-empty
                            // FEXPRESSNUMBER values with FOR XML PATH, and STUFF drops the leading
                            // comma, turning ",A1,B2" into "A1,B2". ShipToContact and CustomerName
                            // both come from Consignees.
                            Sql = string.Format(@"select d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address as Address,a.Tel as Tel,a.Postcode,a.Consignees as ShipToContact,a.Consignees as CustomerName,
                                        a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,a.StorageDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax,c.SerialNumber,
                                        a.GoodsNatureId,e.FNAME  as GoodsNatureName,f.FEXPRESSNUMBER_CONCAT ExpressNo		
                                        from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                        left join T_BD_SUPPORTINFO e on e.FID = a.GoodsNatureId
                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id                                  
                                        left join (SELECT v1.FWAYBILLID,
                                           STUFF((
                                               SELECT  CASE  WHEN  isnull(v2.FEXPRESSNUMBER,'')!='' THEN ',' + v2.FEXPRESSNUMBER ELSE '' END                        
                                               FROM T_SAL_WAYBILL_V v2
                                               WHERE v2.FWAYBILLID = v1.FWAYBILLID
                                               FOR XML PATH('')
                                           ), 1, 1, '') AS FEXPRESSNUMBER_CONCAT
                                          FROM  T_SAL_WAYBILL_V v1   GROUP BY  v1.FWAYBILLID) f on f.FWAYBILLID=a.Id	
                                        where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,StorageDate,a.GoodsNatureId,e.FNAME,
									    d.InsideNO,a.PayCharge,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber,f.FEXPRESSNUMBER_CONCAT order by c.SerialNumber,a.Number");
                            // The rows arrive ordered by SerialNumber, then Number, and the writer
                            // receives them in that order.
                            containerSendList[i].SendWayBillCollection = conn.Query<SendWaybillModel>(Sql, new { InsideNO = containerSendList[i].InsideNO }).ToList();
                            // The first container without waybill rows aborts the whole call.
                            // Workbooks already written for earlier containers stay on disk, and
                            // their names are not returned.
                            if (containerSendList[i].SendWayBillCollection.Count > 0)
                            {
                                // The file name is the InsideNO with special characters replaced
                                // by "-", then "_ZQD_" and a timestamp to the second. For example,
                                // "AB/12" printed at 2024-01-02 03:04:05 would give
                                // "AB-12_ZQD_20240102030405.xlsx". xlFileName is overwritten for
                                // every container, so the method returns only the last container's
                                // file name.
                                xlFileName = ExcelHeper.RemoveSpecialCharacter(containerSendList[i].InsideNO, "-") + "_ZQD_" + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                // Any non-zero IsPrintExpress, such as 1 or 2, sets isPutOn to
                                // true; only 0 leaves it false.
                                bool isPutOn = false;
                                if (insideNOCollectionModel.IsPrintExpress == 0)
                                {
                                    isPutOn = false;
                                }
                                else
                                {
                                    isPutOn = true;
                                }
                                // The same default template is used for every container here. The
                                // header object carries its waybill rows in SendWayBillCollection.
                                ExcelHeper.PrintCabinetList_ETA(userSession, xlModeFilePath, string.Format(@"{0}\{1}", xlSrcFilePath, xlFileName), containerSendList[i], isPutOn);
                            }
                            else
                            {
                                throw new Exception(string.Format("{0}柜未选择任何运单，不能打印清单！！", containerSendList[i].InsideNO));
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", InsideNOAll));
                    }
                }

            }
            catch (Exception ex)
            {
                // Every exception, including the validation messages above, goes back to the
                // caller. The return below is therefore reached only after every matched container
                // has been written.
                throw ex;
            }
            return xlFileName;
        }



        /// <summary>
        /// 打印码行清单
        /// </summary>
        public static string PrintCabinetList_Marge(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // Follows the same flow as PrintCabinetList_ETA. The differences are an extra CMHC
            // header column, a different express-number source, and a writer chosen per container
            // from the login company and the destination port.
            string xlFileName = "";
            string strWhere = " 1=1 ";

            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string InsideNOAll = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                strWhere += "and d.InsideNO in @InsideNOList";
                List<ContainerSendModel> containerSendList = new List<ContainerSendModel>();
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This matches the ETA header query except for d.CMHC, which is selected and
                    // also added to GROUP BY.
                    string Sql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.CMHC,
                                       d.CreateDate ,d.LoadingDate,d.Remarks+case when isnull(d.JobNo,'')='' then '' else 'JOB NO:'+d.JobNo end as   Remarks
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks  
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate,d.JobNo ,d.CMHC;", strWhere);
                    containerSendList = conn.Query<ContainerSendModel>(Sql, new { InsideNOList = insideNOCollectionModel.InsideNOCollection }).ToList();
                    if (containerSendList != null && containerSendList.Count > 0)
                    {
                        string ExportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string xlSrcFilePath = string.Format(@"{0}\{1}", ExportFilePath, ExportFilePath_Model.ExportPath);
                        string xlModeFilePath = string.Format(@"{0}\{1}", ExportFilePath, ExportFilePath_Model.CabinetListTemplate);

                        FileHelper.DeleteSpecialDirectoryData(xlSrcFilePath, 5);
                        for (int i = 0; i < containerSendList.Count; i++)
                        {
                            containerSendList[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // Express numbers come from T_SAL_WAYBILL_E joined to
                            // T_SAL_DELIVERYEXPRESS on FEXPRESSID, comma-joined per waybill with
                            // the leading comma removed, e.g. E1 and E2 become "E1,E2". PsRemarks
                            // is also loaded, while Consignees keeps its own name instead of
                            // becoming ShipToContact. QTY, Weight and Volume are per-waybill sums
                            // for this container, as in the ETA query.
                            Sql = string.Format(@"select d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address as Address,a.Tel as Tel,a.Postcode,a.Consignees,a.Consignees as CustomerName,
                                        a.GoodsName,a.PsRemarks,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,a.StorageDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax,c.SerialNumber,
                                        tbexp.ExpressNo ,a.GoodsNatureId,e.FNAME  as GoodsNatureName
                                        from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                        left join T_BD_SUPPORTINFO e on e.FID = a.GoodsNatureId
                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                                         left join 
                                        (
                                        select FWAYBILLID,val as ExpressNo from (
                                        select a.FWAYBILLID,val=
                                            stuff((select ','+b.FEXPRESSNO from (select a.FWAYBILLID,b.FEXPRESSNO from T_SAL_WAYBILL_E a inner join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID) b where a.FWAYBILLID=b.FWAYBILLID for xml path('')),1,1,'')
                                            from (select a.FWAYBILLID from T_SAL_WAYBILL_E a   ) a
                                        ) t
                                            group by FWAYBILLID ,val

                                        ) as tbexp on a.ID=tbexp.FWAYBILLID 
                                         where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,a.PsRemarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,StorageDate,a.GoodsNatureId,e.FNAME,
										 d.InsideNO,a.PayCharge,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber,tbexp.ExpressNo order by c.SerialNumber,a.Number");
                            // The rows arrive ordered by SerialNumber, then Number.
                            containerSendList[i].SendWayBillCollection = conn.Query<SendWaybillModel>(Sql, new { InsideNO = containerSendList[i].InsideNO }).ToList();
                            // As in the ETA method, an empty result stops the whole call and
                            // leaves earlier workbooks in place.
                            if (containerSendList[i].SendWayBillCollection.Count > 0)
                            {
                                xlFileName = ExcelHeper.RemoveSpecialCharacter(containerSendList[i].InsideNO, "-") + "_ZQD_" + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                // istotal reaches only the PrintCabinetList_QS branch; the other
                                // writers get isPutOn instead.
                                bool istotal = false;
                                xlModeFilePath = string.Format(@"{0}\{1}", ExportFilePath, ExportFilePath_Model.CabinetListTemplate);
                                // This lookup of the container's destination port name runs
                                // through SqlHelper, not the Dapper connection. Single quotes in
                                // InsideNO are doubled so they stay inside the literal, e.g. O'B
                                // is sent as 'O''B', and a null InsideNO is queried as an empty
                                // string.
                                System.Data.DataTable dest = MIROVIA.Services.LY.DAL.ToolClass.SqlHelper.Query("select b.FNAME  from T_SAL_Container a left join T_BD_SUPPORTINFO b on a.FENDPORTID=b.FID where a.FInsideNO='" + (containerSendList[i].InsideNO ?? string.Empty).Replace("'", "''") + "'").Tables[0];
                                // Only the first returned row is checked. If no row comes back, or
                                // the name lacks the fixed text, istotal stays false and the
                                // default template is kept.
                                if (dest.Rows.Count > 0)
                                {
                                    if (dest.Rows[0]["FNAME"].ToString().Contains("菲律宾"))
                                    {
                                        istotal = true;
                                        // xlModeFilePath is reset to the default template for
                                        // each container, so this applies to this one only.
                                        xlModeFilePath = string.Format(@"{0}\{1}", ExportFilePath, ExportFilePath_Model.CabinetListTemplate_FLB);
                                    }
                                }
                                // Any non-zero IsPrintExpress sets isPutOn to true; 0 leaves it
                                // false.
                                bool isPutOn = false;
                                if (insideNOCollectionModel.IsPrintExpress == 0)
                                {
                                    isPutOn = false;
                                }
                                else
                                {
                                    isPutOn = true;
                                }
                                // The company codes are compared with ==, which is ordinal and
                                // case-sensitive. A code that matches none of the listed values
                                // falls through to the generic ExcelHeper.PrintCabinetList.
                                if (userSession.LoginCompany == "ENT")
                                {
                                    // Each of these branches assigns xlFileName from the return
                                    // value of the ExcelHeper call, so the name returned by this
                                    // method is whatever that call returns.
                                    xlFileName = ExcelHeper.PrintCabinetList_ENT(userSession, xlModeFilePath, string.Format(@"{0}\{1}", xlSrcFilePath, xlFileName), containerSendList[i], isPutOn);
                                }
                                else if (userSession.LoginCompany == "lanrerio" || userSession.LoginCompany == "branetix")
                                {
                                    // This branch takes istotal rather than isPutOn, so
                                    // IsPrintExpress has no effect for these two company codes.
                                    xlFileName = ExcelHeper.PrintCabinetList_QS(userSession, xlModeFilePath, string.Format(@"{0}\{1}", xlSrcFilePath, xlFileName), containerSendList[i], istotal);
                                }
                                else if (userSession.LoginCompany == "alrania")
                                {
                                    xlFileName = ExcelHeper.PrintCabinetList_WD(userSession, xlModeFilePath, string.Format(@"{0}\{1}", xlSrcFilePath, xlFileName), containerSendList[i], isPutOn);
                                }
                                else if (userSession.LoginCompany == "Quasadex")
                                {
                                    xlFileName = ExcelHeper.PrintCabinetList_Quasadex(userSession, xlModeFilePath, string.Format(@"{0}\{1}", xlSrcFilePath, xlFileName), containerSendList[i], isPutOn);
                                }
                                else
                                {
                                    xlFileName = ExcelHeper.PrintCabinetList(userSession, xlModeFilePath, string.Format(@"{0}\{1}", xlSrcFilePath, xlFileName), containerSendList[i], isPutOn);
                                }
                            }
                            else
                            {
                                // The first container with no waybill rows ends the call, even if
                                // files were already written for earlier containers.
                                throw new Exception(string.Format("{0}柜未选择任何运单，不能打印清单！！", containerSendList[i].InsideNO));
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", InsideNOAll));
                    }
                }

            }
            catch (Exception ex)
            {
                // All exceptions go back to the caller, so a return means every matched container
                // was written.
                throw ex;
            }
            return xlFileName;
        }


        /// <summary>
        /// 打印ZT清单
        /// </summary>
        public static string PrintCabinetList_ZT(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // Follows the same outer flow as PrintCabinetList_ETA, with its own waybill query and
            // ExcelHeper.PrintCabinetList_ZT as the writer.
            string xlFileName = "";
            string strWhere = " 1=1 ";

            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string InsideNOAll = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                strWhere += "and d.InsideNO in @InsideNOList";
                List<ContainerSendModel> containerSendList = new List<ContainerSendModel>();
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This is the same header query as in PrintCabinetList_ETA, including the "JOB
                    // NO:" suffix on Remarks.
                    string Sql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.CreateDate ,d.LoadingDate,d.Remarks+case when isnull(d.JobNo,'')='' then '' else 'JOB NO:'+d.JobNo end as   Remarks
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks  
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate,d.JobNo ;", strWhere);
                    containerSendList = conn.Query<ContainerSendModel>(Sql, new { InsideNOList = insideNOCollectionModel.InsideNOCollection }).ToList();
                    if (containerSendList != null && containerSendList.Count > 0)
                    {
                        string ExportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string xlSrcFilePath = string.Format(@"{0}\{1}", ExportFilePath, ExportFilePath_Model.ExportPath);
                        string xlModeFilePath = string.Format(@"{0}\{1}", ExportFilePath, ExportFilePath_Model.CabinetListTemplate);

                        FileHelper.DeleteSpecialDirectoryData(xlSrcFilePath, 5);
                        for (int i = 0; i < containerSendList.Count; i++)
                        {
                            containerSendList[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // Returns one row per distinct combination of mark, address, contact
                            // fields, number, goods name, weight, QTY, volume, remarks,
                            // separate-clearance flag, clearance-way name and serial number, with
                            // ActualDeclaredValue summed inside each group. For example, two rows
                            // equal in those columns with values 100 and 50 become one row with
                            // 150. Weight, QTY and Volume are read from the waybill view itself,
                            // ClearanceWayName is looked up through ClearanceWay, and rows are
                            // ordered by SerialNumber alone.
                            Sql = string.Format(@"

                            select  a.Marks as ShippingMarksNumber,a.Address,a.Tel,a.Postcode,a.Consignees , a.Number,a.GoodsName,sum(a.ActualDeclaredValue) ActualDeclaredValue
                            ,a.Weight,a.QTY,a.Volume ,c.SerialNumber,a.Remarks,a.IsSeparateCustomsClearance,f.FNAME as ClearanceWayName   
                            from V_SAL_WayBill a  
                            left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                            left join V_SAL_Container d on c.ContainerId=d.Id 
                            left join T_BD_SUPPORTINFO e on e.FID = a.GoodsNatureId
                            left join T_BD_SUPPORTINFO f on f.FID = a.ClearanceWay

                            left join ( select FMARKS,sum(t1.FQTY) as QTY,sum(t1.FWeight)as Weight,
                            sum(t1.FVOLUME) AS Volume,FCONTAINERID 
                            from T_SAL_CONTAINER_W t1 left join T_SAL_WAYBILL t2 on t1.FWAYBILLID = t2.FID
                            group by t2.FMARKS,FCONTAINERID) as b on b.FMARKS=a.Marks and b.FCONTAINERID=d.Id

                            left join (select FWAYBILLID,val as ExpressNo from (
                            select a.FWAYBILLID,val=
                            stuff((select ','+b.FEXPRESSNO from (select a.FWAYBILLID,b.FEXPRESSNO from T_SAL_WAYBILL_E a 
                            inner join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID) b where a.FWAYBILLID=b.FWAYBILLID for xml path('')),1,1,'')
                            from (select a.FWAYBILLID from T_SAL_WAYBILL_E a ) a) t
                            group by FWAYBILLID ,val
                            ) as tbexp on a.ID=tbexp.FWAYBILLID 

                            left join (select t3.FWAYBILLID,  STUFF((select ',' + t1.FGOODSNAME from T_SAL_WAYBILL_V t1
                            where t1.FWAYBILLID = t3.FWAYBILLID and  isnull(FGOODSNAME,'')<>'' group by t1.FGOODSNAME for xml path('')),1,1,'') as GoodsName
                            from T_SAL_WAYBILL_V t3  group by t3.FWAYBILLID ) t2 on t2.FWAYBILLID = a.Id

                            where d.InsideNO=@InsideNO 
                            group by a.Marks ,a.Address ,a.Tel ,a.Postcode,a.Consignees , a.Number,a.GoodsName
                            ,a.Weight,a.QTY,a.Volume,a.Remarks,a.IsSeparateCustomsClearance,f.FNAME
                            ,c.SerialNumber  order by c.SerialNumber asc

                            ");
                            // InsideNO is not selected by this query, so the returned rows
                            // identify their container only through the header they are attached
                            // to.
                            containerSendList[i].SendWayBillCollection = conn.Query<SendWaybillModel>(Sql, new { InsideNO = containerSendList[i].InsideNO }).ToList();
                            // An empty result stops the whole call and leaves earlier workbooks on
                            // disk.
                            if (containerSendList[i].SendWayBillCollection.Count > 0)
                            {
                                // The name follows the same pattern as in the other methods: the
                                // cleaned InsideNO, "_ZQD_", then a timestamp to the second.
                                xlFileName = ExcelHeper.RemoveSpecialCharacter(containerSendList[i].InsideNO, "-") + "_ZQD_" + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                bool isPutOn = false;
                                if (insideNOCollectionModel.IsPrintExpress == 0)
                                {
                                    isPutOn = false;
                                }
                                else
                                {
                                    isPutOn = true;
                                }
                                // Every container uses the default CabinetListTemplate, and the
                                // writer's return value is ignored, so the method returns the name
                                // built above.
                                ExcelHeper.PrintCabinetList_ZT(userSession, xlModeFilePath, string.Format(@"{0}\{1}", xlSrcFilePath, xlFileName), containerSendList[i], isPutOn);
                            }
                            else
                            {
                                throw new Exception(string.Format("{0}柜未选择任何运单，不能打印清单！！", containerSendList[i].InsideNO));
                            }
                        }
                    }
                    else
                    {
                        // Raised when none of the selected containers has any waybill row.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", InsideNOAll));
                    }
                }

            }
            catch (Exception ex)
            {
                // Every exception goes back to the caller, so the return below only follows a
                // complete run.
                throw ex;
            }
            return xlFileName;
        }

        /// <summary>
        /// 打印XH清单
        /// </summary>
        public static string PrintCabinetList_XH(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // Follows the same outer flow as PrintCabinetList_ETA, with its own queries and
            // ExcelHeper.PrintCabinetList_XH as the writer.
            string xlFileName = "";
            string strWhere = " 1=1 ";

            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string InsideNOAll = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                strWhere += "and d.InsideNO in @InsideNOList";
                List<ContainerSendModel> containerSendList = new List<ContainerSendModel>();
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Unlike the other header queries, this one returns Remarks unchanged and
                    // JobNo as a separate column.
                    string Sql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.CreateDate ,d.LoadingDate,d.Remarks   Remarks ,d.JobNo
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks  
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate,d.JobNo ;", strWhere);
                    containerSendList = conn.Query<ContainerSendModel>(Sql, new { InsideNOList = insideNOCollectionModel.InsideNOCollection }).ToList();
                    if (containerSendList != null && containerSendList.Count > 0)
                    {
                        string ExportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string xlSrcFilePath = string.Format(@"{0}\{1}", ExportFilePath, ExportFilePath_Model.ExportPath);
                        string xlModeFilePath = string.Format(@"{0}\{1}", ExportFilePath, ExportFilePath_Model.CabinetListTemplate);

                        FileHelper.DeleteSpecialDirectoryData(xlSrcFilePath, 5);
                        for (int i = 0; i < containerSendList.Count; i++)
                        {
                            containerSendList[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // CustomerName is read from a.CustomerName rather than copied from
                            // Consignees, and TrackNo is added. QTY, Weight and Volume are
                            // per-waybill sums for this container, as in the ETA query. Rows are
                            // ordered by SerialNumber, then Marks, then Number, and no
                            // express-number join is made.
                            Sql = string.Format(@"select d.InsideNO ,a.Marks as ShippingMarksNumber,a.Address as Address,a.Tel as Tel,a.Postcode,a.Consignees as Consignees,a.CustomerName,
                                        a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,a.StorageDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax,c.SerialNumber,
                                        a.TrackNo
                                        from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                                         where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,StorageDate,
										 d.InsideNO,a.PayCharge,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber,
                                        a.TrackNo order by c.SerialNumber,a.Marks, a.Number");
                            // The rows are attached to the header, so the writer receives the
                            // header together with its waybills.
                            containerSendList[i].SendWayBillCollection = conn.Query<SendWaybillModel>(Sql, new { InsideNO = containerSendList[i].InsideNO }).ToList();
                            // An empty result throws and stops the whole call.
                            if (containerSendList[i].SendWayBillCollection.Count > 0)
                            {
                                xlFileName = ExcelHeper.RemoveSpecialCharacter(containerSendList[i].InsideNO, "-") + "_ZQD_" + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                // Any non-zero IsPrintExpress sets isPutOn to true; only 0 leaves
                                // it false.
                                bool isPutOn = false;
                                if (insideNOCollectionModel.IsPrintExpress == 0)
                                {
                                    isPutOn = false;
                                }
                                else
                                {
                                    isPutOn = true;
                                }
                                // The writer's return value is ignored, so the file name returned
                                // is the one built above for the last container.
                                ExcelHeper.PrintCabinetList_XH(userSession, xlModeFilePath, string.Format(@"{0}\{1}", xlSrcFilePath, xlFileName), containerSendList[i], isPutOn);
                            }
                            else
                            {
                                throw new Exception(string.Format("{0}柜未选择任何运单，不能打印清单！！", containerSendList[i].InsideNO));
                            }
                        }
                    }
                    else
                    {
                        // Raised when none of the selected containers matched a waybill row.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", InsideNOAll));
                    }
                }
            }
            catch (Exception ex)
            {
                // All exceptions go back to the caller, so a returned name means every matched
                // container was written.
                throw ex;
            }
            return xlFileName;
        }

    }
}
