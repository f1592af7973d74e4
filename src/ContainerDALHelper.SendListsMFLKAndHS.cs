/*
 * Builds delivery-list Excel exports for one or more containers in three layouts, MF, LK and HS,
 * and returns the generated file name. Each method validates the container and builds a WHERE
 * clause from the chosen waybill ids or a shipping mark, plus the container inside numbers. It
 * then runs a grouped Dapper query that yields one row per delivery stop. For each row a second
 * query loads the size lines of matching waybills into WayBillVolumeCollection, and the MF variant
 * also fills missing sender company details from peer info. Finally old exports are cleared, a
 * file name is built and the rows go to the matching ExcelHeper writer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// Exports the MF delivery list for the container in containerModel and returns only the
        /// .xlsx file name written under the configured export folder. It needs a non-null model
        /// with a non-zero Id and a non-blank InsideNO; otherwise it throws before any database
        /// work. It also rewrites containerModel.InsideNO in place, so the caller's object holds
        /// the quoted list afterwards.
        /// </summary>
        public static string ExportSendListToMarks_MF(UserSession userSession, ContainerModel containerModel)
        {
            string ExportFileName = "";
            try
            {
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO)) { throw new Exception("查询内部柜号不能为空！"); }

                // The clause starts as ' 1=1 ' so each optional filter can be appended with a
                // leading 'and' without tracking whether it is the first.
                var strWhere = " 1=1 ";
                var instockNO = "";
                var ids = new List<long?>();
                var insideNOs = new List<string>();
                // Explicit waybill ids take precedence: when any are supplied, the Marks filter is
                // not applied, even if Marks is set.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    strWhere += "and t1.Id in @Ids";
                    // The ids are nullable longs taken from the selected waybills; Dapper expands
                    // the list into one parameter per element for the IN clause.
                    ids = containerModel.WayBillCollection.Select(a => a.Id).ToList();
                    if (ids.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    strWhere += "and t1.Marks =@Marks ";
                }
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    instockNO = containerModel.InsideNO;
                    // Only a single leading comma is stripped, so ',A1,B2' becomes 'A1,B2'; only
                    // the first character is checked.
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        instockNO = instockNO.Substring(1);
                    }
                    // Worked through, 'A1,B2' becomes '(A1,B2)' and then "('A1','B2')", a quoted
                    // list stored back on the model, while the WHERE clause filters with the
                    // insideNOs list below.
                    containerModel.InsideNO = "(" + instockNO + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    // Splitting gives ['A1','B2']; an empty segment, such as from a trailing
                    // comma, stays in the list as an empty string.
                    insideNOs = instockNO.Split(',').ToList();
                    strWhere += " and t3.InsideNO in @InsideNOs   ";
                }

                var waybills = new List<ContainerSendWayBillModel>();
                // One connection serves the grouped query and every per-row detail query; the
                // using block disposes it after the Excel file is written.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Groups waybills by destination (address, phone, postcode, consignee),
                    // customer, mark, company, container and the peer-info fields, so each row is
                    // one delivery stop; QTY is summed, and Id, CompanyRemarks and LoadingDate are
                    // the group maxima. Filtering on t3.InsideNO keeps only waybills loaded in the
                    // given containers.
                    var strsql = $@" select max(t1.CompanyRemarks) CompanyRemarks,Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,
                                                        t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t1.CompanyId,t3.InsideNO
                                                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel,t3.ExternalNO
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId 
                                                       where  {strWhere}  group by t1.Address,Tel,t1.Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId,t3.InsideNO
                                                            ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t3.ExternalNO order by t1.Marks";
                    // Dapper maps columns to ContainerSendWayBillModel by alias, which is why the
                    // select renames Address to ShipAddress, Consignees to ShipToContact and so
                    // on.
                    waybills = conn.Query<ContainerSendWayBillModel>(strsql.ToString(), new
                    {
                        WhereInsideNO = containerModel.InsideNO,
                        Ids = ids,
                        Marks = containerModel.Marks,
                        InsideNOs = insideNOs,
                    }).ToList();
                    // An empty result is turned into an exception in the else branch, so no file
                    // is written for a container without matching waybills.
                    if (waybills != null && waybills.Count > 0)
                    {
                        for (int i = 0; i < waybills.Count; i++)
                        {
                            // Loads the size lines for this stop: the entries of the same
                            // containers whose waybill has the same mark and address, plus the id
                            // filter when ids were chosen. Volume, Weight and QTY come from the
                            // container entry t2, TQTY, TVolume and TWeight carry the waybill
                            // totals, and t7 adds company phone, address and names. An entry with
                            // no matching t5 row still returns, with null dimensions.
                            strsql = $@"select t5.FLENGTH as Length,t5.FWIDTH as Width,t5.FHEIGHT as Height,t2.FVOLUME as Volume,t3.UnitPrice 
                                                ,t2.FWEIGHT as Weight,t2.FQTY as QTY,t5.FGOODSNAME as GoodsName,t3.Remarks ,t3.Id as WaybillId
                                                ,t3.QTY as TQTY,t3.VOLUME as TVolume,t3.WEIGHT as TWeight,FBILLINGMETHOD BillingMethod,t3.ChargeVolume,t3.Number,t7.FPHONE Phone,t7.FADDRESS Address,t7.FCOMPANYNAME CompanyName,t7.fCompanyEnName CompanyEnName
                                                from   V_SAL_Container t1 left join T_SAL_CONTAINER_W t2 on t1.Id =t2.FCONTAINERID 
														        left join  V_SAL_WayBill t3 on t3.Id=t2.FWAYBILLID 
														        left join T_SAL_WAYBILL_V t5 on t5.FWAYBILLID=t3.Id and t5.FID=t2.FVOLUMEID
                                                left join T_BD_SHIPPINGCHANNELENTRY t6 on t6.FId=t3.ShippingChannelId
left join  T_BD_COMPANY t7 on t3.CompanyId=t7.fid
                                                where t1.InsideNO in @InsideNOs and t3.Marks=@Marks and t3.Address=@Address {(ids.Count > 0 ? " and t3.Id in @Ids" : "")};";
                            // Matching uses only Marks and ShipAddress, so two grouped rows that
                            // share both but differ in phone or consignee receive the same detail
                            // lines.
                            waybills[i].WayBillVolumeCollection = conn.Query<ContainerWayBillVolumeModel>(strsql.ToString(), new
                            {
                                Marks = waybills[i].Marks,
                                InsideNO = containerModel.InsideNO,
                                InsideNOs = insideNOs,
                                Address = waybills[i].ShipAddress,
                                Ids = ids
                            }).ToList();

                            // Only rows whose peer-info join found no company name go through this
                            // fallback.
                            if (waybills[i].CompanyName == null || string.IsNullOrWhiteSpace(waybills[i].CompanyName))
                            {
                                PeersInfoModel peersInfoModel = new PeersInfoModel();
                                // Queries peer info with an empty filter model, once for each row
                                // that needs the fallback.
                                var peersInfoModelList = CommonDALHelper.QueryPeersInfo(peersInfoModel);

                                // With a positive CompanyId, the company's short name from
                                // CommonCache is matched against each peer's Remarks. Without one,
                                // peersInfoModel stays the new empty instance, which is not null,
                                // so its unset values are copied onto the row.
                                if (waybills[i].CompanyId != null && waybills[i].CompanyId > 0)
                                {
                                    var companyInfo = CommonCache.GetCompanyInfo(waybills[i].CompanyId.ToString());
                                    peersInfoModel = peersInfoModelList.Where(x => x.Remarks == companyInfo.ShortName).FirstOrDefault();
                                    if (peersInfoModel == null)
                                    {
                                        // If no peer's Remarks equals the short name, the first
                                        // entry of the list is used.
                                        peersInfoModel = peersInfoModelList[0];
                                    }

                                }
                                if (peersInfoModel != null)
                                {
                                    waybills[i].CompanyId = peersInfoModel.Id;
                                    waybills[i].CompanyName = peersInfoModel.CompanyName;
                                    waybills[i].CompanyLogo = peersInfoModel.CompanyLogo;
                                    waybills[i].CompanyAddr = peersInfoModel.ShipToAddr;
                                    waybills[i].CompanyTel = peersInfoModel.ShipToTel;
                                }
                                else
                                {
                                    // This branch needs peersInfoModel to be null, which can only
                                    // follow the CompanyId lookup path.
                                    throw new Exception("没有找到公司信息！！！");
                                }
                            }

                        }

                        // The export folder and the template both sit under one configured base
                        // path; the ExportFilePath constants name the subfolder and the template
                        // file.
                        var baseImgPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        var exportPath = $@"{baseImgPath}\{ExportFilePath.ExportPath}";
                        var templatePath = $@"{baseImgPath}\{ExportFilePath.SendListTemplate}";

                        //第一步，先删除过去5天7天的excel文件数据
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5); //这样可以保证目录下时时刻刻只有这5,7天的导出数据，而不会像$"{CompanyInfo.CompanyId}-派送单打印"+".pdf"这样的话每次下载都替换，保证文件唯一性，这样就使得同一个文件无法多次生成

                        // The mark of the first grouped row, in the query's Marks order, is passed
                        // through RemoveSpecialCharacter with '-' for use in the file name.
                        string markstr = "";
                        if (!string.IsNullOrWhiteSpace(waybills[0].Marks))
                        {
                            markstr = ExcelHeper.RemoveSpecialCharacter(waybills[0].Marks, "-");
                        }          
                        // The test is for a non-null collection, not a non-empty one, so an empty
                        // WayBillCollection still names the file after the mark. A null collection
                        // uses the row count: inside numbers 'A1,B2' and three grouped rows give
                        // the cleaned 'A1,B2' followed by '_3.xlsx'.
                        if (containerModel.WayBillCollection != null)
                        {
                            ExportFileName = ExcelHeper.RemoveSpecialCharacter(instockNO,"-") + "_" + $"{markstr}.xlsx";                        
                        }
                        else
                        {
                            ExportFileName = ExcelHeper.RemoveSpecialCharacter(instockNO,"-") + "_" + $"{waybills.Count}.xlsx";                      
                        }                      
                        // The rows, with their detail lines and company fields filled, go to the
                        // MF writer together with the template and the full target path.
                        var aa = ExcelHeper.ExportSendList_MF(userSession,templatePath, $@"{exportPath}\{ExportFileName}", waybills);
                    }
                    else
                    {
                        // Thrown inside the try, so the catch below passes it on to the caller
                        // like the validation errors.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, whether from validation or from the database, reaches the caller,
                // and no file name is returned.
                throw e;
            }
            // Only the bare name is returned; the caller must combine it with the export folder to
            // reach the file.
            return ExportFileName;
        }

        #region 派送单 LK
        /// <summary>
        /// Exports the LK delivery list. Validation, filter building and file naming match
        /// ExportSendListToMarks_MF, but there is no sender company lookup, and the grouped rows
        /// carry the state, shipping method name and goods nature name instead.
        /// </summary>
        public static string ExportSendListToMarks_LK(UserSession userSession, ContainerModel containerModel)
        {
            string ExportFileName = "";
            try
            {
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO)) { throw new Exception("查询内部柜号不能为空！"); }

                var strWhere = " 1=1 ";
                var instockNO = "";
                var ids = new List<long?>();
                var insideNOs = new List<string>();
                // As in the MF export, chosen waybill ids override Marks, and Dapper expands @Ids
                // and @InsideNOs into parameter lists.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    strWhere += "and t1.Id in @Ids";
                    ids = containerModel.WayBillCollection.Select(a => a.Id).ToList();
                    if (ids.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    strWhere += "and t1.Marks =@Marks ";
                }
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    instockNO = containerModel.InsideNO;
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        instockNO = instockNO.Substring(1);
                    }
                    // Rewrites the caller's InsideNO into the quoted form; for example ',C3' gives
                    // instockNO 'C3' and InsideNO "('C3')".
                    containerModel.InsideNO = "(" + instockNO + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    insideNOs = instockNO.Split(',').ToList();
                    strWhere += " and t3.InsideNO in @InsideNOs   ";
                }

                var waybills = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Groups by destination, customer, mark, company, container, state, external
                    // number, shipping method and goods nature. No peer-info join is made, so the
                    // company fields reach the LK writer unset.
                    var strsql = $@" select Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,State as ShipToState
 ,t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t1.CompanyId,t3.InsideNO
                                                        ,t3.ExternalNO ,t1.Marks,t1.ShippingMethodName,t1.GoodsNatureName
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
 left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                       where  {strWhere}  group by t1.Address,Tel,t1.Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId,t3.InsideNO,t1.State
 ,t3.ExternalNO,t1.ShippingMethodName,t1.GoodsNatureName  order by t1.Marks";
                    waybills = conn.Query<ContainerSendWayBillModel>(strsql.ToString(), new
                    {
                        WhereInsideNO = containerModel.InsideNO,
                        Ids = ids,
                        Marks = containerModel.Marks,
                        InsideNOs = insideNOs,
                    }).ToList();
                    if (waybills != null && waybills.Count > 0)
                    {
                        for (int i = 0; i < waybills.Count; i++)
                        {
                            // In this variant T_SAL_WAYBILL_V is joined on the waybill id and on
                            // t2.FVOLUMEID, so each container entry yields only its own size row;
                            // an entry of a whole waybill (no FVOLUMEID) yields all of its size rows.
                            strsql = $@"select t5.FLENGTH as Length,t5.FWIDTH as Width,t5.FHEIGHT as Height,t5.FVOLUME as Volume,t3.UnitPrice 
                                                ,t5.FWEIGHT as Weight,t5.FQTY as QTY,t5.FGOODSNAME as GoodsName,t3.Remarks ,t3.Id as WaybillId
                                                from   V_SAL_Container t1 left join T_SAL_CONTAINER_W t2 on t1.Id =t2.FCONTAINERID 
														        left join  V_SAL_WayBill t3 on t3.Id=t2.FWAYBILLID 
														        left join T_SAL_WAYBILL_V t5 on t5.FWAYBILLID=t3.Id and (t2.FVOLUMEID is null or t5.FID=t2.FVOLUMEID)
                                                where t1.InsideNO in @InsideNOs and t3.Marks=@Marks and t3.Address=@Address {(ids.Count > 0 ? " and t3.Id in @Ids" : "")};";
                            // Every detail value here, including size, volume, weight and
                            // quantity, comes from the waybill size row t5 rather than the
                            // container entry, and no waybill totals or company columns are
                            // selected.
                            waybills[i].WayBillVolumeCollection = conn.Query<ContainerWayBillVolumeModel>(strsql.ToString(), new
                            {
                                Marks = waybills[i].Marks,
                                InsideNO = containerModel.InsideNO,
                                InsideNOs = insideNOs,
                                Address = waybills[i].ShipAddress,
                                Ids = ids
                            }).ToList();
                        }

                        var baseImgPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        var exportPath = $@"{baseImgPath}\{ExportFilePath.ExportPath}";
                        var templatePath = $@"{baseImgPath}\{ExportFilePath.SendListTemplate}";

                        //第一步，先删除过去5天7天的excel文件数据
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5); //这样可以保证目录下时时刻刻只有这5,7天的导出数据，而不会像$"{CompanyInfo.CompanyId}-派送单打印"+".pdf"这样的话每次下载都替换，保证文件唯一性，这样就使得同一个文件无法多次生成

                        string markstr = "";
                        // Reading the first row relies on the non-empty check above.
                        if (!string.IsNullOrWhiteSpace(waybills[0].Marks))
                        {
                            markstr = ExcelHeper.RemoveSpecialCharacter(waybills[0].Marks, "-");
                        }
                        // A null WayBillCollection names the file by row count; any non-null one,
                        // even empty, names it by the cleaned mark.
                        if (containerModel.WayBillCollection != null)
                        {
                            ExportFileName = ExcelHeper.RemoveSpecialCharacter(instockNO, "-") + "_" + $"{markstr}.xlsx";
                        }
                        else
                        {

                            ExportFileName = ExcelHeper.RemoveSpecialCharacter(instockNO, "-") + "_" + $"{waybills.Count}.xlsx";
                        }
                        // Hands the rows to the LK writer, which gets the same template path as
                        // the other two layouts.
                        var aa = ExcelHeper.ExportSendList_LK(userSession, templatePath, $@"{exportPath}\{ExportFileName}", waybills);
                    }
                    else
                    {
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return ExportFileName;
        }
        #endregion

        #region 派送单 HS
        /// <summary>
        /// Exports the HS delivery list. The grouped query is the same as in the LK export, while
        /// the detail query follows the MF pattern: it joins sizes strictly on FVOLUMEID and adds
        /// the waybill totals.
        /// </summary>
        public static string ExportSendListToMarks_HS(UserSession userSession, ContainerModel containerModel)
        {
            string ExportFileName = "";
            try
            {
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO)) { throw new Exception("查询内部柜号不能为空！"); }

                var strWhere = " 1=1 ";
                var instockNO = "";
                var ids = new List<long?>();
                var insideNOs = new List<string>();
                // As in the other exports, supplied waybill ids take precedence over Marks as the
                // filter.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    strWhere += "and t1.Id in @Ids";
                    ids = containerModel.WayBillCollection.Select(a => a.Id).ToList();
                    if (ids.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    strWhere += "and t1.Marks =@Marks ";
                }
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    instockNO = containerModel.InsideNO;
                    // Substring(0, 1) reads the first character; InsideNO is non-blank here
                    // because of the check above.
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        instockNO = instockNO.Substring(1);
                    }
                    containerModel.InsideNO = "(" + instockNO + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    insideNOs = instockNO.Split(',').ToList();
                    strWhere += " and t3.InsideNO in @InsideNOs   ";
                }

                var waybills = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The grouped rows have the same shape as in the LK export, including
                    // ShipToState, ShippingMethodName and GoodsNatureName, with no company fields.
                    var strsql = $@" select Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,State as ShipToState
 ,t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t1.CompanyId,t3.InsideNO
                                                        ,t3.ExternalNO ,t1.Marks,t1.ShippingMethodName,t1.GoodsNatureName
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
 left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                       where  {strWhere}  group by t1.Address,Tel,t1.Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId,t3.InsideNO,t1.State
 ,t3.ExternalNO,t1.ShippingMethodName,t1.GoodsNatureName  order by t1.Marks";
                    waybills = conn.Query<ContainerSendWayBillModel>(strsql.ToString(), new
                    {
                        WhereInsideNO = containerModel.InsideNO,
                        Ids = ids,
                        Marks = containerModel.Marks,
                        InsideNOs = insideNOs,
                    }).ToList();
                    if (waybills != null && waybills.Count > 0)
                    {
                        for (int i = 0; i < waybills.Count; i++)
                        {
                            // Size, volume, weight and quantity come from t5, joined only where
                            // t5.FID equals the entry's FVOLUMEID, so an entry without a size row
                            // yields null sizes. TQTY, TVolume, TWeight, BillingMethod and
                            // ChargeVolume add the waybill totals and charging fields.
                            strsql = $@"select t5.FLENGTH as Length,t5.FWIDTH as Width,t5.FHEIGHT as Height,t5.FVOLUME as Volume,t3.UnitPrice 
                                                ,t5.FWEIGHT as Weight,t5.FQTY as QTY,t5.FGOODSNAME as GoodsName,t3.Remarks ,t3.Id as WaybillId
                                                ,t3.QTY as TQTY,t3.VOLUME as TVolume,t3.WEIGHT as TWeight,FBILLINGMETHOD BillingMethod,t3.ChargeVolume
                                                from   V_SAL_Container t1 left join T_SAL_CONTAINER_W t2 on t1.Id =t2.FCONTAINERID 
														        left join  V_SAL_WayBill t3 on t3.Id=t2.FWAYBILLID 
														        left join T_SAL_WAYBILL_V t5 on t5.FWAYBILLID=t3.Id AND t2.FVOLUMEID=t5.FID
                                                left join T_BD_SHIPPINGCHANNELENTRY t6 on t6.FId=t3.ShippingChannelId
                                                where t1.InsideNO in @InsideNOs and t3.Marks=@Marks and t3.Address=@Address {(ids.Count > 0 ? " and t3.Id in @Ids" : "")};";
                            // Filters by the row's mark and address, so each stop gets the lines
                            // of every waybill in the selected containers that shares both.
                            waybills[i].WayBillVolumeCollection = conn.Query<ContainerWayBillVolumeModel>(strsql.ToString(), new
                            {
                                Marks = waybills[i].Marks,
                                InsideNO = containerModel.InsideNO,
                                InsideNOs = insideNOs,
                                Address = waybills[i].ShipAddress,
                                Ids = ids
                            }).ToList();
                        }

                        var baseImgPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        var exportPath = $@"{baseImgPath}\{ExportFilePath.ExportPath}";
                        var templatePath = $@"{baseImgPath}\{ExportFilePath.SendListTemplate}";

                        //第一步，先删除过去5天7天的excel文件数据
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5); //这样可以保证目录下时时刻刻只有这5,7天的导出数据，而不会像$"{CompanyInfo.CompanyId}-派送单打印"+".pdf"这样的话每次下载都替换，保证文件唯一性，这样就使得同一个文件无法多次生成

                        string markstr = "";
                        // Since the name uses the first row's mark, only the first mark in the
                        // query's Marks order appears when an export spans several marks.
                        if (!string.IsNullOrWhiteSpace(waybills[0].Marks))
                        {
                            markstr = ExcelHeper.RemoveSpecialCharacter(waybills[0].Marks, "-");
                        }
                        // With a null collection the name is the cleaned inside numbers, an
                        // underscore and the grouped row count, e.g. '_2.xlsx' for two stops.
                        if (containerModel.WayBillCollection != null)
                        {
                            ExportFileName = ExcelHeper.RemoveSpecialCharacter(instockNO, "-") + "_" + $"{markstr}.xlsx";
                        }
                        else
                        {

                            ExportFileName = ExcelHeper.RemoveSpecialCharacter(instockNO, "-") + "_" + $"{waybills.Count}.xlsx";
                        }
                        // The HS writer receives the rows with their detail lines; no company
                        // fields are filled on them.
                        var aa = ExcelHeper.ExportSendList_HS(userSession, templatePath, $@"{exportPath}\{ExportFileName}", waybills);
                    }
                    else
                    {
                        // Raised when the grouped query returns no rows, so nothing is written to
                        // the export folder.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return ExportFileName;
        }
        #endregion
    }   
    }
