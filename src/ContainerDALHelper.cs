/*
 * Inserts a container row with Dapper and then, on the same connection, adds an optional extension
 * row, replaces the container's loading photos and writes an operation log. The new identity value
 * from the first insert is shared by every later step, so that insert has to run first. No
 * transaction is opened here, so rows written before a failing step stay in place. The caller's
 * model is changed in place, because blank dates are set to null.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;


namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        #region 柜子添加
        /// <summary>
        /// 柜子添加
        /// </summary>
        public static bool AddContainer(ContainerModel containerModel)
        {
            bool isSuccess = false;
            try
            {
                // Blank date strings become null so they are written as NULL, not as empty text.
                // The logged JSON also shows these nulls.
                if (string.IsNullOrWhiteSpace(containerModel.EstimatedArrivalDate))
                {
                    containerModel.EstimatedArrivalDate = null;
                }
                if (string.IsNullOrWhiteSpace(containerModel.ExpectedDeliveryDate))
                {
                    containerModel.ExpectedDeliveryDate = null;
                }
                if (string.IsNullOrWhiteSpace(containerModel.StartDate))
                {
                    containerModel.StartDate = null;
                }
                // The returned field list and value list are spliced straight into the insert. The
                // model itself then supplies the parameter values. A null result stops the insert
                // before any connection is opened.
                var formateExp = CommonFunctionHelper.GetSearchFormate<ContainerModel>(containerModel);
                if (formateExp == null)
                    throw new System.Exception("插入内容不能为空！");
                using (SqlConnection conn = new SqlConnection((ConfigHelper.GetDBConnectionValue())))
                {
                    string sql = string.Format(@"insert T_SAL_CONTAINER {0}
                                                                values {1}; select cast(SCOPE_IDENTITY() as int);", formateExp.InsertField, formateExp.InsertValue);

                    // SCOPE_IDENTITY gives the identity created by this insert in this scope, cast
                    // to int for ExecuteScalar.
                    int pkValue = conn.ExecuteScalar<int>(sql, containerModel);

                    // Success means the insert returned a new container ID. The extension, photo and
                    // log steps below still run either way.
                    isSuccess = pkValue > 0;
                    if (containerModel.ExtendInfo != null)
                    {
                        // Commas are added only when something is already in the lists. So with
                        // only a clearance company the lists are " FCLEARANCECOMPANY " and
                        // "@ClearanceCompany", and with both they are " FBookingCompany ,
                        // FCLEARANCECOMPANY " and "@BookingCompany,@ClearanceCompany".
                        string fields = "";
                        string fieldValues = "";
                        if (!string.IsNullOrWhiteSpace(containerModel.ExtendInfo.BookingCompany))
                        {
                            fields += " FBookingCompany ";
                            fieldValues += "@BookingCompany";
                        }
                        if (!string.IsNullOrWhiteSpace(containerModel.ExtendInfo.ClearanceCompany))
                        {
                            if (!string.IsNullOrWhiteSpace(fields))
                            {
                                fields += ",";
                            }
                            if (!string.IsNullOrWhiteSpace(fieldValues))
                            {
                                fieldValues += ",";
                            }
                            fields += " FCLEARANCECOMPANY ";
                            fieldValues += "@ClearanceCompany";
                        }
                        if (!string.IsNullOrWhiteSpace(fields))
                        {
                            // The new ID goes in as a literal number, for example 57 gives
                            // "values(57,@BookingCompany)". Both companies are passed as
                            // parameters even if only one is used in the statement.
                            sql = string.Format(@"insert  T_SAL_CONTAINER_ZG_EXTEND (FCONTAINERID,{0}) values({1},{2});", fields, pkValue, fieldValues);
                            conn.Execute(sql, new { BookingCompany = containerModel.ExtendInfo.BookingCompany, ClearanceCompany = containerModel.ExtendInfo.ClearanceCompany });
                        }
                    }
                    List<object> imageModels = new List<object>();
                    if (containerModel.PhotoCollection != null && containerModel.PhotoCollection.Count > 0)
                    {
                        imageModels = new List<object>();
                        // Only the first photo entry's image list is read. Any further entries are
                        // ignored.
                        foreach (var photoModel in containerModel.PhotoCollection[0].ImageList)
                        {
                            var image = new
                            {
                                TABLEDATAID = pkValue,
                                ImageUri = photoModel,
                                TYPE = WayBillStatus.ContainerLoading,
                                FORTABLE = "T_SAL_CONTAINER"
                            };
                            imageModels.Add(image);
                        }
                        // Existing loading-photo rows for this ID are deleted first, so the insert
                        // replaces them and does not add duplicates.
                        sql = string.Format(@"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE =@FORTABLE and TYPE = @Type  ;");
                        conn.Execute(sql, new { Number = pkValue, FORTABLE = "T_SAL_CONTAINER", Type = WayBillStatus.ContainerLoading });
                        sql = string.Format(@"insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@TABLEDATAID,@ImageUri,@TYPE,@FORTABLE);");
                        // Given a list, Dapper runs the insert once per item. An empty list
                        // inserts nothing, but the delete above has already run.
                        int insertResult = conn.Execute(sql, imageModels);
                    }

                    #region 添加操作日志 
                    // The log is written whatever the insert returned, with the timestamp
                    // formatted by the current culture.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = containerModel.CreaterId,
                        BillId = pkValue,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "添加柜子",
                        Contents = string.Format("添加柜子{0}", containerModel.InsideNO),
                        JsonData = JsonConvert.SerializeObject(containerModel)
                    }, conn, null);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // The result reflects only whether the main insert produced an ID above zero. Errors
            // are thrown, not returned as false.
            return isSuccess;
        }
        #endregion

    }
}
