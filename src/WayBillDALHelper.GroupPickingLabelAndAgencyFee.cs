/*
 * Data-access helpers for waybills that read or write the database directly and, in one case, an
 * Excel file or a remote HTTP endpoint. ExportGroupPickingLabel runs one joined query for a single
 * group-buying record, groups the rows by sub-waybill customer and fills a copy of an Excel
 * template block by block, saving it under a timestamped name that it returns. CopyWaybill_Old
 * runs entirely on the caller's connection and transaction: it copies a waiting-to-ship agency
 * waybill into the head company, copies its volume, express and track rows, and writes an
 * operation log. QueryAgencyWayBillFee builds a WHERE clause from the search model plus extra
 * filters and returns fee rows awaiting payment for the session company under the head company.
 * HttpPostData posts an encoded body with optional headers and returns the response text, or a
 * fixed error marker once it has logged the failure.
 */
using Aspose.Cells;
using Dapper;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Net;
using log4net;
using System.Drawing.Imaging;



namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 导出拼团拣货单
        /// </summary>
        /// <returns></returns>
        public static string ExportGroupPickingLabel(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            // Ends up holding the generated file name; any failure is rethrown rather than
            // returned, so a returned value is always a saved file's name.
            string msg = "";
            try
            {
                // Only the first id in WaybillIds is used later; extra ids pass this check but are
                // ignored.
                if (batchWaybillModel == null || batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count == 0)
                {
                    throw new Exception($"传入的参数不对，订单号必传！");

                }
                // The CTE first groups fee rows by combine number and payment status, so the outer
                // COUNT counts distinct statuses per combine number. Example: fees in both 待付款 and
                // 已付款 give a count of 2, so the label is 部分付款; a single 已付款 status gives 已付款;
                // anything else gives 待付款. The main query yields one row per participant
                // sub-waybill (t6, matched by FCOMBINENO = the group's waybill id and the
                // participant's customer) times its express and fee rows, with t5 as the group's
                // own waybill.
                string sql = @"
                       WITH WaybillFeeSummary AS (
                           SELECT 
                               FCOMBINENO,
                               SUM(ISNULL(child.FTOTALAMOUNT, 0)) AS TOTALAMOUNT,
                               CASE 
                                   WHEN COUNT(FCOMBINENO) > 1 THEN '部分付款'
                                   WHEN COUNT(FCOMBINENO) = 1 AND MAX(FPaymentStatus) = '已付款' THEN '已付款'
                                   ELSE '待付款'
                               END AS FKZT
                           FROM (
                               SELECT 
                                   tb1.FCOMBINENO,
                                   tb2.FPaymentStatus,
                                   SUM(ISNULL(tb2.FTOTALAMOUNT, 0)) AS FTOTALAMOUNT
                               FROM 
                                   T_SAL_WAYBILL tb1
                               LEFT JOIN 
                                   T_SAL_WAYBILL_FEE tb2 ON tb1.FID = tb2.FWAYBILLID
                               WHERE 
                                   tb1.FCOMBINENO IS NOT NULL AND tb1.FCOMBINENO <> ''
                                   AND tb2.FPaymentStatus IN ('待付款', '已付款', '待更新运费')
                               GROUP BY 
                                   tb1.FCOMBINENO, tb2.FPaymentStatus
                           ) child
                           GROUP BY 
                               FCOMBINENO
                       )
                       SELECT 
                           t0.FCONTACT, t0.FADDR, t0.FTEL, t0.FPOSTCODE, t0.FPORTID, t0.FCUSTOMERID, t0.FWAYBILLID FJID, t0.FGROUPNUMBER, t0.FID,
                           --(SELECT ISNULL(TRY_CAST(Code AS FLOAT), 0) FROM V_BD_SupportInfo WHERE id = t0.FPORTID) Tax,
                           t02.FID KHID, t02.FNAME ZYDKHM, t02.FNUMBER ZYDKHDM,
                           t1.FNAME TZ, t1.FCURRENCYID, t1.FNUMBER FYDKHDM,
                           t2.FNAME BB,
                           t3.FNAME GJ,
                           t4.FNAME XSQDM, t4.FTIMELINESS WLSX, FMAILLIMIT WLJG,
                           t5.FShippingChannelId, t5.FNUMBER TDDH, t5.FSTATUS FJZT, ISNULL(t5.FVOLUME, 0) FJZTJ, ISNULL(t5.FWEIGHT, 0) FJZZL, t5.FActualDeclaredValue FJHZ,
                           t6.FID ZID, ISNULL(t6.FNUMBER, '') ZYDH, t6.FSTATUS ZT, ISNULL(t6.FVOLUME, 0) ZTJ, ISNULL(t6.FWEIGHT, 0) ZZL, ISNULL(t6.FActualDeclaredValue, 0) HZ, ISNULL(t6.FPACKAGENO, '') FPACKAGENO, t6.FCUSTOMERID ZYDKHID,
                           ISNULL(t61.FExpressBill, 0) ExpressBill, 
                           t7.FWAYBILLID KDYDID,
                           t8.FEXPRESSNO, t8.FSTATUS KDZT, t8.FGOODSNAME, t8.FGOODSVALUE, t8.FID KDID, t8.FCUSTOMERID KDKHID, t8.FSHELFNO HJH,
                           t10.FPAYMENTSTATUS ZYDFKZT, ISNULL(t10.FCHARGEVOLUME, 0) FCHARGEVOLUME, ISNULL(t10.FUNITPRICE, 0) FUNITPRICE, ISNULL(t10.FFreight, 0) FFreight, ISNULL(t10.FTax, 0) FTax, ISNULL(t10.FPackingCharge, 0) FPackingCharge, ISNULL(t10.FTOTALAMOUNT, 0) FTOTALAMOUNT, t10.FID FEEID,
                           ISNULL(t51.FExpressBill, 0) FJExpressBill, 
                           ISNULL(t12.FKZT, '待付款') FKZT, ISNULL(t12.TOTALAMOUNT, 0) SYBGJEHZ
                       FROM 
                           T_SAL_GROUPBUYING t0
                       LEFT JOIN 
                           T_SAL_GROUPCUSTOMER t01 ON t01.FGROUPID = t0.FID
                       LEFT JOIN 
                           T_BD_CUSTOMER t02 ON t01.FCUSTOMERID = t02.FID
                       LEFT JOIN 
                           T_BD_CUSTOMER t1 ON t0.FCUSTOMERID = t1.FID
                       LEFT JOIN 
                           T_BD_CURRENCY t2 ON t1.FCURRENCYID = t2.FID
                       LEFT JOIN 
                           T_BD_SUPPORTINFO t3 ON t3.FID = t0.FPORTID
                       LEFT JOIN 
                           T_BD_SHIPPINGCHANNELENTRY t4 ON t4.FID = t0.FSHIPPINGCHANNELID
                       LEFT JOIN 
                           T_SAL_WAYBILL t5 ON t0.FWAYBILLID = t5.FID
                       LEFT JOIN 
                           T_SAL_WAYBILL_STATISTICS t51 ON t5.FID = t51.FWAYBILLID
                       LEFT JOIN 
                           T_SAL_WAYBILL t6 ON t0.FWAYBILLID = t6.FCOMBINENO AND t6.FCUSTOMERID = t01.FCUSTOMERID
                       LEFT JOIN 
                           T_SAL_WAYBILL_STATISTICS t61 ON t6.FID = t61.FWAYBILLID
                       LEFT JOIN 
                           T_SAL_WAYBILL_E t7 ON t6.FID = t7.FWAYBILLID
                       LEFT JOIN 
                           T_SAL_DELIVERYEXPRESS t8 ON t8.FID = t7.FEXPRESSID
                       LEFT JOIN 
                           T_SAL_WAYBILL_FEE t10 ON t10.FWAYBILLID = t6.FID
                       LEFT JOIN 
                           WaybillFeeSummary t12 ON t12.FCOMBINENO = t0.FWAYBILLID
                       WHERE 1=1  ";
                // The id is bound as a parameter, not formatted into the SQL text.
                sql = sql + "AND t0.FID=@FID";

                var dsResult = new DataSet();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    // The id value binds to @FID, which the query compares with
                    // T_SAL_GROUPBUYING.FID.
                    cmd.Parameters.AddWithValue("@FID", batchWaybillModel.WaybillIds[0]);
                    adapter.Fill(dsResult);
                }

                // The group-level columns (t0, t1, t3, t5, t51) repeat on every row, so the first
                // row serves as the header. If the query returns no rows, this indexing throws and
                // the exception reaches the caller.
                var headRow = dsResult.Tables[0].Rows[0];

                var exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // Output goes to a subfolder of the configured export root, and the template is
                // read from its Template subfolder, so both folders must exist under the same
                // root.
                var saveFilePath = string.Format("{0}\\{1}", exportPath, ExportFilePath.ExportPath);//保存到文件中的路径

                var templatePath = string.Format("{0}\\{1}", exportPath, "Template\\拼团拣货单.xlsx");
                //---按照客户编号进行分组
                var dataTable = dsResult.Tables[0];

                //按照 ZYDKHID 进行分组，得到 List<List<Dictionary<string, object>>>
                var groupedData = dataTable.AsEnumerable()
                    // 过滤掉 ZYDKHID 为 null 的记录
                    .Where(row => row["ZYDKHID"] != DBNull.Value && !string.IsNullOrWhiteSpace(row["ZYDKHID"].ToString()))
                    .GroupBy(row => row["ZYDKHID"].ToString())
                    .Select(group =>
                        group.Select(row =>
                            dataTable.Columns.Cast<DataColumn>()
                                .ToDictionary(col => col.ColumnName, col => row[col])
                        ).ToList()
                    ).ToList();



                // groupedData has one list per distinct non-blank ZYDKHID (the sub-waybill
                // customer); rows with no matching sub-waybill are dropped by the filter, and
                // every list is non-empty. Each row is turned into a column-name dictionary so it
                // can be read after grouping.
                var groupCount = groupedData.Count;
                // -------创建Workbook对象，打开Excel文档------

                Workbook book = new Workbook(templatePath);
                //选择第一张工作表（默认）
                Worksheet sheet = book.Worksheets[0];

                // Aspose cell indices are zero-based, so Cells[2, 0] is sheet row 3, column A; the
                // positions below must match the template's fixed header layout.
                sheet.Cells[0, 0].PutValue("示例公司 - 拼团拣货单");//行列 -- 备注
                // The group's waybill number goes into two template cells, followed by its parcel
                // count, country, weight and the group owner's name.
                sheet.Cells[2, 0].PutValue(headRow["TDDH"]);
                sheet.Cells[3, 1].PutValue(headRow["TDDH"]);
                sheet.Cells[3, 4].PutValue(headRow["FJExpressBill"]);
                sheet.Cells[3, 7].PutValue(headRow["GJ"]);
                sheet.Cells[4, 1].PutValue(headRow["FJZZL"]);
                sheet.Cells[4, 4].PutValue(headRow["TZ"]);

                // Zero-based 7 is the eighth sheet row, the first row below the template's fixed
                // header area.
                var rowIndex = 7; //前面几行的固定格式，从第7行开始格式不同（相同格式）
                var dataRow = 0;
                var dataRow2 = 0;
                // Each customer block is a label row, a column-title row, one row per record, then
                // a gap before the next block.
                foreach (List<Dictionary<string, object>> itemGroup in groupedData)
                {
                    sheet.Cells[rowIndex , 0].PutValue("子订单号：");
                    // Groups are never empty, so FirstOrDefault returns a row. Database NULLs come
                    // back as DBNull, whose ToString is empty, so such cells show an empty string
                    // rather than the "NULL" fallback.
                    sheet.Cells[rowIndex , 1].PutValue(itemGroup.FirstOrDefault()?["ZYDH"]?.ToString() ?? "NULL");
                    sheet.Cells[rowIndex , 3].PutValue("件数：");
                    sheet.Cells[rowIndex , 4].PutValue(itemGroup.FirstOrDefault()?["ExpressBill"]?.ToString() ?? "NULL");
                    // The label is the express customer id followed by the customer name in
                    // parentheses, e.g. 123(Name).
                    var customerNumber = (itemGroup.FirstOrDefault()?["KDKHID"]?.ToString() ?? "NULL") + "(" + itemGroup.FirstOrDefault()?["ZYDKHM"]?.ToString() + ")";
                    sheet.Cells[rowIndex, 7].PutValue(customerNumber);//客户编号
                    
                    // The label sits in column G, beside the customer text written to column H.
                    sheet.Cells[rowIndex, 6].PutValue("参团人：");
                    // The pre-increment moves to the next row before the column titles are
                    // written, so rowIndex always points at the last row written.
                    sheet.Cells[++rowIndex , 0].PutValue("序号");
                    sheet.Cells[rowIndex , 1].PutValue("快递单号");
                    sheet.Cells[rowIndex , 2].PutValue("品名");
                    sheet.Cells[rowIndex , 3].PutValue("货值");
                    // dataRow marks the first record row of this block and is used to size the
                    // bordered range.
                    dataRow = rowIndex + 1;
                    var num = 1;
                    foreach (var item in itemGroup)
                    {
                        // num restarts at 1 for each customer block, and the pre-increment places
                        // each record on its own new row.
                        sheet.Cells[++rowIndex, 0].PutValue(num++);
                        sheet.Cells[rowIndex, 1].PutValue(item["FEXPRESSNO"]);
                        sheet.Cells[rowIndex, 2].PutValue(item["FGOODSNAME"]);
                        sheet.Cells[rowIndex, 3].PutValue(item["HZ"]);
                    }
                    // The bordered range starts one row above the first record (the title row) and
                    // spans dataRow2 - dataRow + 2 rows across columns A to D. Example: dataRow 9
                    // and dataRow2 11 give a range from zero-based row 8 covering 4 rows, titles
                    // plus three records.
                    dataRow2 = rowIndex;
                    /**************  设置一个区域   ****************/
                    Aspose.Cells.Range range = sheet.Cells.CreateRange(dataRow - 1, 0, dataRow2 - dataRow + 2, 4);

                    //------创建一个样式对象，指定样式，再应用到区域内
                    //添加边框样式
                    Style style = book.CreateStyle();

                    // Setting the outer edges and the Horizontal/Vertical inner borders draws a
                    // full grid over every cell in the range.
                    style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                    style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                    style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                    style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                    style.Borders[BorderType.HorizontalBorder].LineStyle = CellBorderType.Thin;
                    style.Borders[BorderType.VerticalBorder].LineStyle = CellBorderType.Thin;

                    //创建一个样式标志对象
                    StyleFlag flag = new StyleFlag();

                    //边框属性
                    flag.Borders = true;
                    // With only flag.Borders set, the range keeps the template's fonts and formats
                    // and only gains borders. rowIndex then advances by 3, leaving two blank rows
                    // before the next block's label row.
                    range.ApplyStyle(style, flag);
                    //间隔3行存放下一组
                    rowIndex = rowIndex + 3;

                }

                // The timestamp has one-second resolution, so two exports in the same second would
                // resolve to the same file name.
                var fileName = DateTime.Now.ToString("yyyyMMddHHmmss") + "拼团拣货单.xlsx";

                var savePath = saveFilePath + "\\" + fileName;//保存物理全路径

                // 保存Excel文档
                book.Save(savePath);

                // Only the bare file name is returned; the caller has to combine it with the
                // export subfolder to locate the file.
                msg = fileName;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return msg;

        }
        
        /// <summary>
        /// Uses the caller's connection and transaction, so the caller decides commit or rollback;
        /// it returns without writing anything when there is no head company, when the waybill
        /// already belongs to the head company, or when its company is not an agency.
        /// </summary>
        public static void CopyWaybill_Old(WayBillModel wayBillModel, IDbTransaction oDbTransaction, SqlConnection oDapper)
        {
            bool IsCopy = false;
            try
            {
                string sql = string.Empty;

                //获取总公司
                sql = string.Format("select FId from T_BD_COMPANY where FCOMPANYTYPE='总公司'");
                // QueryFirstOrDefault<long> yields 0 when no row matches, so the check below
                // covers a missing head company.
                var HeadCompanyId = oDapper.QueryFirstOrDefault<long>(sql, transaction: oDbTransaction);
                if (HeadCompanyId <= 0)
                {
                    return;
                }

                //如果一样 不用做
                if (wayBillModel.CompanyId == HeadCompanyId)
                {
                    return;
                }
                //判断公司是否为代理
                sql = string.Format("select FId from T_BD_COMPANY where FId=@CompanyId and FCOMPANYTYPE='代理'");
                // Only companies typed 代理 pass; any other company id returns 0 and the method
                // stops.
                var AgencyCompany = oDapper.QueryFirstOrDefault<long>(sql, new { CompanyId = wayBillModel.CompanyId}, transaction: oDbTransaction);
                if (AgencyCompany <= 0)
                {
                    return;
                }

                //-----------获取代理公司账目虚拟客户
                sql = string.Format("select FID from T_BD_CUSTOMER where FAGENTID = @CompanyId");
                // This is the agency's account customer; when none exists the value is 0 and that
                // 0 is written as the copy's customer.
                var AgencyCustomerId = oDapper.QueryFirstOrDefault<long>(sql, new { CompanyId = wayBillModel.CompanyId }, transaction: oDbTransaction);

                //插入运单
                sql = string.Format(@"insert T_SAL_WAYBILL( FCUSTOMERID,FNUMBER,FSHIPPINGMETHODID,FQTY,FVOLUME,FWEIGHT,FGOODSNAME,FGOODSNATUREID,FSALERID,FPORTID,
                            FSTATUS,FREMARKS,FCREATERID,FCREATEDATE,FMODIFIERID,FMODIFYDATE,FSHIPPINGCHANNELID,FISCOMBINE,FCOMBINENO,FWRITEOFFSTATUS,FWRITEOFFAMOUNT
                            ,FCHANNELSUPPLIERID,FTRACKNO,FCUSTOMERVOLUME,
                            FMARKS,FConsignees,FTEL,FAddress,FPostcode,FORDERTYPE,FADDITIONCOEFFICIENT,FPACKEDDATE,FDELIVERYDATE,FPSREMARKS,FBILLREMARKS,FCUSTNUMER,
                            FISEXPORT,FAUDITSTATUS,FSTORAGEDATE,FISUNPACK,FISSEPARATECUSTOMSCLEARANCE,FGROUPID,
                            FSHIPMENTID,FDESTINATIONPORTID,FSHIPMENTPORTID,FCLEARANCEWAY,FCABINETTYPE,FISFUMIGATION,FISINSURANCE,
                            FISCOMPLETE,FCONFIRMVOLUME,FCONFIRMWEIGHT,FTOTALDECLAREDVALUE,FACTUALDECLAREDVALUE,FCOMPANYID,FPICKERID,FISCOPY )
                    select {2},FNUMBER,FSHIPPINGMETHODID,FQTY,FVOLUME,FWEIGHT,FGOODSNAME,FGOODSNATUREID,FSALERID,FPORTID,
                            FSTATUS,FREMARKS,FCREATERID,FCREATEDATE,FMODIFIERID,FMODIFYDATE,FSHIPPINGCHANNELID,FISCOMBINE,FCOMBINENO,FWRITEOFFSTATUS,FWRITEOFFAMOUNT
                            ,FCHANNELSUPPLIERID,FTRACKNO,FCUSTOMERVOLUME
                            ,FMARKS,FConsignees,FTEL,FAddress,FPostcode,FORDERTYPE,FADDITIONCOEFFICIENT,FPACKEDDATE,FDELIVERYDATE,FPSREMARKS,FBILLREMARKS,'{0}',
                            FISEXPORT,FAUDITSTATUS,FSTORAGEDATE,FISUNPACK,FISSEPARATECUSTOMSCLEARANCE,FGROUPID,
                            FSHIPMENTID,FDESTINATIONPORTID,FSHIPMENTPORTID,FCLEARANCEWAY,FCABINETTYPE,FISFUMIGATION,FISINSURANCE,
                            FISCOMPLETE,FCONFIRMVOLUME,FCONFIRMWEIGHT,FTOTALDECLAREDVALUE,FACTUALDECLAREDVALUE,{1},FPICKERID,0 from T_SAL_WAYBILL where fid = {0} and FStatus='{3}' and isnull(FISCOPY,0)=0; ", wayBillModel.Id, HeadCompanyId, AgencyCustomerId,WayBillStatus.WaitSip);
                // The INSERT copies the source row with the agency customer in place of the
                // customer, the source id in FCUSTNUMER, the head company as company and FISCOPY
                // 0; it matches only a source that has status WaitSip and has not yet been copied.
                // SCOPE_IDENTITY in the same batch returns the new row's id.
                sql += "SELECT SCOPE_IDENTITY();";
                var waybillId = oDapper.QueryFirstOrDefault<int>(sql, wayBillModel, transaction: oDbTransaction);
                // The follow-up statements are appended only when a copy was actually inserted.
                if (waybillId > 0)
                {
                    // The copy takes its own id as its number, and the source is flagged FISCOPY=1
                    // so the INSERT's isnull(FISCOPY,0)=0 guard blocks a second copy.
                    sql = string.Format(@"Update T_SAL_WAYBILL set FNUMBER=FID where FID={0} ;", waybillId);
                    sql += string.Format(@"Update T_SAL_WAYBILL set FISCOPY=1 where FID={0} ;", wayBillModel.Id);

                    // Dimension rows (length, width, height, volume, weight, quantity) are copied
                    // across to the new waybill id.
                    sql += string.Format(@"insert  T_SAL_WAYBILL_V
                                            (
                                            FWAYBILLID,
                                            FLENGTH,
                                            FWIDTH,
                                            FHEIGHT,
                                            FVOLUME,
                                            FWEIGHT,
                                            FQTY,
                                            FISFULLVOLUME
                                            )
                                            select {0},
                                            FLENGTH,
                                            FWIDTH,
                                            FHEIGHT,
                                            FVOLUME,
                                            FWEIGHT,
                                            FQTY,
                                            FISFULLVOLUME
                                            from T_SAL_WAYBILL_V where FWAYBILLID={1};", waybillId, wayBillModel.Id);

                    // Links to express parcels are duplicated so the copy refers to the same
                    // express records.
                    sql += string.Format(@"insert  T_SAL_WAYBILL_E
                                            (
                                            FWAYBILLID,
                                            FEXPRESSID
                                            )
                                            select {0},
                                            FEXPRESSID
                                            from T_SAL_WAYBILL_E where FWAYBILLID={1};", waybillId, wayBillModel.Id);
                    // Tracking entries are copied with their original creator and dates.
                    sql += string.Format(@"insert T_SAL_WAYBILL_T (FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)
                                                                 select {0},FTRACKID,FCREATERID,FCREATEDATE from T_SAL_WAYBILL_T where FWAYBILLID={1};",
                                               waybillId, wayBillModel.Id);
                }

                // Execute returns the total rows affected by the whole batch; the log entry below
                // is written after it on the same transaction, so it rolls back together with the
                // copy.
                IsCopy = oDapper.Execute(sql, null, oDbTransaction) > 0;
                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = wayBillModel.CreaterId,
                    BillId = wayBillModel.Id,
                    TableName = DBTableName.WAYBILL,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "CopyWaybill_Old",
                    Contents = string.Format("CopyWaybill_Old"),
                    JsonData = "",
                }, oDapper, oDbTransaction);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 查询代理待付款的运单费用
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryAgencyWayBillFee(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            List<V_WayBillModel> lstResult = new List<V_WayBillModel>();
            try
            {
                #region 取出高级搜索条件
                // Each advanced filter is taken off the model and set to null before the model
                // reaches GetSearchFormate, so these fields are applied only by the custom SQL
                // added further down.
                string CurrencyId = "";
                if (v_WayBillModel.CurrencyId != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CurrencyId))
                {
                    CurrencyId = v_WayBillModel.CurrencyId;
                    v_WayBillModel.CurrencyId = null;
                }

                string InsideNo = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    InsideNo = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }


                string Marks = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                {
                    Marks = v_WayBillModel.Marks;
                    v_WayBillModel.Marks = null;
                }

                // Company is cleared even when it holds nothing, so it never becomes a generic
                // search condition.
                string querycompany = "";
                if (v_WayBillModel != null)
                {
                    querycompany = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }
                #endregion
                //获得查询格式和参数
                SearchFormateModel search = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                string queryOption = " 1=1 ";
                // When a primary-key field is present, the query filters by a.Id alone and any
                // other generic query fields are skipped.
                if (!string.IsNullOrWhiteSpace(search.PKField))
                {
                    queryOption += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(search.QueryField))
                    queryOption += " and " + search.QueryField;

                #region 勾选关键词&&查询关键词
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // Keywords are wrapped in % for a LIKE match, and GetKeywordsSearchCondition
                    // extends queryOption by reference.
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    //特殊处理 的业务单据搜索条件 拼接
                    // 国家，公司名称，客户编号都是来源于运费表的信息
                    string keywordsSearchCondition = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref queryOption);
                }
                #endregion
                if (!string.IsNullOrWhiteSpace(CurrencyId))
                {
                    // Single quotes are doubled so the value stays inside the SQL string literal.
                    queryOption += string.Format("and FCurrencyId='{0}'", CurrencyId.Replace("'", "''"));
                }

                if (!string.IsNullOrWhiteSpace(InsideNo))
                {
                    // InsideNO comes from subquery e, a comma-joined list of container numbers, so
                    // this is a substring match against that list.
                    queryOption += string.Format(" and e.InsideNO like '%{0}%'", InsideNo.Replace("'", "''"));

                }
                if (!string.IsNullOrWhiteSpace(Marks))
                {
                    // One text box searches both the marks and the waybill number.
                    queryOption += string.Format(" and (a.Marks like '%{0}%' or a.Number like '%{0}%')", Marks.Replace("'", "''"));

                }

                //使用默认设置过滤
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref queryOption);

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //6.21需求--不管当前责任公司是哪家，只要代理客户账目的状态是待付款，就可以显示该运单费用在代理账目上
                    var ssql = string.Format("select FID from T_BD_CUSTOMER where FAGENTID in ({0})", userSession.AllCompany);
                    var customerId = oDapper.Query<long>(ssql).FirstOrDefault();

                    // Fee customer ids are offset from company ids by 1000000, e.g. session
                    // company 5 matches FEECUSTOMERID 1000005. Rows must also belong to the cached
                    // head company and carry the to-be-paid status.
                    queryOption += string.Format("and a.FEECUSTOMERID=1000000+{0} and a.CompanyId={2} and PaymentStatus='{1}'  ", userSession.Company,PaymentStatus.TobePaid,CommonCache.GetHeadCompanyId());

                    // Subquery e joins each bill's container numbers with FOR XML PATH, and STUFF
                    // drops the leading comma; it also keeps the highest ContainerId, which d uses
                    // for the loading date. h sums quantity, weight and volume loaded for that
                    // waybill in that container and overrides the view's values when present.
                    // Profit is TotalAmount minus CostFreight, and Arrears is TotalAmount minus
                    // WriteOffAmount.
                    var sql = $@" select a.Id,FeeCustomerNumber as CustomerNumber,FeeCustomerName as CustomerName,isnull(h.QTY,a.QTY) as QTY,isnull(h.Weight,a.Weight) as Weight,
                                            CombineNO,feeCustomerId CustomerId,f.CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.FeeId
                                            ,isnull(h.Volume,a.Volume) as Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                            ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                            ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                            ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                            ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.CostFreight,ChannelSupplierId
                                            ,a.Postcode,a.Address,a.Tel,a.Marks,a.Consignees,a.PortId ,a.SalerName,a.SalerId,(TotalAmount-CostFreight) as Profit
                                            ,(TotalAmount-WriteOffAmount) as Arrears,d.LoadingDate,e.InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus
                                            ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                            ,a.TOTALAMOUNT as TotalCost,feeCompanyName as CompanyName,a.Number,a.PaymentStatus,f.CurrencyId
                                            from V_SAL_WayBill_Fee a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                            left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from 
                                                V_SAL_ContrainerEntry t1 
                                            left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
	                                            from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
	                                            left join(select Id,LoadingDate from  V_SAL_Container) d on d.Id=e.ContainerId 
                                            left join V_BD_CUSTOMER f on f.Id=a.feeCustomerId
                                            left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as h on h.FWAYBILLID=a.Id and h.FCONTAINERID=e.ContainerId
                                                    where  {queryOption}    order by LoadingDate desc,DeliveryDate desc,Id desc;";
                    // Dapper binds the model's properties as parameters, which supplies @Id and
                    // any other names referenced by the generated conditions.
                    lstResult = oDapper.Query<V_WayBillModel>(sql, v_WayBillModel).ToList();
                }
                    
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// Any failure once the request has been created is logged and reported as the 错误 string
        /// instead of an exception, so callers must compare the result with that marker.
        /// </summary>
        public static string HttpPostData(string url, string data, System.Text.Encoding encode, string contentType, Dictionary<string, string> dicHeader = null)
        {
            string r = string.Empty;
            // The body is encoded before the length is set, so ContentLength counts bytes, not
            // characters; e.g. 中 in UTF-8 is 3 bytes.
            byte[] bs = encode.GetBytes(data);
            // 指定url地址 并以post方式提交
            HttpWebRequest httpr = (HttpWebRequest)WebRequest.Create(url);
            
            if (dicHeader != null && dicHeader.Count > 0)
            {
                foreach (var temp in dicHeader)
                {
                    // Headers are added before the try block, so an exception from Headers.Add
                    // reaches the caller instead of producing the error marker.
                    httpr.Headers.Add(temp.Key, temp.Value);
                }
            }
            httpr.Method = "POST";
            httpr.ContentType = contentType;
            // ContentLength must equal the number of bytes written to the request stream below.
            httpr.ContentLength = bs.Length;

            try
            {
                // 通过请求流对象提交请求内容数据
                using (System.IO.Stream reqstr = httpr.GetRequestStream())
                {
                    // Disposing the request stream completes the body before the response is
                    // requested.
                    reqstr.Write(bs, 0, bs.Length);
                }
                // GetResponse throws a WebException for non-success HTTP status codes, so those
                // also end in the catch block.
                using (WebResponse wr = httpr.GetResponse())
                {
                    // The response is decoded with the same encoding as the request, whatever
                    // charset the server declares.
                    StreamReader myStreamReader = new StreamReader(wr.GetResponseStream(), encode);
                    r = myStreamReader.ReadToEnd();
                    myStreamReader.Close();
                    myStreamReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The log entry records the URL and message and passes the exception for its stack
                // trace.
                logger.Error("请求外部地址 " + url + " 失败，错误信息："+ ex.Message,ex);
                r = "错误";
            }
            return r;
        }

    }
}
