/*
 * Attaches photos to a waybill and builds a waybill label PDF. The two photo methods check the
 * input, find the waybill by its number, and then handle each photo in turn: decode the base64
 * text to a bitmap, save it under ~/Image/, upload it to OSS, delete the local copy and queue an
 * insert of the OSS URL. All of a call's inserts go to T_SAL_WAYBILL_I in one batched statement
 * inside one transaction. The first method falls back to an express record when no waybill exists,
 * sending the first photo through ExpressDALHelper.AcceptImage instead. The PDF method reads label
 * data by waybill number, writes a PDF to the export directory and returns a download URL built
 * from its file name.
 */
using System;
using System.Linq;
using System.IO;
using System.Web;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.DAL.JYWMS;
using System.Drawing;
using Dapper;
using System.Data;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using log4net;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        ///    录入运单图片（通用给系统里用的方法）
        /// </summary>
        /// <param name="userSession">当前用户</param>
        /// <param name="wayBillModel">运单实体类</param>
        /// <param name="msg">返回信息</param>
        /// <returns></returns>
        public static long AddWayBillPic_DMApi(UserSession userSession, WayBillModel wayBillModel, out string msg)
        {
            msg = "";
            long waybillId = -1;
            IDbTransaction transaction = null;
            try
            {
                //只支持Number 和PhotoCollection[ImageUri] 两个参数
                if (string.IsNullOrEmpty(wayBillModel.Number))
                {
                    throw new Exception("运单号Number必传");
                }
                // Rejects both a null list and an empty one; a single photo whose ImageUri is
                // empty passes this check and is simply skipped inside the loop.
                if (wayBillModel.PhotoCollection == null || !(wayBillModel.PhotoCollection.Count > 0))
                {
                    throw new Exception("PhotoCollection必传");
                }
                /// 先查询运单是否存在，如果没有则查询快件信息
                V_WayBillModel wayBill = QueryWayBillDetailByNumber(wayBillModel.Number, null);
                // A null result means no waybill row matches the number, so the express table is
                // searched with the same number as ExpressNO.
                if (wayBill == null)
                {
                    /// 查询快件信息
                    ExpressModel express = ExpressDALHelper.QueryExpress(new ExpressModel()
                    {
                        ExpressNO = wayBillModel.Number
                    }, null).FirstOrDefault();
                    // FirstOrDefault means that if several express records share the number, only
                    // the first one returned is used.
                    if (express == null)
                    {
                        throw new Exception("运单不存在");
                    }
                    // Set before AcceptImage is called; a non-zero code from AcceptImage ends the
                    // method with an exception. Only the first photo is passed to AcceptImage.
                    waybillId = StringHelper.ToLong(express.Id);
                    // The update model carries only the express Id, the number and the first
                    // photo's ImageUri; any further photos in the collection are not sent.
                    ExpressModel updateModel = new ExpressModel()
                    {
                        Id = express.Id,
                        ExpressNO = wayBillModel.Number,
                        ExpressImage = wayBillModel.PhotoCollection[0].ImageUri
                    };
                    HttpResponseModel result = ExpressDALHelper.AcceptImage(updateModel);
                    // A code of 0 is taken as success; any other code turns into an exception,
                    // which the catch below rethrows to the caller.
                    if (result.code == 0)
                    {
                        waybillId = StringHelper.ToLong(express.Id);
                    }
                    else
                    {
                        throw new Exception("快件图片上传失败");
                    }
                }
                else
                {
                    // The Id goes through StringHelper.ToLong, and the insert block below runs
                    // only when the result is greater than zero.
                    waybillId = StringHelper.ToLong(wayBill.Id);
                }
                // The lookups above pass null for their second argument and run before this
                // connection is opened, so they sit outside the transaction begun here.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // Every image insert shares this transaction, and Commit is reached even when
                    // no SQL was executed.
                    transaction = conn.BeginTransaction();
                    // In the express branch waybillId holds the express Id, so no image rows are
                    // written to T_SAL_WAYBILL_I when no waybill was found.
                    if (waybillId > 0 && wayBill != null)
                    {
                        var imageList = wayBillModel.PhotoCollection;
                        if (imageList != null && imageList.Count > 0)
                        {
                            // One insert statement per photo is appended here, so the whole batch
                            // is sent in a single Execute round trip.
                            string sql = "";
                            DynamicParameters parameters = new DynamicParameters();
                            // WayBillId and UserId are bound once and used by every statement;
                            // only the image path parameter differs per row.
                            parameters.Add("WayBillId", waybillId);
                            parameters.Add("UserId", userSession.UserId);
                            // The loop index names each path parameter, so skipped photos leave
                            // gaps; for example, photos 0 and 2 with photo 1 empty produce
                            // ImagePath0 and ImagePath2, which stay unique and match their
                            // statements.
                            for (int i = 0; i < imageList.Count; i++)
                            {
                                /// 保存的文件名
                                var img = imageList[i];

                                /// 现在从文件保存到OSS
                                if (string.IsNullOrEmpty(img.ImageUri))
                                {
                                    continue;
                                }

                                // MapPath goes through HttpContext.Current, so this code has to
                                // run inside an ASP.NET request.
                                string serverPath = HttpContext.Current.Server.MapPath($"~/Image/");
                                // The name joins the waybill number with a timestamp to hundredths
                                // of a second, e.g. PELVOLIN_AB123_ followed by the
                                // yyyyMMddHHmmssff digits and .png.
                                string _photoName = string.Format("PELVOLIN_{0}_{1}.png",wayBillModel.Number, DateTime.Now.ToString("yyyyMMddHHmmssff"));
                                /// 保存的路径及文件夹（判断文件夹是否存在）
                                Bitmap mybitmap = CommonFunctionDALHelper.ImageBase64ConvertBitMap(img.ImageUri);
                                if (!Directory.Exists(serverPath))
                                {
                                    Directory.CreateDirectory(serverPath);
                                }
                                // The bitmap has to be on disk first, because PutObject uploads
                                // from a local file path.
                                mybitmap.Save(serverPath + _photoName);
                                /// 上传OSS服务器
                                OSSHelper.PutObject(_photoName, serverPath + _photoName);
                                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " oss上传完成");
                                // The local copy is removed once the upload returns, so ~/Image/
                                // only holds files while they are being processed.
                                fileoperate.DeleteFile(serverPath + _photoName);
                                // The stored address is the OSS base URL plus the file name,
                                // trimmed; the empty check below guards the insert against a blank
                                // result.
                                var imgPath = (OSSHelper.GetUrl() + _photoName).Trim();
                                /// 往运单明细表插入图片网络地址
                                if (!string.IsNullOrEmpty(imgPath))
                                {
                                    // Each statement inserts the waybill id, an empty string, the
                                    // image URL, the user id and two getdate() timestamps, in the
                                    // table's column order, since no column list is given.
                                    sql += string.Format("insert T_SAL_WAYBILL_I select @WayBillId,'',@ImagePath{0},@UserId,getdate(),getdate();", i);
                                    parameters.Add("ImagePath" + i, imgPath);
                                }

                            }
                            // If every photo had an empty ImageUri, sql stays empty and the
                            // transaction commits without running anything.
                            if (!string.IsNullOrEmpty(sql))
                                conn.Execute(sql, parameters, transaction);
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Returns the waybill Id, or the express Id when the express fallback was taken;
            // failures reach the caller as exceptions.
            return waybillId;
        }

        /// <summary>
        ///    录入运单图片（此方法api接口使用）
        /// </summary>
        /// <param name="userSession">当前用户</param>
        /// <param name="wayBillModel">运单实体类</param>
        /// <param name="msg">返回信息</param>
        /// <returns></returns>
        public static long AddWayBillPic_Api(UserSession userSession, WayBillModel wayBillModel, out string msg)
        {
            msg = "";
            long waybillId = -1;
            IDbTransaction transaction = null;
            try
            {
                //只支持Number 和PhotoCollection[ImageUri] 两个参数
                if (string.IsNullOrEmpty(wayBillModel.Number))
                {
                    throw new Exception("运单号Number必传");
                }
                if (wayBillModel.PhotoCollection == null || !(wayBillModel.PhotoCollection.Count > 0))
                {
                    throw new Exception("PhotoCollection必传");
                }
                /// 先查询运单是否存在
                V_WayBillModel wayBill = QueryWayBillDetailByNumber(wayBillModel.Number, null);
                // This method has no express fallback; an unknown number always ends in the
                // "运单不存在" exception.
                if (wayBill == null)
                {
                    throw new Exception("运单不存在");
                }
                waybillId = StringHelper.ToLong(wayBill.Id);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    transaction = conn.BeginTransaction();
                    // wayBill is known to be non-null here, so only the converted Id decides
                    // whether any images are written.
                    if (waybillId > 0)
                    {
                        var imageList = wayBillModel.PhotoCollection;
                        if (imageList != null && imageList.Count > 0)
                        {
                            string sql = "";
                            DynamicParameters parameters = new DynamicParameters();
                            parameters.Add("WayBillId", waybillId);
                            parameters.Add("UserId", userSession.UserId);
                            for (int i = 0; i < imageList.Count; i++)
                            {
                                /// 保存的文件名
                                var img = imageList[i];

                                /// 现在从文件保存到OSS
                                if (string.IsNullOrEmpty(img.ImageUri))
                                {
                                    continue;
                                }

                                string serverPath = HttpContext.Current.Server.MapPath($"~/Image/");
                                // Same naming scheme as the first method but with the Waybill_
                                // prefix, which lets the two sources be told apart in OSS.
                                string _photoName = string.Format("Waybill_{0}_{1}.png", wayBillModel.Number, DateTime.Now.ToString("yyyyMMddHHmmssff"));
                                /// 保存的路径及文件夹（判断文件夹是否存在）
                                Bitmap mybitmap = CommonFunctionDALHelper.ImageBase64ConvertBitMap(img.ImageUri);
                                if (!Directory.Exists(serverPath))
                                {
                                    Directory.CreateDirectory(serverPath);
                                }
                                mybitmap.Save(serverPath + _photoName);
                                /// 上传OSS服务器
                                OSSHelper.PutObject(_photoName, serverPath + _photoName);
                                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " oss上传完成");
                                fileoperate.DeleteFile(serverPath + _photoName);
                                var imgPath = (OSSHelper.GetUrl() + _photoName).Trim();
                                /// 往运单明细表插入图片网络地址
                                if (!string.IsNullOrEmpty(imgPath))
                                {
                                    // The same batched insert shape as the first method: one
                                    // statement and one ImagePath{i} parameter per photo that has
                                    // image data.
                                    sql += string.Format("insert T_SAL_WAYBILL_I select @WayBillId,'',@ImagePath{0},@UserId,getdate(),getdate();", i);
                                    parameters.Add("ImagePath" + i, imgPath);
                                }

                            }
                            if (!string.IsNullOrEmpty(sql))
                                conn.Execute(sql, parameters, transaction);
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return waybillId;
        }

        /// <summary>
        /// 根据运单号生成运单标签PDF并返回下载地址
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static string AddWayBillByOperator_DMApi_Print(UserSession userSession, WayBillModel wayBillModel)
        {
            string exportPath = "";
            string filename = "";
            try
            {
                // A correlated subquery adds the company short name to each label row from
                // V_SAL_WayBillPackageLabelData, which is filtered by the waybill number.
                string sqlHead = string.Format(@"select Id,WayBillNumber,ShippingMarks,ShippingMethodName,Status,Remarks
                                                                ,ShipToContact,ShipToAddress,ShipToTel,IsDefault
                                                                ,Volume,GoodsName,Qty,Mark,CountryCode,ShortNumber,DELIVERYEXPRESSNO,StorageDate
                                                                 ,(select a.FSHORTNAME from T_BD_COMPANY a left join T_SAL_WAYBILL b on a.FID=b.FCOMPANYID where b.FID= Id ) CompanyName
                                                                from V_SAL_WayBillPackageLabelData where WayBillNumber=@WayBillNumber;");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // Only the first matching row is used; when none exists no PDF is written,
                    // filename stays empty and the method returns an empty string.
                    var head = conn.Query<HY_LABELModel>(sqlHead, new { WayBillNumber = wayBillModel.Number }).FirstOrDefault();
                    if (head != null)
                    {
                        var basePath1 = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        // The export folder is the configured base path joined with
                        // ExportFilePath.ExportPath using a backslash separator.
                        exportPath = string.Format("{0}\\{1}", basePath1, ExportFilePath.ExportPath);
                        ExcelHeper.DeleteSpecialDirectoryData(exportPath, 5);
                        // The file name is the waybill number plus a seconds-resolution timestamp,
                        // e.g. AB123- followed by the yyyyMMddHHmmss digits and .pdf; the returned
                        // URL ends with this same name.
                        filename = $"{head.WayBillNumber}"+string.Format("-{0}.pdf", DateTime.Now.ToString("yyyyMMddHHmmss"));
                        ExcelHeper.GeneratePelvoLinWayBillPDF($"{exportPath}\\{filename}", head);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            /// 返回前端的地址
            return string.IsNullOrEmpty(filename) ? "" : "https://files.example/Download/Export/" + filename;
        }
    }

   
}
