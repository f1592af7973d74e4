/*
 * Builds Excel print-outs for one or more selected containers. Each public method rejects an empty
 * selection and turns the container numbers into a Dapper list parameter bound to the shared where
 * clause. It then queries the matching rows over one SqlConnection and passes them, with a
 * template path and a target path under the configured export folder, to an ExcelHeper writer.
 * Every method throws if its query finds no rows, and returns only the generated file name, not
 * its full path. The counting-cabinet list writes one workbook per container and zips them when
 * more than one is made; the other methods write a single workbook covering all selected
 * containers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO.Compression;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Linq;
using Dapper;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        #region 特殊打印方法 2021.08.20

        /// <summary>
        /// 点击打印报箱清单
        /// </summary>
        public static string PrintCountingCabinetList_ZT(UserSession userSession,InsideNOCollectionModel insideNOCollectionModel)
        {
            string result = "";
            // The filter starts with the always-true 1=1 so the InsideNO condition can be appended
            // with a leading "and"; the trailing space keeps the two apart.
            string whereStr = " 1=1 ";
            try
            {
                // A null model or an empty selection is rejected before any connection is opened.
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                // The numbers are joined for messages and file names, then split back into an
                // array; Dapper expands "in @InsideNOs" into one parameter per element, e.g. [A1,
                // B2] becomes "A1,B2" and then in (@InsideNOs1, @InsideNOs2).
                string InsideNOString = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                whereStr += "and d.InsideNO in @InsideNOs";
                object whereParam = new { InsideNOs = InsideNOString.Split(',') };
                List<ContainerSendModel> ContainerList = new List<ContainerSendModel>();
                using (SqlConnection Connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Grouping collapses the joined waybill rows into one row per container.
                    // Because the filter sits on the right side of left joins, a container is
                    // returned only if at least one waybill is linked to it.
                    string strSql = string.Format(@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.InsideNO ,d.CreateDate                                                     
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {0}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate ;", whereStr);
                    ContainerList = Connection.Query<ContainerSendModel>(strSql, whereParam).ToList();
                    if (ContainerList != null && ContainerList.Count > 0)
                    {
                        #region 获取柜子集合
                        // Paths are built with backslash separators under the configured root, and
                        // one template is shared by every container.
                        string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportPath = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.ExportPath);
                        string templateFile = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.CountingCabinetListTemplate);
                        // This runs before any workbook is written, so it has already happened
                        // even if a later container makes the call throw.
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                        List<string> fileNames = new List<string>();
                        for (int i = 0; i < ContainerList.Count; i++)
                        {
                            // By default the goods name comes from the delivery-express record.
                            // For certain LoginCompany values it comes from the waybill instead.
                            // The same company test below also picks the SSH writer, so the two
                            // checks must stay in step.
                            string salCompanyStr = $",sde.FGOODSNAME GoodsName";
                            if(userSession.LoginCompany == "松树" || userSession.LoginCompany == "WQ" || userSession.LoginCompany == "泛亚")
                            {
								salCompanyStr = $",sw.FGOODSNAME GoodsName";
							}
							ContainerList[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // Reads the volume lines of every waybill in this one container,
                            // ordered by the waybill's serial number in the container. Only the
                            // goods-name column is spliced in through {0}; the container number is
                            // passed as a parameter.
                            strSql = string.Format(@"select swv.FID as Id, convert(decimal(18,3),swv.FWEIGHT)  as Weight,convert(decimal(18,3),swv.FVOLUME)  as Volume
							,swv.FLENGTH as Length , swv.FWIDTH as Width , swv.FHEIGHT as Height,swv.FUNITWEIGHT as UnitWeight,swv.FQTY as QTY--,swv.FRemarks as Remarks
							,sw.FMARKS as Marks,sw.FAddress as ShipAddress,sw.FTEL as ShipToTel,sw.FPostcode as Postcode,sw.FConsignees as ShipToContact
							,sw.FSTORAGEDATE as StorageDate,bsn.FNAME as GoodsNatureName,sw.FManufacturer as Manufacturer,sw.FQUALITY as Quality
							,sde.FREMARKS Remarks {0} ,sw.FREMARKS WayBillRemarks --,sw.FGOODSNAME as GoodsName ,sw.FGOODSNAME as GoodsName
                            ,bsp.FNAME as PortName,bss.FNAME as ShippingMethodName,sw.FShelfNO as ShelfNO
							,sw.FNUMBER as Number,sw.FSUPPLIER as Supplier,Convert(nvarchar,sw.FStorageDate,20) as StorageDate
							,sde.FEXPRESSNO as ExpressNo,Convert(nvarchar,sde.FStorageDate,20) as ExStorageDate,sde.FSHELFNO as ExShelfNO,sde.FREMARKS Remarks
                            ,sc.FInsideNO as InsideNO ,sw.FIsSeparateCustomsClearance as IsSeparateCustomsClearance
							,scw.FSERIALNUMBER as SerialNumber
							,bc.FNAME as CustomerName
							,bs.FNAME as SalerName
							,bw.FNAME as StockName
							,swv.FPICTURE as Picture
							,bsc.FNAME as ShippingChannelName
                            ,bsq.FNAME as ClearanceWayName
							from T_SAL_WAYBILL_V swv
							left join T_SAL_WayBill sw on swv.FWAYBILLID = sw.FID
							left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID = sw.FID
							left join T_SAL_CONTAINER sc on sc.FID = scw.FCONTAINERID
							left join T_BD_CUSTOMER bc on bc.FID = sw.FCUSTOMERID
							left join T_BD_STAFF bs on bs.FID = sw.FSALERID
							left join T_BD_SUPPORTINFO bsn on bsn.FID = sw.FGOODSNATUREID
							left join T_BD_SUPPORTINFO bsp on bsp.FID = sw.FPORTID 
							left join T_BD_SUPPORTINFO bss on bss.FID = sw.FSHIPPINGMETHODID
							left join T_BD_SUPPORTINFO bsq on bsq.FID = sw.FClearanceWay
							left join T_BD_WAREHOUSE bw on bw.FID = sw.FSTOCKID
							left join T_BD_SHIPPINGCHANNELENTRY bsc on bsc.FID = sw.FSHIPPINGCHANNELID
						    left join T_SAL_DELIVERYEXPRESS sde on sde.FEXPRESSNO =swv.FEXPRESSNUMBER
							where sc.FInsideNO=@InsideNO order by scw.FSERIALNUMBER asc", salCompanyStr);
                            // The container's waybill list is replaced by this query's result, so
                            // each container carries only its own lines into the writer.
                            ContainerList[i].SendWayBillCollection = Connection.Query<SendWaybillModel>(strSql, new { InsideNO = ContainerList[i].InsideNO }).ToList();
                            // A container with no lines aborts the whole call through the throw
                            // below. By then, workbooks for the containers before it have already
                            // been written to the export folder.
                            if (ContainerList[i].SendWayBillCollection.Count > 0)
                            {
                                // One file is written per container; with several containers
                                // they are zipped together after the loop. The name carries a
                                // timestamp in seconds, e.g. ABC-01_DSD_20210820153000.xlsx.
                                result = ExcelHeper.RemoveSpecialCharacter(ContainerList[i].InsideNO, "-") + "_DSD_" + String.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                string path = "";
                                if (userSession.LoginCompany == "松树" || userSession.LoginCompany == "WQ" || userSession.LoginCompany == "泛亚")
                                {
                                    path = ExcelHeper.PrintCountingCabinetList_SSH(userSession, templateFile, string.Format(@"{0}\{1}", exportPath, result), ContainerList[i]);
                                }
                                else
                                {
                                    path = ExcelHeper.PrintCountingCabinetList_ZT(userSession, templateFile, string.Format(@"{0}\{1}", exportPath, result), ContainerList[i]);
                                }
                                // Only the bare name is kept, because the zip step rebuilds each
                                // full path from exportPath.
                                fileNames.Add(result);

                            }
                            else
                            {
                                throw new Exception($"{ContainerList[i].InsideNO}柜未选择任何运单，不能打印清单！！");
                            }
                        }
                        // With exactly one workbook, result still holds its xlsx name and is
                        // returned as it is. With two or more, result is replaced by a zip name
                        // built from the joined numbers of all selected containers.
                        if (fileNames.Count > 1)
                        {
                            result = ExcelHeper.RemoveSpecialCharacter(InsideNOString, "-") + "_DSD_" + String.Format("{0}.zip", DateTime.Now.ToString("yyyyMMddHHmmss"));
                            // ZipArchiveMode.Create makes a new archive, and disposing it finishes
                            // the file. Entries use the bare file names, so the zip is flat, and
                            // the individual workbooks stay in the export folder beside it.
                            using (ZipArchive archive = ZipFile.Open(string.Format(@"{0}\{1}", exportPath, result), ZipArchiveMode.Create))
                            {
                                foreach (string fileName in fileNames)
                                {
                                    archive.CreateEntryFromFile(string.Format(@"{0}\{1}", exportPath, fileName), fileName);
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // Reached when no selected container has any linked waybill.
                        throw new Exception($"{InsideNOString}等柜未选择任何运单，不能打印清单！！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Callers get a name relative to the export folder, either one xlsx or one zip.
            return result;
        }
		#endregion

        #region 清单打印   2021.5.12

        /// <summary>
        /// 报关清单打印
        /// </summary>
        public static string PrintCustomsDeclarationList_DGJ(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string result = "";
            string whereStr = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string InsideNOString = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                whereStr += "and d.InsideNO in @InsideNOs";
                object whereParam = new { InsideNOs = InsideNOString.Split(',') };

                // Each row is one waybill volume line from any of the selected containers, not one
                // container.
                List<DGJPrintWayBillModel> ContainerList = new List<DGJPrintWayBillModel>();
                using (SqlConnection Connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    // Left joins keep volume lines whose waybill has no fee row, and Tax is then
                    // null. Ordering by waybill id keeps the lines of each waybill together for
                    // the writer.
                    strSql = string.Format(@"	select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, 
	                    Convert(nvarchar,a.FCREATEDATE,20) as CreateDate ,a.FWEIGHT as Weight,a.FQTY as QTY,
	                    a.FISFULLVOLUME as IsFullVolume,b.CustomerName,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,
	                    a.FPCS as PCS,a.FRemarks as Remarks,
	                    b.Marks, e.FTAX as Tax,b.Consignees,b.Tel,b.State,b.City,b.Area,b.Address,b.Postcode,
                        d.InsideNO,d.TitleNO,d.LoadingDate
	                    from T_SAL_WAYBILL_V a 
	                    left join V_SAL_WAYBILL b on b.Id=a.FWAYBILLID
	                    left join V_SAL_ContrainerEntry c on a.FWAYBILLID =c.BillId  
	                    left join V_SAL_Container d on c.ContainerId=d.Id   
	                    left join T_SAL_WAYBILL_FEE e on e.FWAYBILLID = b.Id
                        where {0}  ORDER BY a.FWAYBILLID;", whereStr);
                    ContainerList = Connection.Query<DGJPrintWayBillModel>(strSql, whereParam).ToList();
                    if (ContainerList != null && ContainerList.Count > 0)
                    {
                        #region 获取柜子集合
                        string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportPath = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.ExportPath);
                        string templateFile = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.CustomsDeclarationListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                        // One workbook covers all selected containers. Its name joins every
                        // container number with the 报关清单 marker and a timestamp in seconds.
                        result = ExcelHeper.RemoveSpecialCharacter(InsideNOString, "-") + "_报关清单_" + String.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                        string path = "";
                        // The writer gets the full target path, while the method returns only the
                        // file name held in result.
                        path = ExcelHeper.PrintCustomsDeclarationList_DGJ(userSession, templateFile, string.Format(@"{0}\{1}", exportPath, result), ContainerList);

                        #endregion
                    }
                    else
                    {
                        throw new Exception($"{InsideNOString}等柜未选择任何运单，不能打印清单！！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region 报关清单打印 2021.5.8
        /// <summary>
        /// 报关清单打印
        /// </summary>
        public static string PrintCustomsDeclarationList(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string result = "";
            string whereStr = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string InsideNOString = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                whereStr += "and d.InsideNO in @InsideNOs";
                object whereParam = new { InsideNOs = InsideNOString.Split(',') };

                // The same model type is filled by two different queries below, depending on the
                // company.
                List<WayBillVolumeModel> ContainerList = new List<WayBillVolumeModel>();
                using (SqlConnection Connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    // The default query returns waybill volume lines together with the quantities
                    // recorded on the container entry (CWVolume, CWQTY, Marks, CWGoodsName).
                    strSql = string.Format(@"select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,b.CustomerName
                                       ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture ,c.Volume CWVolume,c.QTY CWQTY,c.MARKS Marks,c.GoodsName CWGoodsName
                                        from T_SAL_WAYBILL_V a left join V_SAL_WAYBILL b on b.Id=a.FWAYBILLID   
                                        left join V_SAL_ContrainerEntry c on a.FWAYBILLID =c.BillId  
                                        left join V_SAL_Container d on c.ContainerId=d.Id   where {0}  ORDER BY a.FWAYBILLID;", whereStr);
                    // For one LoginCompany value, only the container-entry view is read. It is
                    // aliased d so the shared where clause on d.InsideNO still applies, and the
                    // waybill-line properties of each row keep their default values.
                    if(userSession.LoginCompany == "铭速")
                    {
                        strSql = string.Format(@"select d.Volume CWVolume,d.QTY CWQTY,d.MARKS Marks,d.GoodsName CWGoodsName
                                        from  V_SAL_ContrainerEntry d    where {0}  ", whereStr);
                    }
                    ContainerList = Connection.Query<WayBillVolumeModel>(strSql, whereParam).ToList();
                    if (ContainerList != null && ContainerList.Count > 0)
                    {
                        #region 获取柜子集合
                        string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportPath = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.ExportPath);
                        string templateFile = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.CustomsDeclarationListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                        result = ExcelHeper.RemoveSpecialCharacter(InsideNOString, "-") + "_报关清单_" + String.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                        string path = "";
                        // The writer is chosen by LoginCompany. Two values use the standard
                        // writer, and the company that received the entry-only query above is
                        // paired with the MINGSU writer.
                        if(userSession.LoginCompany== "伦凯" || userSession.LoginCompany== "正奇")
                        {
							path = ExcelHeper.PrintCustomsDeclarationList(userSession, templateFile, string.Format(@"{0}\{1}", exportPath, result), ContainerList);
						}
						else if (userSession.LoginCompany == "铭速")
						{
							path = ExcelHeper.PrintCustomsDeclarationList_MINGSU(userSession, templateFile, string.Format(@"{0}\{1}", exportPath, result), ContainerList);
						}
                        #endregion
                    }
                    else
                    {
                        throw new Exception($"{InsideNOString}等柜未选择任何运单，不能打印清单！！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region  清关发票打印 2021.9.24
        public static string PrintCustomsDeclarationList_JAJA(UserSession userSession,InsideNOCollectionModel insideNOCollectionModel)
		{
			string result = "";
			string whereStr = " 1=1 ";
			try
			{
				if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
				{
					throw new Exception("请至少选择一个柜子！");
				}
				string InsideNOString = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
				whereStr += "and d.InsideNO in @InsideNOs";
				object whereParam = new { InsideNOs = InsideNOString.Split(',') };
				// Each row is one delivery-express record whose waybill belongs to a selected
				// container.
				List<ExpressModel> ContainerList = new List<ExpressModel>();
				ContainerModel container = new ContainerModel();
				using (SqlConnection Connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
				{
					string strSql = "";
					// The inner join to T_SAL_WAYBILL drops express records with no waybill link.
					// whereStr is interpolated into the text, while the container numbers stay a
					// bound parameter.
					strSql = $@"
           select b.SalerName,ex.FStorageDate as StorageDate,ex.FMarks as Marks,ex.FGOODSNAME GoodsName,a.FQTY as QTY 
           ,ex.FVOLUME as Volume,ex.FEXPRESSNO as ExpressNO,ex.FNUMBER as Number
           ,ex.FExpressTel as Tel,ex.FPackagType as PackagType
            ,u.FNUMBER as CustomerNumber,ex.FEXPRESSCOMPANY as ExpressCompany,a.FID as WaybillID
          ,ex.FPCS as PCS,ex.FGOODSVALUE as GoodsValue,ex.FRemarks as Remarks 
                                 from T_SAL_DELIVERYEXPRESS ex 
                                 left join  T_SAL_WAYBILL_E t1 on ex.FID = t1.FEXPRESSID
                                 INNER join T_SAL_WAYBILL a  on a.FID=t1.FWAYBILLID
							        left join V_SAL_WAYBILL b on a.FID=b.Id						
                                 left join T_BD_CUSTOMER u on u.FID=ex.FCUSTOMERID				
                                 left join V_SAL_ContrainerEntry c on a.FID =c.BillId  
                                 left join V_SAL_Container d on c.ContainerId=d.Id 
                                 where {whereStr} ORDER BY a.FID";
					ContainerList = Connection.Query<ExpressModel>(strSql, whereParam).ToList();
					// Reads port names for the invoice header from the selected containers'
					// entries, resolving the destination name through the support-info table.
					string strSql1 = $@"
                                     select  d.FromPortName, e.FNAME as DestinationPortName  ,d.DestinationPortId 
                                     from V_SAL_ContrainerEntry c 
                                     left join V_SAL_Container d on c.ContainerId = d.Id 
                                     left join T_BD_SUPPORTINFO e on e.FID = d.DestinationPortId
                                     where {whereStr}";
					// Only the first row is taken, and the query has no ORDER BY, so with several
					// containers the ports come from whichever row the server returns first. The
					// result is null when nothing matched, and it is passed to the writer as it
					// is.
					container = Connection.QueryFirstOrDefault<ContainerModel>(strSql1, whereParam);
					if (ContainerList != null && ContainerList.Count > 0)
					{
						#region 获取柜子集合
						string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
						string exportPath = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.ExportPath);
						string templateFile = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.CustomsDeclarationListTemplate);
						FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
						// The name uses the 清关发票 marker, although the template path is the customs
						// declaration template shared with the other declaration prints.
						result = ExcelHeper.RemoveSpecialCharacter(InsideNOString, "-") + "_清关发票_" + String.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
						string path = "";
						// The express rows and the single header model go to the writer together,
						// so both queries must have run first.
						path = ExcelHeper.PrintCustomsDeclarationList_JAJA(userSession, templateFile, string.Format(@"{0}\{1}", exportPath, result), ContainerList, container);

						#endregion
					}
					else
					{
						throw new Exception($"{InsideNOString}等柜未选择任何运单，不能打印清单！！");
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return result;
		}
        #endregion


        #region 装柜清单打印   2021.5.12

        /// <summary>
        /// 装柜清单打印
        /// </summary>
        public static string PrintPackingList_DGJ(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string result = "";
            string whereStr = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                string InsideNOString = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                whereStr += "and d.InsideNO in @InsideNOs";
                object whereParam = new { InsideNOs = InsideNOString.Split(',') };

                // Each row is one waybill with its container's columns copied onto it, ordered by
                // waybill id.
                List<ExportContainerListModel> ContainerList = new List<ExportContainerListModel>();
                using (SqlConnection Connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    // The filter on d again turns the left joins into a match on the selected
                    // containers only, so waybills outside them never appear.
                    strSql = string.Format(@"select d.InsideNO,d.ExternalNO,Convert(nvarchar,a.FCREATEDATE,20) as CreateDate,b.CustomerNumber,
										b.GoodsName,d.FinishDate,a.FMARKS as Marks,d.CreateDate as ContainerCreateDate,d.TitleNO,--t2.GoodsName,t2.GoodsEnName
										a.FQTY as QTY,a.FWEIGHT as Weight,a.FSTORAGEDATE as StorageDate,a.FVOLUME as Volume,
										b.CustomerName,d.InsideNO,d.CreateDate as ContainerCreateDate,d.LoadingDate ,b.Remarks,d.Remarks as ContainerRemarks
                                        from T_SAL_WAYBILL a 
										left join V_SAL_WAYBILL b on a.FID=b.Id
                                        left join V_SAL_ContrainerEntry c on a.FID =c.BillId  
                                        left join V_SAL_Container d on c.ContainerId=d.Id 
										--left join (select t3.FWAYBILLID,  STUFF((select ',' + a.FGOODSNAME from T_SAL_WAYBILL_V a
                                        --where a.FWAYBILLID = t3.FWAYBILLID and  isnull(FGOODSNAME,'')<>'' group by a.FGOODSNAME for xml path('')),1,1,'') as GoodsName,
										--STUFF((select ',' + a.FGOODSENNAME from T_SAL_WAYBILL_V a
                                        --where a.FWAYBILLID = t3.FWAYBILLID and  isnull(FGOODSENNAME,'')<>'' group by a.FGOODSENNAME for xml path('')),1,1,'') as GoodsEnName
                                        --from T_SAL_WAYBILL_V t3  group by t3.FWAYBILLID )  t2 on a.FID =t2.FWAYBILLID
                                        where {0}  ORDER BY a.FID;", whereStr);
                    ContainerList = Connection.Query<ExportContainerListModel>(strSql, whereParam).ToList();
                    if (ContainerList != null && ContainerList.Count > 0)
                    {
                        #region 获取柜子集合
                        string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportPath = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.ExportPath);
                        // The packing-list template is used here, unlike the declaration methods
                        // above.
                        string templateFile = string.Format(@"{0}\{1}", exportFilePath, ExportFilePath.PrintPackingListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                        // The name uses the 装柜清单 marker with the joined container numbers and a
                        // timestamp in seconds.
                        result = ExcelHeper.RemoveSpecialCharacter(InsideNOString, "-") + "_装柜清单_" + String.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                        string path = "";
                        path = ExcelHeper.PrintPackingList_DGJ(userSession, templateFile, string.Format(@"{0}\{1}", exportPath, result), ContainerList);

                        #endregion
                    }
                    else
                    {
                        throw new Exception($"{InsideNOString}等柜未选择任何运单，不能打印清单！！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion
    }
}
