/*
 * Records incoming parcels and their photos. AcceptExpressData sets status and size class, inserts
 * the parcel header and its per-box rows in one transaction, and commits. After the commit it
 * refreshes statistics and sends notifications and pushes. AcceptImage and AcceptImageByOCR decode
 * a base64 image, save it under the site's Image folder through GetImageFilePath, upload it to
 * object storage and delete the local copy, then record the image URI against the parcel found by
 * express number, which must already exist. AcceptDataEnt and AcceptImageENT forward the number,
 * together with the boxes or the image, as JSON to a fixed group endpoint over HTTP.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using MIROVIA.Services.LY.DAL.JYWMS;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 快递提供方扫描入库
        /// </summary>
        /// <param name="expressModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool AcceptExpressData(ExpressModel expressModel, UserSession userSession)
        {
            // min and max are compared with box sides in the same units as Length, Width and
            // Height. A box is large only when all three sides exceed min (20) and its two largest
            // sides exceed max (30). For example, 25×35×40 sorts to [25,35,40]; every side is
            // above 20, and 40 and 35 are above 30, so it is large. A 25×25×40 box is not large,
            // because its middle side, 25, is not above 30.
            double min = 20;
            double max = 30;
            // Each side is divided by kggd before the sides are multiplied, so Volume =
            // (L/100)·(W/100)·(H/100). A 50×40×30 box gives 0.5 × 0.4 × 0.3 = 0.06.
            decimal kggd = 100;
            bool result = false;
            // The transaction covers the header insert, the box inserts and the operation log. If
            // an exception is thrown before Commit, disposing the connection discards everything
            // written under it.
            IDbTransaction trans = null;
            try
            {
                // Collects only positive box weights. Together with the login company, it is the
                // sole gate for the later push, and it stays 0 when there are no boxes.
                decimal? sumWeight = 0;
                // For one login company the status is overridden below. That override also
                // suppresses the in-stock notification after the commit, because that notification
                // requires Status to equal Instock.
                expressModel.Status = ExpressStatus.Instock;
                if (userSession.LoginCompany == "大管家")
                {
                    expressModel.Status = "待入库";
                }
                // The timestamp is stored as a string in the server's current culture format.
                expressModel.StorageDate = DateTime.Now.ToString();  //入库时间默认当前，可修改。
                                                                     //去掉快递，前后空格
                if (!string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                {
                    expressModel.ExpressNO = expressModel.ExpressNO.Trim();
                }

                string sql = "";
                // UpdateExpressNO may rewrite the number. Every later step uses its returned
                // value, including the insert, the logs, the pushes and the waybill update.
                expressModel.ExpressNO = UpdateExpressNO(expressModel.ExpressNO, userSession);
                logger.Info("AcceptExpressData方法开始，传入参数：" + JsonConvert.SerializeObject(expressModel));
                logger.Info("AcceptExpressData方法开始，查询快递公司后：" + JsonConvert.SerializeObject(expressModel));
                // Starts as an empty model. When CustomerId is set, it is replaced by the query
                // result, which is null for an unknown id on platforms other than scan.
                CustomerModel _customer = new CustomerModel();
                // Defaults to small. One login company forces large for every parcel, whatever the
                // box sizes.
                expressModel.ExpressType = "小件货";
                if (userSession.LoginCompany == "dalsalix")
                {
                    expressModel.ExpressType = "大件货";
                }
                // A single qualifying box marks the whole parcel large, and nothing in the loop
                // sets it back to small.
                if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
                {
                    foreach (ExpressVModel model in expressModel.VolumeCollection)
                    {
                        if (model.Length > (decimal)min && model.Width > (decimal)min && model.Height > (decimal)min)
                        {
                            // All three values are non-null here because each passed the > min
                            // test. After the ascending sort, array[1] and array[2] are the two
                            // largest sides.
                            decimal?[] array = { model.Length, model.Width, model.Height };
                            Array.Sort(array);
                            if (array[2] > (decimal)max && array[1] > (decimal)max)
                            {
                                expressModel.ExpressType = "大件货";
                            }
                        }
                    }
                }
                // For two login companies, StockId is resolved through QueryStockId, with null
                // treated as 0 before the conversion.
                if (userSession.LoginCompany == "jalvera" || userSession.LoginCompany == "obmedor") //这两家的空间是简单实现的。
                {
                    expressModel.StockId = expressModel.StockId ?? 0;
                    expressModel.StockId = WayBillDALHelper.QueryStockId(userSession, Convert.ToInt64(expressModel.StockId));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    // The customer lookup runs inside the transaction. A found customer supplies
                    // CompanyId from its Company and Marks from its Number.
                    if (expressModel.CustomerId != null && expressModel.CustomerId > 0)
                    {
                        //查询公司id
                        string sqlCustomer = string.Format(@"select FNUMBER Number, FOPENID as OpenId,FCLIENTID as ClientId,FCOMPANY as Company,FForbidStatus ForbidStatus from T_BD_CUSTOMER where FID=@Id");
                        _customer = conn.Query<CustomerModel>(sqlCustomer, new { Id = expressModel.CustomerId }, trans, true).FirstOrDefault();
                        if (_customer != null)
                        {
                            if (userSession != null && (userSession.LoginCompany == "gartemex" || userSession.LoginCompany == "lorrevik"))
                            {
                                //添加禁用校验
                                if (_customer.ForbidStatus == "1")
                                {
                                    // This throws before anything is inserted, so nothing is
                                    // written, and the exception reaches the caller through the
                                    // catch block.
                                    throw new Exception("该客户已被禁用，无法入库！");
                                }
                            }

                            // If this yields 0 or less, the fallback below replaces it with the
                            // head company id.
                            expressModel.CompanyId = Convert.ToInt32(_customer.Company);
                            expressModel.Marks = _customer.Number;
                        }
                        // An unknown customer id is rejected only when platform is scan. Other
                        // platforms continue, and CompanyId falls back to the head company.
                        if (expressModel.platform != null && expressModel.platform == "scan" && _customer == null)
                        {
                            throw new Exception("该客户ID不存在！");
                        }

                    }

                    if (expressModel.CompanyId == null || expressModel.CompanyId <= 0)
                    {
                        expressModel.CompanyId = CommonCache.GetHeadCompanyId();
                    }
                    // GetSearchFormate supplies the column clause and the value clause. The
                    // statement is executed with expressModel as the parameter object, so every
                    // placeholder in InsertValue must match a property of the model.
                    SearchFormateModel check = CommonFunctionHelper.GetSearchFormate<ExpressModel>(expressModel);
                    if (check == null) throw new Exception("插入内容不能为空！");
                    sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", check.InsertField, check.InsertValue);
                    // SCOPE_IDENTITY returns the id of the row inserted in this batch. If no value
                    // comes back, id is 0, result stays false and the box handling is skipped.
                    int id = conn.QueryFirstOrDefault<int>(sql, expressModel, trans);
                    result = id > 0 ? true : false;
                    if (result)
                    {
                        //添加快递信息到acs
                        if (userSession.LoginCompany == "alrania")
                            EvmedorDALHelper.InsertPushData(id, expressModel.ExpressNO, "", trans, conn);
                        if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
                        {
                            // Weight and Volume are reset and rebuilt from the boxes, so totals
                            // sent by the caller are discarded whenever boxes exist. The header
                            // row has already been inserted, so these rebuilt totals do not reach
                            // that insert.
                            expressModel.Weight = 0;
                            expressModel.Volume = 0;
                            List<ExpressVModel> kind = new List<ExpressVModel>();
                            foreach (ExpressVModel model in expressModel.VolumeCollection)
                            {
                                model.ExpressId = id;
                                // Only boxes with all five values (width, weight, quantity, height
                                // and length) get a computed volume and are inserted. A box
                                // missing any of them keeps the Volume it arrived with, and its
                                // positive weight and volume are still added to the totals below.
                                if (model.Width != null && model.Weight != null && model.QTY != null && model.Height != null && model.Length != null)
                                {
                                    decimal? dw = (decimal)model.Width / kggd;
                                    decimal? dl = (decimal)model.Length / kggd;
                                    decimal? dh = (decimal)model.Height / kggd;
                                    model.Volume = dw * dl * dh;

                                    //解决体积进位问题
                                    int carry_digits = 3;
                                    // Math.Round on decimal rounds half to even. For example,
                                    // 0.0625 becomes 0.062 at 3 places and 0.06 at 2.
                                    if (userSession.LoginCompany == "jalvera")
                                    {
                                        carry_digits = 2;
                                    }
                                    // Volume is rounded per box before summing, to 3 places, or 2
                                    // for jalvera; the parcel total is the sum of rounded values.
                                    model.Volume = Math.Round(Convert.ToDecimal(model.Volume), carry_digits); //解决精度问题
                                    kind.Add(model);
                                }
                                // Weights and volumes are summed once per box, without multiplying
                                // by QTY. A null weight fails the > 0 test and adds nothing.
                                if (model.Weight > 0)
                                {
                                    expressModel.Weight = expressModel.Weight + model.Weight;
                                    sumWeight = sumWeight + model.Weight;
                                }
                                if (model.Volume > 0)
                                {
                                    expressModel.Volume = expressModel.Volume + model.Volume;
                                }
                            }
                            if (kind != null && kind.Count > 0)
                            {
                                // Dapper runs this statement once for each element of kind, inside
                                // the transaction.
                                sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS_V(FEXPRESSID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME) 
                                                                   values (@ExpressId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume);");
                                // Only the boxes collected in kind are inserted.
                                conn.Execute(sql, kind, trans);
                            }
                        }
                    }
                    // The log entry is written before Commit and even when result is false, in
                    // which case BillId is 0.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = expressModel.CreaterId,
                        BillId = Convert.ToInt32(id),
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.AddExpress,
                        Contents = string.Format("新增到货快递{0}，并入库", expressModel.ExpressNO),
                        JsonData = "",
                        Remarks = userSession.LoginType
                    }, conn, null);
                    trans.Commit();
                    logger.Info("AcceptExpressData 方法参数：" + JsonConvert.SerializeObject(expressModel));
                    // After the commit, result is set to true, so the method returns true whenever
                    // no exception is thrown.
                    result = true;
                    //更新运单包裹数，更新运单体积总数量
                    UpdateExpressVolumeStatistics(id);
                    // The steps from here run after the commit. If any of them throws, the
                    // exception reaches the caller even though the parcel is already saved.
                    if (userSession.LoginCompany == "EMS")
                    {
                        GouZoonDALHelper.CreateDeliveryPackage(expressModel);
                    }
                    // The in-stock notifications need both a positive CustomerId and Instock
                    // status. _customer is passed as found, which can be null for an unknown id on
                    // platforms other than scan.
                    if (expressModel.CustomerId != null && expressModel.CustomerId > 0 && expressModel.Status == ExpressStatus.Instock)//通知后台到货快递
                    {
                        InStockPushMessage(expressModel, _customer, userSession);

                        //根据快递客户上微信通知
                        WxPushRpaHelper.CreateTask(WxPushRpaTemplate.PackImportTemplatePush(expressModel), id.ToString(), "PackImport", expressModel.CustomerId, "WX_SEND", true);
                    }
                }
                //悟空推送待发货
                int wuKongResult = 100;
                // Only dalsalix parcels with a positive total box weight are pushed; 100 is what
                // gets logged when no push is made.
                if (sumWeight > 0 && userSession.LoginCompany == "dalsalix")
                {
                    WuKongPushData wukongdata = new WuKongPushData();
                    wukongdata.customerid = expressModel.CustomerId;
                    wukongdata.expressno = expressModel.ExpressNO;
                    wukongdata.status = "已入库";
                    var weightapi = JsonConvert.SerializeObject(wukongdata);
                    // WuKongDALHelper.InsertPushData's integer result is kept only for the log
                    // line below.
                    wuKongResult = WuKongDALHelper.InsertPushData(weightapi, "入库", expressModel.ExpressNO, expressModel.CompanyId.ToString());
                }

                logger.Info("方法AcceptExpressData，1253行代码添加快递,看信息。Weight：" + sumWeight + ";WukongReuslt:" + wuKongResult + ";ExpressNO" + expressModel.ExpressNO + ";CompanyId" + expressModel.CompanyId + ";userSession.LoginCompany=" + userSession.LoginCompany);
                // This runs last, using the possibly rewritten number, and is skipped if any
                // earlier step throws.
                WayBillDALHelper.updateWayBill(expressModel.ExpressNO);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Rounds a positive value up to the next whole number by inspecting its string form. For
        /// example, 3.2 has fraction part "2", which is above 0, so it becomes 3 + 1 = 4, while
        /// 3.00 has fraction "00" and stays 3.00. Zero, negative and null values pass through
        /// unchanged. If the current culture's decimal separator is not '.', no dot is found and
        /// the value is also returned unchanged.
        /// </summary>
        public static decimal? carry(decimal? value)
        {
            if (value > 0)
            {
                string NumberValue = value.ToString();
                //获取小数点的下标
                if (NumberValue.LastIndexOf(".") > -1)
                {
                    if (Transformation.ToInt(NumberValue.Split('.')[1]) > 0)
                    {
                        value = Transformation.ToInt(NumberValue.Split('.')[0]) + 1;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Resolves fileName under photoPath and throws ArgumentException when the result leaves
        /// that folder or names the folder itself, for example a number containing "..\" that
        /// resolves above Image. The separator is appended first so that a sibling folder such as
        /// ImageX cannot pass the case-insensitive prefix check.
        /// </summary>
        private static string GetImageFilePath(string photoPath, string fileName)
        {
            string basePath = Path.GetFullPath(photoPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || fullPath.Length == basePath.Length)
            {
                throw new ArgumentException("快递单号不合法");
            }
            return fullPath;
        }

        /// <summary>
        /// 到货快递推送
        /// </summary>
        /// <param name="expressModel"></param>
        /// <returns></returns>
        public static string AcceptDataEnt(ExpressModel expressModel)
        {
            // Posts the token, the number and the box list as JSON. The reply is parsed into a
            // JObject, so a reply that is not JSON throws, and otherwise the method returns an
            // empty string whatever the reply says.
            string url = "https://ent.group-hub.example/api/Express/AcceptData";
            string ContentType = "application/json";

            //发送到集团服务器的json
            var acceptModel = new { expressModel.Token, expressModel.ExpressNO, expressModel.VolumeCollection };
            string acceptJson = JsonConvert.SerializeObject(acceptModel);

            var result = CommonFun.HttpPostData(url, acceptJson, Encoding.UTF8, ContentType, null);
            JObject jobject = JsonConvert.DeserializeObject<JObject>(result);
            return "";
        }

        public static HttpResponseModel AcceptImage(ExpressModel expressModel)
        {
            // code starts at 1 and becomes 0 only when the image row insert affects a row. Every
            // other path, including exceptions, returns 1 with a message.
            var result = new HttpResponseModel();
            result.code = 1;
            try
            {
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " 开始存文件");
                string PhotoPath = HttpContext.Current.Server.MapPath("~/Image/");
                // The number is embedded in the file name, which is why GetImageFilePath checks
                // the resolved path. The timestamp runs to hundredths of a second, so repeated
                // uploads for the same number get distinct names unless they fall in the same
                // hundredth.
                string filename = string.Format("XC_{0}_{1}.png", expressModel.ExpressNO, DateTime.Now.ToString("yyyyMMddHHmmssff"));//快递单号 正则匹配 区分是 二维码还是 单号 暂时取值
                string filePath = GetImageFilePath(PhotoPath, filename);
                //生成图片
                System.Drawing.Bitmap bit = CommonFunctionDALHelper.ImageBase64ConvertBitMap(expressModel.ExpressImage);

                // Decoding happens before the folder check, so if decoding throws, nothing is
                // written locally.
                if (!Directory.Exists(PhotoPath))
                {
                    Directory.CreateDirectory(PhotoPath);
                }
                bit.Save(filePath);
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " 文件存完，开始上传oss");
                //上传到Oss上
                OSSHelper.PutObject(filename, filePath);
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " oss上传完成");
                //上传完成后，把本地的图片删除
                fileoperate.DeleteFile(filePath);
                // The upload and the local delete happen before the parcel lookup. An unknown
                // number therefore still leaves the image in object storage, with no row pointing
                // to it.
                long id = 0;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    sql = "select FId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO =@ExpressNO";
                    // A null number is queried as an empty string. When no row matches, the result
                    // is 0, the method returns code 1 with a not-found message, and the statistics
                    // update is skipped.
                    id = conn.QueryFirstOrDefault<long>(sql, new { ExpressNO = expressModel.ExpressNO ?? "" });
                    if (id <= 0)
                    {
                        result.msg = string.Format("快递单号{0}不存在", expressModel.ExpressNO);
                        return result;
                    }

                    // INSERT…SELECT with only parameters and constants inserts exactly one row
                    // unless it throws. The creator is fixed at '0' and the date comes from the
                    // database server.
                    sql = @"insert T_SAL_DELIVERYEXPRESS_I (FEXPRESSID, FEXPRESSNO, FIMAGEURI, FCREATERID, FCREATEDATE) select @ExpressId, @ExpressNO, @ImageUri, '0', getdate() ";
                    int existId = conn.Execute(sql, new { ExpressId = id, ExpressNO = expressModel.ExpressNO ?? "", ImageUri = (OSSHelper.GetUrl() + filename).Trim() });
                    logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " oss保存完成");
                    if (existId > 0)
                    {

                        result.msg = "上传成功";
                        result.code = 0;
                    }
                    else
                    {
                        // The base64 payload is swapped for a short marker before the model is
                        // logged, so the error log does not hold the whole image.
                        if (!string.IsNullOrWhiteSpace(expressModel.ExpressImage))
                        {
                            expressModel.ExpressImage = "有图片";
                        }
                        logger.Error("上传失败！上传参数：" + StringUtils.JsonToString(expressModel));
                        result.msg = "上传失败";
                    }
                }
                // This runs after the connection is disposed, and also after a failed insert, as
                // long as the parcel was found.
                UpdateExpressImageCountStatistics(id);
            }
            catch (Exception ex)
            {
                result.msg = "服务器发生错误" + ex.Message;
            }
            logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " 返回API层");
            return result;
        }

        /// <summary>
        /// 库内拍照上传
        /// OCR接口服务
        /// </summary>
        /// <param name="expressModel"></param>
        /// <returns></returns>
        public static HttpResponseModel AcceptImageByOCR(ExpressModel expressModel)
        {
            // Follows the same flow as AcceptImage with an OCR_ file prefix. It also binds a
            // customer to the parcel when the parcel has none.
            var result = new HttpResponseModel();
            result.code = 1;
            try
            {

                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " 开始存文件");
                string PhotoPath = HttpContext.Current.Server.MapPath("~/Image/");
                string filename = string.Format("OCR_{0}_{1}.png", expressModel.ExpressNO, DateTime.Now.ToString("yyyyMMddHHmmssff"));//快递单号 正则匹配 区分是 二维码还是 单号 暂时取值
                string filePath = GetImageFilePath(PhotoPath, filename);
                //生成图片
                System.Drawing.Bitmap bit = CommonFunctionDALHelper.ImageBase64ConvertBitMap(expressModel.ExpressImage);

                if (!Directory.Exists(PhotoPath))
                {
                    Directory.CreateDirectory(PhotoPath);
                }
                bit.Save(filePath);
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " 文件存完，开始上传oss");
                //上传到Oss上
                OSSHelper.PutObject( filename, filePath);
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " oss上传完成");
                //上传完成后，把本地的图片删除
                fileoperate.DeleteFile(filePath);
                long id = 0;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    //OCR更改客户功能
                    sql = string.Format("select FId Id,FCUSTOMERID CustomerId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO =@ExpressNO;" , expressModel.ExpressNO);
                    // Id and CustomerId are mapped onto a new ExpressModel. A missing row gives
                    // null, which is handled just below.
                    var _exp = conn.QueryFirstOrDefault<ExpressModel>(sql,new { @ExpressNO = expressModel.ExpressNO });
                    if (_exp == null || _exp.Id <= 0)
                    {
                        result.msg = string.Format("快递单号{0}不存在", expressModel.ExpressNO);
                        return result;
                    }
                    id = StringHelper.ToLong(_exp.Id);

                    #region 根据客户编号更改 OCR功能，解使之OCR方式做快递客户绑定
                    // Binding happens only when a CustomerNumber is given and the parcel has no
                    // positive customer, so an existing customer is never overwritten.
                    if (!string.IsNullOrWhiteSpace(expressModel.CustomerNumber) && (_exp.CustomerId == null || _exp.CustomerId <= 0))
                    {
                        //查询客户ID
                        sql = string.Format("select FId from T_BD_CUSTOMER where FNUMBER =@CustomerNumber or FID= TRY_CAST(@CustomerNumber AS INT)",expressModel.CustomerNumber);
                        long customerId = conn.QueryFirstOrDefault<long>(sql, new { @CustomerNumber = expressModel.CustomerNumber });
                        //查询到 则赋值客户字段
                        if (customerId > 0)
                        {
                            // Updates every parcel row with this number. There is no transaction,
                            // so the binding stays even if the image insert below fails.
                            sql = string.Format(@"update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=@CustomerId where FEXPRESSNO =@ExpressNO"); 
                            int wares = conn.Execute(sql, new { @ExpressNO = expressModel.ExpressNO, CustomerId= customerId });
                        }
                    }
                    #endregion
                    sql = @"insert T_SAL_DELIVERYEXPRESS_I (FEXPRESSID, FEXPRESSNO, FIMAGEURI, FCREATERID, FCREATEDATE) select @ExpressId, @ExpressNO, @ImageUri, '0', getdate() ";
                    // Records the image against the id from the lookup, with the same fixed
                    // creator and server date as in AcceptImage.
                    int existId = conn.Execute(sql, new { ExpressId = id, ExpressNO = expressModel.ExpressNO ?? "", ImageUri = (OSSHelper.GetUrl() + filename).Trim() });
                    logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " oss保存完成");
                    if (existId > 0)
                    {

                        result.msg = "上传成功";
                        result.code = 0;
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(expressModel.ExpressImage))
                        {
                            expressModel.ExpressImage = "有图片";
                        }
                        logger.Error("上传失败！上传参数：" + StringUtils.JsonToString(expressModel));
                        result.msg = "上传失败";
                    }
                }
                // Like AcceptImage, this runs whenever the parcel was found, whether or not the
                // image row was inserted.
                UpdateExpressImageCountStatistics(id);
            }
            catch (Exception ex)
            {
                result.msg = "服务器发生错误" + ex.Message;
            }
            logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " 返回API层");
            return result;
        }

        /// <summary>
        /// 上传图片到泰丰
        /// </summary>
        /// <param name="expressModel"></param>
        /// <returns></returns>
        public static HttpResponseModel AcceptImageENT(ExpressModel expressModel)
        {
            // code is set to 1 at the start and is never changed in this method, so callers can
            // tell the outcomes apart only by msg.
            var result = new HttpResponseModel();
            result.code = 1;
            try
            {
                // An in-stock parcel with a positive customer is not forwarded and returns that
                // message. Parcels that are not found, or have no customer, are posted.
                var model = QueryExpress(new ExpressModel() { ExpressNO = expressModel.ExpressNO, Status = ExpressStatus.Instock }, null);
                if (model != null && model.Count > 0)
                {
                    if (model[0].CustomerId != null && model[0].CustomerId > 0)
                    {
                        result.msg = "该快递归属于恒远，不需要同步到泰丰";
                        return result;
                    }
                }
                string url = "https://ent.group-hub.example/api/Express/AcceptImage";
                string ContentType = "application/json";

                //发送到集团服务器的json
                var acceptModel = new { expressModel.Token, expressModel.ExpressNO, expressModel.ExpressImage };
                string acceptJson = JsonConvert.SerializeObject(acceptModel);

                // The response is not inspected, and the method returns with no message whether
                // the post succeeds or not. Exceptions become an error message instead of
                // propagating.
                var r = CommonFun.HttpPostData(url, acceptJson, Encoding.UTF8, ContentType, null);
                return result;
            }
            catch (Exception ex)
            {
                result.msg = "服务器发生错误" + ex.Message;
                return result;
            }
        }
    }
}
