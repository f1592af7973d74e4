/*
 * Handles group-buy waybills: loading the member waybills of a combined shipment, reversing the
 * receipts that paid for them, and updating a waybill's payment fields.
 * CancelReceiptAndWriteOffForGroup first calls QueryGroupWayBillDetailForWriteOffById to find the
 * member waybills. It then loads their paid, not-yet-cancelled receipts and checks every receipt
 * before changing any of them. Only when all checks pass does it de-audit each receipt and mark it
 * cancelled in T_AR_RECEIPT. UpdateWayBillFeeGroupInfo is separate and writes the payment date,
 * remarks and paid flag onto the fee rows of one waybill.
 */
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Quartz.Util;
using System;
using System.Collections.Generic;
using System.Data;
using Quartz.Impl.Triggers;
using System.Linq;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Text;
using System.CodeDom.Compiler;

namespace MIROVIA.Services.LY.DAL
{
	public partial class WayBillDALHelper
	{
		#region 反核销
		/// <summary>
		/// 团购反核销
		/// </summary>
		public static string CancelReceiptAndWriteOffForGroup(ReceiptModel receiptModel, UserSession oUserSession)
		{
			string strMsg = "";



			// The incoming Id is used as the combine number, so this returns every member waybill
			// of the group.
			var data = QueryGroupWayBillDetailForWriteOffById(receiptModel.Id.ToStr(""));
			var lstArr = data.AsEnumerable().Select(r => r["id"].ToStr("")).ToList();


			if (data == null || data.Rows.Count == 0) return "没有数据";

			// Only fee rows marked paid whose receipt is still uncancelled are kept; the filter on
			// ar in the where clause drops rows with no matching receipt. A customer can appear on
			// several rows.
			var sql1 = @"select swr.FRECEIPTID,
                                    swf.FCUSTOMERID,
                                    swf.FTOTALAMOUNT,
                                    bc.fCurrencyid,
                                  CONCAT(bc.fname, ' (',bc.fid,')') as CustomerInfo
                                from T_SAL_WAYBILL_R swr
                                left join T_SAL_WAYBILL_FEE swf on swf.FWAYBILLID = swr.FWAYBILLID
								left join T_BD_CUSTOMER bc on bc.fid=swf.FCUSTOMERID
                                left join T_AR_RECEIPT ar on ar.fid=swr.FRECEIPTID
                               where swr.FWAYBILLID in @Ids and swf.FPAYMENTSTATUS = '已付款' and ar.FCANCELSTATUS='0'";
			var dt = new DataTable();
			// Dapper expands the Ids list in the "in @Ids" clause into one parameter per waybill
			// id.
			using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
			using (var reader = cnn.ExecuteReader(sql1, new { Ids = lstArr }))
			{
				dt.Load(reader);
			}

			if (dt == null || dt.Rows.Count == 0) return "没有核销数据";

			StringBuilder strBuf = new StringBuilder();

			List<ReceiptModel> lstReceiptModel = new List<ReceiptModel>();
			Dictionary<string, decimal> remainingByCustomer = new Dictionary<string, decimal>();


			foreach (DataRow row in dt.Rows)
			{
				// The caller's receiptModel is overwritten row by row, so after the call its Id
				// holds the last row's receipt id. FormNO "group" is what QueryWaterList receives.
				receiptModel.Amount = row["FTOTALAMOUNT"].ToDecimal();
				receiptModel.CustomerId = row["FCUSTOMERID"].ToLong();
				receiptModel.CurrencyId = row["fCurrencyid"].ToLong();
				receiptModel.FormNO = "group";
				receiptModel.Id = row["FRECEIPTID"].ToLong();

				//对于支付宝微信充值记录不支持反审核
				if (receiptModel.Amount == 0)
				{
					strBuf.AppendLine("客户[" + row["CustomerInfo"].ToStr("") + "]反审核的金额必须不可等于0!");
				}

				//在反审核之前，判断下充值方式。
				ReceiptModel model0 = new ReceiptModel()
				{
					Id = receiptModel.Id,
				};
				// A receipt with a non-empty SerialNumber is rejected; the message is collected so
				// all offending customers are reported together.
				var data0 = ReceiptDALHelper.QueryReceipt(oUserSession, model0).FirstOrDefault();
				if (data0 != null)
				{
					if (!string.IsNullOrWhiteSpace(data0.SerialNumber))//微信充值的条件
					{
						strBuf.AppendLine("客户[" + row["CustomerInfo"].ToStr("") + "]充值类型为[微信]或[支付宝]的充值记录，不允许反审核!");
					}
				}


				//判断客户余额是否足够
				V_CustomerBalanceModel model = new V_CustomerBalanceModel() { Id = Convert.ToString(receiptModel.CustomerId) };
				var balanceModel = CustomerDALHelper.QueryCustomerBalance(model).FirstOrDefault();

				decimal customerbalance = 0;
				// Balance available to reverse against is the customer's current balance (less what
				// earlier rows of this group already reverse) plus the
				// flow entries tied to this receipt, e.g. balance 200 plus entries 50 allows
				// reversing up to 250.
				var items = ReceiptDALHelper.QueryWaterList(receiptModel.Id.ToString(), receiptModel.FormNO);//得到客户余额明细

				if (balanceModel != null)
				{
					customerbalance = balanceModel.BalanceAmount ?? 0;
				}

				decimal remainingBalance;
				// A later row for the same customer starts from what earlier rows left, not from
				// the stored balance. For example, balance 200 plus entries 50 with amount 100
				// leaves 150. A second row with entries 30 then allows 180, so an amount of 200
				// throws.
				if (remainingByCustomer.TryGetValue(model.Id, out remainingBalance))
				{
					customerbalance = remainingBalance;
				}

				if (items != null && items.Count > 0)
				{
					decimal items_bd = items.Sum(i => i.Amount) ?? 0;
					customerbalance += items_bd;//加上明细余额
				}

				// Throwing here aborts before any receipt is changed, because all updates run
				// after this loop.
				if (receiptModel.Amount > customerbalance)
				{
					throw new Exception("反审核的金额不可大于客户的余额，请先反核销！");
				}
				else
				{
					// receiptModel is reused by the next row, so the Copy() result is queued
					// rather than the shared instance.
					remainingByCustomer[model.Id] = customerbalance - Convert.ToDecimal(receiptModel.Amount);
					lstReceiptModel.Add(receiptModel.Copy());//添加每一条记录来源ID
				}
			}


			// Zero amounts and serial-numbered receipts only add messages, so the loop still
			// finishes. Any message then stops the method before any update.
			if (strBuf.Length > 0)
			{
				strMsg = strBuf.ToString();
				return strMsg;
			}



			// Each queued receipt is de-audited and then flagged cancelled, each on its own
			// connection.
			foreach (var item in lstReceiptModel)
			{
				//客户往来 收款单 不用删除改变删除状态
				WriteOffDALHelper.DeAuditReceipt(oUserSession, item);


				//反审核
				using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
				{
					String sql = @"Update T_AR_RECEIPT set FCANCELSTATUS='1',FCANCELLERID=@FCANCELLERID,FCANCELDATE=@FCANCELDATE
                                                                where FID=@FID;";
					var recI = cnn.Execute(sql, new { FCANCELLERID = oUserSession.UserId, FCANCELDATE = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), FID = item.Id });
				}
			}

