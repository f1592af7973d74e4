/*
 * Imports waybills from an uploaded Excel sheet and clones an existing waybill under a new id,
 * writing to SQL Server through Dapper. The import reads sheet rows and embedded pictures and
 * groups the rows by CustNumer so that each group becomes one T_SAL_WAYBILL header. Each sheet row
 * then becomes a T_SAL_WAYBILL_V piece row, and any picture is sent to object storage through
 * UploadImage. The clone routine copies the header and its piece, shipping, fee and tracking rows,
 * then marks both waybills with the source id. Both write paths allocate the new id with
 * getWaybillId, run every statement on one connection inside one transaction and commit only at
 * the end. A separate lookup turns a shipping mark into the matching customer's FONLINECUSTOMER
 * value.
 */
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 新增海关运单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="importWayBill"></param>
        /// <returns></returns>
        public static bool ImportWayBill_NORVANO(UserSession userSession, ImportWayBillModel importWayBill)
        {
            // Stays false until the commit has run; every failure is rethrown, so callers in
            // practice get true or an exception.
            bool isSuccess = false;
            try
            {
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                // The configured ImportFilePath and FilePath are joined by plain concatenation
                // with no separator added.
                string filePath = string.Format("{0}{1}", ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath), importWayBill.FilePath);
                if (!File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }
                DataTable dtData = new DataTable();
                List<BatchWaybillImage> Imgs = new List<BatchWaybillImage>();
                // Fills dtData with the sheet rows and Imgs with the embedded pictures; each
                // picture carries a row number, which the piece loop below uses to pair it with a
                // data row.
                ExcelHeper.ReadExcelAndImg(filePath, ref dtData, ref Imgs, 3);
                // An empty sheet is rejected before any database work starts.
                if (dtData == null || dtData.Rows.Count == 0)
                    throw new Exception("文件内容为空!");
                List<string> Field = new List<string>() { "CUSTOMERCODE", "NAME", "ENGLISHNAME", "CTN", "L", "W", "H", "CBM", "KG/CTN", "KG", "DATE", "（PICS）", "note1", "TRACKINGNUMBER" };

                IDbTransaction transaction = null;
                // If an exception escapes before Commit, disposing the connection at the end of
                // this using block rolls back the open transaction, so a failed import leaves no
                // rows behind.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    transaction = conn.BeginTransaction();
                    #region 数据处理
                    //开始处理logic（1、拆分同一单的客户与货物信息
                    string sqlStr = "";
                    // One entry per distinct CustNumer, each becoming one waybill; rows with
                    // CustNumer A1, A1, B7 give two groups, A1 and B7.
                    List<Tuple<string>> l = dtData.AsEnumerable().GroupBy(a => new { t1 = a.Field<string>("CustNumer") }).
                       Select(m => new Tuple<string>
                           (m.Key.t1)).ToList();
                    // Seeded with "0", so the IN list is never empty and an existing waybill
                    // numbered "0" would also be reported; null keys are sent as empty strings.
                    List<string> list1 = new List<string>() { "0" };
                    for (int m = 0; m < l.Count(); m++)
                    {
                        list1.Add(l[m].Item1 ?? "");
                    }
                    var sqlitemsql = "select fCustNumer from T_SAL_WAYBILL where fCustNumer in @CustNumers";
                    // Dapper expands the list into one parameter per value; the transaction must
                    // be passed because SqlClient refuses commands on a connection with a pending
                    // local transaction unless they enlist in it.
                    List<string> existingCustNumbers = conn.Query<string>(sqlitemsql, new { CustNumers = list1 }, transaction).ToList();
                    if (existingCustNumbers.Count > 0)
                    {
                        string str = "";
                        for (int o = 0; o < existingCustNumbers.Count; o++)
                        {
                            str += existingCustNumbers[o] + ",";
                        }
                        // Lists every clash, each followed by a comma (for example "A1,B7,"), and
                        // aborts before anything is written.
                        throw new Exception("这些编号都已存在：" + str);
                    }

                    for (int i = 0; i < l.Count(); i++)
                    {
                        // Single quotes are doubled for the DataTable filter, so O'Neil becomes
                        // 'O''Neil'; row holds every row of this group in table order, and row[0]
                        // supplies the header fields.
                        var row = dtData.Select($" CustNumer='{l[i].Item1?.Replace("'", "''")}'");
                        WayBillModel wayBillModel = new WayBillModel();
                        wayBillModel.ShippingMethodId = 14;//海运拼箱
                        wayBillModel.PortId = 17;//大连口岸
                        wayBillModel.STOCKID = 1;//招商仓库
                        wayBillModel.Marks = row[0]["CUSTOMERCODE"].ToString();
                        wayBillModel.CreaterId = importWayBill.CreaterId;
                        var sql = $@"SELECT FID Id,FSALEERID SaleerId,FCOMPANY Company from T_BD_CUSTOMER where FNUMBER=@Name";
                        // The customer is matched by FNUMBER against the first row's CUSTOMERCODE.
                        CustomerModel customer = conn.QueryFirstOrDefault<CustomerModel>(sql, new { Name = wayBillModel.Marks }, transaction);
                        // A missing customer or a non-positive id aborts the whole import; Company
                        // must be numeric text, or Convert.ToInt32 throws.
                        if (customer != null && customer.Id != null && customer.Id > 0)
                        {
                            wayBillModel.CustomerId = customer.Id;
                            if (customer.SaleerId != null && customer.SaleerId > 0)
                            {
                                wayBillModel.SalerId = customer.SaleerId;
                            }
                            if (!string.IsNullOrWhiteSpace(customer.Company))
                            {
                                wayBillModel.CompanyId = Convert.ToInt32(customer.Company);
                            }
                        }
                        else
                        {
                            throw new Exception(string.Format("没有找到客户代码为{0}的客户，请检查！！！", wayBillModel.Marks));
                        }
                        wayBillModel.GoodsName = row[0]["NAME"].ToString();
                        wayBillModel.OrderType = "传统运单";
                        // The sheet's CustNumer serves as both the customer number and the waybill
                        // Number.
                        wayBillModel.CustNumer = row[0]["CustNumer"].ToString();
                        wayBillModel.Number = row[0]["CustNumer"].ToString();
                        wayBillModel.Status = WayBillStatus.WaitSip;
                        wayBillModel = WayBillDALHelper.CheckedWaybill(wayBillModel, userSession);
                        //开始处理仓库
                        SearchFormateModel formate = CommonFunctionHelper.GetSearchFormate(wayBillModel);
                        // The id is allocated before the insert and written into FID explicitly,
                        // rather than being taken from the insert's result.
                        long waybillId = getWaybillId();
                        // An InsertField of "(A,B)" becomes "(FID,A,B)", and an InsertValue of
                        // "(@A,@B)" with id 1001 becomes "(1001,@A,@B)"; string.Replace rewrites
                        // every "(" in the text.
                        formate.InsertField = formate.InsertField.Replace("(", "(FID,");
                        formate.InsertValue = formate.InsertValue.Replace("(", "(" + waybillId.ToString() + ",");
                        sqlStr = string.Format(@"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", formate.InsertField, formate.InsertValue);
                        // Execute returns the affected row count, so the SCOPE_IDENTITY result is
                        // never read; the remaining placeholders are bound from wayBillModel
                        // properties.
                        int count = conn.Execute(sqlStr, wayBillModel, transaction);
                        // From here on, count holds the new waybill id rather than a row count; an
                        // id above int.MaxValue makes Convert.ToInt32 throw OverflowException.
                        count = Convert.ToInt32(waybillId);
                        // The log row is written inside the same transaction, so it is rolled back
                        // together with the import.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = importWayBill.CreaterId,
                            BillId = count,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,
                            Contents = string.Format("导入新增运单{0}", count),
                            JsonData = JsonConvert.SerializeObject(wayBillModel)
                        }, conn, transaction);
                        logger.Info("星海导入运单" + JsonConvert.SerializeObject(wayBillModel));
                        // Because count is the allocated id, this branch runs whenever that id is
                        // positive.
                        if (count > 0)
                        {
                            InsertWayBillStatistics(count);
                            //更新运单状态-新增运单
                            long? StatusId = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK").Id;
                            sql = $@"insert T_SAL_WAYBILL_T (FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)
                                                                values (@WayBillId,@TrackId,@CreaterID,getdate());SELECT SCOPE_IDENTITY();";
                            // Adds the first tracking record for the new waybill, stamped with the
                            // server time through getdate().
                            int id = conn.QueryFirstOrDefault<int>(sql, new { WayBillId = count, TrackId = StatusId, CreaterID = importWayBill.CreaterId }, transaction);
                            // UpdateWaybillNumberSql builds SQL text using the same connection and
                            // transaction, and that text runs as a separate statement.
                            sql = UpdateWaybillNumberSql(count, userSession, conn, transaction);
                            conn.Execute(sql, null, transaction);
                        }
                        wayBillModel.Id = count;
                        // AddWaybillFee relies on wayBillModel.Id, which is set just above; a
                        // false result aborts the import.
                        bool bresult = AddWaybillFee(wayBillModel, transaction, conn);
                        if (!bresult)
                        {
                            throw new Exception("添加运单运费信息失败");
                        }
                        // Every row in a group must share one CUSTOMERCODE. This check runs after
                        // the header, fee and tracking inserts, but throwing here still undoes
                        // them, because nothing has been committed yet.
                        string str1 = row[0]["CUSTOMERCODE"].ToString();
                        for (int j = 0; j < row.Count(); j++)
                        {
                            if (str1 != row[j]["CUSTOMERCODE"].ToString())
                            {
                                throw new Exception($"该运单的客户信息不一致：" + l[i].Item1);
                            }
                        }
                        // Scans the whole table instead of row, so that j stays the DataTable row
                        // index that is needed for pairing pictures.
                        for (int j = 0; j < dtData.Rows.Count; j++)
                        {
                            if (dtData.Rows[j]["CustNumer"].ToString() != l[i].Item1)
                            {
                                continue;
                            }
                            var dr = dtData.Rows[j];
                            string Marks = Convert.ToString(dr["CUSTOMERCODE"]).Trim();
                            string PieceGoodsName = Convert.ToString(dr["NAME"]).Trim();
                            string PieceGoodsEnName = Convert.ToString(dr["ENGLISHNAME"]).Trim();
                            // A blank CTN counts as 0; otherwise Convert.ToInt16 throws for values
                            // outside -32768 to 32767.
                            int Qty = (Convert.ToString(dr["CTN"]).Trim() == "") ? 0 : Convert.ToInt16(dr["CTN"]);
                            // A blank L, W or H counts as 0; unlike CTN these cells are not
                            // trimmed before the blank test, so a cell of spaces is passed to
                            // Transformation.ToDecimal.
                            decimal L = Convert.ToString(dr["L"]) == "" ? 0M : Transformation.ToDecimal(dr["L"]);
                            decimal W = Convert.ToString(dr["W"]) == "" ? 0M : Transformation.ToDecimal(dr["W"]);
                            decimal H = Convert.ToString(dr["H"]) == "" ? 0M : Transformation.ToDecimal(dr["H"]);
                            // Volume is the plain product in sheet units, for example 0.5 × 0.4 ×
                            // 0.3 = 0.06, and is stored unscaled while the lengths are scaled.
                            decimal V = L * W * H;
                            decimal Unitweight = Convert.ToString(dr["KG/CTN"]).Trim() == "" ? 0M : Transformation.ToDecimal(dr["KG/CTN"]);
                            // Row weight is the carton count times the per-carton weight, for
                            // example 10 × 12.5 = 125.
                            decimal Weight = Qty * Unitweight;
                            // DATE is kept as raw text and sent as StorageDate.
                            string sdate = Convert.ToString(dr["DATE"]);
                            string img = Convert.ToString(dr["（PICS）"]).Trim();
                            string remark = Convert.ToString(dr["note1"]);
                            string TrackingNumber = Convert.ToString(dr["TRACKINGNUMBER"]);
                            string PIC = "";
                            // A picture whose row value equals j+1 belongs to data row j, so
                            // DataTable row 4 takes pictures tagged 5.
                            var waybillPic = Imgs.Where(item => item.row == (j + 1)).ToList();
                            string PICStr = "";
                            if (waybillPic != null && waybillPic.Count > 0)
                            {
                                // More than one picture for a row aborts the import; the message
                                // reports row+1, so a picture tagged 5 is reported as 6.
                                if (waybillPic.Count > 1)
                                {
                                    throw new Exception(string.Format("第{0}行附近可能有图片超出了对应行范围或者一行有多张图片重叠", waybillPic[0].row + 1));
                                }
                                BatchWaybillImage pic = new BatchWaybillImage();
                                pic = waybillPic[0];
                                // The stored picture value is the storage base URL followed by the
                                // file name that UploadImage returns.
                                PICStr = OSSHelper.GetUrl() + UploadImage(pic.WaybillImage, Marks);
                            }


                            // Inserts the piece row, using the waybill id as text for
                            // FWAYBILLNUMBER.
                            sqlStr = @"INSERT INTO [dbo].[T_SAL_WAYBILL_V]  ([FWAYBILLID] ,[FLENGTH],[FWIDTH] ,[FHEIGHT] ,[FVOLUME] ,[FWEIGHT] ,[FQTY] ,[FEXPRESSNUMBER],[FWAYBILLNUMBER],[FCREATERID],[FCREATEDATE] ,[FGOODSNAME],[FGOODSENNAME],[FPICTURE],[FREMARKS] ,[FUNITWEIGHT]) select "
                                + "@WaybillId,@Length,@Width,@Height,@Volume,@Weight,@Qty,@ExpressNumber,@WaybillNumber,@CreaterId,GETDATE(),@GoodsName,@GoodsEnName,@Picture,@Remarks,@UnitWeight; ";
                            // Recomputes the header totals from all pieces saved so far, so after
                            // each row the header holds running sums: pieces of 0.06 and 0.04 give
                            // FVolume 0.1. FSTORAGEDATE is overwritten on every row, so the
                            // group's last DATE is what remains.
                            sqlStr += @" update T_SAL_WAYBILL set FSTORAGEDATE=@StorageDate,FVolume=(select ISNULL(SUM(FVOLUME),0) from T_SAL_WAYBILL_V where FWAYBILLID=@WaybillId),FWEIGHT=(select ISNULL(SUM(FWEIGHT),0) from T_SAL_WAYBILL_V where FWAYBILLID=@WaybillId),FQTY=(select ISNULL(SUM(FQTY),0) from T_SAL_WAYBILL_V where FWAYBILLID=@WaybillId) where fid=@WaybillId;";
                            // Lengths are sent multiplied by 100 (0.5 becomes 50), while Volume,
                            // Weight and UnitWeight are sent unscaled.
                            conn.Execute(sqlStr, new
                            {
                                WaybillId = wayBillModel.Id,
                                Length = L * 100,
                                Width = W * 100,
                                Height = H * 100,
                                Volume = V,
                                Weight = Weight,
                                Qty = Qty,
                                ExpressNumber = TrackingNumber,
                                WaybillNumber = wayBillModel.Id.ToString(),
                                CreaterId = importWayBill.CreaterId,
                                GoodsName = PieceGoodsName,
                                GoodsEnName = PieceGoodsEnName,
                                Picture = PICStr,
                                Remarks = remark,
                                UnitWeight = Unitweight,
                                StorageDate = sdate
                            }, transaction);
                        }

                    }
                    // The single commit after all groups makes the import all-or-nothing across
                    // every waybill in the sheet.
                    transaction.Commit();
                    #endregion
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }
        /// <summary>
        /// 另存为图片
        /// </summary>
        /// <param name="image"></param>
        /// <param name="Marks"></param>
        private static string UploadImage(Image image, string Marks)
        {
            HttpResponseModel response = new HttpResponseModel() { code = 1 };
            // error holds the generated file name and is the return value; a failure after the
            // name is built still returns it, while a failure before that point returns "".
            string error = "";
            try
            {
                // Needs an active ASP.NET request; outside one, HttpContext.Current is null and
                // the resulting exception is caught below.
                string imageFolder = System.Web.HttpContext.Current.Server.MapPath("~/Image/");
                // The name is Marks, an underscore, the local time to hundredths of a second and
                // ".png", so two pictures with the same Marks in the same hundredth get the same
                // name.
                error = $"{Marks}_{DateTime.Now.ToString("yyyyMMddHHmmssff")}.png";
                string baseDir = Path.GetFullPath(imageFolder);
                // The trailing separator keeps the prefix check below from accepting a sibling
                // folder whose name only starts with "Image".
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDir += Path.DirectorySeparatorChar;
                }
                string imagePath = Path.GetFullPath(Path.Combine(baseDir, error));
                // Rejects a Marks value whose path segments resolve outside the image folder.
                if (!imagePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("图片文件名无效!");
                }
                if (!Directory.Exists(imageFolder))
                {
                    Directory.CreateDirectory(imageFolder);
                }
                // Saves the picture locally, uploads it with the file name as the object key, then
                // deletes the local copy.
                image.Save(imagePath);
                OSSHelper.PutObject(error, imagePath);
                File.Delete(imagePath);
                return error;
            }
            catch (Exception)
            {

            }
            // Reached only when an exception was swallowed; returns whatever name had been set.
            return error;
        }
        #region 运单管理-拆分运单
        /// <summary>
        /// 拆分运单-线上运单
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static bool SplitWaybill(V_WayBillModel wayBillModel, UserSession userSession)
        {
            // Becomes true only when the final batch reports affected rows.
            bool result = false;
            IDbTransaction transaction = null;
            try
            {
                // The new id is allocated before the connection opens and is written into FID by
                // the copy below.
                long NewWaybillID = getWaybillId();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    transaction = conn.BeginTransaction();
                    // The header copy selects every listed column from the source row, with {0} as
                    // the source id and {1} as the new id written into the SQL text.
                    string sql = string.Empty;
                    //复制基本信息
                    sql = string.Format(@"insert T_SAL_WAYBILL(
                    FID,
                    FCUSTOMERID,
                    FNUMBER,
                    
                    FSHIPPINGMETHODID,
                    FQTY,
                    FVOLUME,
                    FWEIGHT,
                    FGOODSNAME,
                    FGOODSNATUREID,
                    FSALERID,
                  
                    
                    FPORTID,
                    FSTATUS,
                    FREMARKS,
                    FCREATERID,
                    FCREATEDATE,
                    FMODIFIERID,
                    FMODIFYDATE,
                    FSHIPPINGCHANNELID,
                    FISCOMBINE,
                    FCOMBINENO,
                    FWRITEOFFSTATUS,
                    FWRITEOFFAMOUNT,
                    
                    
                    
                    
                    FCHANNELSUPPLIERID,
                   
                    FTRACKNO,
                    
                    
                    FCUSTOMERVOLUME,
                    
                    
                    FMARKS,
                    FConsignees,
                    FTEL,
                    FAddress,
                    FPostcode,
                    FORDERTYPE,
                    FADDITIONCOEFFICIENT,
                    
                    FPACKEDDATE,
                    FDELIVERYDATE,
                    
                    FPSREMARKS,
                    FBILLREMARKS,
                    FCUSTNUMER,
                    FISEXPORT,
                    FAUDITSTATUS,
                    
                    FSTORAGEDATE,
                    FISUNPACK,
                    
                    
                    FISSEPARATECUSTOMSCLEARANCE,
                    FGROUPID,
                    
                    
                    
                    
                    FSHIPMENTID,
                    
                    
                    FDESTINATIONPORTID,
                    FSHIPMENTPORTID,
                    FCLEARANCEWAY,
                    FCABINETTYPE,
                    
                    FISFUMIGATION,
                    FISINSURANCE,
                    FISCOMPLETE,
                    FCONFIRMVOLUME,
                    FCONFIRMWEIGHT,
                    FTOTALDECLAREDVALUE,
                    FACTUALDECLAREDVALUE,
                    FCOMPANYID,
                    FPICKERID,
                    
                    FISCOPY,
                    FISPSEXPORT,
                    FCHANNELHAWBCODE,
                    FORDERID,
                    FPRINTCOUNT,
                    FSIGNREMARKS,
                    
                    FPAYMENTMETHOD,
                    FVALUEADDEDSERVICES,
                    FEXPRESSBAG,
                    FWOVENBAGS,
                    FCARTONS,
                    FSTATE,
                    FCITY
                    )
                    select {1}, FCUSTOMERID,
                    FNUMBER,
                    
                    FSHIPPINGMETHODID,
                    FQTY,
                    FVOLUME,
                    FWEIGHT,
                    FGOODSNAME,
                    FGOODSNATUREID,
                    FSALERID,
                
                    
                    FPORTID,
                    FSTATUS,
                    FREMARKS,
                    FCREATERID,
                    FCREATEDATE,
                    FMODIFIERID,
                    FMODIFYDATE,
                    FSHIPPINGCHANNELID,
                    FISCOMBINE,
                    FCOMBINENO,
                    FWRITEOFFSTATUS,
                    FWRITEOFFAMOUNT,
                    
                    
                    
                    
                    
                    
                    
                    
                    FCHANNELSUPPLIERID,
                    
                    FTRACKNO,
                    
                    
                    FCUSTOMERVOLUME,
                    
                    
                    FMARKS,
                    FConsignees,
                    FTEL,
                    FAddress,
                    FPostcode,
                    FORDERTYPE,
                    FADDITIONCOEFFICIENT,
                    
                    FPACKEDDATE,
                    FDELIVERYDATE,
                    
                    FPSREMARKS,
                    FBILLREMARKS,
                    FCUSTNUMER,
                    FISEXPORT,
                    FAUDITSTATUS,
                    
                    FSTORAGEDATE,
                    FISUNPACK,
                    
                    
                    FISSEPARATECUSTOMSCLEARANCE,
                    FGROUPID,
                    
                    
                    
                    
                    FSHIPMENTID,
                    
                    
                    FDESTINATIONPORTID,
                    FSHIPMENTPORTID,
                    FCLEARANCEWAY,
                    FCABINETTYPE,
                    
                    FISFUMIGATION,
                    FISINSURANCE,
                    FISCOMPLETE,
                    FCONFIRMVOLUME,
                    FCONFIRMWEIGHT,
                    FTOTALDECLAREDVALUE,
                    FACTUALDECLAREDVALUE,
                    FCOMPANYID,
                    FPICKERID,
                    
                    FISCOPY,
                    FISPSEXPORT,
                    FCHANNELHAWBCODE,
                    FORDERID,
                    FPRINTCOUNT,
                    FSIGNREMARKS,
                    
                    FPAYMENTMETHOD,
                    FVALUEADDEDSERVICES,
                    FEXPRESSBAG,
                    FWOVENBAGS,
                    FCARTONS,
                    FSTATE,
                    FCITY from T_SAL_WAYBILL where fid = {0}; ", wayBillModel.Id, NewWaybillID);
                    // The SCOPE_IDENTITY value is not read, because Execute returns the affected
                    // row count.
                    sql = sql + "SELECT SCOPE_IDENTITY();";
                    // The SQL has no placeholders, so wayBillModel supplies no values; count is 1
                    // when the source waybill exists and 0 when it does not.
                    int count = conn.Execute(sql, wayBillModel, transaction);
                    // When the source is missing, sql still holds the header copy; running it
                    // again below affects no rows, so the method commits nothing and returns
                    // false.
                    if (count > 0)
                    {
                        count = Convert.ToInt32(NewWaybillID);
                        // The batch starts with the renumbering SQL for the new id, then copies
                        // pieces, shipping methods, fees and tracking from the source, and sets
                        // FSPLITMAINORDER to the source id on both waybills. Copied rows keep
                        // their original creator, dates and FWAYBILLNUMBER.
                        sql = UpdateWaybillNumberSql(count, userSession, conn, transaction);
                        //复制包裹信息
                        sql = sql + string.Format(@"insert  T_SAL_WAYBILL_V
                                            (
                                            FWAYBILLID,
                                            FLENGTH,
                                            FWIDTH,
                                            FHEIGHT,
                                            FVOLUME,
                                            FWEIGHT,
                                            FQTY,
                                            FISFULLVOLUME,
                                            FEXPRESSNUMBER,
                                            FWAYBILLNUMBER,
                                            FBATCHNO,
                                            FEXPRESSCOMPANY,
                                            FCREATERID,
                                            FCREATEDATE
                                            )
                                            select {0},
                                            FLENGTH,
                                            FWIDTH,
                                            FHEIGHT,
                                            FVOLUME,
                                            FWEIGHT,
                                            FQTY,
                                            FISFULLVOLUME,
                                            FEXPRESSNUMBER,
                                            FWAYBILLNUMBER,
                                            FBATCHNO,
                                            FEXPRESSCOMPANY,
                                            FCREATERID,
                                            FCREATEDATE
                                            from T_SAL_WAYBILL_V where FWAYBILLID={1};", count, wayBillModel.Id);
                        //复制运送方式
                        sql = sql + string.Format(@"insert  T_SAL_WAYBILL_E
                                            (
                                            FWAYBILLID,
                                            FEXPRESSID
                                            )
                                            select {0},
                                            FEXPRESSID
                                            from T_SAL_WAYBILL_E where FWAYBILLID={1};", count, wayBillModel.Id);
                        //标注拆单运单
                        sql = sql + $@"Update T_SAL_WAYBILL set FSPLITMAINORDER={wayBillModel.Id} where FID={wayBillModel.Id} or FID={count};";
                        //复制运单费用
                        sql = sql + string.Format(@"insert T_SAL_WAYBILL_FEE 
                        (FWAYBILLID,
                        FCUSTOMERID,
                        FCOMPANYID,
                        FWRITEOFFSTATUS,
                        FPAYMENTSTATUS,
                        FWRITEOFFAMOUNT,
                        
                        FREMARKS,
                        FCREATERID,
                        FCREATEDATE,
                        FMODIFIERID,
                        FMODIFYDATE,
                        FCUSTOMERTYPE,
                        FPAYMENTSERIALNO,
                        FOUTTRADENO,
                        FPAYMENTDATE,
                        FWRITEOFFDATE) 
                         select {0}, FCUSTOMERID,
                        FCOMPANYID,
                        FWRITEOFFSTATUS,
                        FPAYMENTSTATUS,
                        FWRITEOFFAMOUNT,
                        
                        FREMARKS,
                        FCREATERID,
                        FCREATEDATE,
                        FMODIFIERID,
                        FMODIFYDATE,
                        FCUSTOMERTYPE,
                        FPAYMENTSERIALNO,
                        FOUTTRADENO,
                        FPAYMENTDATE,
                        FWRITEOFFDATE from T_SAL_WAYBILL_FEE where FWAYBILLID={1} ;", count, wayBillModel.Id);
                        //复制运单物流信息
                        sql = sql + $@"insert T_SAL_WAYBILL_T (FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE,FREMARKS)
                                                                select {count},FTRACKID,FCREATERID,FCREATEDATE,FREMARKS  from T_SAL_WAYBILL_T where FWAYBILLID={wayBillModel.Id};";
                    }
                    // The whole batch runs in one round trip; the returned count is the total of
                    // rows affected by its statements.
                    count = conn.Execute(sql, null, transaction);
                    // The commit runs even when no rows were affected; the result then stays
                    // false.
                    transaction.Commit();
                    if (count > 0)
                    {
                        result = true;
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

        public static long CheckCustomerByMarks(string Marks)
        {
            // Returns 0 when nothing matches or when any error occurs.
            long result = 0;
            try
            {
                // The connection is not opened here; Dapper opens it and closes it again for the
                // query.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The mark is matched against either Number or CustomerNumber. If it maps to
                    // more than one distinct CustomerId, the subquery makes SQL Server raise an
                    // error, which is caught, and 0 is returned.
                    string sql = $@"select FONLINECUSTOMER  from T_BD_CUSTOMER where FID=
                                                (select distinct CustomerId from V_BD_ShippingMarks where (Number=@Marks or CustomerNumber=@Marks)) ;";
                    // When no row comes back, QueryFirstOrDefault yields default(long), which is
                    // 0.
                    result = conn.QueryFirstOrDefault<long>(sql, new { Marks = Marks }, null);
                }
            }
            catch (Exception)
            {

            }
            return result;

        }
    }
}
