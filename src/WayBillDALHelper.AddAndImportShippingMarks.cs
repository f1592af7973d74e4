/*
 * Creates shipping-mark codes and shipping-mark address records in SQL Server through Dapper,
 * either one at a time or in bulk from an uploaded Excel sheet. AddMarks and QueryMarks work on
 * the plain mark table: AddMarks adds an uppercased code at most once, and QueryMarks lists codes
 * by prefix. Each AddShippingMarks overload validates a record and looks for an existing match in
 * the V_BD_ShippingMarks view, inserting into T_BD_SHIPPINGMARKS only when no match is found; one
 * overload opens its own connection and the other runs inside a caller's transaction. The two
 * import methods resolve the upload path through GetImportFilePath and check the sheet's headers,
 * then insert every row inside one transaction that commits only after the last row succeeds.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using Dapper;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq.Expressions;
using System.Security.Cryptography;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {

        #region 唛头
        /// <summary>
        /// Adds one code to T_BD_MARKS and logs the creation, returning true only when the insert
        /// affected a row. If the code already exists, the result is false when IsSave is "1" and
        /// an exception otherwise.
        /// </summary>
        public static bool AddMarks(ShippingMarksModel shippingMarksModel, MIROVIA.Services.LY.Model.UserSession userSession)
        {
            bool result = false;
            try
            {
                String strWhere = " 1=1 ";

                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Number))
                {
                    // Codes are stored trimmed and uppercased, so " ab12 " is both checked and
                    // inserted as "AB12". Because the duplicate lookup uses this same normalized
                    // form, it matches what earlier calls stored.
                    shippingMarksModel.Number = shippingMarksModel.Number.Trim().ToUpper();
                }
                else
                {
                    // A null, empty or whitespace-only code is rejected before any database work.
                    throw new Exception(string.Format("唛头不允许唯空,请检查！"));
                }

                // The connection is never opened explicitly; Dapper opens a closed connection for
                // each call and closes it afterwards.
                using (SqlConnection cCon = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format("select FID from T_BD_MARKS where FMARKS=@Number  ;");
                    // The existence check is not given cCon, so it runs apart from this connection
                    // and from the insert that follows.
                    List<object> list = CommonDALHelper.QueryData(strSql, new { Number = shippingMarksModel.Number }).ToList();
                    if (list != null && list.Count > 0)
                    {
                        // With IsSave "1" an existing code is not an error: the method returns
                        // false without inserting or logging.
                        if (shippingMarksModel.IsSave == "1")
                        {
                            return result;
                        }
                        else
                        {
                            throw new Exception(string.Format("唛头：{0}不允许重复,请检查！", shippingMarksModel.Number));
                        }
                    }

                    strSql = @"insert T_BD_MARKS(FMARKS)
                                                            values (@Number);";
                    // Dapper binds @Number from the model's Number property, which by now holds
                    // the trimmed, uppercased value.
                    int res = cCon.Execute(strSql, shippingMarksModel);
                    result = res > 0;

                    // The log entry is written on the same connection and only after a successful
                    // insert; a duplicate or a zero-row insert leaves no log.
                    if (result)
                    {
                        CommonDALHelper.WriteOperateLog(new MIROVIA.Services.LY.Model.OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = userSession.UserId,
                            TableName = "T_BD_MARKS",
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,//1为新加
                            Contents = string.Format("新增唛头{0}", shippingMarksModel.Number),
                            JsonData = ""

                        }, cCon);
                    }

                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// 根据输入的值查询唛头
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="marksModel"></param>
        /// <returns></returns>
        public static MarksModel QueryMarks(UserSession userSession, Model.MarksModel marksModel)
        {
            // Returned as is when there are no keywords or no matches, so callers receive a
            // MarksModel instance rather than null.
            MarksModel data = new MarksModel();
            try
            {
                if (marksModel == null || string.IsNullOrWhiteSpace(marksModel.Keywords))
                    return data;

                using (SqlConnection cCon = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This is a prefix match, so keywords "AB" find "AB12" and "ABX" but not
                    // "XAB". Rows with the highest FID, the newest, come first.
                    string strSql = "Select FMARKS from T_BD_MARKS where FMARKS like @Keywords + '%' order by FID desc;";
                    data.Marks = cCon.Query<string>(strSql, new { Keywords = marksModel.Keywords }).ToList();
                    if (data.Marks != null && data.Marks.Count > 0)
                    {
                        return data;
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return data;
        }

        #endregion






        #region  唛头设置

        /// <summary>
        /// 新增唛头设置
        /// </summary>
        /// <param name="shippingMarksModel"></param>
        /// <returns></returns>
        public static bool AddShippingMarks(ShippingMarksModel shippingMarksModel)
        {
            // Returns true both when a matching record already exists and when a new one was
            // inserted. It returns false only when the insert affected no rows; every validation
            // failure throws instead.
            bool result = false;
            try
            {
                String strWhere = " 1=1 ";

                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Number))
                {
                    // The code is uppercased but, unlike in AddMarks, not trimmed, so surrounding
                    // spaces remain part of it.
                    shippingMarksModel.Number = shippingMarksModel.Number.ToUpper();
                }

                // A customer is required unless Tag equals the self-pickup value. A blank Tag also
                // fails that equality, so the whole condition reduces to Tag differing from that
                // value.
                if (string.IsNullOrWhiteSpace(shippingMarksModel.Tag) || shippingMarksModel.Tag != "自提")
                {
                    // Even then, one Ticket value waives the customer. For example, Tag "" with
                    // CustomerId 0 throws for any other Ticket, while the same input with that
                    // Ticket passes.
                    if ((shippingMarksModel.CustomerId == null || shippingMarksModel.CustomerId <= 0) && shippingMarksModel.Ticket != "顺途")
                    {
                        throw new Exception("请选择地址所属客户");
                    }
                }
               
                // sf is built before CreaterId is cleared, and it supplies the insert columns and
                // values used at the end.
                SearchFormateModel sf = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);
                var oldCreaterId = shippingMarksModel.CreaterId;
                shippingMarksModel.CreaterId = null;//不做创建人id筛选
                // sf2 is built after CreaterId is cleared, and it supplies only the filter used to
                // look for an existing record.
                SearchFormateModel sf2 = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);

                // If sf is null the model yielded nothing to insert, and the call fails before any
                // database work.
                if (sf == null)
                    throw new Exception("插入内容不能为空！");

                // For one Ticket value the code must be unique, checked by code alone. The
                // transactional overload also passes customer and record id to the same check.
                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Ticket) && shippingMarksModel.Ticket == "闽菲")
                {
                    if (CommonFunctionDALHelper.JudgeShippingMakrsRepeat(shippingMarksModel.Number))
                    {
                        throw new Exception(string.Format("唛头编码：{0}不允许重复,请检查！", shippingMarksModel.Number));
                    }

                }

                // A primary-key fragment takes precedence, and the lookup then matches on Id bound
                // from the model. Otherwise the generated query fragment is appended to the
                // filter.
                if (!string.IsNullOrWhiteSpace(sf2.PKField))
                {
                    strWhere += string.Format(@" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(sf2.QueryField))
                    strWhere += " and " + sf2.QueryField;

                using (SqlConnection cCon = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";

                    // For domestic records, the destination country is replaced by the
                    // support-info row named China under the ZCGJ type. This happens before the
                    // lookup, so both the match and the insert use that id; if no such row exists,
                    // the caller's value stays.
                    if (shippingMarksModel.type == "国内")
                    {
                        strSql = $@" select FID from T_BD_SUPPORTINFO where  FSUPPORTINFOTYPEID=(select FID from T_BD_SUPPORTINFOTYPE where FNUMBER='ZCGJ') and  FNAME='中国'";
                        var id = cCon.QueryFirstOrDefault<long?>(strSql);
                        if (id.HasValue && id > 0)
                        {
                            shippingMarksModel.ShipToCountry = id;
                        }
                    }

                    #region 邮编是否与城市匹配校验
                    // For one Ticket value, a known postcode must agree with the city: ShipToCity
                    // has to equal one of the three city-name columns stored for that postcode. An
                    // unknown postcode passes, because codeModel is then null.
                    if (!string.IsNullOrWhiteSpace(shippingMarksModel.ShipToPostCode) && !string.IsNullOrWhiteSpace(shippingMarksModel.Ticket) && shippingMarksModel.Ticket == "伦凯")
                    {
                        strSql = string.Format("select FCityName as  CityName,FCityThName CityThName,FCityEnName CityEnName from T_BD_POSTCODE where FPOSTCODE=@PostCode");
                        var codeModel = cCon.QueryFirstOrDefault<PostCodeModel>(strSql, new { PostCode = shippingMarksModel.ShipToPostCode });

                        string SenderCity = shippingMarksModel.ShipToCity;
                        if (codeModel != null && codeModel.CityName != SenderCity && codeModel.CityThName != SenderCity && codeModel.CityEnName != SenderCity)
                        {
                            throw new Exception("传入的邮编和城市不匹配，请检查");
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(shippingMarksModel.ShipToPostCode) && !string.IsNullOrWhiteSpace(shippingMarksModel.Ticket) && shippingMarksModel.Ticket == "KEC")
                    {
                        strSql = string.Format("select FPOSTCODE PostCode from T_BD_POSTCODE where FPOSTCODE=@PostCode ");
                        var codeModel = cCon.QueryFirstOrDefault<PostCodeModel>(strSql, new { PostCode = shippingMarksModel.ShipToPostCode });

                        if (codeModel == null || string.IsNullOrWhiteSpace(codeModel.PostCode))
                        {
                            throw new Exception("传入的邮编不匹配，请检查");
                        }
                    }

                    #endregion


                    // {0} is the 1=1 base plus the key or query fragment. The whole model is the
                    // parameter object, so @Id and any placeholders in the fragment bind to its
                    // properties.
                    strSql = string.Format(@"select type,Street,Id,Number,CustomerId,CustomerName,CustomerNumber,ShipToCountry,ShipToCountryName,SalesMan,ShipToState,SaleerId
                                                                ,ShipToCity,ShipToAddr,ShipToContact,ShipToEmail,ShipToTel,ForbidStatus,Remarks,Tag,MnemonicCode,ShipToPostCode
                                                                from V_BD_ShippingMarks
                                                                where  {0} order by Id desc;"
                                                        , strWhere);
                    List<ShippingMarksModel> list = cCon.Query<ShippingMarksModel>(strSql, shippingMarksModel).ToList();
                    // Any matching row counts as already existing; nothing is updated or inserted,
                    // and true is returned.
                    if (list.Count > 0)
                    {
                        result = true;
                    }
                    else
                    {
                        // CreaterId is restored before Execute because Dapper reads parameter
                        // values from the model at this point. If it were left null, any creator
                        // placeholder in sf's values would bind NULL.
                        shippingMarksModel.CreaterId = oldCreaterId;

                        strSql = string.Format(@"insert T_BD_SHIPPINGMARKS {0}
                                                                values {1};"
                                                        , sf.InsertField, sf.InsertValue);
                        int res = cCon.Execute(strSql, shippingMarksModel);
                        result = res > 0;
                    }
                }


            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 新增唛头设置
        /// </summary>
        /// <param name="shippingMarksModel"></param>
        /// <returns></returns>
        public static bool AddShippingMarks(ShippingMarksModel shippingMarksModel, IDbTransaction oDbTransaction)
        {
            // This overload follows the same lookup-then-insert flow, but every query runs on the
            // caller's transaction and connection, which it neither opens, commits nor disposes.
            // It skips both the customer requirement and the domestic-country override.
            bool result = false;
            try
            {

                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Number))
                {
                    // Uppercased without trimming, the same as in the other overload.
                    shippingMarksModel.Number = shippingMarksModel.Number.ToUpper();
                }

                String strWhere = " 1=1 ";

                SearchFormateModel sf = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);
                var oldCreaterId = shippingMarksModel.CreaterId;
                shippingMarksModel.CreaterId = null;//不做创建人id筛选
                SearchFormateModel sf2 = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);

                if (sf == null)
                    throw new Exception("插入内容不能为空！");

                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Ticket) && shippingMarksModel.Ticket == "闽菲")
                {
                    // This repeat check also receives the customer and record id as strings,
                    // unlike the single-argument call in the other overload.
                    if (CommonFunctionDALHelper.JudgeShippingMakrsRepeat(shippingMarksModel.Number, shippingMarksModel.CustomerId.ToString(), shippingMarksModel.Id.ToString()))
                    {
                        throw new Exception(string.Format("唛头编码：{0}不允许重复使用,请检查！", shippingMarksModel.Number));
                    }

                }


                if (!string.IsNullOrWhiteSpace(sf2.PKField))
                {
                    strWhere += string.Format(@" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(sf2.QueryField))
                    strWhere += " and " + sf2.QueryField;

                // The transaction's connection is used as it is, so the caller must already have
                // opened it. SqlClient rejects commands on a connection with a pending transaction
                // unless they carry it, which is why oDbTransaction is passed to every Dapper
                // call.
                IDbConnection cCon = oDbTransaction.Connection;
                {

                    string strSql = "";

                    #region 邮编是否与城市匹配校验
                    // The postcode rules are the same as in the other overload. A failure throws
                    // and leaves the rollback to the caller.
                    if (!string.IsNullOrWhiteSpace(shippingMarksModel.ShipToPostCode) && !string.IsNullOrWhiteSpace(shippingMarksModel.Ticket) && shippingMarksModel.Ticket == "伦凯")
                    {
                        strSql = string.Format("select FCityName as  CityName,FCityThName CityThName,FCityEnName CityEnName from T_BD_POSTCODE where FPOSTCODE=@PostCode");
                        var codeModel = cCon.QueryFirstOrDefault<PostCodeModel>(strSql, new { PostCode = shippingMarksModel.ShipToPostCode }, oDbTransaction);

                        string SenderCity = shippingMarksModel.ShipToCity;
                        if (codeModel != null && codeModel.CityName != SenderCity && codeModel.CityThName != SenderCity && codeModel.CityEnName != SenderCity)
                        {
                            throw new Exception("传入的邮编和城市不匹配，请检查");
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(shippingMarksModel.ShipToPostCode) && !string.IsNullOrWhiteSpace(shippingMarksModel.Ticket) && shippingMarksModel.Ticket == "KEC")
                    {
                        strSql = string.Format("select FPOSTCODE PostCode from T_BD_POSTCODE where FPOSTCODE=@PostCode ");
                        var codeModel = cCon.QueryFirstOrDefault<PostCodeModel>(strSql, new { PostCode = shippingMarksModel.ShipToPostCode }, oDbTransaction);

                        if (codeModel == null || string.IsNullOrWhiteSpace(codeModel.PostCode))
                        {
                            throw new Exception("传入的邮编不匹配，请检查");
                        }
                    }
                    #endregion

                    // This selects fewer columns than the other overload, since only whether any
                    // row comes back decides the outcome.
                    strSql = string.Format(@"select Id,Number,CustomerId,CustomerName,CustomerNumber,ShipToCountry,ShipToCountryName,SalesMan,ShipToState,SaleerId
                                                                ,ShipToCity,ShipToAddr,ShipToContact,ShipToEmail,ShipToTel,ForbidStatus,Remarks,Tag,MnemonicCode,ShipToPostCode
                                                                from V_BD_ShippingMarks
                                                                where  {0} order by Id desc;"
                                                        , strWhere);
                    List<ShippingMarksModel> list = cCon.Query<ShippingMarksModel>(strSql, shippingMarksModel, oDbTransaction).ToList();
                    if (list.Count > 0)
                    {
                        result = true;
                    }
                    else
                    {
                        shippingMarksModel.CreaterId = oldCreaterId;

                        strSql = string.Format(@"insert T_BD_SHIPPINGMARKS {0}
                                                                values {1};"
                                                        , sf.InsertField, sf.InsertValue);
                        int res = cCon.Execute(strSql, shippingMarksModel, oDbTransaction);
                        result = res > 0;
                    }
                }


            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }


        /// <summary>
        /// Imports shipping-mark records from an uploaded Excel sheet: each row's customer and
        /// country names are resolved to ids, and a record is inserted. Returns true only after all
        /// rows are committed; the first bad row throws and nothing is committed.
        /// </summary>
        public static bool ImportShippingMarks(ChannelNo channelNo, MIROVIA.Services.LY.Model.UserSession oUserSession)
        {
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(channelNo.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }

                // The path resolves under the configured import folder, and any name that escapes
                // it is rejected with the same message as a missing file.
                var filePath = GetImportFilePath(channelNo.FilePath);//"\\VirtualDir\\ImportFile\\"
                if (!System.IO.File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }
                // ExcelHeper fills dt from the file, and a sheet with no data rows is rejected as
                // empty.
                System.Data.DataTable dt = new System.Data.DataTable();
                ExcelHeper.ReadExcelFile(filePath, ref dt);
                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");
                // Headers are matched case-insensitively, extra columns are ignored, and all
                // missing headers are reported together. For example, a sheet lacking 邮编 and 城市
                // fails with "列邮编;城市 没有找到! ".
                List<string> columns = new List<string>();
                columns.Add("唛头");
                columns.Add("标签");
                columns.Add("客户");
                columns.Add("国家");
                columns.Add("联系人");
                columns.Add("邮编");
                columns.Add("电话");
                columns.Add("详细地址");
                columns.Add("邮箱");
                columns.Add("州/省");
                columns.Add("城市");
                columns.Add("备注");

                List<string> noColumns = new List<string>();
                foreach (string col in columns)
                {
                    bool found = false;
                    foreach (System.Data.DataColumn dc in dt.Columns)
                    {
                        if (string.Compare(dc.ColumnName, col, true) == 0)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        noColumns.Add(col);
                    }

                }
                if (noColumns.Count > 0)
                {
                    throw new Exception(string.Format("列{0} 没有找到! ", string.Join(";", noColumns)));
                }
                IDbTransaction oDbTransaction = null;
                using (System.Data.SqlClient.SqlConnection oConnection = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection has to be open before BeginTransaction can be called.
                    if (oConnection.State == ConnectionState.Closed) oConnection.Open();
                    // One transaction covers every row. If any row throws, the exception leaves
                    // the using block before Commit, and disposing the connection discards the
                    // uncommitted inserts.
                    oDbTransaction = oConnection.BeginTransaction();
                    string strSql = "";
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];

                        // Customer and country names are trimmed before their exact-name lookups.
                        // The other cells are stored as read, except that the code is uppercased.
                        string CustomerName = Convert.ToString(row["客户"]).Trim();//客户名称

                        string Number = Convert.ToString(row["唛头"]);


                        string Tag = Convert.ToString(row["标签"]);

                        string ShipToCountry = Convert.ToString(row["国家"]).Trim();//国家

                        string ShipToContact = Convert.ToString(row["联系人"]);//联系人

                        string ShipToTel = Convert.ToString(row["电话"]);//电话

                        string ShipToPostCode = Convert.ToString(row["邮编"]);//邮编

                        string ShipToAddr = Convert.ToString(row["详细地址"]);//详细地址

                        string ShipToEmail = Convert.ToString(row["邮箱"]);//邮箱

                        string ShipToState = Convert.ToString(row["州/省"]);//州/省
                        string ShipToCity = Convert.ToString(row["城市"]);//城市

                        string Remarks = Convert.ToString(row["备注"]);//备注


                        // For one login company, the code, country, contact, phone and address
                        // cells are mandatory. i + 1 gives the 1-based data row, so the first data
                        // row is reported as row 1.
                        if(oUserSession.LoginCompany == "顺意达")
                        {
                            var msgInfo = new List<string>();
                            if (string.IsNullOrWhiteSpace(Number)) msgInfo.Add("唛头");
                            if (string.IsNullOrWhiteSpace(ShipToCountry)) msgInfo.Add("国家");
                            if (string.IsNullOrWhiteSpace(ShipToContact)) msgInfo.Add("联系人");
                            if (string.IsNullOrWhiteSpace(ShipToTel)) msgInfo.Add("电话");
                            if (string.IsNullOrWhiteSpace(ShipToAddr)) msgInfo.Add("详细地址");
                            if (msgInfo.Count > 0) throw new Exception($"第{i + 1}行缺少必填字段: {string.Join(",", msgInfo)}");
                        }
                        



                        ShippingMarksModel model = new ShippingMarksModel();
                        model.Number = Number;
                        model.CreaterId = channelNo.CreaterId;
                        if (!string.IsNullOrWhiteSpace(model.Number))
                        {
                            model.Number = model.Number.ToUpper();
                        }

                        // The customer is found by exact FNAME; if several share a name, the first
                        // row returned is used. An unknown name aborts the whole import.
                        strSql = string.Format(@"SELECT FID from T_BD_CUSTOMER where FNAME=@Name");
                        var customerId = oConnection.QueryFirstOrDefault<long?>(strSql, new { Name = CustomerName }, oDbTransaction);
                        if (customerId.HasValue && customerId > 0)
                        {
                            model.CustomerId = customerId;
                        }
                        else
                        {
                            throw new Exception(string.Format("没有找到客户名称为{0}的客户，请检查！！！", CustomerName));

                        }


                        model.Tag = Tag;
                        model.Remarks = Remarks;


                        // The country must exist under that exact name among support-info rows
                        // with type id 3; a blank or unknown name aborts the import.
                        strSql = string.Format("select FID from T_BD_SUPPORTINFO where FSUPPORTINFOTYPEID=3 and FNAME=@Name");
                        var countryId = oConnection.QueryFirstOrDefault<long?>(strSql, new { Name = ShipToCountry }, oDbTransaction);
                        if (countryId.HasValue && countryId > 0)
                        {
                            model.ShipToCountry = countryId;
                        }
                        else
                        {
                            throw new Exception(string.Format("没有找到国家名称为{0}的国家，请检查！！！", ShipToCountry));

                        }
                      
                        model.ShipToContact = ShipToContact;
                        model.ShipToTel = ShipToTel;
                        model.ShipToPostCode = ShipToPostCode;
                        model.ShipToEmail = ShipToEmail;
                        model.ShipToAddr = ShipToAddr;
                        model.ShipToCity = ShipToCity;
                        model.ShipToState = ShipToState;
                      
                        // Unlike AddShippingMarks, no existing-record lookup, postcode check or
                        // uniqueness check runs before this insert.
                        SearchFormateModel sf = CommonFunctionHelper.GetSearchFormate(model);

                        if (sf == null)
                            throw new Exception("插入内容不能为空！");

                        
                        strSql = string.Format(@"insert T_BD_SHIPPINGMARKS {0}
                                                            values {1};"
                                                    , sf.InsertField, sf.InsertValue);
                        // Dapper binds the insert placeholders from model, inside the shared
                        // transaction.
                        int res = oConnection.Execute(strSql, model, oDbTransaction);



                    }
                    // Commit runs only after every row has been inserted without error. The result
                    // is then true whatever each insert's affected-row count was.
                    oDbTransaction.Commit();
                    result = true;
                }


            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }


        /// <summary>
        /// Builds the upload path by appending fileName directly to the ImportFilePath setting,
        /// then rejects any name that resolves outside that folder. With base C:\import\ and
        /// "a.xlsx" it returns C:\import\a.xlsx, while "..\a.xlsx" resolves to C:\a.xlsx and
        /// throws. The check uses fully resolved paths, but the unresolved concatenation is what
        /// gets returned.
        /// </summary>
        private static string GetImportFilePath(string fileName)
        {
            string baseFolder = Convert.ToString(ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath));
            // No separator is inserted here, so base C:\import with "a.xlsx" gives
            // C:\importa.xlsx. That path fails the prefix check below and throws.
            string filePath = string.Format("{0}{1}", baseFolder, fileName);
            // An empty base falls back to the working directory for the comparison.
            string baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // A trailing separator is added so that a sibling such as C:\import2 does not pass the
            // prefix test for base C:\import.
            if (!baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
            {
                baseFull += System.IO.Path.DirectorySeparatorChar;
            }
            string fullPath = System.IO.Path.GetFullPath(filePath);
            // The comparison ignores case, so a path that differs from the base only in letter
            // case still passes.
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("找不到上传文件!");
            }
            return filePath;
        }

        #region 专线系统导入唛头
        /// <summary>
        /// Imports sheets for a single customer given in channelNo. The sheet has no tag or
        /// customer columns, every row gets channelNo.CustomerId, and there is no per-company
        /// mandatory-field check. The country lookup, code uppercasing and all-or-nothing
        /// transaction work as in ImportShippingMarks.
        /// </summary>
        public static bool ImportShippingMarks_PC(ChannelNo channelNo)
        {
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(channelNo.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }

                // Checked before the file is touched. A non-null id is not verified against
                // T_BD_CUSTOMER here.
                if (channelNo.CustomerId == null)
                {
                    throw new Exception("请传入客户ID!");
                }

                // The path is resolved and confined to the import folder the same way as in the
                // other import.
                var filePath = GetImportFilePath(channelNo.FilePath);//"\\VirtualDir\\ImportFile\\"
                if (!System.IO.File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }
                System.Data.DataTable dt = new System.Data.DataTable();
                ExcelHeper.ReadExcelFile(filePath, ref dt);
                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");
                // These are the required headers, matched case-insensitively. Unlike the other
                // import, the tag and customer columns are not needed.
                List<string> columns = new List<string>();
                columns.Add("唛头");
                columns.Add("国家");
                columns.Add("联系人");
                columns.Add("邮编");
                columns.Add("电话");
                columns.Add("详细地址");
                columns.Add("邮箱");
                columns.Add("州/省");
                columns.Add("城市");
                columns.Add("备注");

                List<string> noColumns = new List<string>();
                foreach (string col in columns)
                {
                    bool found = false;
                    foreach (System.Data.DataColumn dc in dt.Columns)
                    {
                        if (string.Compare(dc.ColumnName, col, true) == 0)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        noColumns.Add(col);
                    }

                }
                if (noColumns.Count > 0)
                {
                    throw new Exception(string.Format("列{0} 没有找到! ", string.Join(";", noColumns)));
                }
                IDbTransaction oDbTransaction = null;
                using (System.Data.SqlClient.SqlConnection oConnection = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oConnection.State == ConnectionState.Closed) oConnection.Open();
                    oDbTransaction = oConnection.BeginTransaction();
                    string strSql = "";
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];
                        // The same customer id from the request is applied to every row.
                        var CustomerId = channelNo.CustomerId;

                        string Number = Convert.ToString(row["唛头"]);

                        string ShipToCountry = Convert.ToString(row["国家"]).Trim();//国家

                        string ShipToContact = Convert.ToString(row["联系人"]);//联系人

                        string ShipToTel = Convert.ToString(row["电话"]);//电话

                        string ShipToPostCode = Convert.ToString(row["邮编"]);//邮编

                        string ShipToAddr = Convert.ToString(row["详细地址"]);//详细地址

                        string ShipToEmail = Convert.ToString(row["邮箱"]);//邮箱

                        string ShipToState = Convert.ToString(row["州/省"]);//州/省
                        string ShipToCity = Convert.ToString(row["城市"]);//城市 

                        string Remarks = Convert.ToString(row["备注"]);//备注

                        ShippingMarksModel model = new ShippingMarksModel();
                        model.Number = Number;
                        model.CreaterId = channelNo.CreaterId;
                        if (!string.IsNullOrWhiteSpace(model.Number))
                        {
                            model.Number = model.Number.ToUpper();
                        }

                        // Tag is never set on this path, so imported records carry no tag from the
                        // sheet.
                        model.CustomerId = CustomerId;
                        model.Remarks = Remarks;


                        // Uses the same type id 3 country lookup as the other import, and an
                        // unknown or blank country aborts the import.
                        strSql = string.Format("select FID from T_BD_SUPPORTINFO where FSUPPORTINFOTYPEID=3 and FNAME=@Name");
                        var countryId = oConnection.QueryFirstOrDefault<long?>(strSql, new { Name = ShipToCountry }, oDbTransaction);
                        if (countryId.HasValue && countryId > 0)
                        {
                            model.ShipToCountry = countryId;
                        }
                        else
                        {
                            throw new Exception(string.Format("没有找到国家名称为{0}的国家，请检查！！！", ShipToCountry));

                        }

                        model.ShipToContact = ShipToContact;
                        model.ShipToTel = ShipToTel;
                        model.ShipToPostCode = ShipToPostCode;
                        model.ShipToEmail = ShipToEmail;
                        model.ShipToAddr = ShipToAddr;
                        model.ShipToCity = ShipToCity;
                        model.ShipToState = ShipToState;

                        SearchFormateModel sf = CommonFunctionHelper.GetSearchFormate(model);

                        if (sf == null)
                            throw new Exception("插入内容不能为空！");


                        strSql = string.Format(@"insert T_BD_SHIPPINGMARKS {0}
                                                            values {1};"
                                                    , sf.InsertField, sf.InsertValue);
                        int res = oConnection.Execute(strSql, model, oDbTransaction);



                    }
                    // Nothing is persisted unless every row succeeds; any earlier throw skips this
                    // Commit.
                    oDbTransaction.Commit();
                    result = true;
                }


            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }
        #endregion

        #endregion



    }
}
