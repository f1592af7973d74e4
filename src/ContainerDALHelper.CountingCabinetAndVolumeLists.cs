/*
 * Builds SQL over waybill, container and volume tables, runs it, and passes the resulting DataSets
 * or model lists to ExcelHeper writers that fill an .xlsx template under the configured export
 * folder; each method returns the generated file name. Most methods follow one order: build a
 * WHERE fragment from the model's ids or container numbers, optionally narrow it to the session
 * user's customer id and a date range, query, then check for rows before building paths, calling
 * the export-folder cleanup and calling the matching writer. Values pasted into quoted SQL
 * literals go through EscapeSqlLiteral, while the last method binds Dapper parameters instead.
 * Every catch block rethrows to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Text.RegularExpressions;
using Dapper;
using System.Data;
using System.Data.SqlClient;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// Doubles each single quote so the text can sit between quotes in a SQL literal, so O'Neil
        /// becomes O''Neil. Convert.ToString of a null object yields an empty string, so a null
        /// item becomes ''.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Exports a counting-cabinet list with two separate queries: container header rows, then
        /// waybill volume rows joined to their waybill, fees and container. Unlike the other
        /// methods, it returns an empty file name rather than throwing when no waybill rows match.
        /// </summary>
        public static string PrintCountingCabinetList_WDNEW(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string filename = "";
            try
            {
                string insideNoCollectionStr = "";
                string wherexnstr = "";
                string templateName = ExportFilePath.CountingCabinetListTemplate;

                // Waybill ids take precedence: when IdCollection has items, InsideNOCollection is
                // ignored entirely. When neither has items, no key filter is added, and only the
                // customer and date filters below can narrow the result.
                if (insideNOCollectionModel.IdCollection != null && insideNOCollectionModel.IdCollection.Count > 0)
                {
                    // Joins with commas, then turns each comma into a quote-comma-quote boundary,
                    // so that the outer quotes below complete the list. For example, ids 12 and 34
                    // give "12,34", then "12','34", and finally in('12','34').
                    insideNoCollectionStr = string.Join(",", insideNOCollectionModel.IdCollection.Select(x => EscapeSqlLiteral(x)).ToArray()).Replace(",", "','");
                    wherexnstr = " and  b.fid in('" + insideNoCollectionStr + "') ";
                }
                else if (insideNOCollectionModel.InsideNOCollection != null && insideNOCollectionModel.InsideNOCollection.Count > 0)
                {
                    insideNoCollectionStr = string.Join(",", insideNOCollectionModel.InsideNOCollection.Select(x => EscapeSqlLiteral(x)).ToArray()).Replace(",", "','");
                    wherexnstr = " and  h.FINSIDENO in('" + insideNoCollectionStr + "') ";
                }

                // The 箱号 and 批次 columns are selected as constants, so the result carries those
                // column names even though no table supplies them.
                string selectfields = @"isnull(b.FSTORAGEDATE,b.FCREATEDATE) FSTORAGEDATE,t4.FREMARKS,b.FSHELFNO,b.FMARKS,'' 箱号,
'模板里折叠起来占位置用' 批次,b.FDELIVERYEXPRESSCOMPANY,t3.FEXPRESSNUMBER,b.FNUMBER,t3.FGOODSNAME,
c.FNAME PACKAGINGNAME, iif(isnull(b.FMATERIALQUALITY,'')='', d.FNAME, b.FMATERIALQUALITY) MATERIALQUALITYNAME, t3.FQTY,t3.FLENGTH,t3.FWIDTH,t3.FHEIGHT,t3.FVOLUME,t3.FWEIGHT,ee.FNAME GOODSNATURENAME, h.FINSIDENO ,
f.FTOTALAMOUNT,'' 货柜序号";

                // For the client type, the method switches to the other template and a shorter
                // column set, and it adds a filter so that only waybills whose FCUSTOMERID equals
                // the session's UserId are returned.
                if (insideNOCollectionModel.type == "集运PC客户端")
                {
                    templateName = ExportFilePath.WDCountingCabinetListTemplate;
                    selectfields = @"isnull(b.FSTORAGEDATE,b.FCREATEDATE) FSTORAGEDATE,b.FREMARKS,FSHELFNO,b.FMARKS,b.FDELIVERYEXPRESSCOMPANY,b.FDELIVERYEXPRESSNO,b.FNUMBER,b.FGOODSNAME,c.FNAME PACKAGINGNAME,iif(isnull(b.FMATERIALQUALITY,'')='', d.FNAME, b.FMATERIALQUALITY) MATERIALQUALITYNAME,g.FQTY,0 as FLENGTH,0 as  FWIDTH,0 as FHEIGHT,g.FVOLUME,g.FWEIGHT,e.FNAME GOODSNATURENAME,f.FTOTALAMOUNT,h.FINSIDENO,h.FLOADINGDATE";
                    wherexnstr += " and b.FCUSTOMERID=" + userSession.UserId.ToString();
                }

                if (!string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                {
                    // time must contain two dates separated by " - ", because both parts are
                    // indexed. The end part gets " 23:59:59" appended, so the whole last day is
                    // included. For example, "2020-01-01 - 2020-01-31" covers up to 2020-01-31
                    // 23:59:59.
                    string[] timestr = Regex.Split(insideNOCollectionModel.time, " - ", RegexOptions.IgnoreCase);
                    wherexnstr += " and isnull(b.FSTORAGEDATE,b.FCREATEDATE)>='" + EscapeSqlLiteral(timestr[0]) + "' and isnull(b.FSTORAGEDATE,b.FCREATEDATE)<='" + EscapeSqlLiteral(timestr[1]) + " 23:59:59'";
                }
                // The container query reuses whichever key string was built above and compares it
                // against FINSIDENO. With no keys, it compares against a single empty literal.
                string containerSql = "select * from T_SAL_CONTAINER a where a.FINSIDENO in('" + insideNoCollectionStr + "');";
                DataSet container = ToolClass.SqlHelper.Query(containerSql);
                // The inner ROW_NUMBER subquery keeps only the lowest-FID T_SAL_WAYBILL_E row per
                // waybill. Without it, a waybill with several such rows would repeat each volume
                // line once per row. The outer query starts from T_SAL_WAYBILL_V, so there is one
                // output row per volume entry.
                string sql = @"select " + selectfields + @"
              from T_SAL_WAYBILL_V t3 
                    left join T_SAL_WAYBILL  b on t3.FWAYBILLID = b.FID
                    left join T_BD_SUPPORTINFO c on b.FPACKAGINGTYPEID=c.FID
                    left join T_BD_SUPPORTINFO d on b.FMATERIALQUALITYID=d.FID
                    left join T_BD_SUPPORTINFO e on b.FGOODSNATUREID=e.FID			
                    left join T_SAL_WAYBILL_FEE f on b.FID=f.FWAYBILLID
                    left join T_SAL_CONTAINER_W g on b.FID=g.FWAYBILLID
                    left join T_SAL_CONTAINER h on g.FCONTAINERID=h.FID
                     --去重
                 left join (
                          select *
                          from (
                              select *,
                                     ROW_NUMBER() over(partition by FWAYBILLID order by FID) as rn
                              from T_SAL_WAYBILL_E
                          ) t
                          where rn = 1
                      ) t2 on t3.FWAYBILLID = t2.FWAYBILLID
                 left join T_SAL_DELIVERYEXPRESS t4 on t2.FEXPRESSID=t4.FID
			      left join T_BD_SUPPORTINFO ee on b.FGOODSNATUREID=ee.FID
                 where 1=1 " + wherexnstr;
                // Only the client type is sorted, by marks. The default export keeps whatever
                // order the server returns.
                if (insideNOCollectionModel.type == "集运PC客户端")
                {
                    sql += " order by b.FMARKS asc ";
                }
                DataSet ds = ToolClass.SqlHelper.Query(sql);

                // Files are written only when the waybill query found rows. Otherwise filename
                // stays empty and is returned as is.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string savepath = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.ExportPath);
                    string templatePath = string.Format("{0}\\{1}", exportFilePath, templateName);
                    // The name is the current local time to the second, so two exports in the same
                    // second share a name.
                    filename = string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                    // The export-folder cleanup runs with argument 5 before the new workbook is
                    // written into the same folder.
                    FileHelper.DeleteSpecialDirectoryData(savepath, 5);
                    // The writer receives both DataSets separately: the container rows and the
                    // waybill rows.
                    ExcelHeper.PrintCountingCabinetList_WDNEW(userSession, templatePath, savepath + @"\" + filename, container, insideNOCollectionModel, ds);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return filename;
        }

        /// <summary>
        /// Exports a packing list by sending one batch that returns two result sets: Tables[0]
        /// holds the container rows and Tables[1] holds the waybill rows. The value of type then
        /// picks one of three writers and templates.
        /// </summary>
        public static string PrintCountingCabinetList_Quasadex(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string filename = "";
            try
            {
                string insideNoCollectionStr = "";
                string wherexnstr = "";
                string templateName = ExportFilePath.PrintPackingListTemplate;

                // Unlike the other methods, both filters can apply together. When both lists have
                // items, a row must match an id and a container number.
                if (insideNOCollectionModel.IdCollection != null && insideNOCollectionModel.IdCollection.Count > 0)
                {
                    string IdCollectionStr = string.Join(",", insideNOCollectionModel.IdCollection.Select(x => EscapeSqlLiteral(x)).ToArray()).Replace(",", "','");
                    wherexnstr += " and  b.fid in('" + IdCollectionStr + "') ";
                }
                if (insideNOCollectionModel.InsideNOCollection != null && insideNOCollectionModel.InsideNOCollection.Count > 0)
                {
                    insideNoCollectionStr = string.Join(",", insideNOCollectionModel.InsideNOCollection.Select(x => EscapeSqlLiteral(x)).ToArray()).Replace(",", "','");
                    wherexnstr += " and  h.FINSIDENO in('" + insideNoCollectionStr + "') ";
                }
                // Volume columns fall back to defaults when a waybill has no T_SAL_WAYBILL_V row:
                // quantity becomes 1 and the dimensions, volume and weight become 0. The container
                // sequence number comes from T_SAL_CONTAINER_W.
                string selectfields = @" isnull(b.FSTORAGEDATE,b.FCREATEDATE) FSTORAGEDATE,b.FREMARKS,b.FSHELFNO,b.FMARKS,'' 箱号,
'模板里折叠起来占位置用' 批次,b.FDELIVERYEXPRESSCOMPANY,swv.FEXPRESSNUMBER ,b.FNUMBER,b.FGOODSNAME,
c.FNAME PACKAGINGNAME, iif(isnull(b.FMATERIALQUALITY,'')='', d.FNAME, b.FMATERIALQUALITY) MATERIALQUALITYNAME, isnull( swv.FQTY,1) FQTY,isnull(swv.FLENGTH,0) FLENGTH,h.fid as ContainerId,h.FTITLENO,
isnull(swv.FWIDTH,0) FWIDTH,isnull(swv.FHEIGHT,0) FHEIGHT,isnull(swv.FVOLUME,0) FVOLUME,sde.FQTY as expressQty,h.FLOADINGDATE,h.FREMARKS as ContainerRemark,
isnull(swv.FWEIGHT,0) FWEIGHT,ee.FNAME GOODSNATURENAME,f.FTOTALAMOUNT,f.FTOTALAMOUNT,g.FSERIALNUMBER 货柜序号";

                if (insideNOCollectionModel.type == "集运PC客户端")
                {
                    templateName = ExportFilePath.WDCountingCabinetListTemplate;
                    selectfields = @"isnull(b.FSTORAGEDATE,b.FCREATEDATE) FSTORAGEDATE,b.FREMARKS,FSHELFNO,b.FMARKS,b.FDELIVERYEXPRESSCOMPANY,b.FDELIVERYEXPRESSNO,b.FNUMBER,b.FGOODSNAME,c.FNAME PACKAGINGNAME,iif(isnull(b.FMATERIALQUALITY,'')='', d.FNAME, b.FMATERIALQUALITY) MATERIALQUALITYNAME,g.FQTY,0 as FLENGTH,0 as  FWIDTH,0 as FHEIGHT,g.FVOLUME,g.FWEIGHT,e.FNAME GOODSNATURENAME,f.FTOTALAMOUNT,h.FINSIDENO,h.FLOADINGDATE";
                    wherexnstr += " and b.FCUSTOMERID=" + userSession.UserId.ToString();
                }

                if (!string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                {
                    string[] timestr = Regex.Split(insideNOCollectionModel.time, " - ", RegexOptions.IgnoreCase);
                    wherexnstr += " and isnull(b.FSTORAGEDATE,b.FCREATEDATE)>='" + EscapeSqlLiteral(timestr[0]) + "' and isnull(b.FSTORAGEDATE,b.FCREATEDATE)<='" + EscapeSqlLiteral(timestr[1]) + " 23:59:59'";
                }
                // The semicolon ends the container statement, so the appended waybill SELECT
                // becomes a second result set in the same round trip. insideNoCollectionStr is
                // filled only from InsideNOCollection here; otherwise the container query matches
                // an empty literal.
                string containerSql = "select * from T_SAL_CONTAINER a where a.FINSIDENO in('" + insideNoCollectionStr + "');";
                containerSql += @"select " + selectfields + @"
                from T_SAL_WAYBILL  b     
                left join T_BD_SUPPORTINFO c on b.FPACKAGINGTYPEID=c.FID
                left join T_BD_SUPPORTINFO d on b.FMATERIALQUALITYID=d.FID
                left join T_BD_SUPPORTINFO e on b.FGOODSNATUREID=e.FID			
                left join T_SAL_WAYBILL_FEE f on b.FID=f.FWAYBILLID
                left join T_SAL_CONTAINER_W g on b.FID=g.FWAYBILLID
                left join T_SAL_CONTAINER h on g.FCONTAINERID=h.FID
				left join T_SAL_WAYBILL_V swv on swv.FWAYBILLID=b.FID
                left join T_SAL_DELIVERYEXPRESS sde on sde.FEXPRESSNO = swv.FEXPRESSNUMBER
			    left join T_BD_SUPPORTINFO ee on b.FGOODSNATUREID=ee.FID
                 where 1=1 " + wherexnstr + @"  ";

                // The ORDER BY is appended after the waybill SELECT, so it sorts only the second
                // result set, not the container rows.
                containerSql += " order by b.FMARKS asc ";
                DataSet ds = ToolClass.SqlHelper.Query(containerSql);

                // Only the waybill result set decides success. An empty container set still
                // produces a file, which then has no container number in its name.
                if (ds.Tables[1].Rows.Count > 0)
                {
                    string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string savepath = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.ExportPath);
                    string templatePath = string.Format("{0}\\{1}", exportFilePath, templateName);
                    filename = string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                    FileHelper.DeleteSpecialDirectoryData(savepath, 5);
                    // The client type is matched exactly. Any other type is compared
                    // case-insensitively with "new", and every remaining value, including null or
                    // blank, falls to the standard template.
                    if (insideNOCollectionModel.type == "集运PC客户端")
                    {
                        ExcelHeper.PrintCountingCabinetList_WD(userSession, templatePath, savepath + @"\" + filename, ds, insideNOCollectionModel);
                    }
                    else if (!string.IsNullOrWhiteSpace(insideNOCollectionModel.type)
                            && insideNOCollectionModel.type?.ToLower() == "new")
                    {
                        // These branches recompute templatePath, so the template chosen before the
                        // cleanup call is replaced.
                        templateName = ExportFilePath.QuasadexPackingListTemplateNew;
                        templatePath = string.Format("{0}\\{1}", exportFilePath, templateName);
                        // The file name is the first container row's FINSIDENO, with DBNull
                        // treated as empty, followed by the timestamp. When there are no container
                        // rows, the name is the timestamp alone.
                        filename = string.Format("{0}.xlsx", (ds.Tables[0].Rows.Count > 0 ? ExcelHeper.ConvertDBNull(ds.Tables[0].Rows[0]["FINSIDENO"],"") : "") + DateTime.Now.ToString("yyyyMMddHHmmss"));
                        ExcelHeper.PrintCountingCabinetListNew_Quasadex(userSession, templatePath, savepath + @"\" + filename, ds, insideNOCollectionModel);
                    }
                    else
                    {
                        templateName = ExportFilePath.QuasadexPackingListTemplate;
                        templatePath = string.Format("{0}\\{1}", exportFilePath, templateName);
                        filename = string.Format("{0}.xlsx", (ds.Tables[0].Rows.Count > 0 ? ExcelHeper.ConvertDBNull(ds.Tables[0].Rows[0]["FINSIDENO"],"") : "") + DateTime.Now.ToString("yyyyMMddHHmmss"));
                        ExcelHeper.PrintCountingCabinetList_Quasadex(userSession, templatePath, savepath + @"\" + filename, ds, insideNOCollectionModel);
                    }
                }
                else
                {
                    // Raised inside the try block, so the catch below rethrows it to the caller as
                    // the export failure.
                    throw new Exception(string.Format("查询不到运单数据，导出失败！！"));
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return filename;
        }



        /// <summary>
        /// Exports a stock list with the same key, customer and date filters as the first method.
        /// It runs one batch whose second result set holds the waybill volume rows, and it always
        /// uses the client-style writer, whichever template was picked.
        /// </summary>
        public static string PrintStockList_WD(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string filename = "";
            try
            {
                string insideNoCollectionStr = "";
                string wherexnstr = "";
                string templateName = ExportFilePath.CountingCabinetListTemplate;

                // As in the first method, waybill ids win over container numbers, and only one of
                // the two filters is applied.
                if (insideNOCollectionModel.IdCollection != null && insideNOCollectionModel.IdCollection.Count > 0)
                {
                    insideNoCollectionStr = string.Join(",", insideNOCollectionModel.IdCollection.Select(x => EscapeSqlLiteral(x)).ToArray()).Replace(",", "','");
                    wherexnstr = " and  b.fid in('" + insideNoCollectionStr + "') ";
                }
                else if (insideNOCollectionModel.InsideNOCollection != null && insideNOCollectionModel.InsideNOCollection.Count > 0)
                {
                    insideNoCollectionStr = string.Join(",", insideNOCollectionModel.InsideNOCollection.Select(x => EscapeSqlLiteral(x)).ToArray()).Replace(",", "','");
                    wherexnstr = " and  h.FINSIDENO in('" + insideNoCollectionStr + "') ";
                }
                string selectfields = @"isnull(b.FSTORAGEDATE,b.FCREATEDATE) FSTORAGEDATE,b.FREMARKS,FSHELFNO,b.FMARKS,'' 箱号,'模板里折叠起来占位置用' 批次,b.FDELIVERYEXPRESSCOMPANY,b.FDELIVERYEXPRESSNO,b.FNUMBER,b.FGOODSNAME,c.FNAME PACKAGINGNAME,iif(isnull(b.FMATERIALQUALITY,'')='', d.FNAME, b.FMATERIALQUALITY) MATERIALQUALITYNAME,a.FQTY,a.FLENGTH,a.FWIDTH,a.FHEIGHT,a.FVOLUME,a.FWEIGHT,e.FNAME GOODSNATURENAME,f.FTOTALAMOUNT,'' 货柜序号";

                if (insideNOCollectionModel.type == "集运PC客户端")
                {
                    templateName = ExportFilePath.WDCountingCabinetListTemplate;
                    selectfields = @"isnull(b.FSTORAGEDATE,b.FCREATEDATE) FSTORAGEDATE,b.FREMARKS,FSHELFNO,b.FMARKS,b.FDELIVERYEXPRESSCOMPANY,b.FDELIVERYEXPRESSNO,b.FNUMBER,b.FGOODSNAME,c.FNAME PACKAGINGNAME,iif(isnull(b.FMATERIALQUALITY,'')='', d.FNAME, b.FMATERIALQUALITY) MATERIALQUALITYNAME,a.FQTY,a.FLENGTH,a.FWIDTH,a.FHEIGHT,a.FVOLUME,a.FWEIGHT,e.FNAME GOODSNATURENAME,f.FTOTALAMOUNT,h.FINSIDENO,h.FLOADINGDATE";
                    wherexnstr += " and b.FCUSTOMERID=" + userSession.UserId.ToString();
                }

                if (!string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                {
                    string[] timestr = Regex.Split(insideNOCollectionModel.time, " - ", RegexOptions.IgnoreCase);
                    wherexnstr += " and isnull(b.FSTORAGEDATE,b.FCREATEDATE)>='" + EscapeSqlLiteral(timestr[0]) + "' and isnull(b.FSTORAGEDATE,b.FCREATEDATE)<='" + EscapeSqlLiteral(timestr[1]) + " 23:59:59'";
                }
                // The two SELECTs are sent as one batch, so ds holds the container rows at index 0
                // and the waybill rows at index 1. The check and the writer below depend on that
                // order.
                string containerSql = "select * from T_SAL_CONTAINER a where a.FINSIDENO in('" + insideNoCollectionStr + "')";
                // T_SAL_WAYBILL_V is aliased a here, so a.FQTY and the other size columns come
                // from the volume rows, not from the container table aliased a in the first
                // statement.
                containerSql += @"select " + selectfields + @"
                from T_SAL_WAYBILL_V a 
                left join T_SAL_WAYBILL b on a.FWAYBILLID=b.FID
                left join T_BD_SUPPORTINFO c on b.FPACKAGINGTYPEID=c.FID
                left join T_BD_SUPPORTINFO d on b.FMATERIALQUALITYID=d.FID
                left join T_BD_SUPPORTINFO e on b.FGOODSNATUREID=e.FID
                left join T_SAL_WAYBILL_FEE f on b.FID=f.FWAYBILLID
                left join T_SAL_CONTAINER_W g on b.FID=g.FWAYBILLID
                left join T_SAL_CONTAINER h on g.FCONTAINERID=h.FID
                 where 1=1 " + wherexnstr;

                DataSet ds = ToolClass.SqlHelper.Query(containerSql);

                // No waybill rows means an exception rather than an empty file name.
                if (ds.Tables[1].Rows.Count > 0)
                {
                    string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string savepath = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.ExportPath);
                    string templatePath = string.Format("{0}\\{1}", exportFilePath, templateName);
                    filename = string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                    FileHelper.DeleteSpecialDirectoryData(savepath, 5);
                    ExcelHeper.PrintCountingCabinetList_WD(userSession, templatePath, savepath + @"\" + filename, ds, insideNOCollectionModel);
                }
                else
                {
                    throw new Exception(string.Format("查询不到运单数据，导出失败！！"));
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return filename;
        }

        /// <summary>
        /// Exports volume rows for waybills filtered only by customer and date. The model's id and
        /// container collections are not read, so with no client type and no time every volume row
        /// is exported.
        /// </summary>
        public static string PrintWaybillVolumeList_QS(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string filename = "";
            try
            {
                string wherexnstr = "";
                string templateName = ExportFilePath.QSWaybillVolumeListTemplate;
                string selectfields = @" isnull(b.FSTORAGEDATE,b.FCREATEDATE)FSTORAGEDATE,FMARKS,FNUMBER,a.FQTY,a.FLENGTH,a.FWIDTH,a.FHEIGHT,a.FVOLUME,a.FWEIGHT ";

                // For the client type, the rows are restricted to the session user's customer id.
                if (insideNOCollectionModel.type == "集运PC客户端")
                {
                    wherexnstr += " and b.FCUSTOMERID=" + userSession.UserId.ToString();
                }

                if (!string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                {
                    string[] timestr = Regex.Split(insideNOCollectionModel.time, " - ", RegexOptions.IgnoreCase);
                    wherexnstr += " and isnull(b.FSTORAGEDATE,b.FCREATEDATE)>='" + EscapeSqlLiteral(timestr[0]) + "' and isnull(b.FSTORAGEDATE,b.FCREATEDATE)<='" + EscapeSqlLiteral(timestr[1]) + " 23:59:59'";
                }
                string sql = "";
                // Each volume row of T_SAL_WAYBILL_V becomes one row, joined to its waybill for
                // the date and marks.
                sql += @"select " + selectfields + @"
                from T_SAL_WAYBILL_V a
                left join T_SAL_WAYBILL b on a.FWAYBILLID=b.FID
                where 1=1 " + wherexnstr;
                DataSet ds = ToolClass.SqlHelper.Query(sql);

                // No matching rows raises the export-failure exception.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string savepath = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.ExportPath);
                    string templatePath = string.Format("{0}\\{1}", exportFilePath, templateName);
                    filename = string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                    FileHelper.DeleteSpecialDirectoryData(savepath, 5);
                    ExcelHeper.PrintWaybillVolumeList_QS(userSession, templatePath, savepath + @"\" + filename, ds, insideNOCollectionModel);
                }
                else
                {
                    throw new Exception(string.Format("查询不到运单数据，导出失败！！"));
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return filename;
        }

        /// <summary>
        /// Exports a per-container waybill list through Dapper. It loads the waybill header rows
        /// for the chosen container numbers, then runs two further queries per waybill to attach
        /// its volume lines and photo records, and it passes the assembled model list to the
        /// writer.
        /// </summary>
        public static string PrintCountingCabinetList_LorneVel(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string filename = "";
            string strSql = " 1=1 ";
            try
            {
                // A null model gives the friendly message. InsideNOCollection itself must be
                // non-null, because .Count is read whenever the model exists.
                if (insideNOCollectionModel == null || !(insideNOCollectionModel.InsideNOCollection.Count > 0))
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                // The raw comma-joined numbers are used only for the file name and the error
                // message, never inside SQL.
                string insideNoCollectionStr = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // Dapper expands an enumerable bound to @InsideNOs into one parameter per item, so
                // "in @InsideNOs" becomes a parenthesised parameter list.
                strSql += "and t3.InsideNO in @InsideNOs";
                List<JCWayBillModel> list = new List<JCWayBillModel>();
                // The connection is not opened explicitly. Dapper opens a closed connection for
                // each Query call and closes it again.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string jCsql = "";
                    jCsql = string.Format($@"select t1.FID as Id,t1.FNUMBER as Number,t5.FNUMBER as CustomerNumber,t5.FTEL as Phone,
										t1.FQTY as QTY,t1.FConsignees As Consignees,t1.FAddress as Address,t1.FTel as Tel,
										t1.FPostcode as Postcode,t1.FGoodsName as GoodsName,t6.FTOTALAMOUNT as TotalAmount,
										t6.FTOTALAMOUNT as TotalAmount,t1.FACTUALDECLAREDVALUE as ActualDeclaredValue,
										t6.FACTUALPAYMENT ActualPayment,t1.FWeight as Weight,t23.FNAME as StockName,t1.FMarks as Marks,
										t14.FCOMPANYNAME as CompanyName,t1.FSupplier as Supplier,t6.FSpecialOperationFee as ForkliftFee
										from  T_SAL_WAYBILL t1
										left join V_SAL_ContrainerEntry t2 on t1.FId =t2.BillId  
                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id
										left join T_BD_CUSTOMER t5 on t5.FID = t1.FCustomerId
										left join T_SAL_WAYBILL_FEE t6 on t6.FWAYBILLID = t1.FID
										left join T_BD_COMPANY t14 on t1.FCOMPANYID=t14.FID
										left join  T_BD_WAREHOUSE t23 on t23.fid=t1.fSTOCKID
										where {strSql}  ORDER BY t1.FID; ");
                    // Header rows are ordered by waybill FID. The anonymous object's InsideNOs
                    // property name must match the @InsideNOs placeholder.
                    list = conn.Query<JCWayBillModel>(jCsql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }).ToList();

                    {
                        // Each waybill costs two more round trips, so 50 waybills mean 100 extra
                        // queries on the same connection.
                        foreach (JCWayBillModel jCWayBillModel in list)
                        {
                            jCsql = string.Format($@"select t1.Id,t1.Number,t5.FNUMBER as CustomerNumber,
										t1.Consignees,t1.Address,t1.Tel,t1.Postcode,t1.STOCKNAME,t1.CompanyName,
										t4.FGOODSNAME as GoodsName,t4.FGOODSENNAME as GoodsEnName,
										t4.FQTY as QTY_V,t4.FPCS as PCS,t4.FUNITWEIGHT as UnitWeight,
										t4.FWeight as Weight_V,t4.FREMARKS as Remarks_V,t4.FVOLUME as Volume_V,
										t4.FLENGTH as Length_V,t4.FWIDTH as Width_V, t4.FHEIGHT as Height_V
										from V_SAL_WAYBILL t1
										left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id
										left join T_SAL_WAYBILL_V t4 on t4.FWAYBILLID = t1.Id
										left join T_BD_CUSTOMER t5 on t5.FID = t1.CustomerId
										where t1.Number = @Number  ORDER BY t4.FID;");
                            jCWayBillModel.wayBillDetailModel = new List<JCWayBillDetailModel>();
                            // Volume lines are matched by waybill Number, not by Id, through
                            // V_SAL_WAYBILL, and they are ordered by the volume row FID. The
                            // anonymous property Number binds to @Number.
                            jCWayBillModel.wayBillDetailModel = conn.Query<JCWayBillDetailModel>(jCsql, new { jCWayBillModel.Number }).ToList();
                            jCsql = string.Format($@"select FWAYBILLID as WaybillId,FWaybillNumber as  WaybillNumber,FIMAGEURI as ImageUri from T_SAL_WAYBILL_I where FWAYBILLID=@Id ;");
                            jCWayBillModel.waybillPhotoModel = new List<WaybillPhotoModel>();
                            // Photos are matched by waybill Id. The property inferred from
                            // jCWayBillModel.Id binds to @Id.
                            jCWayBillModel.waybillPhotoModel = conn.Query<WaybillPhotoModel>(jCsql, new { jCWayBillModel.Id }).ToList();
                        }

                    }
                    if (list != null && list.Count > 0)
                    {
                        string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string savepath = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.ExportPath);
                        string templatePath = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.CustomsDeclarationListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(savepath, 5);
                        // The name is the selected container numbers joined by commas and passed
                        // through RemoveSpecialCharacter with "-", then "_DSD_", then the
                        // timestamp.
                        filename = ExcelHeper.RemoveSpecialCharacter(insideNoCollectionStr, "-") + "_DSD_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                        string templtename = "";
                        // This path replaces the customs-declaration path set above, so the
                        // counting-cabinet template is the one the writer opens.
                        templatePath = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.CountingCabinetListTemplate);
                        templtename = ExcelHeper.PrintCountingCabinetList_LorneVel(userSession, templatePath, string.Format("{0}\\{1}", savepath, filename), list);
                    }
                    else
                    {
                        // Raised when no waybill matched any selected container. The message
                        // includes the joined container numbers.
                        throw new Exception(string.Format($"{insideNoCollectionStr}等柜未选择任何运单，不能打印清单！！"));
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return filename;
        }
    }
}
