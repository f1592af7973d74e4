/*
 * Builds Excel print files for selected containers or waybills: a Jinbian handover list, truck
 * customs, invoice or packing lists, a transport handover list and an unloading sheet. Each method
 * checks the selection and queries SQL Server through Dapper, passing the selection as a list
 * parameter. It then resolves the template and the output subfolder from the configured export
 * root, clears old exports and builds a timestamped file name. The rows go to an ExcelHeper
 * writer, and the method returns only the file name, so the caller must combine it with the
 * ExportPath subfolder. The methods are static and share nothing except configuration and that
 * export folder.
 */
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        #region 打印金边交接单
        /// <summary>
        /// Prints the Jinbian handover list for the containers in insideNOCollectionModel. The
        /// query yields one row per container-to-waybill link, and all rows go into a single
        /// workbook built from JinbianHandoverListTemplate.
        /// </summary>
        public static string PrintJinbianHandoverList(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string result = "";
            string filter = " 1=1 ";
            try
            {
                // A null model or an empty InsideNOCollection stops here, before any connection is
                // opened, and the message goes back to the user.
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                // The comma-joined container numbers serve only the output file name and the error
                // message. The query itself gets the collection as a Dapper parameter.
                var insideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // The leading " 1=1 " lets conditions be appended with "and", giving " 1=1 and
                // a.FInsideNO in @InsideNOs". Dapper expands an enumerable used with "in", so two
                // selected containers become "in (@InsideNOs1,@InsideNOs2)" and no value is
                // concatenated into the SQL text.
                filter += "and a.FInsideNO in @InsideNOs";
                //查询主表数据
                List<WayBillDeclarationModel> wayBillDeclarationModelCollection = new List<WayBillDeclarationModel>();
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlCmd = "";
                    // The correlated subqueries read the waybill's receivables. PaymentMethod,
                    // Remarks_zd and ChargeVolume each take a TOP 1 receivable whose expense type
                    // number is 'YDYF'. For PaymentMethod, FPAYTYPE '1' maps to the collect label
                    // and any other value to the prepaid label. A waybill with no such receivable
                    // gets NULL in all three. ActualPayment sums every receivable of the waybill
                    // whatever its type and is NULL when there are none. Rows are ordered by the
                    // container's company id.
                    sqlCmd = string.Format(@"SELECT
                                              a.FLoadingDate AS LoadingDate,
                                              a.FInsideNO AS InsideNO,
                                              c.FNUMBER AS Number,
                                              c.FMARKS AS Marks,
                                              c.FGOODSNAME AS GoodsName,
                                              b.FQTY AS QTY,
                                              b.FVOLUME AS Volume,
                                              b.FWeight AS Weight,
                                              (SELECT TOP
                                                        1 CASE WHEN inn_rece.FPAYTYPE = '1' THEN '到付' ELSE '预付' END
                                                     FROM T_AR_RECEIVABLE inn_rece
                                                              INNER JOIN T_BD_SUPPORTINFO inn_sup ON inn_sup.fid = inn_rece.FEXPENSETYPEID
                                                         AND inn_sup.FNUMBER = 'YDYF'
                                                     WHERE FWAYBILLID = c.fid)                                 AS PaymentMethod,
                                              t6.FNAME AS ShippingChannelName,
                                              c.FBILLREMARKS AS Remarks_zd2,
                                              (
                                                SELECT TOP
                                                1 inn_rece.FREMARKS 
                                              FROM
                                                T_AR_RECEIVABLE inn_rece
                                                INNER JOIN T_BD_SUPPORTINFO inn_sup ON inn_sup.fid= inn_rece.FEXPENSETYPEID 
                                                AND inn_sup.FNUMBER= 'YDYF' 
                                              WHERE
                                                FWAYBILLID = c.fid 
                                              ) AS Remarks_zd,
                                              c.FAddress AS Address,
                                              d.FConsignees AS Consignees,
                                              c.FTel AS Tel,
                                              c.FREMARKS AS Remarks_yd,
                                              (
                                            SELECT SUM
                                              ( inn_rece.FAMOUNT ) 
                                            FROM
                                              T_AR_RECEIVABLE inn_rece
                                            WHERE
                                              FWAYBILLID = c.fid 
                                            ) ActualPayment,
                                              (
                                              SELECT TOP
                                                1 inn_rece.FCHARGEQUANTITY 
                                              FROM
                                                T_AR_RECEIVABLE inn_rece
                                                INNER JOIN T_BD_SUPPORTINFO inn_sup ON inn_sup.fid= inn_rece.FEXPENSETYPEID 
                                                AND inn_sup.FNUMBER= 'YDYF' 
                                              WHERE
                                                FWAYBILLID = c.fid 
                                              ) ChargeVolume,
                                              com.FCOMPANYNAME  as CompanyName
                                            FROM
                                              T_SAL_Container a
                                              LEFT JOIN T_SAL_CONTAINER_w b ON a.FId = b.FContainerId
                                              LEFT JOIN T_SAL_WAYBILL c ON c.FID = b.FWaybillId
                                              LEFT JOIN T_BD_SHIPPINGCHANNELENTRY t6 ON c.FShippingChannelId= t6.FID
                                              LEFT JOIN T_BD_CUSTOMER d ON d.FID = c.FCUSTOMERID  
                                              LEFT JOIN T_BD_COMPANY com on com.FID = c.FCOMPANYID
                     where {0} order by a.FCOMPANYID;", filter);
                    // Columns map to WayBillDeclarationModel by their AS aliases, so renaming an
                    // alias in the SQL needs a matching property name.
                    wayBillDeclarationModelCollection = connection.Query<WayBillDeclarationModel>(sqlCmd, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }).ToList();
                    // Only a non-empty result leads to file generation. Otherwise the else branch
                    // throws, so no file name is returned.
                    if (wayBillDeclarationModelCollection != null && wayBillDeclarationModelCollection.Count > 0)
                    {
                        //查询导出路径
                        var exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        //文件路径组合
                        var exportFilePathCombination = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.ExportPath);
                        // The template and the output folder sit under the same configured root,
                        // and "{0}\\{1}" joins the parts with a backslash separator.
                        var templateFilePathCombination = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.JinbianHandoverListTemplate);
                        //清除5分钟前的文件
                        FileHelper.DeleteSpecialDirectoryData(exportFilePathCombination, 5);
                        // The file name follows <container list after
                        // RemoveSpecialCharacter>_<list label>_<yyyyMMddHHmmss>.xlsx. Because the
                        // timestamp is to the second, two calls for the same containers within one
                        // second produce the same name.
                        result = ExcelHeper.RemoveSpecialCharacter(insideNOs, "-") + "_金边交接单_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                        string listResult = "";
                        // The writer receives the template path, the full output path (ExportPath
                        // subfolder plus the name held in result) and all rows.
                        listResult = ExcelHeper.PrintJinbianHandoverList(userSession, templateFilePathCombination, string.Format("{0}\\{1}", exportFilePathCombination, result), wayBillDeclarationModelCollection);
                    }
                    else
                    {
                        string container = insideNOs;
                        // The message names every container passed in, as the comma-joined string
                        // built above.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", container));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // This is the bare file name, not a path.
            return result;
        }
        #endregion



        #region 卡车打印报关/发票清单
        /// <summary>
        /// Builds one of three truck lists for the selected containers: customs declaration,
        /// invoice or packing, chosen by insideNOCollectionModel.type. All three writers receive
        /// the same waybill rows, each with its detail rows and photos attached.
        /// </summary>
        public static string PrintCustomsDeclarationList_JC(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string result = "";
            string filter = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                var insideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // The WHERE tests a column of the left-joined t3. Waybills with no container entry
                // therefore drop out, just as with an inner join.
                filter += "and t3.InsideNO in @InsideNOs";
                //查询主表数据
                List<JCWayBillModel> jCWayBillModelCollection = new List<JCWayBillModel>();
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlCmd = "";
                    // The main query returns one row per waybill-to-container link. RowNumber runs
                    // over the whole result ordered by waybill id, so it counts 1..n across all
                    // selected containers rather than restarting for each one.
                    sqlCmd = string.Format(@"select ROW_NUMBER() OVER (ORDER BY t1.ID) AS RowNumber,t1.Id,t1.Number,
										t5.FNUMBER as CustomerNumber,t5.FTEL as Phone,t1.QTY,
										t1.Consignees,t1.Address,t1.Tel,t1.Postcode,t1.GoodsName,
										t1.TotalAmount,t1.ActualDeclaredValue,
										t1.ActualPayment,t1.Weight,t1.Remarks,
										t1.STOCKNAME,t1.CompanyName
										from V_SAL_WAYBILL t1
										left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id
										left join T_BD_CUSTOMER t5 on t5.FID = t1.CustomerId
										where {0}  ORDER BY t1.Id; ", filter);
                    // Dapper opens the closed connection for this call. The same connection object
                    // then serves the child queries in the loop below.
                    jCWayBillModelCollection = connection.Query<JCWayBillModel>(sqlCmd, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }).ToList();
                    //子表数据
                    foreach (var jCWayBillModel in jCWayBillModelCollection)
                    {
                        // For each waybill, two more queries run: this one loads its volume rows
                        // from T_SAL_WAYBILL_V by waybill Number, and the next loads its photos by
                        // Id. Ten waybills therefore cost 1 + 20 round trips.
                        sqlCmd = @"select ROW_NUMBER() OVER (ORDER BY t1.ID) AS RowNumber,t1.Id,t1.Number,
										t5.FNUMBER as CustomerNumber,t5.FTEL as Phone,t1.QTY,t1.Volume,
										t1.Consignees,t1.Address,t1.Tel,t1.Postcode,--code
										t4.FGOODSNAME as GoodsName,t4.FGOODSENNAME as GoodsEnName,
										t4.FQTY as QTY_V,t4.FPCS as PCS,t4.FUNITWEIGHT as UnitWeight,t1.TotalAmount,t1.ActualDeclaredValue,
										t1.ActualPayment,t1.Weight,t1.Remarks,t4.FWeight as Weight_V,
										t4.FLENGTH as Length_V,t4.FWIDTH as Width_V, t4.FHEIGHT as Height_V,t4.FVOLUME as Volume_V,t1.STOCKNAME,t1.CompanyName
										from V_SAL_WAYBILL t1
										left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id
										left join T_SAL_WAYBILL_V t4 on t4.FWAYBILLID = t1.Id
										left join T_BD_CUSTOMER t5 on t5.FID = t1.CustomerId
										where t1.Number = @Number  ORDER BY t4.FID;"; //运单编码
                        // Detail rows are matched by Number and photos by Id, so both keys of the
                        // main row must be filled for the children to be found.
                        jCWayBillModel.wayBillDetailModel = new List<JCWayBillDetailModel>();
                        jCWayBillModel.wayBillDetailModel = connection.Query<JCWayBillDetailModel>(sqlCmd, new { Number = jCWayBillModel.Number }).ToList();
                        //图片
                        sqlCmd = string.Format(@"select FWAYBILLID as WaybillId,FWaybillNumber as  WaybillNumber,FIMAGEURI as ImageUri from T_SAL_WAYBILL_I where FWAYBILLID=@Id ;");
                        jCWayBillModel.waybillPhotoModel = new List<WaybillPhotoModel>();
                        // A waybill with no rows in T_SAL_WAYBILL_I gets an empty photo list.
                        jCWayBillModel.waybillPhotoModel = connection.Query<WaybillPhotoModel>(sqlCmd, new { Id = jCWayBillModel.Id }).ToList();
                    }
                    // This check runs after the child queries. With no waybills the loop does
                    // nothing and the else branch throws.
                    if (jCWayBillModelCollection != null && jCWayBillModelCollection.Count > 0)
                    {
                        //查询导出路径
                        var exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        //文件路径组合
                        var exportFilePathCombination = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.ExportPath);
                        var templateFilePathCombination = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.CustomsDeclarationListTemplate);
                        //清除5分钟前的文件
                        FileHelper.DeleteSpecialDirectoryData(exportFilePathCombination, 5);
                        // This default name carries the customs declaration label. The invoice and
                        // packing branches overwrite it, so only the final else keeps it.
                        result = ExcelHeper.RemoveSpecialCharacter(insideNOs, "-") + "_报关清单_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                        string listResult = "";
                        //打印发票清单
                        if (insideNOCollectionModel.type == "发票清单")
                        {
                            // The invoice list gets its own label in the file name and
                            // JCInvoiceListTemplate in place of the template chosen above.
                            result = ExcelHeper.RemoveSpecialCharacter(insideNOs, "-") + "_发票清单_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                            templateFilePathCombination = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.JCInvoiceListTemplate);
                            listResult = ExcelHeper.PrintInvoiceList_JC(userSession, templateFilePathCombination, string.Format("{0}\\{1}", exportFilePathCombination, result), jCWayBillModelCollection);
                        }
                        //打印包裹清单
                        else if (insideNOCollectionModel.type == "包裹清单")
                        {
                            // The packing list likewise replaces both the file name and the
                            // template, using JCPackingListTemplate.
                            result = ExcelHeper.RemoveSpecialCharacter(insideNOs, "-") + "_包裹清单_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                            templateFilePathCombination = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.JCPackingListTemplate);
                            listResult = ExcelHeper.PrintPackingList_JC(userSession, templateFilePathCombination, string.Format("{0}\\{1}", exportFilePathCombination, result), jCWayBillModelCollection);
                        }
                        else
                        {
                            //打印报关清单
                            templateFilePathCombination = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.JCCustomsDeclarationListTemplate);
                            // Any other type value, including null or an empty string, ends here
                            // with the customs declaration template and the default name.
                            listResult = ExcelHeper.PrintCustomsDeclarationList_JC(userSession, templateFilePathCombination, string.Format("{0}\\{1}", exportFilePathCombination, result), jCWayBillModelCollection);
                        }
                    }
                    else
                    {
                        string container = insideNOs;
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", container));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region 运输交接清单
        /// <summary>
        /// Prints a transport handover list with one row per volume (package) record of each
        /// waybill in the selected containers. The rows are written from HandoverListTemplate.
        /// </summary>
        public static string PrintHandoverList(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string result = "";
            string filter = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                var insideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // Alias d is V_SAL_Container, reached through T_SAL_CONTAINER_W from the waybill.
                filter += "and d.InsideNO in @InsideNOs";
                //查询主表数据
                List<ContainerHandoverListModel> containerHandoverListModelCollection = new List<ContainerHandoverListModel>();
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlCmd = "";
                    // Seq numbers each volume row within its waybill, counting from that waybill's
                    // lowest FID, which subquery e supplies as Vid. For example, FIDs 100, 101 and
                    // 103 give Seq 1, 2 and 4, so gaps in FID carry into Seq. CreateDate is
                    // converted with style 20 into "yyyy-mm-dd hh:mi:ss" text. Sorting is by
                    // waybill id only.
                    sqlCmd = string.Format(@"select b.Id as WaybillId,b.Marks, a.FID as Id,(a.FId+1-e.Vid) as Seq, a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,b.CustomerName
                                       ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                        from T_SAL_WAYBILL_V a left join V_SAL_WAYBILL b on b.Id=a.FWAYBILLID 
                                        left join T_SAL_CONTAINER_W c on c.FWAYBILLID=b.Id 
                                        left join V_SAL_Container d on c.FContainerId=d.Id 
										left join (select Min(FID) Vid,FWAYBILLID from T_SAL_WAYBILL_V group by FWAYBILLID ) e on e.FWAYBILLID=b.Id  where {0}  ORDER BY a.FWAYBILLID;", filter);
                    // Rows map to ContainerHandoverListModel by their aliases. Picture is read
                    // from T_SAL_WAYBILL_V without a table prefix.
                    containerHandoverListModelCollection = connection.Query<ContainerHandoverListModel>(sqlCmd, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }).ToList();
                    if (containerHandoverListModelCollection != null && containerHandoverListModelCollection.Count > 0)
                    {
                        //查询导出路径
                        var exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        //文件路径组合
                        var exportFilePathCombination = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.ExportPath);
                        var templateFilePathCombination = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.HandoverListTemplate);
                        //清除5分钟前的文件
                        FileHelper.DeleteSpecialDirectoryData(exportFilePathCombination, 5);
                        // The name pattern matches the other lists, with the handover label in the
                        // middle.
                        result = ExcelHeper.RemoveSpecialCharacter(insideNOs, "-") + "_交接清单_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                        string listResult = "";
                        // Only the two LoginCompany values tested here lead to the
                        // ExcelHeper.PrintHandoverList call.
                        if (userSession.LoginCompany == "伦凯" || userSession.LoginCompany == "正奇")
                        {
                            // The same template path is used for both company values.
                            listResult = ExcelHeper.PrintHandoverList(userSession, templateFilePathCombination, string.Format("{0}\\{1}", exportFilePathCombination, result), containerHandoverListModelCollection);
                        }
                    }
                    else
                    {
                        string container = insideNOs;
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", container));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region 打印卸柜文件
        /// <summary>
        /// Prints an unloading sheet from a list of waybill ids rather than container numbers. All
        /// selected waybills go into one ContainerSendModel, whose InsideNO becomes the distinct
        /// container numbers found for them.
        /// </summary>
        public static string PrintUnloadingList_LuTeSt(UserSession userSession, BatchWaybillModel insideNOCollectionModel)
        {
            string result = "";
            string filter = " 1=1 ";
            try
            {
                // A null model, a null WaybillIds or an empty list all raise the message asking
                // for at least one waybill.
                if (!(insideNOCollectionModel != null && insideNOCollectionModel.WaybillIds != null && insideNOCollectionModel.WaybillIds.Count > 0))
                {
                    throw new Exception("请至少选择一个运单！");
                }
                var waybillids = insideNOCollectionModel.WaybillIds != null ? string.Join(",", insideNOCollectionModel.WaybillIds.ToArray()) : "";

                filter += "and a.Id in @WaybillIds";
                //查询主表数据
                List<ContainerSendModel> containerSendModelCollection = new List<ContainerSendModel>();

                // The list holds exactly one model, which the code below fills and passes to a
                // writer.
                containerSendModelCollection = new List<ContainerSendModel>() { new ContainerSendModel() };
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlCmd = "";
                    //查询导出路径
                    var exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    //文件路径组合

                    var exportFilePathCombination = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.ExportPath);
                    // All three unloading writers below use this one template path. Here the
                    // export folder is cleared before the waybill query runs.
                    var templateFilePathCombination = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.UnloadingListTemplate);
                    //清除5分钟前的文件
                    FileHelper.DeleteSpecialDirectoryData(exportFilePathCombination, 5);
                    // With the bound of 1, the loop visits only index 0, the single model created
                    // above.
                    for (int i = 0; i < 1; i++)
                    {
                        containerSendModelCollection[i].SendWayBillCollection = new List<SendWaybillModel>();
                        // QGAmount and YDAmount each take a TOP 1 receivable whose expense type
                        // name contains the container clearance fee text or the waybill freight
                        // text. LuTeStockName is the support-info name referenced by the waybill's
                        // FLUTESTOCKID. A waybill linked to two containers appears once per
                        // container. Rows are sorted by waybill number.
                        sqlCmd = @"select 
                            d.InsideNO,a.Marks as ShippingMarksNumber,a.Address,a.Tel ,a.Postcode,a.Consignees ,a.CustomerName,a.StorageDate,
                            a.GoodsName,a.Remarks ,a.Weight,a.Volume ,a.Qty,a.Number,a.CreateDate,c.SerialNumber
                            ,(select tbs.FNAME from T_BD_SUPPORTINFO tbs left join T_SAL_WAYBILL tsw on tbs.fid=tsw.FLUTESTOCKID where tsw.FID=a.Id ) LuTeStockName
                                       ,(select top 1 ar.FAMOUNT from T_AR_RECEIVABLE ar 
						               left join T_BD_SUPPORTINFO c on c.FID=ar.FEXPENSETYPEID where ar.FWAYBILLID=a.Id and c.FNAME like '%柜子清关费%') QGAmount,
							           (select top 1 ar.FAMOUNT from T_AR_RECEIVABLE ar 
							           left join T_BD_SUPPORTINFO c on c.FID=ar.FEXPENSETYPEID where ar.FWAYBILLID=a.Id and c.FNAME like '%运单运费%') YDAmount 
                            from V_SAL_WayBill a  
                            left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                            left join V_SAL_Container d on c.ContainerId=d.Id                    
                            where a.Id in @WaybillIds  order by a.Number";
                        // Dapper expands WaybillIds into an IN list, as the container lists are
                        // expanded above.
                        containerSendModelCollection[i].SendWayBillCollection = connection.Query<SendWaybillModel>(sqlCmd, new { WaybillIds = insideNOCollectionModel.WaybillIds }).ToList();
                        // With no rows, no file is written and the method returns the empty string
                        // it started with, rather than throwing.
                        if (containerSendModelCollection[i].SendWayBillCollection.Count > 0)
                        {
                            // Joins InsideNO from every returned row, then keeps each container
                            // once. Example: two waybills in container A and one in B give "A,B".
                            // This string becomes the start of the file
                            // name.
                            var insideno = string.Join(",", containerSendModelCollection[i].SendWayBillCollection.Select(s => s.InsideNO).ToArray());//返回一行逗号隔开         
                            // A waybill with no container row contributes a null InsideNO, which
                            // string.Join writes as an empty entry. Container A plus one such
                            // waybill therefore gives "A,".
                            containerSendModelCollection[0].InsideNO = string.Join(",", insideno.Split(',').Distinct().ToArray());
                            // The file name starts with the deduplicated container list, so "A,B"
                            // goes through RemoveSpecialCharacter before the unloading label and
                            // the timestamp are added.
                            result = ExcelHeper.RemoveSpecialCharacter(containerSendModelCollection[i].InsideNO, "-") + "_卸柜单_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                            string listResult = "";
                            // Two specific LoginCompany values select dedicated writers, and every
                            // other value uses the generic one. All three get the same template,
                            // output path and model.
                            if (userSession.LoginCompany == "闽菲")
                            {
                                listResult = ExcelHeper.PrintUnloadingList_MF(userSession, templateFilePathCombination, string.Format("{0}\\{1}", exportFilePathCombination, result), containerSendModelCollection[i]);
                            }
                            else if (userSession.LoginCompany == "陆特")
                            {
                                listResult = ExcelHeper.PrintUnloadingList_LUTE(userSession, templateFilePathCombination, string.Format("{0}\\{1}", exportFilePathCombination, result), containerSendModelCollection[i]);
                            }
                            else
                            {
                                listResult = ExcelHeper.PrintUnloadingList(userSession, templateFilePathCombination, string.Format("{0}\\{1}", exportFilePathCombination, result), containerSendModelCollection[i]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // This holds the bare file name, or the empty string when the query found no waybill
            // rows.
            return result;
        }
        #endregion
    }
}
