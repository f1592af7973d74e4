/*
 * Manages express (parcel) records: it changes a tracking number across three tables in one
 * transaction, exports chosen records to an Excel workbook built from a template, and registers
 * (forecasts) a batch of new tracking numbers. EditExpress and ExpressForcast each open their own
 * SqlConnection with a transaction and run commands through Dapper, while ExportExpress reads
 * through SqlHelper and fills the first worksheet with Aspose.Cells. The login company on the
 * UserSession picks the export query and its post-processing, and in the forecast path decides
 * whether push data is written and whether packages are created after commit. Both write methods
 * record operation logs through CommonDALHelper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using MIROVIA.Services.LY.DAL.JYWMS;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Dapper;
using Aspose.Cells;
using Aspose.Cells.Drawing;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// ExpressDALHelper 数据处理类
    /// </summary>
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 修改快递单号
        /// <returns>数据</returns>
        public static HttpResponseModel EditExpress(ExpressModel expressModel, UserSession oUserSession)
        {
            // res.code starts at 1 (failure) and becomes 0 only when the batch reports at least
            // one affected row; any exception leaves it at 1 with the exception message in msg.
            HttpResponseModel res = new HttpResponseModel();
            res.code = 1;
            IDbTransaction tran = null;
            try
            {
                // The number is upper-cased before it is written, so all three tables store the
                // same casing; a null ExpressNO throws here and is caught below.
                expressModel.ExpressNO = expressModel.ExpressNO.ToUpper();
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    connection.Open();
                    tran = connection.BeginTransaction();
                    // The waybill update finds its rows by the express record's current number
                    // through a subquery, so it must run before the second statement overwrites
                    // that number; run afterwards, it would look for the new number instead.
                    var sql = "update T_SAL_WAYBILL_V set FEXPRESSNUMBER=@ExpressNO where FEXPRESSNUMBER=(select FEXPRESSNO from  T_SAL_DELIVERYEXPRESS where FID=@Id);";
                    sql += "update T_SAL_DELIVERYEXPRESS set FEXPRESSNO=@ExpressNO where FID=@Id;";
                    sql += "update T_SAL_DELIVERYEXPRESS_I set FEXPRESSNO=@ExpressNO where FEXPRESSID=@Id;";
                    // Dapper's Execute returns the summed affected rows of the three statements,
                    // so only a total of zero (for example, no record with this Id) gives code 1.
                    res.code = connection.Execute(sql, new { ExpressNO = expressModel.ExpressNO, Id = expressModel.Id }, tran) > 0 ? 0 : 1;
                    res.msg = "操作成功";
                    // The log is written before Commit; if logging or Commit throws, the
                    // transaction is never committed and is rolled back when the using block
                    // disposes the connection.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = oUserSession.UserId,
                        BillId = expressModel.Id,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改快递单号",
                        Contents = "快递id" + expressModel.Id.ToString() + ";变更后的快递单号：" + expressModel.ExpressNO
                    });
                    tran.Commit();
                }
            }
            catch (Exception ex)
            {
                res.msg = "异常" + ex.Message;

            }
            return res;
        }
        /// <summary>
        /// 导出清单
        /// <returns>数据</returns>
        public static string ExportExpress(UserSession oUserSession, string ids)
        {
            string FStorePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            string pathDir = string.Format("{0}\\{1}", FStorePath, ExportFilePath.ExportPath);
            string inputfile = string.Format("{0}\\{1}", FStorePath, @"Template\快递清单.xlsx");
            MIROVIA.Services.LY.Library.FileHelper.DeleteSpecialDirectoryData(pathDir, 5);
            // ids is reduced to trimmed, comma-joined tokens that parse as long; for example " 12,
            // x,7" becomes "12,7". A null ids, or one with no valid token, leaves nothing inside
            // the IN lists below.
            ids = string.Join(",", (ids ?? string.Empty).Split(',').Select(x => x.Trim()).Where(x => long.TryParse(x, out long id)));
            string ssql = "";
            // The four queries differ by login company: the first and last select dimensions and
            // weights, the second adds clearance fee and paid amount, and the third drops FWEIGHT
            // and the dimensions in favour of an ImageUrl list. The first two default a NULL FQTY
            // to 0, the last two to 1. Column order matters, since the table is pasted into the
            // template by position.
            if (oUserSession.LoginCompany.Contains("alrania") || oUserSession.LoginCompany.Contains("gartemex") || oUserSession.LoginCompany.Contains("lorrevik"))
            {
                ssql = @"select a.FCUSTOMERID,c.FNUMBER,c.FNAME,a.FSHELFNO,FEXPRESSNO,FGOODSNAME,a.FGOODSVALUE,a.FREMARKS,ISNULL(a.FWEIGHT,0) FWEIGHT,a.FVOLUME,ISNULL(a.FQTY,0) FQTY, 
isnull(CAST(b.FLENGTH as int ),0) FLENGTH,isnull(CAST(b.FWIDTH as int),0) FWIDTH, isnull(CAST(b.FHEIGHT as int) ,0) FHEIGHT,ISNULL(b.FWEIGHT,0) V_WEIGHT,ISNULL(b.FQTY,0) V_QTY,FSTORAGEDATE as StorageDate,
            b.FUnitWeight as UnitWeight from T_SAL_DELIVERYEXPRESS  a 
            left join T_SAL_DELIVERYEXPRESS_V b on a.FID=b.FEXPRESSID 
			left join T_BD_CUSTOMER c on a.FCUSTOMERID=c.FID where  a.FID in(" + ids + ") order by a.FID desc";
            }
            else if (oUserSession.LoginCompany == "Quasadex")
            {
                ssql = @"select a.FCUSTOMERID,c.FNUMBER,c.FNAME,a.FSHELFNO,FEXPRESSNO,FGOODSNAME,a.FGOODSVALUE,a.FREMARKS,ISNULL(a.FWEIGHT,0) FWEIGHT,a.FVOLUME,ISNULL(a.FQTY,0) FQTY, 
isnull(CAST(b.FLENGTH as int ),0) FLENGTH,isnull(CAST(b.FWIDTH as int),0) FWIDTH, isnull(CAST(b.FHEIGHT as int) ,0) FHEIGHT,ISNULL(b.FWEIGHT,0) V_WEIGHT,ISNULL(b.FQTY,0) V_QTY,FSTORAGEDATE as StorageDate,
            b.FUnitWeight as UnitWeight, a.FCustomsClearanceFee  CustomsClearanceFee ,a.FPAIDAMOUNT as PAIDAMOUNT
            from T_SAL_DELIVERYEXPRESS  a 
            left join T_SAL_DELIVERYEXPRESS_V b on a.FID=b.FEXPRESSID 
			left join T_BD_CUSTOMER c on a.FCUSTOMERID=c.FID
            where  a.FID in(" + ids + ") order by a.FID desc";
            }
            else if (oUserSession.LoginCompany.Contains("elnovel"))
            {
                // FOR XML PATH concatenates the record's distinct non-empty image URIs, each
                // prefixed by a comma, and STUFF removes the first comma; rows u1 and u2 give
                // "u1,u2", and a record with no images gives NULL.
                ssql = @"select a.FCUSTOMERID,c.FNUMBER,c.FNAME,a.FSHELFNO,a.FEXPRESSNO,a.FGOODSNAME,a.FGOODSVALUE,a.FREMARKS,a.FVOLUME,ISNULL(a.FQTY,1) FQTY,ISNULL(b.FWEIGHT,0) V_WEIGHT,ISNULL(b.FQTY,1) V_QTY,FSTORAGEDATE as StorageDate
, STUFF((select ',' + t1.FIMAGEURI from T_SAL_DELIVERYEXPRESS_I t1
                            where t1.FEXPRESSID = a.FID and  isnull(FIMAGEURI,'')<>'' group by t1.FIMAGEURI for xml path('')),1,1,'') as ImageUrl
--,e.FIMAGEURI as  ImageUrl
            from T_SAL_DELIVERYEXPRESS  a 
            left join T_SAL_DELIVERYEXPRESS_V b on a.FID=b.FEXPRESSID 
			left join T_BD_CUSTOMER c on a.FCUSTOMERID=c.FID			
            --left join T_SAL_DELIVERYEXPRESS_I e on a.FID=e.FEXPRESSID
            where  a.FID in(" + ids + ") order by a.FID desc";
            }
            else
            {
                ssql = @"select a.FCUSTOMERID,c.FNUMBER,c.FNAME,a.FSHELFNO,FEXPRESSNO,FGOODSNAME,a.FGOODSVALUE,a.FREMARKS,ISNULL(a.FWEIGHT,0) FWEIGHT,a.FVOLUME,ISNULL(a.FQTY,1) FQTY, 
isnull(CAST(b.FLENGTH as int ),0) FLENGTH,isnull(CAST(b.FWIDTH as int),0) FWIDTH, isnull(CAST(b.FHEIGHT as int) ,0) FHEIGHT,ISNULL(b.FWEIGHT,0) V_WEIGHT,ISNULL(b.FQTY,0) V_QTY,FSTORAGEDATE as StorageDate from T_SAL_DELIVERYEXPRESS  a 
            left join T_SAL_DELIVERYEXPRESS_V b on a.FID=b.FEXPRESSID 
			left join T_BD_CUSTOMER c on a.FCUSTOMERID=c.FID where  a.FID in(" + ids + ") order by a.FID desc";
            }


            // Only the first result table is used; rows come back newest first by FID.
            DataSet ds = SqlHelper.Query(ssql);
            DataTable dt = ds.Tables[0];
            // This block needs FLENGTH, FWIDTH and FHEIGHT, which the "elnovel" query does not
            // select. Volume is length*width*height/5000, rounded to 2 places; for example
            // 50*40*30 = 60000, /5000 = 12.
            if (oUserSession.LoginCompany.Contains("garlelia") || oUserSession.LoginCompany.Contains("melbenix"))
            {
                if (dt != null & dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        //m3=厘米*厘米*厘米/5000
                        double flength = 0;
                        double fwidth = 0;
                        double fheight = 0;
                        double fvolume = 0;
                        // The dimensions arrive as ints that the query defaults to 0, so a record
                        // without a dimension row gets volume 0 instead of failing on a DBNull
                        // conversion.
                        flength = Convert.ToDouble(dt.Rows[i]["FLENGTH"]);
                        fwidth = Convert.ToDouble(dt.Rows[i]["FWIDTH"]);
                        fheight = Convert.ToDouble(dt.Rows[i]["FHEIGHT"]);
                        fvolume = flength * fwidth * fheight;
                        fvolume = fvolume / 5000;
                        fvolume = Math.Round(fvolume, 2);
                        // The computed value replaces FVOLUME only in the exported table; the
                        // database row is not changed.
                        dt.Rows[i]["FVOLUME"] = fvolume;
                    }
                }
            }
            // The template workbook is loaded fresh for each export, and only its first sheet is
            // filled, below its first row.
            Workbook tmpbook = new Workbook(inputfile);
            Worksheet tmpsheet = tmpbook.Worksheets[0];

            if (oUserSession.LoginCompany.Contains("elnovel"))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    //设置为1件
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // A stored quantity of 0 is exported as 1; the query already maps NULL to
                        // 1, so this covers zeros held in the table.
                        long qty = dt.Rows[i]["FQTY"].ToInt();
                        if (qty == 0)
                        {
                            dt.Rows[i]["FQTY"] = 1;
                        }

                        // For a record without images the column holds DBNull, whose ToString is
                        // empty, so the whole image block is skipped.
                        var imageUrl = dt.Rows[i]["ImageUrl"]?.ToString();
                        if (!string.IsNullOrWhiteSpace(imageUrl))
                        {
                            string[] fileNames;
                            if (imageUrl.Contains(","))
                            {
                                fileNames = imageUrl.Split(',');
                            }
                            else
                            {
                                fileNames = new string[] { imageUrl };
                            }
                            for (int iname = 0; iname < fileNames.Length; iname++)
                            {
                                // Only the last path segment of each URI is passed to
                                // OSSHelper.GetObject. Both temp paths come from the template path
                                // by swapping its extension, e.g. Template\快递清单_s.jpg for the
                                // download and Template\快递清单.jpg for the compressed copy; every
                                // image of every row reuses these two paths, so the steps must
                                // stay sequential.
                                var fileName = System.IO.Path.GetFileName(fileNames[iname]);
                                var sfile = inputfile.Replace(System.IO.Path.GetExtension(inputfile), "_s.jpg");
                                var dfile = inputfile.Replace(System.IO.Path.GetExtension(inputfile), ".jpg");
                                // When GetObject returns false the image is skipped and nothing is
                                // logged.
                                var flag = OSSHelper.GetObject(fileName, sfile);
                                if (flag)
                                {
                                    try
                                    {
                                        ExcelHeper.CompressImage(sfile, dfile, 90, 300, true);
                                        // Row i+1 is the data row because ImportDataTable starts
                                        // at A2 (zero-based row 1). The column is counted while
                                        // ImageUrl is still in the table, so pictures start beyond
                                        // the last exported column, one column per image.
                                        int rowindex = i + 1;
                                        int colindex = dt.Columns.Count + iname;
                                        //插入图片
                                        int index = tmpsheet.Pictures.Add(rowindex, colindex, dfile);
                                        Picture pRefHSS = tmpsheet.Pictures[index];
                                        // MoveAndSize makes each picture follow its cell when rows
                                        // or columns are resized.
                                        pRefHSS.Placement = Aspose.Cells.Drawing.PlacementType.MoveAndSize;
                                        pRefHSS.BorderLineColor = System.Drawing.Color.White;
                                        pRefHSS.BorderWeight = 3;
                                        pRefHSS.LeftCM = 0.2;
                                        pRefHSS.TopCM = 0.2;
                                        pRefHSS.Height = 20;
                                        pRefHSS.Width = 20;
                                        // The compressed copy is deleted once the picture has been
                                        // added.
                                        if (System.IO.File.Exists(dfile))
                                        {
                                            fileoperate.DeleteFile(dfile);
                                        }
                                        //清除单元格值
                                        tmpsheet.Cells[rowindex, colindex].PutValue("");
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure on one image is only logged; the remaining
                                        // images and rows still run.
                                        logger.Info("插入铭速图片出错：" + ex.Message);
                                    }

                                }
                            }
                        }

                    }

                    // ImageUrl is dropped after the loop so the URI text is not imported; picture
                    // columns were already placed using the wider column count.
                    if (dt.Columns.Contains("ImageUrl"))
                    {
                        dt.Columns.Remove("ImageUrl");
                    }
                }

            }

            // Values are written by position from A2 without column names (false), so the
            // template's header row must match each query's column order.
            tmpsheet.Cells.ImportDataTable(dt, false, "A2");


            // Only the time-stamped file name is returned, not the full path; the file itself is
            // saved in the export folder.
            string fileName1 = DateTime.Now.ToString("yyyyMMddHHmmss") + "快递清单.xlsx";
            string outfile = pathDir + "\\" + fileName1;
            tmpbook.Save(outfile);

            return fileName1;
        }


        /// <summary>
        /// 预报
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchExpressModel"></param>
        /// <returns></returns>
        public static bool ExpressForcast(UserSession userSession, BatchExpressModel batchExpressModel)
        {
            // Validation failures and database errors are rethrown to the caller, so the method
            // either returns true or throws; false is never returned.
            bool flag = false;
            IDbTransaction tran = null;
            try
            {
                if (batchExpressModel == null || batchExpressModel.ExpressCollection == null || batchExpressModel.ExpressCollection.Count == 0)
                    throw new Exception("传入的参数不允许为空！");

                // Direct delivery (IsNowDelivery "1") needs an address order and exactly one
                // express; this count is checked before empty numbers are removed.
                if (batchExpressModel.IsNowDelivery == "1" && batchExpressModel.NowDeliveryOrder == null)
                    throw new Exception("直发订单需要传入地址信息");

                if ((batchExpressModel.IsNowDelivery == "1" && batchExpressModel.ExpressCollection.Count != 1))
                    throw new Exception("直发订单只能有一件快递");

                //去除空的单号
                var expressCount = batchExpressModel.ExpressCollection.Count;
                // Walking backward lets RemoveAt drop empty entries without shifting the indexes
                // still to be visited; e.g. ["A","",""] loses index 2, then index 1.
                for (int i = expressCount - 1; i >= 0; i--)
                {
                    if (batchExpressModel.ExpressCollection[i].Length == 0)
                    {
                        batchExpressModel.ExpressCollection.RemoveAt(i);
                        continue;
                    }
                }

                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    connection.Open();
                    tran = connection.BeginTransaction();
                    // Each number is passed through UpdateExpressNO inside the transaction before
                    // the duplicate checks, so both the in-batch check and the database check
                    // compare the returned values.
                    batchExpressModel.ExpressCollection = batchExpressModel.ExpressCollection.Select(i => UpdateExpressNO(i,userSession,connection,tran)).ToList();
                    var expressNoList = batchExpressModel.ExpressCollection;
                    // For example [A,B,A] yields [A], and the whole batch is rejected before any
                    // insert.
                    var repeatNoList = expressNoList.GroupBy(x => x).Where(x => x.Count() > 1).Select(x => x.Key).ToList();
                    if (repeatNoList != null && repeatNoList.Count > 0)
                    {
                        throw  new Exception( string.Format("不允许重复预报，快递单号为：{0}", string.Join(";",repeatNoList.ToArray()))); 
                    }

                    var sql = string.Format(@"select FEXPRESSNO as ExpressNO from T_SAL_DELIVERYEXPRESS where  FEXPRESSNO in @ExpressNO;");
                    // Dapper expands the list parameter into an IN list; any match rejects the
                    // whole batch, naming each conflicting number once.
                    var list = connection.Query<ExpressModel>(sql, new { ExpressNO = batchExpressModel.ExpressCollection }, tran).ToList();
                    if (list != null && list.Count > 0)
                    {
                        throw new Exception(string.Format("不允许重复预报，快递单号为：{0}",string.Join(";",list.Select(i => i.ExpressNO).Distinct().ToList()) ));
                    }
                    // newExpressId ends up holding the identity of the last inserted record, which
                    // the direct-delivery step uses; with its single express, that is its only
                    // record.
                    var newExpressId = 0;
                    foreach (var item in batchExpressModel.ExpressCollection)
                    {
                        var status = Model.ExpressStatus.Waitstock;
                        var shelfno = string.Empty;
                        // SCOPE_IDENTITY returns the new FID from this insert. Each record starts
                        // in Waitstock status with an empty shelf number and IsForecast 1, and
                        // shares customer, company, open flag and remarks from the batch. The
                        // stored number is UpdateExpressNO applied again to a value it already
                        // returned.
                        newExpressId = connection.QueryFirstOrDefault<int>("insert T_SAL_DELIVERYEXPRESS(FEXPRESSNO,FSTATUS" +
                                                                               ",FCREATERID,FSHELFNO,FCUSTOMERID,FEXPRESSCOMPANY,FISOPEN,FREMARKS,FIsForecast)" +
                                                                               " values(@ExpressNO,@Status,@CreaterId,@ShelfNo,@CustomerId,@ExpressCompany,@IsOpen,@Remarks,@IsForecast);SELECT SCOPE_IDENTITY();",
                            new { ExpressNO = UpdateExpressNO(item,userSession,connection,tran), Status = status, CreaterId = userSession.UserId, ShelfNo = shelfno, CustomerId = batchExpressModel.CustomerId, ExpressCompany = batchExpressModel.ExpressCompany, IsOpen = batchExpressModel.IsOpen, Remarks = batchExpressModel.Remarks, IsForecast = 1 }, tran);
                        // For one specific login company, a push record carrying the new id is
                        // written within the same transaction.
                        if (userSession.LoginCompany == "alrania")
                        EvmedorDALHelper.InsertPushData(newExpressId, UpdateExpressNO(item,userSession,connection,tran), "", tran, connection);
                        if (batchExpressModel.ProductCollection != null && batchExpressModel.ProductCollection.Count > 0)
                        {
                            // Every product in the batch is attached to every express in it, so
                            // three numbers and two products write six product rows.
                            foreach (var product in batchExpressModel.ProductCollection)
                            {
                                connection.Execute("insert T_SAL_DELIVERYEXPRESS_P(FEXPRESSID,FPRODUCTNAME,FUNITPRICE,FQTY) values (@ExpressId,@ProductName,@UnitPrice,@QTY);",
                                    new { ExpressId = newExpressId, ProductName = product.ProductName, UnitPrice = product.UnitPrice, QTY = product.QTY }, tran);
                            }

                            //更新名称
                            var count = 0;
                            var goodsName = "";
                            // The goods name lists at most two products with a non-blank name,
                            // because the loop stops when it counts the third, and it also stops
                            // once the text reaches 50 characters; blank-named products are
                            // skipped. E.g. Shoes*2 and Hat*1 give "Shoes*2,Hat*1,".
                            for (int j = 0; j < batchExpressModel.ProductCollection.Count; j++)
                            {
                                if (!string.IsNullOrWhiteSpace(batchExpressModel.ProductCollection[j].ProductName))
                                {
                                    count++;
                                    if (count == 3)
                                    {
                                        break;
                                    }
                                    goodsName += batchExpressModel.ProductCollection[j].ProductName + "*" + batchExpressModel.ProductCollection[j].QTY + ",";
                                    if (goodsName.Length >= 50)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(goodsName))
                            {
                                // The trailing comma left by the loop is cut off, e.g.
                                // "Shoes*2,Hat*1".
                                goodsName = goodsName.Substring(0, goodsName.Length - 1);
                                connection.Execute(" Update T_SAL_DELIVERYEXPRESS set FGoodsName=@GoodsName where FId=@Id", new { GoodsName = goodsName, Id = newExpressId }, tran);

                            }


                        }

                        var oLog = new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = newExpressId,
                            TableName = DBTableName.DeliveryExpress,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "预报快递",
                            Contents = string.Format("快递{0}预报", item)
                        };
                        CommonDALHelper.WriteOperateLog(oLog);

                    }


                    // Commit happens before the steps below, so package creation and the waybill
                    // run outside the transaction and a failure in them cannot roll back the
                    // inserted records.
                    tran.Commit();
                    if (userSession.LoginCompany == "EMS")
                    {
                        // This company-specific step iterates batchtExpressCollection, not
                        // ExpressCollection, and uses the two-argument UpdateExpressNO overload
                        // without the connection.
                        foreach (var item in batchExpressModel.batchtExpressCollection)
                        {
                            GouZoonDALHelper.CreateDeliveryPackage(new Model.ExpressModel { ExpressNO = UpdateExpressNO(item.ExpressNO,userSession), ProductCollection = batchExpressModel.ProductCollection });
                        }
                    }

                    //如果是直发订单，先分配货位，并且直接入库，然后生成运单开始称重，称重完就直接出库
                    if (batchExpressModel.IsNowDelivery == "1" && newExpressId > 0 )
                    {
                        try
                        {
                            // The waybill's first express is linked to the new record, and the
                            // direct-delivery flag is copied onto the order.
                            batchExpressModel.NowDeliveryOrder.ExpressCollection[0].ExpressId = newExpressId;
                            batchExpressModel.NowDeliveryOrder.IsNowDelivery = batchExpressModel.IsNowDelivery;
                            WayBillDALHelper.AddWayBill(userSession, batchExpressModel.NowDeliveryOrder);
                        }
                        catch (Exception ex)
                        {
                            // Because the inserts are already committed, a waybill failure is
                            // undone by deleting the express by number, outside any transaction;
                            // product and log rows are left in place, and the exception is
                            // rethrown.
                            var sqlStr = "delete from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO";
                            connection.Execute(sqlStr, new { ExpressNO = batchExpressModel.ExpressCollection[0] });
                            throw ex;
                        }
                    }

                    flag = true;
                }
            }
            catch (Exception e)
            {

                throw e;
            }
            return flag;
        }
    }
}
