/*
 * Packs every attachment stored for one waybill into a ZIP file and returns that ZIP's name.
 * DownloadWayBillAllFile resolves the waybill from its id or number and reads its file rows,
 * optionally filtered by type. Each file is fetched from OSS into a timestamped temporary folder
 * with one subfolder per attachment type, and that folder is then zipped into the export
 * directory. GetOssObjectName turns each stored URL into the object name used both for the OSS
 * fetch and for the local file name.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 下载所选运单的全部附件
        /// </summary>
        /// <param name="userSession">当前用户信息</param>
        /// <param name="waybillPhotoModel">运单ID或运单号</param>
        /// <returns>生成后的ZIP文件名</returns>
        public static string DownloadWayBillAllFile(UserSession userSession, WaybillPhotoModel waybillPhotoModel)
        {
            string zipFileName = "";
            string waybillTempPath = "";
            // The request needs a positive WaybillId or a non-blank WaybillNumber. A null id with
            // an empty number fails here before any database work.
            if (waybillPhotoModel == null || ((!waybillPhotoModel.WaybillId.HasValue || waybillPhotoModel.WaybillId <= 0) && string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber)))
            {
                throw new Exception("请至少选择一个运单！");
            }

            try
            {
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Passing 0 for a missing id disables the id branch, so the number alone
                    // decides. When both are given, a row matching either one qualifies, and top 1
                    // keeps a single row.
                    var waybillSql = string.Format(@"select top 1 FID as WaybillId,FNUMBER as WaybillNumber from T_SAL_WAYBILL
                                                where (@WaybillId > 0 and FID=@WaybillId)
                                                or (@WaybillNumber is not null and @WaybillNumber <> '' and FNUMBER=@WaybillNumber);");
                    var waybillModel = conn.Query<WaybillPhotoModel>(waybillSql, new
                    {
                        WaybillId = waybillPhotoModel.WaybillId ?? 0,
                        WaybillNumber = waybillPhotoModel.WaybillNumber
                    }).FirstOrDefault();
                    if (waybillModel == null)
                    {
                        throw new Exception("未找到所选择运单的信息！");
                    }

                    var rootPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    var downloadPath = string.Format(@"{0}\{1}", rootPath, ExportFilePath.ExportPath);
                    FileHelper.DeleteSpecialDirectoryData(downloadPath, 5);
                    if (!Directory.Exists(downloadPath))
                    {
                        Directory.CreateDirectory(downloadPath);
                    }

                    // The folder and ZIP names come from the waybill number as stored in the
                    // database. If the cleaned name is blank, the numeric id is used instead.
                    var waybillFolderName = ToolClass.FileUploadSecurityHelper.CleanFileName(waybillModel.WaybillNumber);
                    if (string.IsNullOrWhiteSpace(waybillFolderName))
                    {
                        waybillFolderName = waybillModel.WaybillId.ToString();
                    }
                    // The second-resolution timestamp keeps this temporary folder apart from
                    // earlier runs for the same waybill. The ZIP name further down has no
                    // timestamp.
                    waybillTempPath = string.Format(@"{0}\{1}", downloadPath, waybillFolderName + DateTime.Now.ToString("yyyyMMddHHmmss"));
                    if (!Directory.Exists(waybillTempPath))
                    {
                        Directory.CreateDirectory(waybillTempPath);
                    }

                    var fileSql = @"select TABLEDATAID as WaybillId,FILEURL as ImageUri,TYPE as AnnexTypeNumber
                                        from T_BD_FILE where TABLEDATAID=@WaybillId and FORTABLE='T_SAL_WAYBILL'";
                    var fileParam = new DynamicParameters();
                    fileParam.Add("WaybillId", waybillModel.WaybillId);
                    // AnnexTypeNumber on the request is read as a comma-separated type filter. For
                    // example, "A, B,,C" becomes [A, B, C]. Dapper expands the list bound to "in
                    // @Types" into one parameter per item. A blank or all-empty filter returns
                    // every type.
                    if (!string.IsNullOrWhiteSpace(waybillPhotoModel.AnnexTypeNumber))
                    {
                        var typeList = waybillPhotoModel.AnnexTypeNumber
                            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(t => t.Trim()).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
                        if (typeList.Count > 0)
                        {
                            fileSql += " and TYPE in @Types";
                            fileParam.Add("Types", typeList);
                        }
                    }

                    var waybillPhotoList = conn.Query<WaybillPhotoModel>(fileSql, fileParam).ToList();
                    if (waybillPhotoList == null || waybillPhotoList.Count <= 0)
                    {
                        throw new Exception("所选运单未上传文件！");
                    }

                    // Any failed fetch throws, so this count stays zero only when every row had a
                    // blank ImageUri.
                    var downloadSuccessCount = 0;
                    foreach (var file in waybillPhotoList)
                    {
                        if (string.IsNullOrWhiteSpace(file.ImageUri))
                        {
                            continue;
                        }

                        // Rows with no type, or whose cleaned type is blank, are grouped under the
                        // WayBillFile subfolder.
                        var annexTypeNumber = string.IsNullOrWhiteSpace(file.AnnexTypeNumber) ? "WayBillFile" : file.AnnexTypeNumber;
                        annexTypeNumber = ToolClass.FileUploadSecurityHelper.CleanFileName(annexTypeNumber);
                        if (string.IsNullOrWhiteSpace(annexTypeNumber)) annexTypeNumber = "WayBillFile";
                        var localDirPath = string.Format(@"{0}\{1}", waybillTempPath, annexTypeNumber);
                        if (!Directory.Exists(localDirPath))
                        {
                            Directory.CreateDirectory(localDirPath);
                        }

                        var ossObjectName = GetOssObjectName(file.ImageUri);
                        var localFileName = ToolClass.FileUploadSecurityHelper.CleanFileName(ossObjectName);
                        if (string.IsNullOrWhiteSpace(localFileName))
                        {
                            // A random GUID name keeps the file's original extension when cleaning
                            // leaves nothing usable.
                            localFileName = Guid.NewGuid().ToString("N") + Path.GetExtension(ossObjectName);
                        }
                        var localFilePath = string.Format(@"{0}\{1}", localDirPath, localFileName);
                        var downloadResult = OSSHelper.GetObject(ossObjectName, localFilePath);
                        if (!downloadResult)
                        {
                            throw new Exception(string.Format("附件{0}下载失败！", ossObjectName));
                        }
                        downloadSuccessCount++;
                    }

                    // This check reports the case where rows existed but none had a URL, which the
                    // row-count check above cannot catch.
                    if (downloadSuccessCount <= 0)
                    {
                        throw new Exception("所选运单附件下载失败！");
                    }

                    var zipPath = string.Format(@"{0}\{1}", downloadPath, string.Format(@"{0}.zip", waybillFolderName));
                    // ZipFile.CreateFromDirectory throws if the target already exists. A ZIP left
                    // by an earlier download of the same waybill is therefore removed first.
                    if (File.Exists(zipPath))
                    {
                        File.Delete(zipPath);
                    }
                    ZipFile.CreateFromDirectory(waybillTempPath, zipPath);
                    // Only the file name is returned, so callers must look for it under the export
                    // download directory.
                    zipFileName = string.Format("{0}.zip", waybillFolderName);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The finally block removes the temporary folder on both success and failure.
                // Errors from the delete are swallowed so they neither replace an exception
                // already in flight nor block the return.
                if (!string.IsNullOrWhiteSpace(waybillTempPath) && Directory.Exists(waybillTempPath))
                {
                    try
                    {
                        Directory.Delete(waybillTempPath, true);
                    }
                    catch
                    {
                    }
                }
            }

            return zipFileName;
        }

        /// <summary>
        /// 提取OSS对象名，兼容完整URL或对象名
        /// </summary>
        private static string GetOssObjectName(string fileUrl)
        {
            // Example: "bucket/dir/a%20b.pdf?sig=1" loses its query to give
            // "bucket/dir/a%20b.pdf". Keeping the part after the last slash gives "a%20b.pdf", and
            // decoding gives "a b.pdf".
            var objectName = fileUrl.Trim();
            var queryIndex = objectName.IndexOf("?", StringComparison.Ordinal);
            if (queryIndex >= 0)
            {
                objectName = objectName.Substring(0, queryIndex);
            }

            var slashIndex = objectName.LastIndexOf("/", StringComparison.Ordinal);
            if (slashIndex >= 0)
            {
                objectName = objectName.Substring(slashIndex + 1);
            }

            objectName = HttpUtility.UrlDecode(objectName, System.Text.Encoding.UTF8);
            // Decoding can bring back a separator, so the name is trimmed again. For example,
            // "x%2Fy.pdf" decodes to "x/y.pdf", and this call reduces it to "y.pdf".
            objectName = Path.GetFileName(objectName);
            if (string.IsNullOrWhiteSpace(objectName))
            {
                // A URL ending in a slash, or one that decodes to nothing, leaves no name.
                // Throwing here aborts the whole download for the waybill.
                throw new Exception("附件文件名为空！");
            }

            return objectName;
        }
    }
}
