/*
 * Registers an incoming parcel and handles its in-stock follow-ups. AddExpress normalises the
 * tracking number and sends a known number that is still waiting for stock to ModifyExpress.
 * Otherwise it resolves customer, company and warehouse, then inserts the header and its piece
 * rows, sets the goods type and writes the operation log in one transaction, and runs waybill
 * updates and notifications only after the commit. InStockPushMessage sends a mini-program message
 * and a mobile push for the customer and swallows every failure. SDExpressPdfPrint reads a stored
 * parcel by number, cleans its weight and dimensions and returns the path of a generated face
 * sheet.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web.Caching;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {

		/// <summary>
		/// 添加快递
		/// </summary>
		/// <param name="expressModel"></param>
		/// <param name="userSession"></param>
		/// <returns></returns>
		public static bool AddExpress(ExpressModel expressModel, UserSession userSession)
		{
			// Thresholds for the large-goods test and the divisor applied to each dimension before
			// the volume is multiplied out; for example 50, 40 and 30 give 0.5 × 0.4 × 0.3 = 0.06.
			const int cubeMinLength = 20;
			const int cubeMaxLength = 30;
			const int volumeParam = 100;
			bool result = false;
			IDbTransaction tran = null;
			// Declared outside the try and summed only from positive piece weights; after the
			// commit it decides whether the 集豹 push is sent.
			decimal? weight = 0;
			string dis = "";
			try
            {
                #region model
                // Status, storage date and operator are set before anything else, so they are part
                // of the insert and of the in-stock check after the commit.
                expressModel.Status = ExpressStatus.Instock;
				expressModel.StorageDate = DateTime.Now.ToString();
				expressModel.StorageID = Transformation.ToInt(userSession.UserId);
				if (!string.IsNullOrWhiteSpace(expressModel.ExpressNO))
				{
					expressModel.ExpressNO = expressModel.ExpressNO.Trim();
				}
				SearchFormateModel searchFormateModel;
				int id = 0;
                weight = 0;
				string tableName = "";
				dis = "";
				#endregion
				#region   快递单号处理
				// The number is normalised before the duplicate lookup, so the check compares
				// against the form that gets stored.
				expressModel.ExpressNO = UpdateExpressNO(expressModel.ExpressNO, userSession);
				List<ExpressModel> expressList = QueryExpress(new ExpressModel()
				{
					ExpressNO = expressModel.ExpressNO
				});
				// An existing record may only be completed while it is Waitstock; any other status
				// counts as a duplicate. Its Id is copied onto the model and the pieces, and
				// ModifyExpress's result is returned, so nothing below runs.
				if (expressList != null && expressList.Count > 0)
				{
				    if (expressList[0].Status != ExpressStatus.Waitstock)
				    {
				        throw new Exception("快递单号重复！");
				    }
					expressModel.Id = expressList[0].Id;

					if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
					{
						foreach (var item in expressModel.VolumeCollection)
						{
							item.ExpressId = expressList[0].Id;
						}

                    }
					return ModifyExpress(expressModel, userSession);
				}
				#endregion
				#region 客户信息
				var customerEntity = new CustomerModel();

				// For two login companies a customer whose ForbidStatus is "1" blocks the
				// stock-in; otherwise the customer supplies the company and, except for 威达, the
				// Marks value.
				if (expressModel.CustomerId > 0)
				{
					customerEntity = CustomerDALHelper.QueryCustomer(new CustomerModel() { Id = expressModel.CustomerId }).FirstOrDefault();
					if (customerEntity != null)
					{
						if (userSession != null && (userSession.LoginCompany == "志通" || userSession.LoginCompany == "六象"))
						{
							if (customerEntity.ForbidStatus == "1")
							{
								throw new Exception("该客户已被禁用，无法入库！");
							}
						}
						expressModel.CompanyId = Convert.ToInt32(customerEntity.Company);
						if (userSession.LoginCompany != "威达")
							expressModel.Marks = customerEntity.Number;
					}
				}

				#endregion


				// A parcel without a positive company falls back to the head company from the
				// cache.
				if (expressModel.CompanyId == null || expressModel.CompanyId <= 0)
				{
					expressModel.CompanyId = CommonCache.GetHeadCompanyId();
				}
				// For 蓝翼 and 正奇 the stock id always goes through QueryStockId, with null treated
				// as 0. Other companies fill it only when it is missing: with several warehouses,
				// three login companies must pick one and the rest take the first; a single
				// warehouse is used directly; none leaves it unset.
				if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "正奇")
				{
					expressModel.StockId = expressModel.StockId == null ? 0 : expressModel.StockId;
					expressModel.StockId = WayBillDALHelper.QueryStockId(userSession, Convert.ToInt64(expressModel.StockId));
				}
				else if (expressModel.StockId == null || expressModel.StockId <= 0)
				{
					var warehouseList = WarehouseDALHelper.QueryWarehouse(new WarehouseModel() { CompanyId = Convert.ToInt32(userSession.Company) }, userSession).ToList();
					if (warehouseList != null)
					{
						if (warehouseList.Count > 1)
						{
							if (userSession.LoginCompany == "旭晨" || userSession.LoginCompany == "603" || userSession.LoginCompany == "利昇")
							{
								throw new Exception($"请选择仓库信息");
							}
							else
							{
								expressModel.StockId = warehouseList[0].Id;
							}
						}
						else if (warehouseList.Count == 1)
						{
							expressModel.StockId = warehouseList[0].Id;
						}
					}
				}

				// Quantities are refreshed from the pieces first; the header's own dimensions are
				// then cleared, because the per-piece sizes live in VolumeCollection.
				renewExpressQtyFromVolume(expressModel);
				expressModel.Width = null;
				expressModel.Height = null;
				expressModel.Length = null;

				// Builds the insert column and value lists from the model; a null result aborts
				// before any connection is opened.
				searchFormateModel = CommonFunctionHelper.GetSearchFormate<ExpressModel>(expressModel);
				if (searchFormateModel == null) throw new Exception("插入内容不能为空！");

				using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
				{
					if (conn.State == ConnectionState.Closed) conn.Open();
					// The header insert, piece rows, type update and operation log all share this
					// transaction and are committed together.
					tran = conn.BeginTransaction();
					var sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
					// SCOPE_IDENTITY returns the new row id; zero skips the piece block, but the
					// log and commit below still run.
					id = conn.QueryFirstOrDefault<int>(sql, expressModel, tran);
					result = id > 0;
					if (result)
					{
						#region 推送到同城云
						if (userSession.LoginCompany == "威达")
							EvmedorDALHelper.InsertPushData(id, expressModel.ExpressNO, "", tran, conn, null);
						#endregion
						#region 增加物流产品
						//判断快递重量、体积给个快递表中FEXPRESSTYPE字段更新默认类型
							expressModel.ExpressType = "小件货";
							// Null totals become 0 so the later additions do not stay null.
							if(expressModel.Weight ==null)
                            {
								expressModel.Weight = 0;
							}
							if(expressModel.Volume == null)
                            {
								expressModel.Volume = 0;
							}
							// With pieces present, the header totals are rebuilt from them, and
							// any detail rows already stored under the new id are deleted first.
							if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
							{
                                expressModel.Volume = 0;
                                expressModel.Weight = 0;
                                //开始删除原始数据
                                sql = string.Format(@"delete T_SAL_DELIVERYEXPRESS_V where FEXPRESSID=@ExpressId;");
								conn.Execute(sql, new { ExpressId = id }, tran);

								List<ExpressVModel> ex = new List<ExpressVModel>();
								foreach (var item in expressModel.VolumeCollection)
								{
									// Large goods need every side above 20 and, after an ascending
									// sort, the two largest above 30. For example 25×35×40 sorts
									// to 25, 35, 40, so it is 大件货, while 25×25×40 stays 小件货.
									if (item.Length > cubeMinLength &&
										item.Width > cubeMinLength &&
										item.Height > cubeMinLength)
									{
										var volumeArr = new decimal?[] { item.Length, item.Width, item.Height };
										Array.Sort(volumeArr);
										if (volumeArr[2] > cubeMaxLength && volumeArr[1] > cubeMaxLength)
										{
											expressModel.ExpressType = "大件货";
										}
									}
									item.ExpressId = id;
									// Only pieces with width, length, height, weight and quantity
									// all set get a computed volume and go into the detail insert.
									// Volume is rounded to 3 decimals, or 2 for 蓝翼; for example
									// 0.06125 becomes 0.061 or 0.06.
									if (item.Width.HasValue && item.Weight.HasValue && item.QTY.HasValue && item.Height.HasValue && item.Length.HasValue)
									{
										item.Volume = (item.Width / volumeParam * (item.Length / volumeParam) * (item.Height / volumeParam));
										int num = 3;
										if (userSession.LoginCompany == "蓝翼")
										{
											num = 2;
										}
										item.Volume = Math.Round(item.Volume.Value, num);
										ex.Add(item);
									}
									// Weight and volume are still summed for pieces left out of
									// ex, as long as the value is positive.
									if (item.Weight > 0)
									{
										expressModel.Weight = expressModel.Weight + item.Weight;
										weight = weight + item.Weight;
									}
									if (item.Volume > 0)
									{
										expressModel.Volume = expressModel.Volume + item.Volume;
									}
								}
								expressModel.Weight = expressModel.Weight ?? 0;
								expressModel.Volume = expressModel.Volume ?? 0;

								if (ex != null && ex.Count > 0)
								{
									// For 大管家 the detail rows are not written when both totals
									// came out zero.
									if (userSession != null && (userSession.LoginCompany == "大管家") && expressModel.Weight == 0 && expressModel.Volume == 0)
									{
										//不添加数据
									}
									else
									{
										//批量增加明细
										sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS_V(FEXPRESSID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME)
                                                                   values (@ExpressId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume);");
										// This inserts only the items collected in ex.
										conn.Execute(sql, ex, tran);
									}
								}
							}


							// 集豹 parcels are always classed as large goods, whatever their sizes.
							if (userSession.LoginCompany == "集豹")
							{
								expressModel.ExpressType = "大件货";
							}
							// ExpressType was set to a non-empty value at the start of this block,
							// so the type update runs whenever the block is reached.
							if (!string.IsNullOrWhiteSpace(expressModel.ExpressType))
							{
								conn.Execute("update T_SAL_DELIVERYEXPRESS set FEXPRESSTYPE=@ExpressType where FId=@Id", new { expressModel.ExpressType, Id = id }, tran);
							}

							if (tableName == "ZSH")
                            {
								string dic = "ZS" + string.Format("{0:D7}", id);
								conn.Execute("update T_SAL_DELIVERYEXPRESS set FEXPRESSNO=@ExpressNo where FId=@Id", new { ExpressNo = dic, Id = id }, tran);
							}
						#endregion
					}
						#region 增加操作日志
						// The log uses the same connection and transaction, so it rolls back
						// together with the insert; JsonData captures the model with its
						// recalculated totals.
						CommonDALHelper.WriteOperateLog(
							   new OperationLogModel
							   {
								   UserId = userSession != null && userSession.UserId > 0 ? userSession.UserId : 0,
								   BillId = id,
								   TableName = DBTableName.DeliveryExpress,
								   OperateDate = DateTime.Now.ToString(),
								   OperateType = OperationLogType.AddExpress,
								   Contents = $"新增到货快递{expressModel.ExpressNO}，并入库",
								   JsonData = JsonConvert.SerializeObject(expressModel),
								   Remarks = ""
							   }, conn, tran);
						#endregion
						// Calls after the commit run outside the transaction, so an exception from
						// them reaches the caller without undoing the stored parcel.
						tran.Commit();
						result = true;
						expressModel.Id = id;
						if(userSession.LoginCompany == "EMS")
                        {
							
							// EMS logins also create a delivery package from the model, which now
							// carries the new Id.
							GouZoonDALHelper.CreateDeliveryPackage(expressModel);

						}

                        // Pushes the new parcel's volume to the waybill and refreshes the volume
                        // statistics, both keyed by the new id.
                        UpdateExpressVolumeToWaybill(id, userSession);
						UpdateExpressVolumeStatistics(id);

						// Notifications are sent only for parcels linked to a customer and still
						// in Instock status.
						if (expressModel.CustomerId > 0 && expressModel.Status == ExpressStatus.Instock)
						{
							InStockPushMessage(expressModel, customerEntity, userSession); // 入库消息推送
							logger.Info($"{expressModel.Id}创建任务1");
							string msg = WxPushRpaTemplate.PackImportTemplatePush(expressModel);
							WxPushRpaHelper.CreateTask(msg, expressModel.Id.ToString(), "PackImport", expressModel.CustomerId, "WX_SEND", true, null);
						}

				}
				// 100 is what the log shows when no push was attempted.
				int wuKongResult = 100;
				// The 集豹 push is sent only when at least one piece had a positive weight.
				if (weight > 0 && userSession.LoginCompany == "集豹")
				{
					WuKongPushData wk = new WuKongPushData();
					wk.customerid = expressModel.CustomerId;
					wk.expressno = expressModel.ExpressNO;
					wk.status = "已入库";
					var data = JsonConvert.SerializeObject(wk);
					wuKongResult =WuKongDALHelper.InsertPushData(data,"入库",expressModel.ExpressNO,expressModel.CompanyId.ToString());

				}
				logger.Info($"方法AddExpress，代码935行添加快递,看信息。Weight：" + weight+ ";WukongReuslt:" + wuKongResult + ";ExpressNO"+ expressModel.ExpressNO + ";CompanyId"+ expressModel.CompanyId+ ";userSession.LoginCompany=" +userSession.LoginCompany);
				// Updates the related waybill by tracking number after every successful path
				// through this method.
				WayBillDALHelper.updateWayBill(expressModel.ExpressNO);
				string connectedString = ConfigurationManager.AppSettings["ConnectString"];
				if (connectedString.LastIndexOf("YCWL") > -1 || connectedString.LastIndexOf("ZQZN") > -1)
				{
					string shortName = "";
					if (expressModel.CompanyId != null)
					{

						DataTable dataTable = ToolClass.SqlHelper.Query("select FShortName from T_BD_COMPANY where FID=" + expressModel.CompanyId).Tables[0];
						if (dataTable != null && dataTable.Rows.Count > 0)
						{
							var str = dataTable.Rows[0]["FShortName"];
							shortName = str != null ? str.ToString() : "";

						}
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
		/// 入库通知
		/// </summary>
		public static void InStockPushMessage(ExpressModel expressModel, CustomerModel CustomerInfo,UserSession userSession)
		{
			// The whole body sits in a try with an empty catch, so a notification failure never
			// reaches AddExpress.
			try
			{
				logger.Info("入库单号：" + expressModel.ExpressNO);
				// Replaces the passed customer with only the contact columns it selects; if no row
				// is found, CustomerInfo becomes null, the next line throws, and the catch hides
				// it.
				if (expressModel.CustomerId != null && expressModel.CustomerId > 0 && expressModel.Status == ExpressStatus.Instock)
				{
					using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
					{
						var querysql = string.Format("select FOPENID as OpenId,FCLIENTID as ClientId,FCOMPANY as Company,FEMAIL as Email,FNUMBER Number from T_BD_CUSTOMER where FID=@Id");
						CustomerInfo = conn.Query<CustomerModel>(querysql, new { Id = expressModel.CustomerId }, null, true).FirstOrDefault();

					}
				}


				logger.Info("openid是：" + CustomerInfo.OpenId + expressModel.ExpressNO);
				// The mini-program message needs an OpenId; volume and weight are sent as text and
				// are zeroed when the company short name is 鑫宏.
				if (!string.IsNullOrWhiteSpace(CustomerInfo.OpenId))
				{
					logger.Info("增加快递入库推送，参数：" + Library.StringUtils.JsonToString(expressModel));
					var model = new AppletMessageModel();
					model.Token = expressModel.Token;
					model.Email = CustomerInfo.Email;
					model.openid = CustomerInfo.OpenId;
					model.Marks = CustomerInfo.Number;
					model.templateId = "YOUR_TEMPLATE_ID";
					model.ExpressNO = expressModel.ExpressNO;
					model.Volume = expressModel.Volume.ToString();
					model.Weight = expressModel.Weight.ToString();
					model.Remarks = expressModel.Remarks;
					model.OperationDate = System.DateTime.Now.ToString();
					model.Status = ExpressStatus.Instock;
					// The company short name comes from the cache, keyed by the customer's
					// company.
					var companyInfo = CommonCache.GetCompanyInfo(CustomerInfo.Company);
					model.CompanyName = companyInfo.ShortName;
					if (model.CompanyName == "鑫宏")
					{
						model.Volume = "0";
						model.Weight = "0";
					}
					AppletMessageDALHelper.AddPushMessage(model, userSession);

				}

				//  发送移动端消息推送
				if (!string.IsNullOrWhiteSpace(CustomerInfo.ClientId) && CustomerInfo.ClientId != "null")
				{
					var model = new AppletMessageModel();
					model.ClientId = CustomerInfo.ClientId;
					model.Title = "快递入库通知";
					model.Boby = $"您的快递包裹{expressModel.ExpressNO}入库成功。";
					var result = getuiAPi.GeTuiPushToSingle(model);
				}
			}
			catch
			{

			}
		}

		#region 新入库pdf打印
		/// <summary>
		/// Reads the parcel by number, clears near-zero values, rounds the rest and returns the
		/// path of the generated face sheet.
		/// </summary>
		public static string SDExpressPdfPrint(ExpressModel expressModel)
		{
			SDExpressPrint expPrint = new SDExpressPrint();
			using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
			{
				// The left join can return one row per piece, and QueryFirstOrDefault keeps only
				// the first; a parcel with no pieces gets null dimensions, which become zero
				// below.
				var sql = string.Format(@"select a.FEXPRESSNO as ExpressNO,a.FWEIGHT as Weight ,a.FID Id,a.FCUSTOMERID as CustomerId,b.FLENGTH as length,b.FWIDTH as width,b.FHEIGHT as height from T_SAL_DELIVERYEXPRESS a left join T_SAL_DELIVERYEXPRESS_V b ON b.FEXPRESSID = a.FID  where FEXPRESSNO=@ExpressNO");
				expPrint = conn.QueryFirstOrDefault<SDExpressPrint>(sql, new { ExpressNO = expressModel.ExpressNO });
				if (expPrint == null)
				{
					throw new Exception("没有这个快递");
				}
				// Null values and values smaller than 0.00001 in magnitude become zero; others are
				// rounded to two decimals, for example 1.236 becomes 1.24.
				decimal minValue = 0.00001m;
				expPrint.Weight = expPrint.Weight != null ? Math.Abs(expPrint.Weight.Value) < minValue ? decimal.Zero : Math.Round(expPrint.Weight.Value, 2) : decimal.Zero;
				expPrint.Length = expPrint.Length != null ? Math.Abs(expPrint.Length.Value) < minValue ? decimal.Zero : Math.Round(expPrint.Length.Value, 2) : decimal.Zero;
				expPrint.Width = expPrint.Width != null ? Math.Abs(expPrint.Width.Value) < minValue ? decimal.Zero : Math.Round(expPrint.Width.Value, 2) : decimal.Zero;
				expPrint.Height = expPrint.Height != null ? Math.Abs(expPrint.Height.Value) < minValue ? decimal.Zero : Math.Round(expPrint.Height.Value, 2) : decimal.Zero;
				try
				{
					using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
					{
						string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
						string rootPath = $"{exportFilePath}\\{ExportFilePath.ExportPath}";

						// Old files under the export directory are cleaned up before the new sheet
						// is written.
						ExcelHeper.DeleteSpecialDirectoryData(rootPath, 5);

						string fileName = expPrint.ExpressNo + $"-{DateTime.Now.ToString("yyyyMMddHHmmss")}.pdf";
						// The generator writes the sheet from expPrint using the stream and
						// returns the full path, which is returned to the caller as is.
						string completePath = ExcelHeper.SDPrintWayBillFaceSheet(ms, expPrint);

						return completePath;
					}
					
				}
				#region 捕获异常
				catch (Exception ex)
				{
					throw ex;
				}
				#endregion

			}

		}
		#endregion
	}
}