			// An empty string signals success; any other return value is a message to show.
			return string.Empty;
		}
		#endregion

		#region 团购核销
		/// <summary>
		/// Returns one row per waybill whose COMBINENO equals Id. Quantity is taken from the summed
		/// container rows and falls back to the view's QTY. freceiptid is the receipt linked with
		/// the lowest fid, and the outer join adds that receipt's account and recharge currency.
		/// </summary>
		public static DataTable QueryGroupWayBillDetailForWriteOffById(string Id)
		{
			// An empty or whitespace Id throws instead of querying, so the caller's empty-data
			// check is never reached for a blank id.
			if (string.IsNullOrWhiteSpace(Id))
			{
				throw new Exception("请传入运单号");
			}

			string strSql = @"select main.*,ar.FAccountId,ar.FRECHARGECURRENCYID from (select 
                                    a.id,
                                  CONCAT(a.CustomerNumber, ' (',a.CustomerId,')') as CustomerInfo,
                                  a.CustomerId,
								t6.FNUMBER,
							  bc.fCurrencyid,
							  a.CustomerName,
                                  a.CompanyId,
								  swf.FPAYMENTSTATUS,
                                  isnull(h.QTY, a.QTY) as QTY, 
	                                isnull(t6.FPACKAGENO,'') FPACKAGENO,
                                  a.UnitPrice, 
                                  a.Freight, 
                                   isnull(t6.FActualDeclaredValue,0) HZ ,
                                  isnull(swf.FTax,0) FTax,
                                  a.TotalAmount,
								  (select top 1 freceiptid from t_SAL_WayBill_R where fwaybillid=a.id order by fid) freceiptid,
								  swf.ISPAY,
								  (case isnull(swf.fpaymentdate,'') when '' then '' else FORMAT(swf.fpaymentdate,'yyyy-MM-dd HH:mm:ss') end) fpaymentdate,
								  swf.fremarks
                                from 
                                  V_SAL_WayBill_FEE a 
                                  left join ( 
                                    select 
                                      FWAYBILLID, 
                                      sum(FQTY) as QTY, 
                                      sum(FWeight) as Weight, 
                                      sum(FVOLUME) AS Volume 
                                    from 
                                      T_SAL_CONTAINER_W 
                                    group by 
                                      FWAYBILLID
                                  ) as h on h.FWAYBILLID = a.Id 
                                left join T_SAL_WAYBILL t6 on t6.FID=a.id
                                left join T_SAL_WAYBILL_FEE swf on swf.FWAYBILLID=a.id
                                left join T_SAL_WAYBILL t7 on t7.FID=a.COMBINENO
								left join T_SAL_GROUPBUYING sgb on sgb.FWAYBILLID = a.COMBINENO
								left join T_BD_CUSTOMER bc on bc.fid=a.CustomerId
                                where 
                                  a.COMBINENO = @Id) main " +
									 @"left join T_AR_RECEIPT ar on ar.fid=main.freceiptid";
			DataTable dtGroupWayBillMain = new DataTable();
			using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
			using (SqlDataAdapter adapter = new SqlDataAdapter(strSql, cnn))
			{
				adapter.SelectCommand.Parameters.AddWithValue("@Id", Id);
				adapter.Fill(dtGroupWayBillMain);
			}
			return dtGroupWayBillMain;
		}
		#endregion

		#region 团购核销


		/// <summary>
		/// Updates every fee row for the waybill. Interpolating PaymentDate and Remarks turns null
		/// into an empty string. IsPay "1" or "Y" is stored as Y, and anything else, including
		/// null, as N.
		/// </summary>
		public static void UpdateWayBillFeeGroupInfo(WayBillFeeDetailsModel item)
		{

			var sql = @"Update T_SAL_WAYBILL_FEE set fpaymentdate=@PaymentDate,fremarks=@Remarks,ISPAY=@IsPay
                                                                where FWAYBILLID=@WayBillId ;";
			using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
			{
				var recI = cnn.Execute(sql, new
				{
					PaymentDate = $"{item.PaymentDate}",
					Remarks = $"{item.Remarks}",
					IsPay = (item.IsPay == "1" || item.IsPay == "Y") ? "Y" : "N",
					WayBillId = item.WayBillId
				});
			}
		}
		#endregion


	}
}
