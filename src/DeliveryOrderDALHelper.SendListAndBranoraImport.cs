/*
 * Reads and writes delivery orders in T_SAL_Deliver: lookup by number, export to a spreadsheet,
 * listing of sign-for photos, and import from a spreadsheet. Export picks delivery rows by line,
 * single Id or Id list and joins container and waybill data. It then resolves a company header
 * (name, logo, address, phone) for each row from two peers-info lists, falling back to a
 * default-address entry, and passes the rows to an Excel exporter. Import reads the first
 * worksheet through ReadExcelFile_BRANORA, checks the required columns, inserts every row in one
 * transaction and writes operation logs after the commit. Each method opens its own SqlConnection
 * and rethrows any exception to its caller.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{/// <summary>
 /// 运输单表
 /// </summary>
    public partial class DeliveryOrderDALHelper
    {
        /// <summary>
        /// 通过运单号查询派送单
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public static V_DeliveryOrderModel QueryDeliveryOrderByNumber(string Number)
        {

            // Dapper's QueryFirstOrDefault replaces this instance, so the method returns null when
            // no delivery has the number, not an empty model.
            V_DeliveryOrderModel Deliver = new V_DeliveryOrderModel();
            try
            {
                // A null, empty or whitespace number is rejected before any connection is opened.
                if (string.IsNullOrWhiteSpace(Number))
                    throw new Exception("请传入运单号");

                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Ordering by FId descending makes the newest row win when several deliveries
                    // share one number; the aliases map the columns onto the model's properties.
                    string sSqlDeliver = string.Format(@"select sd.FID Id,sd.FNUMBER Number
                                            ,sd.FCOMPANYID CompanyId,sd.FCUSTOMERID CustomerId 
                                            ,sd.FORDERTYPE OrderType
                                            from T_SAL_Deliver sd
                                            where sd.FNUMBER=@Number order by sd.FId desc;");

                    Deliver = con.QueryFirstOrDefault<V_DeliveryOrderModel>(sSqlDeliver, new { Number = Number });
                }
            }
            catch (Exception e)
            {

                throw e;
            }
            return Deliver;

        }
        /// <summary>
        /// 导出派送订单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_DeliveryOrder"></param>
        /// <returns></returns>
        public static string ExportSendList(UserSession userSession, V_DeliveryOrderModel v_DeliveryOrder)
        {
            // Holds only the file name, not its folder; the caller has to combine it with the
            // export folder.
            string fName = "";
            try
            {
                //获取选中的派送单
                string sqlWhere = " 1=1 ";
                // Stays empty unless the DeliveryIds branch runs; it is always sent as the
                // @DeliveryIds parameter, which Dapper expands into one parameter per element.
                List<long> deliveryIds = new List<long>();
                // Only one selection applies, in priority order: a positive LineId (all deliveries
                // whose waybill is on that line), otherwise a positive Id, otherwise the comma
                // list in DeliveryIds.
                if (v_DeliveryOrder.LineId != null && v_DeliveryOrder.LineId > 0)
                {
                    sqlWhere += string.Format("and t1.FId in(select FWAYBILLID from T_SAL_DELIVER_LINE where FLINEID={0})", v_DeliveryOrder.LineId);
                }
                else if (v_DeliveryOrder.Id != null && v_DeliveryOrder.Id > 0)
                    sqlWhere += string.Format("and t1.FId={0}", v_DeliveryOrder.Id);
                else if (!string.IsNullOrEmpty(v_DeliveryOrder.DeliveryIds))
                {
                    // Example: "12, '34',x" splits into "12", " '34'", "x"; trimming spaces and
                    // single quotes gives "12", "34", "x", and the TryParse filter drops "x",
                    // leaving [12, 34].
                    deliveryIds = v_DeliveryOrder.DeliveryIds.Split(',')
                        .Select(s => s.Trim().Trim('\'', ' '))
                        .Where(s => { long id; return long.TryParse(s, out id); })
                        .Select(s => long.Parse(s))
                        .ToList();
                    sqlWhere += "and t1.FId in @DeliveryIds ";
                }
                // The order-type filter is added on top of any selection, and on its own it is
                // enough to pass the check below, so an OrderType with no Ids exports every
                // delivery of that type.
                if (!string.IsNullOrWhiteSpace(v_DeliveryOrder.OrderType))
                {
                    sqlWhere += "and t1.FOrderType = @OrderType";
                }
                // Comparing with the starting text detects a request that added no filter at all.
                if (sqlWhere == " 1=1 ")
                    throw new Exception("请选择导出的数据");
                List<ContainerSendWayBillModel> lstResult = new List<ContainerSendWayBillModel>();
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The container is joined on its inside number and the waybill on the shared
                    // number. Company, goods name, marks and customer come from the delivery when
                    // it has a non-empty or positive value, otherwise from the waybill.
                    // CustomerNumber is looked up for whichever customer applies.
                    string sSql = string.Format(@"select t1.FId as Id, t1.FSHIPTOADDR as ShipAddress, t1.FSHIPTOTEL as ShipToTel,t1.FSHIPTOPOSTCODE Postcode,t1.FSHIPTOCONTACT as ShipToContact
                                            ,t1.FQTY as QTY ,t2.FLoadingDate as LoadingDate,t2.FJobNo JobNo,case when isnull(t1.FCOMPANYID,0)>0 then t1.FCOMPANYID else t3.FCOMPANYID end as CompanyId
                                            ,case when isnull(t1.FGoodsName,'')<>'' then t1.FGoodsName else t3.FGoodsName end as GoodsName ,case when isnull(t1.FMARKS,'')<>'' then t1.FMARKS else t3.FMARKS end as Marks
                                            ,(t2.FEstimatedArrivalDate) EstimatedArrivalDate,t1.FCONTAINERNO InsideNO,t1.FNUMBER Number,t1.FYHCOMPANYID YHCompanyId
	                                       ,t1.FVOLUME Volume,t1.FWEIGHT Weight,t1.FREMARKS PsRemarks,isnull(t1.FCUSTOMERID, t3.FCUSTOMERID) CustomerId,t1.FORDERTYPE OrderType
                                            ,isnull( (select Fnumber from T_bd_customer where FID=t1.FCUSTOMERID ), (select Fnumber from T_bd_customer where FID=t3.FCUSTOMERID ) )CustomerNumber
                                            ,t3.FPdf Pdf,t1.FUpdateRemarks UpdateRemarks
                                            from T_SAL_DELIVER t1 
                                            left join T_SAL_Container t2 on t2.FINSIDENO =t1.FCONTAINERNO 
                                            left join T_SAL_WAYBILL t3 on t3.FNUMBER=t1.FNUMBER
                                           
                                            where  {0} ", sqlWhere);
                    lstResult = con.Query<ContainerSendWayBillModel>(sSql, new { OrderType = v_DeliveryOrder.OrderType, DeliveryIds = deliveryIds }).ToList();

                    // A selection that matches no delivery ends with the "not found" exception in
                    // the else branch.
                    if (lstResult != null && lstResult.Count > 0)
                    {
                        // Serves as the filter object for both peers-info queries; logins other
                        // than the two named company values only carry the default-address remark.
                        PeersInfoModel peersInfo = new PeersInfoModel();
                        //登录公司不是指定公司时，只取默认地址的公司信息
                        if (userSession.LoginCompany != "蓝翼" && userSession.LoginCompany != "蚂蚁")
                        {
                            peersInfo.Remarks = "默认地址";
                        }
                        List<PeersInfoModel> lstResult1 = CommonDALHelper.QueryPeersInfo(peersInfo);
                        List<PeersInfoModel> lstYHResult = new List<PeersInfoModel>();
                        // The YH-specific list is only queried when at least one exported row has
                        // OrderType "YH"; otherwise it stays empty.
                        if (lstResult.Where(w => w.OrderType == "YH").ToList().Count > 0)
                        {

                            lstYHResult = QueryYHPeersInfo(peersInfo);
                            if (lstYHResult != null && lstYHResult.Count > 0)
                            {
                                foreach (var item in lstYHResult)
                                {
                                    // Only the YH entries get this folder prefix on their logo;
                                    // entries from the general list keep their logo value
                                    // unchanged.
                                    item.CompanyLogo = "\\" + ExportFilePath.PeersPath + "\\" + item.CompanyLogo;
                                }
                            }
                        }
                        //获取公司Logo
                        PeersInfoModel peersInfoHead = lstResult1.FirstOrDefault();
                        // peersInfoHead carries over between iterations. A row that no branch
                        // below reassigns keeps the header chosen for the previous row, or the
                        // first general entry for the first row.
                        for (int i = 0; i < lstResult.Count; i++)
                        {
                            //通过源单号获取客户Id
                            if (!string.IsNullOrWhiteSpace(lstResult[i].SourceNumber))
                            {
                                // A row with a source number takes its customer from that source
                                // delivery when the customer is positive. It also takes the source
                                // company when the caller passed a CompanyId.
                                V_DeliveryOrderModel vDelivery = QueryDeliveryOrderByNumber(lstResult[i].SourceNumber);
                                if (vDelivery.CustomerId != null && vDelivery.CustomerId > 0)
                                {
                                    lstResult[i].CustomerId = vDelivery.CustomerId;
                                }
                                //传入公司Id时，取源派送单的公司Id
                                if (!string.IsNullOrWhiteSpace(v_DeliveryOrder.CompanyId))
                                {
                                    // Convert.ToInt32 turns a missing company id into 0, which the
                                    // positive-id check further down skips.
                                    lstResult[i].CompanyId = Convert.ToInt32(vDelivery.CompanyId);
                                }
                            }
                            // An empty general list fails the whole export at the first row, even
                            // for YH rows.
                            if (lstResult1.Count > 0)
                            {

                                // With a known customer, a YH row is matched in the YH list and
                                // any other row in the general list, both by the customer id as
                                // text (1024 is compared as "1024").
                                if (lstResult[i].CustomerId != null && lstResult[i].CustomerId > 0)
                                {
                                    logger.Info("OrderType值C：" + StringUtils.JsonToString(lstResult[i]));
                                    if (!string.IsNullOrWhiteSpace(lstResult[i].OrderType) && lstResult[i].OrderType == "YH")
                                    {
                                        logger.Info("OrderType值C：" + StringUtils.JsonToString(lstResult[i]));
                                        peersInfoHead = lstYHResult
                                                   .Where(x => x.CustomerId == lstResult[i].CustomerId.ToString())
                                                   .FirstOrDefault();
                                        // Clearing CompanyId keeps the company-name lookup below
                                        // from replacing the YH header with a general-list entry.
                                        lstResult[i].CompanyId = null;
                                        // A YH customer with no entry of its own falls back to the
                                        // YH default-address entry; without one the export stops.
                                        if (peersInfoHead == null)
                                        {
                                            PeersInfoModel ModelDefault = lstYHResult
                                                   .Where(x => x.Remarks == "默认地址")
                                                   .FirstOrDefault();
                                            if (ModelDefault != null)
                                            {
                                                peersInfoHead = ModelDefault;
                                            }
                                            else
                                            {
                                                throw new Exception("没有找到公司信息！！！");
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // A non-YH customer with no matching entry leaves null
                                        // here; the CompanyId branch or the default address
                                        // below replaces it.
                                        peersInfoHead = lstResult1
                                                   .Where(x => x.CustomerId == lstResult[i].CustomerId.ToString())
                                                   .FirstOrDefault();
                                    }
                                }
                                else if (!string.IsNullOrWhiteSpace(lstResult[i].OrderType) && lstResult[i].OrderType == "YH")
                                {
                                    // A YH row without a customer is matched by YHCompanyId
                                    // against the YH entry's Id.
                                    logger.Info("OrderType值：" + StringUtils.JsonToString(lstResult[i]));
                                    if (lstResult[i].YHCompanyId != null && lstResult[i].YHCompanyId > 0)
                                    {
                                        peersInfoHead = lstYHResult
                                               .Where(x => x.Id == lstResult[i].YHCompanyId)
                                               .FirstOrDefault();
                                    }
                                    // When YHCompanyId is missing, peersInfoHead still holds the
                                    // carried-over header, so this YH default fallback only runs
                                    // when the Id lookup found nothing.
                                    if (peersInfoHead == null)
                                    {
                                        PeersInfoModel ModelDefault = lstYHResult
                                               .Where(x => x.Remarks == "默认地址")
                                               .FirstOrDefault();
                                        if (ModelDefault != null)
                                        {
                                            peersInfoHead = ModelDefault;
                                        }
                                        else
                                        {
                                            throw new Exception("没有找到公司信息！！！");
                                        }
                                    }
                                    // Cleared for the same reason as in the customer branch, so
                                    // the YH header survives the company-name step.
                                    lstResult[i].CompanyId = null;
                                    logger.Info("peersInfo：" + StringUtils.JsonToString(lstResult[i]));
                                }
                                logger.Info("lstResult.Count：" + StringUtils.JsonToString(lstResult1));
                                // A positive CompanyId maps to an entry whose Remarks equal the
                                // company's short name; a row still without an entry falls back
                                // to the default address.
                                if (lstResult[i].CompanyId != null && lstResult[i].CompanyId > 0)
                                {
                                    // The company comes from a cache keyed by the id as text. If
                                    // the cache returns null, the header chosen so far is kept.
                                    V_CompanyInfoModel ModelVcompany = CommonCache.GetCompanyInfo(lstResult[i].CompanyId.ToString());
                                    if (ModelVcompany != null)
                                    {
                                        peersInfoHead = lstResult1
                                                        .Where(x => x.Remarks == ModelVcompany.ShortName)
                                                        .FirstOrDefault();
                                    }
                                }
                                // YH rows reach this point with a header already set or have
                                // thrown, so this general default-address fallback only changes
                                // non-YH rows.
                                if (peersInfoHead == null)
                                {
                                    PeersInfoModel ModelDefault = lstResult1
                                           .Where(x => x.Remarks == "默认地址")
                                           .FirstOrDefault();
                                    if (ModelDefault != null)
                                    {
                                        peersInfoHead = ModelDefault;
                                    }
                                    else
                                    {
                                        throw new Exception("没有找到公司信息！！！");
                                    }
                                }
                                // The chosen entry's name, logo, address, phone and IsShow flag
                                // are copied onto the row for the exporter.
                                lstResult[i].CompanyName = peersInfoHead.CompanyName;
                                lstResult[i].CompanyLogo = peersInfoHead.CompanyLogo;
                                lstResult[i].CompanyAddr = peersInfoHead.ShipToAddr;
                                lstResult[i].CompanyTel = peersInfoHead.ShipToTel;
                                lstResult[i].IsShow = peersInfoHead.IsShow;


                            }
                            else
                            {

                                throw new Exception("没有找到公司信息！！！");
                            }
                        }

                        // The save folder and the template are both resolved under the configured
                        // export root.
                        string sPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string sSavePath = string.Format("{0}\\{1}", sPath, ExportFilePath.ExportPath);
                        //模板
                        string sTempPath = string.Format("{0}\\{1}", sPath, ExportFilePath.SendListTemplate);
                        //每次运行删除之前的附件
                        FileHelper.DeleteSpecialDirectoryData(sSavePath, 5);

                        //当前时间加派送单+时间
                        string ReadTimeStr = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                        // Row count and timestamp are joined with no separator: 12 rows give
                        // "派送单_12" followed by the 17-digit timestamp and ".xlsx".
                        fName = "派送单_" + string.Format("{0}.xlsx", lstResult.Count.ToString() + ReadTimeStr);

                        string sFileName = "";
                        // Only this login company uses the exporter that also receives the save
                        // folder. When the name it returns contains ".zip", the returned file name
                        // switches to that extension.
                        if (userSession.LoginCompany == "蓝翼")
                        {
                            sFileName = ExcelHeper.ExportSendList_LY_Delivery(userSession, sTempPath, string.Format("{0}\\{1}", sSavePath, fName), lstResult, sSavePath);
                            if (sFileName.Contains(".zip"))
                            {
                                fName = fName.Replace(".xlsx", ".zip");
                            }
                        }
                        else
                        {
                            // The returned name is not used here; the method returns the name it
                            // built itself.
                            sFileName = ExcelHeper.ExportSendList(userSession, sTempPath, string.Format("{0}\\{1}", sSavePath, fName), lstResult);
                        }
                    }
                    else
                    {
                        throw new Exception("所选择派送单未找到！");
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fName;
        }

        /// <summary>
        /// 查询公司表信息
        /// </summary>
        /// <param name="peersInfoModel"></param>
        /// <returns></returns>
        public static List<PeersInfoModel> QueryYHPeersInfo(PeersInfoModel peersInfoModel)
        {
            List<PeersInfoModel> lstResult = new List<PeersInfoModel>();
            try
            {
                // 格式化前台传进来的查询条件
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(peersInfoModel);
                string sWhereSql = " 1=1 ";
                // A positive Id is written into the SQL as a literal, not bound as a parameter.
                if (peersInfoModel.Id > 0) sWhereSql += string.Format(" and FId='{0}'", peersInfoModel.Id);


                // 如果查询条件存在，就会拼字符串

                if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    sWhereSql += $" and F" + searchFormate.QueryField.Replace("and ", "and F");


                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sSql = string.Format(@"select FID Id,FCompanyName CompanyName,FCompanyLogo CompanyLogo,FShipToAddr ShipToAddr,FCustomerId CustomerId,
                        FShipToTel  ShipToTel,  CONVERT(nvarchar, FCREATEDATE, 20) AS CreateDate,FCOMPANYID CompanyId,
                        CONVERT(nvarchar, FMODIFYDATE, 20) AS ModifyDate,FRemarks Remarks,FIsShow IsShow
                                        from T_BD_YHPEERSINFO where  {0}", sWhereSql);
                    // The model itself is the parameter object, so every @name in the built
                    // condition binds to the model property of the same name.
                    lstResult = con.Query<PeersInfoModel>(sSql, peersInfoModel).ToList();
                    // Both the rows and the final SQL are logged, which shows the condition the
                    // helper produced.
                    logger.Info("查询的公司信息：" + StringUtils.JsonToString(lstResult) + ",sSql=" + sSql);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 根据前端入参获取对应的签收照片。
        /// </summary>
        /// <param name="DeliveryOrder"></param>
        /// <returns></returns>
        public static List<DeliveryOrderPhotoModel> QuerySignForPhotoByDeliveryOrderNumber(DeliveryOrderModel DeliveryOrder)
        {
            List<DeliveryOrderPhotoModel> Photos = new List<DeliveryOrderPhotoModel>();
            try
            {
                // A null request and a request with neither a number nor a positive Id are both
                // rejected before querying.
                if (DeliveryOrder == null)
                {
                    throw new Exception("请传入参数！");
                }
                // A request passes with either a number or a positive Id; an Id of 0 is ignored
                // by the filter.
                if (string.IsNullOrWhiteSpace(DeliveryOrder.Number) &&
                    (DeliveryOrder.Id == null || DeliveryOrder.Id <= 0))
                {
                    throw new Exception("传入参数不对,单号必传！");
                }
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // When both a number and an Id are given, both conditions apply and a delivery
                    // has to match both.
                    string sWhere = " 1=1 ";
                    if (!string.IsNullOrWhiteSpace(DeliveryOrder.Number))
                        sWhere += " and sd.FNumber=@Number";
                    if (DeliveryOrder.Id != null && DeliveryOrder.Id > 0)
                        sWhere += string.Format($" and sd.FID={DeliveryOrder.Id}");
                    // Each result row is one file record tied to the delivery by TABLEDATAID, so
                    // one delivery can return several photos and an unmatched request returns an
                    // empty list.
                    string sSql = string.Format(@"select a.FID as Id,a.FILEURL as ImageUri,a.TABLEDATAID DeliveryOrderID from T_SAL_Deliver sd   
                                        left join T_BD_FILE a on a.TABLEDATAID=sd.FID
                                        where {0} and FORTABLE='T_SAL_DELIVER' and TYPE='SignFor';", sWhere);
                    // The number is always bound, even when only the Id condition is in the SQL.
                    Photos = con.Query<DeliveryOrderPhotoModel>(sSql, new { Number = DeliveryOrder.Number }).ToList();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return Photos;
        }

        /// <summary>
        /// 导入派送订单
        /// </summary>
        /// <param name="channelNo"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ImportDeliveryOrder_BRANORA(ChannelNo channelNo, UserSession userSession)
        {
            bool bReturn = false;

            try
            {
                if (string.IsNullOrWhiteSpace(channelNo.FilePath)) { throw new Exception("文件路径不能为空!"); }

                string importBasePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // The two parts are concatenated with nothing between them, so the base setting or
                // the relative path has to supply the separator.
                string filePath = string.Format("{0}{1}", importBasePath, channelNo.FilePath);
                // Rejects a relative path that resolves outside the import folder, for example
                // through ".." segments, with the same message as a missing file.
                if (!IsPathInsideFolder(importBasePath, filePath)) { throw new Exception("找不到上传文件!"); }
                if (!System.IO.File.Exists(filePath)) { throw new Exception("找不到上传文件!"); }

                DataTable ly_Table = new DataTable();

                ReadExcelFile_BRANORA(filePath, ref ly_Table);
                // A sheet whose data rows all lack a P/O is empty here, because the reader removes
                // those rows.
                if (ly_Table == null || ly_Table.Rows.Count == 0) throw new Exception("文件内容为空!");

                //检查必须的列是否存在
                List<string> columnNames = new List<string>();

                columnNames.Add("MARKING");
                // The trailing space is part of the header name; the check below ignores case but
                // not spaces, so the sheet's header needs the same trailing space.
                columnNames.Add("P/O ");
                columnNames.Add("WEIGHTS");
                columnNames.Add("方数");
                columnNames.Add("CTN");
                columnNames.Add("物品名称");
                columnNames.Add("收件人");
                columnNames.Add("地址");
                columnNames.Add("电话号码");
                columnNames.Add("PostCode");
                columnNames.Add("REMARK");

                // All missing columns are collected first and reported together, joined by ";".
                List<string> notStandardColumnNames = new List<string>();
                foreach (string columnName in columnNames)
                {
                    bool bFind = false;
                    foreach (DataColumn row in ly_Table.Columns)
                    {
                        if (String.Compare(row.ColumnName, columnName, true) == 0)
                        {
                            bFind = true;
                            break;
                        }
                    }
                    if (!bFind)
                    {
                        notStandardColumnNames.Add(columnName);
                    }
                }
                if (notStandardColumnNames.Count > 0)
                {
                    throw new Exception(string.Format("列{0} 没有找到! ", String.Join(";", notStandardColumnNames)));
                }

                List<PostcodeStateModel> lstPostcode = new List<PostcodeStateModel>();
                // Postcode-to-state data is loaded only for this login company; every other
                // company passes an empty list to PostCodeArea.
                if (userSession.LoginCompany == "ENT")
                {
                    //登录公司为ENT时需要查询省州信息
                    lstPostcode = WayBillDALHelper.QueryPostcodeState(new PostcodeStateModel());
                }
                //开始数据插入
                IDbTransaction trans = null;
                // Collected during the loop but written only after the commit, so a failed import
                // logs nothing.
                List<OperationLogModel> ListLog = new List<OperationLogModel>();
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (con.State == ConnectionState.Closed) con.Open();
                    // Every insert shares this transaction. Any exception leaves it uncommitted,
                    // and disposing the connection rolls it back, so a single bad row cancels the
                    // whole file.
                    trans = con.BeginTransaction();

                    string sSqlInsert = "";
                    for (int i = 0; i < ly_Table.Rows.Count; i++)
                    {
                        DataRow row = ly_Table.Rows[i];

                        // Marks, P/O, weight, volume, carton count, contact and phone are trimmed;
                        // address, postcode, goods name and remark are kept as read.
                        string FIELD_MARKS = Convert.ToString(row["MARKING"]).Trim();
                        string FIELD_POs = Convert.ToString(row["P/O "]).Trim();

                        string FIELD_WEIGHTS = Convert.ToString(row["WEIGHTS"]).Trim();//重量
                        string FIELD_METERS = Convert.ToString(row["方数"]).Trim();//体积
                        string FIELD_CTNS = Convert.ToString(row["CTN"]).Trim();//数量/件数
                        string FIELD_SHIPTOCONTACT = Convert.ToString(row["收件人"]).Trim();
                        string FIELD_SHIPTOADDR = Convert.ToString(row["地址"]);
                        string FIELD_SHIPTOPOSTCODE = Convert.ToString(row["PostCode"]);
                        string Field_SHIPTOTEL = Convert.ToString(row["电话号码"]).Trim();
                        string Field_GoodsName = Convert.ToString(row["物品名称"]);
                        string Field_Remarks = Convert.ToString(row["REMARK"]);
                        string Field_ContainerNo = "";
                        // The reader adds these two columns, so they are present for any table
                        // that ReadExcelFile_BRANORA produced.
                        if (row.Table.Columns.Contains("ContainerNo"))
                        {
                            Field_ContainerNo = Convert.ToString(row["ContainerNo"]);
                        }
                        string Field_ExternalNO = "";
                        if (row.Table.Columns.Contains("ExternalNO"))
                        {
                            Field_ExternalNO = Convert.ToString(row["ExternalNO"]);
                        }

                        DeliveryOrderModel deliveryOrderModel = new DeliveryOrderModel();
                        deliveryOrderModel.CreaterId = channelNo.CreaterId;
                        // A blank recipient on any row aborts the import.
                        if (string.IsNullOrWhiteSpace(FIELD_SHIPTOCONTACT))
                        {
                            throw new Exception("导入的数据收件人不可以为空！");
                        }
                        deliveryOrderModel.Status = DeliveryStatus.Prediction;//导入的默认预计的派送单状态
                        deliveryOrderModel.Marks = FIELD_MARKS;
                        deliveryOrderModel.Number = FIELD_POs;
                        deliveryOrderModel.Weight = WayBillDALHelper.stringToDecimal(FIELD_WEIGHTS, 3);
                        deliveryOrderModel.Volume = WayBillDALHelper.stringToDecimal(FIELD_METERS, 3);
                        deliveryOrderModel.QTY = WayBillDALHelper.stringToLong(FIELD_CTNS);
                        deliveryOrderModel.ContainerNo = Field_ContainerNo;
                        deliveryOrderModel.ExternalNO = Field_ExternalNO;
                        deliveryOrderModel.ShipToContact = FIELD_SHIPTOCONTACT;
                        deliveryOrderModel.ShipToTel = Field_SHIPTOTEL;
                        deliveryOrderModel.ShipToPostCode = FIELD_SHIPTOPOSTCODE;
                        //赋值省州
                        deliveryOrderModel.ShipToState = BaseDataDALHelper.PostCodeArea(FIELD_SHIPTOPOSTCODE, "", lstPostcode);
                        //赋值派送单收件地址
                        deliveryOrderModel.ShipToADDR = FIELD_SHIPTOADDR;
                        //赋值派送单备注
                        deliveryOrderModel.Remarks = Field_Remarks;
                        //赋值派送单物品
                        deliveryOrderModel.GoodsName = Field_GoodsName;
                        // Imported orders get this fixed order type, which separates them from
                        // orders entered in other ways.
                        deliveryOrderModel.OrderType = "导入LWYXHE";

                        //检查数据是否已经存在
                        string sSqlExists = string.Format(@"select FID from  T_SAL_DELIVER where FNUMBER=@Number ;");
                        // The check runs inside the transaction, so it sees rows inserted earlier
                        // in this import. A P/O that appears twice in one file therefore fails on
                        // its second row, just like one already in the table.
                        var ret = con.Query(sSqlExists, new { Number = deliveryOrderModel.Number }, trans, true).ToList();
                        if (ret != null && ret.Count > 0)
                        {
                            throw new Exception(string.Format($"单号:{deliveryOrderModel.Number}重复，请核查！"));
                        }
                        // The helper builds the column and value lists from the model's set
                        // properties; the model is then the parameter object for the insert.
                        SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(deliveryOrderModel);
                        if (searchFormate == null) throw new Exception("插入内容不能为空！");
                        // SCOPE_IDENTITY returns the FID generated by this insert, which becomes
                        // the log entry's BillId.
                        sSqlInsert = string.Format($@"insert T_SAL_Deliver {searchFormate.InsertField}
                                                            values {searchFormate.InsertValue};SELECT SCOPE_IDENTITY();");
                        int BillId = con.QueryFirstOrDefault<int>(sSqlInsert, deliveryOrderModel, trans);
                        ListLog.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = BillId,
                            TableName = DBTableName.Deliver,
                            OperateDate =
                           System.DateTime.Now.ToString(),
                            OperateType = "导入插入派送订单",
                            Contents = $"导入插入派送订单{FIELD_POs}的信息",
                            JsonData = "",
                            Remarks = ""
                        });
                        logger.Info("导入插入派送订单,插入的信息：" + StringUtils.JsonToString(deliveryOrderModel) + "操作人信息" + StringUtils.JsonToString(userSession));
                    }
                    // The commit happens only after every row has passed its checks and been
                    // inserted.
                    trans.Commit();
                    bReturn = true;


                }
                //生成操作日志
                CommonDALHelper.WriteOperateLog_D(ListLog);
            }
            catch (Exception e)
            {
                throw e;
            }

            return bReturn;
        }

        /// <summary>
        /// Returns true only when the full path lies under the base folder, compared without regard
        /// to case.
        /// </summary>
        private static bool IsPathInsideFolder(string baseFolder, string path)
        {
            // An empty base means the current directory. Trailing separators are stripped and
            // exactly one is added, so a base "imp" does not accept a sibling folder such as
            // "imp2".
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." and "." segments before the prefix check, so
            // "sub\..\..\x" is judged by where it really points.
            string fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 读取导入的excel文件数据
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="Table"></param>
        public static void ReadExcelFile_BRANORA(string FilePath, ref DataTable Table)
        {

            try
            {
                // freezeRows is passed as the first exported row index (the sixth sheet row, which
                // supplies the headers) and firstRow as the first column index.
                int freezeRows = 5;
                int firstRow = 0;
                //打开文件
                Aspose.Cells.Workbook book = new Aspose.Cells.Workbook(FilePath);
                Aspose.Cells.Worksheet sheet = book.Worksheets[0];
                string ContainerNo = sheet.Cells[0, 3].Value.ToString();//D1单元格货柜号
                string ExternalNO = sheet.Cells[2, 3].Value.ToString();//D3单元格外部单号
                Aspose.Cells.Cells cells = sheet.Cells;
                Aspose.Cells.ExportTableOptions eto = new Aspose.Cells.ExportTableOptions();
                eto.ExportColumnName = true;
                eto.ExportAsString = true;
                // ExportColumnName takes the column names from that first exported row, and
                // ExportAsString makes every cell a string, which is why the importer converts the
                // values itself.
                Table = cells.ExportDataTable(freezeRows, firstRow, cells.MaxDataRow + 1, cells.MaxColumn + 1, eto);
                //补充列
                Table.Columns.Add("ContainerNo", typeof(string));
                Table.Columns.Add("ExternalNO", typeof(string));
                //删除
                List<DataRow> lstRows = new List<DataRow>();
                // Rows without a P/O are only collected here; removing them inside this foreach
                // would change the Rows collection while it is being enumerated.
                foreach (DataRow row in Table.Rows)
                {
                    if (row["P/O "] != null && !string.IsNullOrWhiteSpace(row["P/O "].ToString()))
                    {
                        row["ContainerNo"] = ContainerNo;
                        row["ExternalNO"] = ExternalNO;
                    }
                    else
                    {
                        lstRows.Add(row);
                    }
                }
                if (lstRows != null && lstRows.Count > 0)
                {
                    for (int i = 0; i < lstRows.Count; i++)
                    {
                        // Removal happens after the enumeration, so only rows with a P/O reach the
                        // importer.
                        Table.Rows.Remove(lstRows[i]);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }
    }
}
