/*
 * Changes the state of waybill rows in T_SAL_WAYBILL: hold, release, undo shipment, cancel and
 * delete. Each public method checks its Id input, opens its own SqlConnection and reads the
 * current FStatus. If the status does not allow the step, it throws an Exception with a message.
 * Otherwise it runs its updates or deletes through Dapper and writes an operation log through
 * CommonDALHelper.WriteOperateLog on that connection; undo shipment and cancel log only when their
 * status update touched a row. Hold and release take either one Id or an IdList and move rows
 * between WaitSip and Withholded. Cancel and delete run under an IDbTransaction and also reset
 * linked T_SAL_DELIVERYEXPRESS rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data;
using System.Data.Common;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.LY.DAL
{
	public partial class WayBillDALHelper
	{
		/// <summary>
		/// 运单扣货
		/// </summary>
		/// <param name="wayBillModel"></param>
		/// <returns></returns>
		public static bool WayBillWithholding(WayBillModel wayBillModel)
		{
			bool result = false;
			try
			{
				// Exactly one of Id and IdList must be given: a missing or zero Id together with a
				// null or empty IdList throws here, and supplying both throws below.
				if ((wayBillModel.Id == null || wayBillModel.Id < 1)
					&& (wayBillModel.IdList == null || wayBillModel.IdList.Count < 1))
				{
					throw new Exception(string.Format("请传入运单的Id"));
				}

				if (wayBillModel.Id != null && wayBillModel.Id >= 1 
					&& wayBillModel.IdList != null && wayBillModel.IdList.Count >= 1)
				{
					throw new Exception(string.Format("Id和IdList只能二选一传入"));
				}
				if (wayBillModel.Id != null && wayBillModel.Id >= 1
					&& (wayBillModel.IdList == null || wayBillModel.IdList.Count < 1) )
				{
					// A single Id is wrapped into IdList, so the query and update below only ever
					// use the IN @IdList form that Dapper expands into one parameter per element.
					wayBillModel.IdList = new List<long?>() { wayBillModel.Id };
				}

				using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
				{
					string sql = string.Format(@"select FStatus from T_SAL_WAYBILL where FID IN @IdList;");
					// Every row's status is checked. If any waybill in IdList is not WaitSip, none is
					// updated.
					List<string> statusList = conn.Query<string>(sql, new { IdList = wayBillModel.IdList }).ToList();
					// All() returns true on an empty list, but FirstOrDefault then gives null, so
					// when no Id matches a row the check below still throws. Ids that have no row
					// add nothing to statusList and are not checked.
					string status = statusList.All(s => s == WayBillStatus.WaitSip) ? statusList.FirstOrDefault() : null;
					if (status != WayBillStatus.WaitSip)
					{
						throw new Exception(string.Format("{0}的运单才可以扣货", WayBillStatus.WaitSip));
					}
					// The reason is appended to the existing FREMARKS; isnull turns a NULL column
					// into an empty string first, and with no Remarks an empty string is appended
					// and the column is left unchanged.
					string remarkStr = "";
					if (!string.IsNullOrWhiteSpace(wayBillModel.Remarks))
					{
						remarkStr = string.Format("扣货原因:{0}", wayBillModel.Remarks);
					}
					sql = string.Format(@"update  T_SAL_WAYBILL set FStatus=@Status,FREMARKS=isnull(FREMARKS,'')+@Remarks where FID IN @IdList;");
					int i = conn.Execute(sql, new { Status = WayBillStatus.Withholded, IdList = wayBillModel.IdList, Remarks = remarkStr });
					// True when at least one row was moved to Withholded. The log below is written
					// whatever the count.
					result = i > 0;
					 
						// When the call came with IdList only, wayBillModel.Id is still null, so
						// BillId and the waybill number in Contents are empty; the full model,
						// including IdList, goes into JsonData.
						CommonDALHelper.WriteOperateLog(new OperationLogModel
						{
							UserId = wayBillModel.CreaterId,
							BillId = wayBillModel.Id,
							TableName = DBTableName.WAYBILL,
							OperateDate = DateTime.Now.ToString(),
							OperateType = "扣货",
							Contents = string.Format("运单{0}扣货成功", wayBillModel.Id),
							JsonData = JsonConvert.SerializeObject(wayBillModel)
						}, conn);
                     
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			return result;
		}

		/// <summary>
		/// 运单放货
		/// </summary>
		/// <param name="wayBillModel"></param>
		/// <returns></returns>
		public static bool WayBillRelease(WayBillModel wayBillModel)
		{
			bool result = false;
			try
			{
				// Same Id/IdList rules as the hold method: one of the two, never both.
				if ((wayBillModel.Id == null || wayBillModel.Id < 1)
					&& (wayBillModel.IdList == null || wayBillModel.IdList.Count < 1))
				{
					throw new Exception(string.Format("请传入运单的Id"));
				}

				if (wayBillModel.Id != null && wayBillModel.Id >= 1 
					&& wayBillModel.IdList != null && wayBillModel.IdList.Count >= 1)
				{
					throw new Exception(string.Format("Id和IdList只能二选一传入"));
				}
				if (wayBillModel.Id != null && wayBillModel.Id >= 1
					&& (wayBillModel.IdList == null || wayBillModel.IdList.Count < 1))
				{
					wayBillModel.IdList = new List<long?>() { wayBillModel.Id };
				}
				using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
				{
					string sql = string.Format(@"select FStatus from T_SAL_WAYBILL where FID in @IdList;");
					List<string> statusList = conn.Query<string>(sql, new { IdList= wayBillModel.IdList}).ToList();
					// As with hold, an empty result gives a null status and throws, so at least
					// one matching row is needed.
					string status = statusList.All(s => s == WayBillStatus.Withholded) ? statusList.FirstOrDefault() : null;
					// Every matching row is checked against Withholded before every Id in
					// IdList is released to WaitSip.
					if (status != WayBillStatus.Withholded)
					{
						throw new Exception(string.Format("{0}的运单才可以放货", WayBillStatus.Withholded));
					}
					string remarkStr = "";
					if (!string.IsNullOrWhiteSpace(wayBillModel.Remarks))
					{
						// The release reason starts with a space, so it is separated from any hold
						// reason already appended to FREMARKS.
						remarkStr = string.Format(" 放货原因:{0}", wayBillModel.Remarks);
					}
					sql = string.Format(@"update  T_SAL_WAYBILL set FStatus=@Status,FREMARKS=isnull(FREMARKS,'')+@Remarks where FID  in @IdList;");
					int i = conn.Execute(sql, new { Status = WayBillStatus.WaitSip, IdList= wayBillModel.IdList, Remarks = remarkStr });
					// True when at least one row went back to WaitSip.
					result = i > 0;
					 
						CommonDALHelper.WriteOperateLog(new OperationLogModel
						{
							UserId = wayBillModel.CreaterId,
							BillId = wayBillModel.Id,
							TableName = DBTableName.WAYBILL,
							OperateDate = DateTime.Now.ToString(),
							OperateType = "放货",
							Contents = string.Format("运单{0}放货成功", wayBillModel.Id),
							JsonData = JsonConvert.SerializeObject(wayBillModel)
						}, conn);
                     
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			return result;
		}

		/// <summary>
		/// 撤销出货运单
		/// </summary>
		/// <param name="wayBillModel"></param>
		/// <param name="userSession"></param>
		/// <returns></returns>
		public static bool CancelShipmentWayBill(WayBillModel wayBillModel,UserSession userSession)
		{
			bool result = false;
			try
			{
				// Only a single Id is accepted here; IdList is not read.
				if (wayBillModel.Id == null || wayBillModel.Id < 1)
				{
					throw new Exception(string.Format("请传入运单的Id"));
				}
				using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
				{
					// A row comes back only if the waybill exists and has no entry in
					// T_SAL_CONTAINER_W, so a null status covers both a missing and a
					// container-loaded waybill.
					string sql = string.Format(@"select FStatus from T_SAL_WAYBILL where FID=@Id 
                                                and FID not in (select FWaybillId from T_SAL_CONTAINER_W where FWaybillId=@Id);");
					string status = conn.QueryFirstOrDefault<string>(sql, new {Id=wayBillModel.Id});
					if (string.IsNullOrWhiteSpace(status))
					{
						throw new Exception(string.Format("运单已装柜或者不存在，请核查", WayBillStatus.Shipped));

					}
					// Status is known to be non-blank at this point, so this throws for every
					// status except Shipped.
					if (!(string.IsNullOrWhiteSpace(status) || status == WayBillStatus.Shipped))
					{
						throw new Exception(string.Format("{0}且未装柜的运单才可以撤销出货", WayBillStatus.Shipped));
					}
					 
					// Moving back to WaitSip also clears FDELIVERYDATE.
					sql = string.Format(@"update  T_SAL_WAYBILL set FStatus=@Status,FDELIVERYDATE=null where FID=@Id;
                                             ");
					int i = conn.Execute(sql, new { Status = WayBillStatus.WaitSip, Id= wayBillModel.Id });
					if (i > 0)
					{
						// The track record id is looked up in the support-info cache by its
						// number; the matching T_SAL_WAYBILL_T row for this waybill is deleted
						// only when that lookup returns an entry with a positive Id.
						SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("YFH");
                        if (supportInfoModel != null && supportInfoModel.Id>0)
                        {
							sql = "delete T_SAL_WAYBILL_T where FWAYBILLID=@Id and FTRACKID=@TrackId;";
							conn.Execute(sql, new { Id= wayBillModel.Id, TrackId= supportInfoModel.Id});
                        }
						result = i > 0;
						// The log is written only when the status update touched a row; otherwise
						// the method returns false without logging.
						CommonDALHelper.WriteOperateLog(new OperationLogModel
						{
							UserId = wayBillModel.CreaterId,
							BillId = wayBillModel.Id,
							TableName = DBTableName.WAYBILL,
							OperateDate = DateTime.Now.ToString(),
							OperateType = "撤销出货",
							Contents = string.Format("运单{0}撤销出货成功", wayBillModel.Id),
							JsonData = JsonConvert.SerializeObject(wayBillModel)
						}, conn);
					}					 
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			return result;

		}

		/// <summary>
		/// 取消运单
		/// </summary>
		/// <param name="userSession"></param>
		/// <param name="wayBillModel"></param>
		/// <returns></returns>
		public static bool CancelOrder(UserSession userSession, WayBillModel wayBillModel)
		{
			bool result = false;
			IDbTransaction trans = null;
			try
			{
				if (wayBillModel==null)
				{
					throw new Exception("传入的参数不对，订单Id不允许为空！");
				}
				// Allowed statuses kept as one comma-separated string; it is used both for the
				// check and for the error message.
				string statusStr = "待设置运费,待打包,打包中,打包完成";
				string statusSql = string.Format(" and Status in ('{0}') ", statusStr.Replace(",", "','"));
				using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
				{
					if (conn.State == ConnectionState.Closed)
						conn.Open();
					// The connection is opened explicitly because BeginTransaction needs an open
					// connection; the status read and each update pass trans so they belong to it.
					trans = conn.BeginTransaction();

					string sql = string.Format(@"select FSTATUS as Status from T_SAL_WAYBILL where FID = @Id ");
					string status = conn.QueryFirstOrDefault<string>(sql, new { Id = wayBillModel.Id }, trans);
					// The check is a substring test on the whole list string, not a match on each
					// item. For example, a status of 打包完成 passes because it appears in the string.
					if (!statusStr.Contains(status))
					{
						throw new Exception(string.Format("状态在{0}时才可取消订单！！！", statusStr));
					}
					sql = string.Format(@"update T_SAL_WAYBILL set FSTATUS=@Status,FMODIFIERID=@UserId,FMODIFYDATE=GETDATE() where FID = @Id;");
					int i = conn.Execute(sql, new { Status = WayBillStatus.Cancel,UserId = userSession.UserId, Id = wayBillModel.Id }, trans);
					result = i > 0;
					if (result)
					{
						// Express rows linked to this waybill through T_SAL_WAYBILL_E are set back
						// to Instock, and a note with the waybill Id is appended to their remarks.
						// This runs before the link rows are deleted, because the subquery needs
						// those links.
						sql = string.Format(@"update T_SAL_DELIVERYEXPRESS set FSTATUS=@Status,FREMARKS=isnull(FREMARKS,'')+'从订单【'+CONVERT(varchar(20),@Id)+'】取消'where FID in (select FEXPRESSID  from T_SAL_WAYBILL_E where  FWAYBILLID=@Id);");
						conn.Execute(sql, new { Id = wayBillModel.Id, Status= ExpressStatus.Instock }, trans);
						sql = string.Format(@"delete from T_SAL_WAYBILL_E where  FWAYBILLID=@Id;");
						i= conn.Execute(sql, new {Id = wayBillModel.Id }, trans);
						// result here reflects whether any link row was deleted, but it is set to
						// true again after Commit.
						result = i > 0;

						CommonDALHelper.WriteOperateLog(new OperationLogModel
						{
							UserId = userSession.UserId,
							BillId = wayBillModel.Id,
							TableName = DBTableName.WAYBILL,
							OperateDate = DateTime.Now.ToString(),
							OperateType = "取消",
							Contents = string.Format("运单{0}已取消", wayBillModel.Id),
							JsonData = JsonConvert.SerializeObject(wayBillModel)
						}, conn);
					}
					// If any step above throws, Commit is never reached and the transaction is
					// left uncommitted when the using block disposes the connection.
					trans.Commit();
					result = true;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			return result;
		}

		/// <summary>
		/// 删除运单
		/// </summary>
		/// <param name="userSession"></param>
		/// <param name="wayBillModel"></param>
		/// <returns></returns>
		public static bool DeleteWayBill(UserSession userSession, WayBillModel wayBillModel)
		{
			bool result = false;
			IDbTransaction trans = null;
			// Holds the value returned by RestoreSplitWaybill.
			long splitwaybillId = 0;
			try
			{
				if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <1)
				{
					throw new Exception("传入的参数不对，订单Id不允许为空！");
				}
				  
				using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
				{
					if (conn.State == ConnectionState.Closed)
						conn.Open();
					trans = conn.BeginTransaction();
					// The left joins keep the waybill only when it has no container row, no
					// customer-credit row, no receivable row and no enabled write-off record whose
					// source type is 运单. Any such link makes the query return nothing, and the
					// next check throws.
					string sql = string.Format(@"select t1.FId Id,t1.FStatus Status,t1.FSPLITWAYBILLID SplitWaybillId from T_SAL_WAYBILL t1 
                                                left join T_SAL_CONTAINER_W t3 on t3.FWAYBILLID = t1.FID
                                                left join T_BD_CUSTOMERCREDIT_W t4 on t4.FWAYBILLID = t1.FID
                                                left join T_AR_RECEIVABLE t6  on t6.FWAYBILLID=t1.FID
                                                left join (select * from  T_AR_WRITEOFFRECORDS where isnull(FDISABLESTATUS,0)=0 and FSRCTYPE='运单') t5 on  t5.FSRCID = t1.FID
                                               -- left join (select * from  T_AR_WRITEOFFRECORDS where isnull(FDISABLESTATUS,0)=0 and FSRCTYPE='应收单') t7 on  t7.FSRCID = t6.FID
                                                where  ISNULL(t3.FWAYBILLID, '') = ''and
                                                ISNULL(t6.FWAYBILLID, '') = ''
                                                and ISNULL(t4.FWAYBILLID, '') = '' and ISNULL(t5.FSRCID, '') = ''  and t1.FID = @Id ");
					WayBillModel wayBillModel2 = conn.QueryFirstOrDefault<WayBillModel>(sql, new { Id=wayBillModel.Id }, trans);
					if (wayBillModel2 == null || string.IsNullOrWhiteSpace(wayBillModel2.Status))
					{
						throw new Exception("删除运单前请先反审核运费，取消预装柜和装柜");

                    }
                    if (wayBillModel2 != null && !string.IsNullOrWhiteSpace(wayBillModel2.Status)
                        && wayBillModel2.Status == WayBillStatus.Shipped)
                    {
                        throw new Exception("删除运单前请先撤销出货");

                    }
					// A waybill with a positive FSPLITWAYBILLID is refused.
					if (wayBillModel2.SplitWaybillId != null && wayBillModel2.SplitWaybillId>0)
                    {
						throw new Exception("这个运单已经拆分过了，不能删除。");
					}
					// RestoreSplitWaybill receives the same connection and transaction as the
					// statements below.
					splitwaybillId = RestoreSplitWaybill(Convert.ToInt64(wayBillModel.Id), conn, trans);
					//合并单处理
					sql = string.Format(@"Update T_SAL_WAYBILL set FCOMBINENO='',FSTATUS=@Status where isnull(FCOMBINENO,'')<>'' and FCOMBINENO<>0 
                                          and  (FCOMBINENO in (select FID FROM T_SAL_WAYBILL where FID=@Id) or  FCOMBINENO in (select FNUMBER FROM T_SAL_WAYBILL where FID=@Id) ) and FSTATUS=@Combine");
					if (userSession.LoginCompany == "symelia" || userSession.LoginCompany == "zentano" || userSession.LoginCompany == "eltalin")
					{
						conn.Execute(sql, new { Id = wayBillModel.Id, Status = WayBillStatus.WaitSip, Combine = WayBillStatus.Combine }, trans);
					}
					else
					{
						conn.Execute(sql, new { Id = wayBillModel.Id, Status = WayBillStatus.WaitCabinet, Combine = WayBillStatus.Combine }, trans);
					}
					//合并单主单处理
					sql = string.Format(@"Update T_SAL_WAYBILL set FISCOPY='0' where FISCOPY=1 
                                          and  FNumber in (select FCUSTNUMER FROM T_SAL_WAYBILL where FID=@Id) ");
					conn.Execute(sql, new { Id = wayBillModel.Id }, trans);
					// Child rows in T_SAL_WAYBILL_V, _T and _FEE are deleted before the waybill
					// row itself. Express rows are then updated through T_SAL_WAYBILL_E, and only
					// after that are the link rows removed, since both updates select through
					// them.
					sql = string.Format(@"delete T_SAL_WAYBILL_V  where FWAYBILLID = @Id;delete T_SAL_WAYBILL_T  where FWAYBILLID = @Id;delete T_SAL_WAYBILL_FEE  where FWAYBILLID = @Id;
                                            delete T_SAL_WAYBILL  where FID = @Id; update T_SAL_DELIVERYEXPRESS set Fstatus=@Status where Fstatus=@FinishPacking and fid in(select fexpressid from T_SAL_WAYBILL_E  where FWAYBILLID=@Id );
                                             update T_SAL_DELIVERYEXPRESS set FIsOrder='' where FISOrder=@ApplyforShipment and fid in(select fexpressid from T_SAL_WAYBILL_E  where FWAYBILLID=@Id );
                                            delete from T_SAL_WAYBILL_E  where FWAYBILLID=@Id ; ");
					string expressIds = "";
					var expressCount = 0;
					string[] expressStatus = new string[] { "处理中", "已到齐", "待出货", "已出货" };
					// Collects the express Ids now, while the T_SAL_WAYBILL_E links and the
					// waybill row still exist. The batch below deletes both, so the Ids could not
					// be found afterwards.
					string expressQuerySql = string.Format(@"select t3.FID as Id 
                            from T_SAL_WAYBILL t1 
                            inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                            inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                            where t1.FID=@Id AND t1.FSTATUS IN @Status order by t3.FID desc;");
					// Express Ids are returned only when the waybill's status is one of the four
					// listed values; for any other status expressArr is empty.
					var expressResult = conn.Query<string>(expressQuerySql, new { Id = wayBillModel.Id, Status = expressStatus }, trans, true);
					var expressArr = expressResult.ToList();
					expressCount = expressArr.Count;
					expressIds = string.Join(",", expressArr);
					string expressSql = "";
					if (expressCount > 0)
					{
						// Only when express Ids were found are those rows set to 已入库; Dapper
						// expands @ExpressIds from expressArr.
						expressSql = string.Format(@"update T_SAL_DELIVERYEXPRESS set FSTATUS = {0}  WHERE FID IN @ExpressIds;", "'已入库'");

					}
					//事务包一起
					sql = "BEGIN TRANSACTION;" + sql + ";" + expressSql + ";COMMIT;";
					int i = conn.Execute(sql, new
					{
						Id = wayBillModel.Id,
						Status = ExpressStatus.Instock,
						FinishPacking = ExpressStatus.FinishPacking,
						ApplyforShipment = ExpressStatus.ApplyforShipment,
						ExpressIds = expressArr
					}, trans);
					CommonDALHelper.WriteOperateLog(new OperationLogModel
					{
						UserId = userSession.UserId,
						BillId = wayBillModel.Id,
						TableName = DBTableName.WAYBILL,
						OperateDate = DateTime.Now.ToString(),
						OperateType = "删除运单",
						Contents = string.Format("运单{0}已删除", wayBillModel.Id),
						JsonData = JsonConvert.SerializeObject(wayBillModel)
					}, conn);
					// The outer transaction is committed only after the batch and the log call
					// return; an exception before this point leaves it uncommitted.
					trans.Commit();
					result = true;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			return result;
		}
	}
}
