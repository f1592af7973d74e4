/*
 * Reads group, waybill and express records from SQL Server through Dapper, and drives label export
 * and the saving of inspection photos. QueryGroup and QueryGroupDetails return group rows and the
 * waybills in one group. QueryWaybillPicking loads the chosen waybills, then runs a second query
 * for each one to attach its express items. ExportPickingLabel and PrintMarksLabel_h5 both call
 * QueryWaybillPicking, tidy the export folder through FileHelper and pass the list to an
 * ExcelHeper writer; ExportPickingLabel then moves waybills from Arrived to InProcess.
 * WaybillInspection replaces a waybill's image rows and appends its remarks in one transaction.
 */
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using System.Linq;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// The WHERE clause starts as " 1=1 " so every later filter can be appended with " and ".
        /// Rows come from V_SAL_GROUP, highest Id first.
        /// </summary>
        public static List<GroupModel> QueryGroup(GroupModel groupModel)
        {
            string strSql = "";
            // An empty Status becomes null before the model feeds GetSearchFormate and
            // DynamicParameters, so an empty string is treated as no value.
            if (groupModel.Status != null && groupModel.Status == "")
            {
                groupModel.Status = null;
            }
            List<GroupModel> lstGroup;
            var queryFormate = CommonFunctionHelper.GetSearchFormate(groupModel);
            // DynamicParameters built from the model exposes its public properties as named
            // parameters, which is how @Id below gets its value.
            var parameters = new DynamicParameters(groupModel);
            string strWhere = " 1=1 ";
            // The date range applies only when Keywords is blank. When keywords are set,
            // BegEndDate is ignored and only the keyword filter narrows the rows.
            if (!string.IsNullOrWhiteSpace(groupModel.BegEndDate))
            {
                // Expects "start - end" with a space on each side of the dash, so "A - B" gives
                // ["A","B"]. A value without " - " gives one element, and reading sBegEndList[1]
                // then throws.
                string[] sBegEndList = groupModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                if (string.IsNullOrWhiteSpace(groupModel.Keywords))
                {
                    // Both DATEDIFF tests count whole days. CreateDate must fall on or after
                    // BegDate's day and on or before EndDate's day, so both ends are inclusive.
                    strWhere += " and DATEDIFF(dd,CreateDate,@BegDate)<=0 and DATEDIFF(dd,CreateDate,@EndDate)>=0 ";
                    parameters.Add("BegDate", sBegEndList[0]);
                    parameters.Add("EndDate", sBegEndList[1]);
                }
            }
            if (!string.IsNullOrWhiteSpace(groupModel.Keywords))
            {
                // Matches the keyword anywhere in Name or Number. The keyword is bound as a
                // parameter, and the SQL adds the wildcards around it.
                strWhere += " and (Name like '%'+@SearchKeywords+'%' or Number like '%'+@SearchKeywords+'%') ";
                parameters.Add("SearchKeywords", groupModel.Keywords);
            }
            // When GetSearchFormate reports a PKField, only the row with the model's Id is
            // selected and QueryField is skipped. Otherwise the QueryField text is appended as raw
            // SQL.
            if (!string.IsNullOrWhiteSpace(queryFormate.PKField))
            {
                strWhere += string.Format(" and a.Id=@Id",
                     groupModel.Id);
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(queryFormate.QueryField))
                {
                    strWhere += " and " + queryFormate.QueryField;
                }
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                strSql = string.Format(@"select * from V_SAL_GROUP a where {0} order by Id desc,CreateDate desc;"
                    , strWhere);
                lstGroup = conn.Query<GroupModel>(strSql, parameters, buffered: true).ToList();
            }
            return lstGroup;
        }
        /// <summary>
        /// Returns the waybills whose FGroupId equals the group's Id, and fills each one with its
        /// express items through one extra query per waybill.
        /// </summary>
        public static List<V_WayBillModel> QueryGroupDetails(GroupModel wayBillGroupModel)
        {
            string strSql = "";
            List<V_WayBillModel> lstGroup;
            string strWhere = " 1=1 ";
            strWhere += string.Format(" and b.FGroupId=@Id",
               wayBillGroupModel.Id);
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The left joins to the fee, group and customer tables keep waybills that have no
                // matching row there. A waybill with several fee rows comes back once for each fee
                // row.
                strSql = string.Format(@"select c.FNAME as CustomerName,b.FTotalAmount as TotalAmount,b.Fstatus as Status,b.FNumber as Number,b.FID as Id,b.FVOLUME as Volume,
                                    a.FCreaterId as CreaterId,b.FCustomerId as CustomerId,a.FStatus as GroupStatus,FWriteOffStatus as WriteOffStatus,b.FWEIGHT as Weight,b.FGroupId as GroupId
                                    from  T_SAL_Waybill b left join T_SAL_Waybill_FEE e on e.FWAYBILLID=b.FID left join T_SAL_GROUP a on a.FId=b.FGroupId
                                    left join T_BD_CUSTOMER c on b.FCustomerId=c.FID where {0} ;"
                    , strWhere);
                lstGroup = conn.Query<V_WayBillModel>(strSql,
                   new
                   {
                       Id = wayBillGroupModel.Id,
                   }, buffered: true).ToList();
                // N waybills cost N+1 queries on the same connection. If one per-waybill query
                // throws, the exception is dropped, that waybill keeps no ExpressCollection, and
                // the loop moves on.
                for (var j = 0; j < lstGroup.Count; j++)
                {
                    try
                    {
                        // Weight, Volume and QTY are sums over T_SAL_DELIVERYEXPRESS_V for each
                        // express, with nulls counted as 0; an express with no such rows gets
                        // nulls from the left join. ShelfNO gets a fixed prefix when FEXPRESSTYPE
                        // equals the literal in the CASE.
                        strSql = string.Format(@"select t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t1.FCREATEDATE,120) as CreateDate,t3.FGoodsName as GoodsName,
                                            case t3.FEXPRESSTYPE when '大件货' then '大' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId 
                                            ,t4.FNUMBER as ShippingMarksNumber ,t5.Weight,t5.Volume,t5.QTY
                                            from T_SAL_WAYBILL t1 inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                            inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                            left join T_BD_SHIPPINGMARKS t4 on t3.FSHIPPINGMARKSID=t4.Fid 
                                            left join(select FEXPRESSID,sum(isnull(FWEIGHT,0)) as Weight, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FQTY,0)) as QTY 
                                            from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID)t5 on t5.FEXPRESSID=t3.FID
                                            where t1.FID=@Id;"
                                                                           );
                        List<WayBillExpressModel> lstWaybill = conn.Query<WayBillExpressModel>(strSql,
                           new
                           {
                               Id = lstGroup[j].Id,
                           }, buffered: true).ToList();
                        lstGroup[j].ExpressCollection = lstWaybill;
                    }
                    catch { }
                }

            }
            return lstGroup;
        }

        /// <summary>
        /// Loads the waybills whose Id is in WaybillIds, then attaches each waybill's express
        /// items. Both label exports below call this.
        /// </summary>
        public static List<WaybillPickingModel> QueryWaybillPicking(BatchWaybillModel batchWaybillModel)
        {
            string strSql = "";
            List<WaybillPickingModel> lstWayBills;
            string strWhere = " 1=1 ";
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                //Size 长宽高
                strSql = string.Format(@"select  CONVERT(varchar(100), a.ArrivalTime, 20) ArrivalTime,a.ActualDeclaredValue,IsInsurance,ValueAddedServices,ExpressBag,WovenBags,Cartons,a.Id, a.Number,a.CustomerName,a.PortId,c.Name as PortName,'客户备注:'+a.CUSTREMARKS +' 运单备注: '+a.Remarks as Remarks,a.ShippingChannelName,a.GroupId,GroupNumber
                                        ,a.Weight,a.CreateDate,a.SalerName,f.GroupName,a.Marks,g.FShortName as CompanyName,a.Postcode,a.CustomerId,a.Remarks as WaybillRemarks,a.CustomerNumber
                                       from V_SAL_WAYBILL a left join V_BD_SupportInfo c on a.PortId=c.Id 
                                        left join T_BD_Company g on g.FId=a.CompanyId
                                        left join (select t3.GroupId,  STUFF((select ',' + t1.Number from V_SAL_WAYBILL t1
                                         where t1.GroupId = t3.GroupId for xml path('')),1,1,'') as GroupNumber
                                        from V_SAL_WAYBILL t3 group by t3.GroupId ) e on a.GroupId = e.GroupId 
                                        left join (select distinct t3.FGROUPNAME as GroupName,t1.FID as Id  from T_SAL_WAYBILL t1 inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID 
                                            inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID) f on f.Id=a.Id
                                        where a.Id in @ids ;"
                    , strWhere);
                // Dapper expands "in @ids" into one parameter for each element of WaybillIds.
                // GroupNumber joins the Numbers of every waybill in the same group with commas,
                // for example "W1,W2". With SQL Server's default null handling, Remarks becomes
                // null if either source remark is null.
                lstWayBills = conn.Query<WaybillPickingModel>(strSql, new { ids = batchWaybillModel.WaybillIds }, buffered: true).ToList();
                for (var j = 0; j < lstWayBills.Count; j++)
                {
                    try
                    {
                        // If the waybill has a GroupName, only express items with that FGROUPNAME
                        // are attached. Without one, the filter text stays empty and all of the
                        // waybill's express items are returned.
                        string ExpressGroupName = "";
                        if (!string.IsNullOrWhiteSpace(lstWayBills[j].GroupName))
                        {
                            ExpressGroupName = "and t3.FGROUPNAME=@GroupName";
                        }
                        // Size writes each dimension row of an express as integer
                        // Length*Width*Height, joins the rows with commas, and uses STUFF to drop
                        // the leading comma. For example, rows 10.5x20x30 and 5x5x5 give
                        // "10*20*30,5*5*5". In t5, Length, Width and Height are sums over those
                        // rows and VolumeCount counts them.
                        strSql = string.Format(@"select (select  STUFF((select ',' + CONVERT(varchar(10),CONVERT(int,t1.FLENGTH))+'*'+CONVERT(varchar(10),CONVERT(int,t1.FWIDTH))+'*'+CONVERT(varchar(10),CONVERT(int,t1.FHEIGHT)) from T_SAL_DELIVERYEXPRESS_V t1
                                         where t1.FEXPRESSID = t3.FID for xml path('')),1,1,'') ) Size,t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t3.FCREATEDATE,120) as CreateDate,t3.FGoodsName as GoodsName,t3.FGoodsValue as GoodsValue,
                                            case t3.FEXPRESSTYPE when '大件货' then '大' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId ,t3.FRemarks Remarks
                                            ,t4.FNUMBER as ShippingMarksNumber ,t5.Weight,t5.Volume,t5.QTY, t3.FPCS PCS,t5.Length,t5.Width,t5.Height,t5.VolumeCount,t3.FStorageDate as  StorageDate
                                            from T_SAL_WAYBILL t1 inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                            inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                            left join T_BD_SHIPPINGMARKS t4 on t3.FSHIPPINGMARKSID=t4.Fid 
                                            left join(select  FEXPRESSID,sum(isnull(FWEIGHT,0)) as Weight, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FQTY,0)) as QTY 
                                            ,sum(isnull(FLENGTH,0))as Length,sum(isnull(FWIDTH,0))as Width,sum(isnull(FHEIGHT,0))as Height,count(*) as VolumeCount
                                            from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID)t5 on t5.FEXPRESSID=t3.FID
                                            where t1.FID=@Id {0} order by t3.FSHELFNO;"
                                                                           , ExpressGroupName);
                        List<WayBillExpressModel> lstWaybill = conn.Query<WayBillExpressModel>(strSql,
                           new
                           {
                               Id = lstWayBills[j].Id,
                               GroupName = lstWayBills[j].GroupName,
                           }, buffered: true).ToList();
                        // As in QueryGroupDetails, a per-waybill query that fails leaves
                        // ExpressCollection unset without stopping the loop.
                        lstWayBills[j].ExpressCollection = lstWaybill;
                    }
                    catch { }
                }
            }
            return lstWayBills;
        }
        /// <summary>
        /// Returns only the generated file name. The PDF itself is written to the ExportPath folder
        /// under the configured export root.
        /// </summary>
        public static string ExportPickingLabel(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            string fileName = "";
            try
            {
                // Rejects a null model or an empty id list before any database work.
                if (batchWaybillModel == null || batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count == 0)
                {
                    throw new Exception("传入的参数不对，订单号必传！");
                }
                var lstWayBills = QueryWaybillPicking(batchWaybillModel);
                // Ids that match no waybill are simply missing from the result. The call fails
                // only when none of them match.
                if (lstWayBills.Count < 1)
                {
                    throw new Exception("找不到传入的订单号！");
                }
                string sFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string sSavePath = string.Format("{0}\\{1}", sFilePath, ExportFilePath.ExportPath);
                string sTemplatePath = string.Format("{0}\\{1}", sFilePath, ExportFilePath.PickingLabelTemplate);
                FileHelper.DeleteSpecialDirectoryData(sSavePath, 5);
                // The name is "PL" plus the local time to the second in yyyyMMddHHmmss form,
                // followed by ".pdf".
                fileName = "PL" + string.Format("{0}.pdf", DateTime.Now.ToString("yyyyMMddHHmmss"));

                logger.Info($"ExportPickingLabel :{JsonConvert.SerializeObject(userSession)}");
                // LoginCompany chooses the writer. Some exact string values map to dedicated
                // ExcelHeper methods, and any other value, null included, falls through to the
                // generic ExportPickingLabel. The comparisons are case-sensitive.
                if (userSession.LoginCompany == "大猫")
                    ExcelHeper.ExportPickingLabel_HM(userSession, sTemplatePath, string.Format("{0}\\{1}",
                      sSavePath, fileName), lstWayBills);
                else if (userSession.LoginCompany == "jalvera" || userSession.LoginCompany == "galtalia" || userSession.LoginCompany == "gartemex" || userSession.LoginCompany == "teldavel" || userSession.LoginCompany == "松树" || userSession.LoginCompany == "ELROREL" || userSession.LoginCompany == "lorrevik" || userSession.LoginCompany == "泛亚")
                    ExcelHeper.ExportPickingLabel_LY(userSession, sTemplatePath, string.Format("{0}\\{1}",
                      sSavePath, fileName), lstWayBills);
                else if (userSession.LoginCompany == "大管家")
                    ExcelHeper.ExportPickingLabel_DGJ(userSession, sTemplatePath, string.Format("{0}\\{1}",
                      sSavePath, fileName), lstWayBills);
                else if (userSession.LoginCompany == "zentano")
                    ExcelHeper.ExportPickingLabel_ShunTu(userSession, sTemplatePath, string.Format("{0}\\{1}",
                      sSavePath, fileName), lstWayBills);
                else if (userSession.LoginCompany == "obredex")
                    ExcelHeper.ExportPickingLabel_CB(userSession, sTemplatePath, string.Format("{0}\\{1}",
                      sSavePath, fileName), lstWayBills);
                else
                    ExcelHeper.ExportPickingLabel(userSession, sTemplatePath, string.Format("{0}\\{1}",
                      sSavePath, fileName), lstWayBills);
                //已入库,打印标签后变为处理中
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The status values are interpolated into the SQL text, while the ids stay
                    // parameterized. Only waybills still in Arrived move to InProcess, so a
                    // reprint leaves other statuses unchanged. This update runs after the file is
                    // written, so an exception from a writer leaves every status as it was.
                    string strSql = string.Format($@"Update T_SAL_WAYBILL set FSTATUS='{WayBillStatus.InProcess}' 
                                                    from T_SAL_WAYBILL t1 where FSTATUS='{WayBillStatus.Arrived}' and 
                                                                 FID in @OrderId ;");
                    int count = conn.Execute(strSql, new { OrderId = batchWaybillModel.WaybillIds });
                }
            }
            catch (Exception ex)
            {
                // Validation failures reach the caller as plain Exceptions that carry the messages
                // above.
                throw ex;
            }
            return fileName;
        }
        /// <summary>
        /// Follows the same steps as ExportPickingLabel, but with a different template and a single
        /// writer, and it changes no waybill status.
        /// </summary>
        public static string PrintMarksLabel_h5(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            string fileName = "";
            try
            {
                if (batchWaybillModel == null || batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count == 0)
                {
                    throw new Exception("传入的参数不对，订单号必传！");
                }
                var lstWayBills = QueryWaybillPicking(batchWaybillModel);
                if (lstWayBills.Count < 1)
                {
                    throw new Exception("找不到传入的订单号！");
                }
                string sFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string sSavePath = string.Format("{0}\\{1}", sFilePath, ExportFilePath.ExportPath);
                string sTemplatePath = string.Format("{0}\\{1}", sFilePath, ExportFilePath.PrintMarksLabel_h5Template);
                FileHelper.DeleteSpecialDirectoryData(sSavePath, 5);
                fileName = "PL" + string.Format("{0}.pdf", DateTime.Now.ToString("yyyyMMddHHmmss"));
                ExcelHeper.ExportPickingLabel_h5(userSession, sTemplatePath, string.Format("{0}\\{1}",
                   sSavePath, fileName), lstWayBills);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// Returns true once the image rows and remarks are committed. Missing input or an unknown
        /// waybill throws an exception instead of returning false.
        /// </summary>
        public static bool WaybillInspection(WaybillPhotoModel waybillPhotoModel, UserSession userSession)
        {
            bool isSuccess = false;
            try
            {
                if (string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber))
                {
                    throw new Exception("运单号不允许为空！");
                }
                if (string.IsNullOrWhiteSpace(waybillPhotoModel.ImageUri))
                {
                    throw new Exception("图片链接地址不允许为空！");
                }
                // For a session whose LoginCompany is not in the listed values, everything from
                // the first '-' onward is dropped, so "123-2" is looked up as "123". The listed
                // companies keep the number whole.
                if (userSession.LoginCompany != "galtevan" && userSession.LoginCompany != "welrilio" && userSession.LoginCompany != "elnelor" && userSession.LoginCompany != "melrolin" && userSession.LoginCompany != "东马" && userSession.LoginCompany != "菲律宾测试" && userSession.LoginCompany != "松树")
                {
                    waybillPhotoModel.WaybillNumber = waybillPhotoModel.WaybillNumber.Split('-')[0];
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BeginTransaction needs an open connection, so it is opened here first.
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    var trans = conn.BeginTransaction();

                    // Matches either the waybill number or the FID written as text, so an Id works
                    // in place of a number, and the first match is used. CommonDALHelper.QueryData
                    // is not given conn or trans.
                    string strSql = string.Format($@"select FID as Id from T_SAL_WAYBILL where FNUMBER=@Number or convert(varchar,FID)=@Number ;");
                    var list = CommonDALHelper.QueryData(strSql, new { Number = waybillPhotoModel.WaybillNumber }).ToList();
                    if (list != null && list.Count() > 0)
                    {
                        long waybillId = list[0].Id;
                        // ImageUri holds several links separated by "@@#", so "u1@@#u2" becomes
                        // two rows. A trailing separator leaves an empty link, and that empty link
                        // is inserted too.
                        List<string> imageUris = waybillPhotoModel.ImageUri.Split(new string[] { "@@#" }, System.StringSplitOptions.None).ToList();
                        var waybillImages = new List<object>();
                        for (int i = 0; i < imageUris.Count; i++)
                        {
                            string uri = imageUris[i];
                            var parameters = new
                            {
                                WaybillId = waybillId,
                                ImageUri = uri
                            };
                            waybillImages.Add(parameters);
                        }
                        //先删除，再插入
                        strSql = $@"delete T_SAL_WAYBILL_I where FWAYBILLID=@Number;";
                        // The existing images are deleted first, so the new list replaces them
                        // instead of adding to them. If an exception escapes before Commit,
                        // disposing the connection rolls this delete back.
                        conn.Execute(strSql, new { Number = waybillId }, trans);
                        //再添加
                        strSql = $@"insert T_SAL_WAYBILL_I(FWAYBILLID,FIMAGEURI) values(@WaybillId,@ImageUri);";
                        // Because waybillImages is a list, Dapper runs the insert once for each
                        // element and returns the total number of rows affected.
                        int r1 = conn.Execute(strSql, waybillImages, trans);                     
                        isSuccess = r1 > 0 ? true : false;
                        if (isSuccess)
                        {
                            // Remarks are appended, not replaced. An existing "A" plus a new "B"
                            // gives "AB" with no separator, and a null existing value counts as
                            // empty. This runs only if at least one image row was inserted.
                            strSql = $@"Update T_SAL_WAYBILL set FREMARKS=ISNULL(FREMARKS,'') + @Remarks where FID = @OrderId ;";
                            int r2 = conn.Execute(strSql, new { Remarks = waybillPhotoModel.Remarks ?? "", OrderId = waybillId }, trans);
                        }
                        // The commit happens whether or not the remarks update ran, and isSuccess
                        // is then set to true.
                        trans.Commit();
                        isSuccess = true;
                    }
                    else
                    {
                        // The message shows the waybill number after any trimming by the split
                        // above.
                        string sErrorMsg = string.Format("运单号为{0}的运单不存在！", waybillPhotoModel.WaybillNumber);
                        throw new Exception(sErrorMsg);
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }
    }
}
