/*
 * Builds Excel delivery-list workbooks for a set of containers chosen by InsideNO, one workbook
 * per container. Each public method checks the selection and opens a single SqlConnection. It
 * loads one header row per container, then loads that container's waybills into
 * SendWayBillCollection, and hands the filled ContainerSendModel to an ExcelHeper writer. The
 * template and writer are picked from userSession.LoginCompany and, in PrintCabinetList, from the
 * destination port. The three methods differ mainly in the header query, the waybill columns and
 * how Remarks is filled. Each returns the file name built for the last container processed.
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

        #region 派送清单
        /// <summary>
        /// Produces delivery lists from the LX template, one workbook per selected container; which
        /// ExcelHeper writer fills it depends on LoginCompany.
        /// </summary>
        public static string PrintCabinetList_LX(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string path = "";
            // The leading "1=1" lets the IN filter be appended with a bare "and"; the trailing
            // space keeps it apart, giving " 1=1 and d.InsideNO in @InsideNOs".
            string where = " 1=1 ";
            try
            {
                // Rejects a null model or an empty selection before any database work, so the
                // queries below always get a non-empty list for the IN clause.
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                // Comma-joined only for the error message at the end, for example "A1,B2"; the
                // query itself uses the array parameter.
                string insideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                where += "and d.InsideNO in @InsideNOs";
                List<ContainerSendModel> model = new List<ContainerSendModel>();
                // One connection serves the header query and every per-container waybill query, so
                // all work for the call happens inside this using block.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The header rows come from waybills joined through container entries, so each
                    // container appears once per linked waybill. The GROUP BY collapses those rows
                    // to one per container. The filter on d.InsideNO means only containers reached
                    // from at least one waybill are returned. Remarks gets "JOB NO:" plus JobNo
                    // appended when JobNo is non-empty.
                    string sql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.CreateDate ,d.LoadingDate,d.Remarks+case when isnull(d.JobNo,'')='' then '' else 'JOB NO:'+d.JobNo end as   Remarks
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks  
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate,d.JobNo ;",
                                    where);
                    // Dapper expands the InsideNOs array into a parameter list for the IN clause,
                    // so three selected containers become three separate SQL parameters.
                    model = conn.Query<ContainerSendModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    // An empty header result means none of the selected containers has a waybill,
                    // which is reported through the exception at the end.
                    if (model != null && model.Count > 0)
                    {
                        string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        // The output folder and the template both sit under the configured export
                        // root, joined with a backslash.
                        string exportDir = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportPath);
                        string templateFile = string.Format(@"{0}\{1}", exportPath, @"Template\LX_派送清单.xlsx");
                        // Runs against the output folder before any workbook from this call is
                        // written.
                        FileHelper.DeleteSpecialDirectoryData(exportDir, 5);



                        // Each container gets its own waybill query and its own workbook. An
                        // exception on one container stops the loop, but files already written for
                        // earlier containers remain.
                        for (int i = 0; i < model.Count; i++)
                        {
                            model[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // One row per waybill on this container. Subquery b sums FQTY, FWeight
                            // and FVOLUME per waybill and container. Subquery tbexp joins each
                            // waybill's express numbers with FOR XML PATH(''), and STUFF drops the
                            // leading comma, so ",X1,X2" becomes "X1,X2". Rows are ordered by
                            // SerialNumber and then by Number.
                            sql = string.Format(@"select a.CustomerNumber CustNumer,d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address as Address,a.Tel as Tel,a.Postcode,a.Consignees as ShipToContact,a.Consignees as CustomerName,
                                        a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,a.StorageDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax,c.SerialNumber,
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
                                         where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,StorageDate,a.GoodsNatureId,e.FNAME,
						                                 d.InsideNO,a.PayCharge,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber,tbexp.ExpressNo,a.CustomerNumber order by c.SerialNumber,a.Number");
                            // This replaces the empty list assigned just above, so
                            // SendWayBillCollection is never null when it reaches the writer.
                            model[i].SendWayBillCollection = conn.Query<SendWaybillModel>(sql, new { InsideNO = model[i].InsideNO }).ToList();

                            if (model[i].SendWayBillCollection.Count > 0)
                            {
                                // The name is the cleaned InsideNO, then "_ZQD_", then a 14-digit
                                // yyyyMMddHHmmss timestamp with ".xlsx". Two containers handled in
                                // the same second get different names only because their InsideNO
                                // parts differ.
                                path = string.Format("{0}_ZQD_{1}.xlsx", ExcelHeper.RemoveSpecialCharacter(model[i].InsideNO, "-"), DateTime.Now.ToString("yyyyMMddHHmmss"));

                                bool PrintExpress = false;
                                // IsPrintExpress maps to a flag: 0 gives false and any other value
                                // gives true.
                                if (insideNOCollectionModel.IsPrintExpress == 0)
                                {
                                    PrintExpress = false;
                                }
                                else
                                {
                                    PrintExpress = true;
                                }
                                string result = "";
                                // Both branches write from the same LX template. Only the
                                // LoginCompany value tested here uses
                                // ExcelHeper.PrintCabinetList_LX, and every other company uses the
                                // generic writer.
                                if (userSession.LoginCompany == "磊鑫")
                                {
                                    result = ExcelHeper.PrintCabinetList_LX(userSession, templateFile, string.Format(@"{0}\{1}", exportDir, path), model[i], PrintExpress);
                                }
                                else
                                {
                                    result = ExcelHeper.PrintCabinetList(userSession, templateFile, string.Format(@"{0}\{1}", exportDir, path), model[i], PrintExpress);
                                }
                            }
                            else
                            {
                                // A container with an empty waybill list aborts the whole batch
                                // here, naming that container's InsideNO.
                                throw new Exception(string.Format("{0}柜未选择任何运单，不能打印清单！！", model[i].InsideNO));
                            }
                        }

                    }
                    else
                    {
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", insideNOs));
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch only rethrows, so callers see the same exception types raised above.
                throw ex;
            }
            // This holds only the file name, not the directory, of the last workbook written; with
            // several containers the earlier names are not returned.
            return path;
        }
        #endregion


        #region 派送清单（含轨迹）
        /// <summary>
        /// Produces delivery lists with track dates, using the DM template, and puts a summary of
        /// the container's track events into each container's Remarks.
        /// </summary>
        public static string PrintCabinetList_DM(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string path = "";
            string where = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string insideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                where += "and d.InsideNO in @InsideNOs";
                List<ContainerSendModel> model = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The headers come straight from the container view with no waybill join. A
                    // selected container that has no waybills is still returned and then fails at
                    // the per-container check below rather than at the empty-result check. This
                    // query also supplies d.Id, which the track lookup needs.
                    string sql = string.Format(@"select d.Id, d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.CMHC,
                                       d.CreateDate ,d.LoadingDate
                                         from  V_SAL_Container d 
                                         where {0}  ;",
                                    where);
                    // The same Dapper array expansion as the other methods fills the IN clause.
                    model = conn.Query<ContainerSendModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    if (model != null && model.Count > 0)
                    {
                        string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportDir = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportPath);
                        // This template is an .xls file, while the generated file name below still
                        // ends in ".xlsx".
                        string templateFile = string.Format(@"{0}\{1}", exportPath, @"Template\CabinetListTemplate_DM.xls");
                        FileHelper.DeleteSpecialDirectoryData(exportDir, 5);
                        for (int i = 0; i < model.Count; i++)
                        {
                            string track = "";
                            // The track lookup is keyed by the container Id loaded in the header
                            // query.
                            var list = TrackDALHelper.QueryContainerTrack(new V_SupportTrackModel()
                            {
                                ContainerId = model[i].Id
                            });
                            // Three track names are checked in a fixed order, and each adds its
                            // first match's CreateDate as yyyy-MM-dd plus a short suffix. With
                            // only the first two present, Remarks becomes "<date>装<date>开".
                            if (list.Any(s => s.TrackName == "装柜完成"))
                            {
                                var trackModel = list.FirstOrDefault(s => s.TrackName == "装柜完成");
                                track += StringHelper.ToDateTime(trackModel.CreateDate).ToString("yyyy-MM-dd")+"装";
                            }
                            if (list.Any(s => s.TrackName == "已开船"))
                            {
                                var trackModel = list.FirstOrDefault(s => s.TrackName == "已开船");
                                track += StringHelper.ToDateTime(trackModel.CreateDate).ToString("yyyy-MM-dd") + "开";
                            }
                            if (list.Any(s => s.TrackName == "已到港"))
                            {
                                var trackModel = list.FirstOrDefault(s => s.TrackName == "已到港");
                                track += StringHelper.ToDateTime(trackModel.CreateDate).ToString("yyyy-MM-dd") + "到港";
                            }
                            // Remarks is always overwritten with the track summary; if no tracked
                            // event exists it becomes an empty string.
                            model[i].Remarks = track;
                            model[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // Waybills are chosen by an IN subquery over T_SAL_CONTAINER_W matched
                            // on FINSIDENO, so a waybill with several rows for this container is
                            // still listed once. PortName is built as PortNumber, a hyphen and
                            // PortName.
                            sql = string.Format(@"select  Number,Marks,CustomerName,GoodsName,PortNumber+'-'+PortName as PortName,GoodsNatureName,
                                                  QTY ,Weight,Volume,Remarks,b.FNAME PackagingTypeName
                                                  from V_SAL_WayBill a 
                                             
                                                  left join T_BD_SUPPORTINFO b on b.FID=a.PACKAGINGTYPEID
                                                  where a.Id in (
							                      select con_W.FWAYBILLID from T_SAL_CONTAINER_W con_W left join 
							                      T_SAL_CONTAINER con on con.FID=con_W.FCONTAINERID where con.FINSIDENO=@InsideNO
							                      ) ");
                            model[i].SendWayBillCollection = conn.Query<SendWaybillModel>(sql, new { InsideNO = model[i].InsideNO }).ToList();

                            if (model[i].SendWayBillCollection.Count > 0)
                            {
                                path = string.Format("{0}_ZQD_{1}.xlsx", ExcelHeper.RemoveSpecialCharacter(model[i].InsideNO, "-"), DateTime.Now.ToString("yyyyMMddHHmmss"));
                                bool PrintExpress = false;
                                string result = "";
                                // The DM writer always receives false for the express flag,
                                // whatever IsPrintExpress holds.
                                result = ExcelHeper.PrintCabinetList_DM(userSession, templateFile, string.Format(@"{0}\{1}", exportDir, path), model[i], PrintExpress);
                            }
                            else
                            {
                                // As in the other methods, an empty waybill list stops the batch
                                // at this container.
                                throw new Exception(string.Format("{0}柜未选择任何运单，不能打印清单！！", model[i].InsideNO));
                            }
                        }

                    }
                    else
                    {
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", insideNOs));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }
        #endregion



        /// <summary>
        /// Produces the general delivery list. Template and writer are chosen from LoginCompany and
        /// the destination port, and per-waybill sizes are added for one company.
        /// </summary>
        public static string PrintCabinetList(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string path = "";
            string where = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                var methodTypeName = "";
                // MethodTypeName is copied to a local and then cleared on the caller's model.
                // Later use of the same model object will therefore see it as null.
                if (!string.IsNullOrEmpty(insideNOCollectionModel.MethodTypeName))
                {
                    methodTypeName = insideNOCollectionModel.MethodTypeName;
                    insideNOCollectionModel.MethodTypeName = null;
                }
                    
                string insideNOs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                where += "and d.InsideNO in @InsideNOs";
                List<ContainerSendModel> model = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Unlike the LX header, this joins T_SAL_WayBill directly to T_SAL_CONTAINER_W
                    // on FID and FWAYBILLID. It also returns CMHC, and it groups so that each
                    // container appears once.
                    string sql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.CMHC,
                                       d.CreateDate ,d.LoadingDate,d.Remarks+case when isnull(d.JobNo,'')='' then '' else 'JOB NO:'+d.JobNo end as   Remarks
                                         from T_SAL_WayBill a  
                                         left join T_SAL_CONTAINER_W c on a.FID=c.FWAYBILLID
                                         left join V_SAL_Container d on c.FCONTAINERID = d.Id
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks  
                                        ,d.InsideNO,d.CMHC ,d.CreateDate,d.LoadingDate,d.JobNo ;",
                                    where);
                    model = conn.Query<ContainerSendModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();

                    if (model != null && model.Count > 0)
                    {
                        string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportDir = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportPath);
                        string templateFile = string.Format(@"{0}\{1}", exportPath, ExportFilePath.CabinetListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(exportDir, 5);
                        for (int i = 0; i < model.Count; i++)
                        {
                            var customerNumberWhere = "";
                            // For the MethodTypeName value tested here, the waybill query is
                            // limited to rows whose customer FNAME equals the fixed value in this
                            // clause; otherwise the clause is empty and adds nothing.
                            if(methodTypeName == "FromExteam")
                            {
                                customerNumberWhere = string.Format(" and customer.FNAME = 'CO'");
                            }
                            model[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // Rows are the same as in the LX query, but CustomerName and CustNumer
                            // come from T_BD_Customer instead of the consignee, and WaybillId is
                            // selected for the size lookup. The optional customer filter is
                            // inserted through {0} just after the InsideNO condition.
                            sql = string.Format(@"select a.Id as WaybillId,d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address as Address,a.Tel as Tel,a.Postcode,a.Consignees,a.PsRemarks,a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,a.StorageDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax,c.SerialNumber,a.CreateDate,
                                        tbexp.ExpressNo ,a.GoodsNatureId,e.FNAME  as GoodsNatureName
                                        --,a.Consignees as CustomerName
                                        ,customer.FName as CustomerName ,customer.FNumber as CustNumer
                                        , a.Consignees, a.Tel
                                        from V_SAL_WayBill a  
                                        left join T_BD_Customer customer on customer.FID=a.CustomerId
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
                                         where d.InsideNO=@InsideNO {0} group by a.GoodsName,a.Id,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,StorageDate,a.GoodsNatureId,e.FNAME,d.InsideNO,a.PayCharge,a.Marks,a.PsRemarks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber,tbexp.ExpressNo,customer.FName,customer.FNumber order by c.SerialNumber,a.Number ",customerNumberWhere);
                            model[i].SendWayBillCollection = conn.Query<SendWaybillModel>(sql, new { InsideNO = model[i].InsideNO }).ToList();

                            // For the LoginCompany value tested here, each waybill gets one extra
                            // query for its package dimensions. Size stays unchanged when a
                            // waybill has no dimension rows.
                            if (userSession.LoginCompany == "大马物流")
                            {
                               foreach(var item in model[i].SendWayBillCollection)
                                {
                                    var sql2 = string.Format(@"
                                       SELECT FLength AS Length,FWidth AS Width,FHeight AS Height FROM T_SAL_WAYBILL_V WHERE FWAYBILLID = @WaybillId
                                    ");
                                    var sizeList = conn.Query<ContainerHandoverListModel>(sql2, new { WaybillId = item.WaybillId }).ToList();

                                    var size = "";
                                    if (sizeList != null && sizeList.Count > 0)
                                    {
                                        // Each dimension row becomes
                                        // FormatDecimal(Length)*FormatDecimal(Width)*FormatDecimal(Height),
                                        // and the rows are joined with commas. Two rows give
                                        // "L1*W1*H1,L2*W2*H2".
                                        var sizes = sizeList.Select(v => FormatDecimal(v.Length) + "*" + FormatDecimal(v.Width) + "*" + FormatDecimal(v.Height));
                                        item.Size = string.Join(",", sizes);
                                    }
                                }
                            }

                            if (model[i].SendWayBillCollection.Count > 0)
                            {
                                path = string.Format("{0}_ZQD_{1}.xlsx", ExcelHeper.RemoveSpecialCharacter(model[i].InsideNO, "-"), DateTime.Now.ToString("yyyyMMddHHmmss"));


                                bool IsPhilippines = false;
                                // The default template is reset on every container, because the
                                // port check below and the writer branches may overwrite
                                // templateFile. Without the reset, one container's override would
                                // carry over to the next.
                                templateFile = string.Format(@"{0}\{1}", exportPath, ExportFilePath.CabinetListTemplate);
                                // The destination port name is read through FENDPORTID for this
                                // InsideNO, and only the first row returned is examined.
                                var portNames = conn.Query<string>("select b.FNAME  from T_SAL_Container a left join T_BD_SUPPORTINFO b on a.FENDPORTID=b.FID where a.FInsideNO=@InsideNO", new { InsideNO = model[i].InsideNO }).ToList();
                                if (portNames.Count > 0)
                                {
                                    // The port check applies only to these three LoginCompany
                                    // values. A port name containing the text tested switches the
                                    // template to CabinetListTemplate_FLB and sets IsPhilippines,
                                    // which only the writers of those companies receive.
                                    if ((userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "迦德利" )|| userSession.LoginCompany == "三达" )
                                    {
                                        if ((portNames[0] ?? "").Contains("菲律宾"))
                                        {
                                            IsPhilippines = true;
                                            templateFile = string.Format(@"{0}\{1}", exportPath, ExportFilePath.CabinetListTemplate_FLB);
                                        }
                                    }
                                }
                                bool PrintExpress = false;
                                // As in the LX method, 0 means false and any other value means
                                // true.
                                if(insideNOCollectionModel.IsPrintExpress == 0)
                                {
                                    PrintExpress = false;
                                }else
                                {
                                    PrintExpress = true;
                                }
                                string result = "";
                                // The writer is chosen in order from LoginCompany, and unmatched
                                // companies fall through to the generic
                                // ExcelHeper.PrintCabinetList with the template chosen above.
                                if (userSession.LoginCompany == "ENT")
                                {
                                    result = ExcelHeper.PrintCabinetList_ENT(userSession, templateFile, string.Format(@"{0}\{1}", exportDir, path), model[i], PrintExpress);
                                }
                                else if(userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "迦德利")
                                {
                                    result = ExcelHeper.PrintCabinetList_QS(userSession, templateFile, string.Format(@"{0}\{1}", exportDir, path), model[i], IsPhilippines);
                                }
                                else if (userSession.LoginCompany == "三达")
                                {
                                    result = ExcelHeper.PrintCabinetList_Sanda(userSession, templateFile, string.Format(@"{0}\{1}", exportDir, path), model[i], IsPhilippines);
                                }
                                else if(userSession.LoginCompany == "威达")
                                {
                                    // These two branches replace the template with
                                    // CabinetListTemplate_ formatted with "WD", whatever the port
                                    // check chose.
                                    templateFile = string.Format(@"{0}\{1}", exportPath, string.Format(ExportFilePath.CabinetListTemplate_, "WD"));
                                    result = ExcelHeper.PrintCabinetList_WD(userSession, templateFile, string.Format(@"{0}\{1}", exportDir, path), model[i], PrintExpress);
                                }else if(userSession.LoginCompany == "Exteam")
                                {
                                    templateFile = string.Format(@"{0}\{1}", exportPath, string.Format(ExportFilePath.CabinetListTemplate_, "WD"));
                                    result = ExcelHeper.PrintCabinetList_Exteam(userSession, templateFile, string.Format(@"{0}\{1}", exportDir, path), model[i], PrintExpress);
                                }
                                else
                                {
                                    result = ExcelHeper.PrintCabinetList(userSession, templateFile, string.Format(@"{0}\{1}", exportDir, path), model[i], PrintExpress);
                                }
                            }
                            else
                            {
                                // An empty waybill list here can also come from the customer
                                // filter removing every row, and it stops the batch.
                                throw new Exception(string.Format("{0}柜未选择任何运单，不能打印清单！！", model[i].InsideNO));
                            }
                        }

                    }
                    else
                    {
                        // Reached when the header query finds none of the selected containers
                        // linked to a waybill.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", insideNOs));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // As in the other methods, only the last container's file name is returned to the
            // caller.
            return path;
        }

    }
}
