/*
 * Checks, for each container operation of ContainerDALHelper, which inputs are refused with an
 * exact message and which get as far as a query. Most tests pair a refused input, matched by its
 * full message text, with a well-formed one that must end in SqlException. A SqlException can only
 * come from a query, so a passing pair shows that the check runs before any database call. Every
 * method that takes a session gets the one shared Session, and no test depends on another's order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using Xunit;

namespace Backend.Tests
{
    // Containers: each job run through ContainerDALHelper up to the database, which does not run
    // here, so a query ends in SqlException; the checks before it end in their own messages.
    public class ContainersTests
    {
        /// <summary>
        /// One session object serves every test. The tests assert only exceptions and messages, so
        /// none of its field values is checked against any outcome.
        /// </summary>
        private static readonly UserSession Session = new UserSession { UserId = 1, UserName = "t", LoginCompany = "T", AllCompany = "1" };

        [Fact]
        public void Container_receivables_are_checked_before_the_database()
        {
            // xUnit's Assert.Throws<Exception> demands exactly System.Exception, not a subclass.
            // If the empty id ever reached the query, the SqlException would fail this line rather
            // than pass it.
            Assert.Equal("请传入柜子Id", Assert.Throws<Exception>(() => ContainerDALHelper.QueryContainerReceivableById(Session, "")).Message);
            // BatchModifyReceivableInfo reports refused input through the msg of its result
            // instead of throwing. A null argument and an empty BatchReceivables each get their
            // own message.
            Assert.Equal("请传入参数", ContainerDALHelper.BatchModifyReceivableInfo(null, Session).msg);
            Assert.Equal("请传入要添加的费用信息", ContainerDALHelper.BatchModifyReceivableInfo(new BatchReceivables(), Session).msg);
        }

        [Fact]
        public void Creating_a_container_goes_to_the_database()
        {
            // A whitespace-only EstimatedArrivalDate does not stop AddContainer before the query,
            // because the expected exception is SqlException.
            Assert.Throws<SqlException>(() => ContainerDALHelper.AddContainer(new ContainerModel { InsideNO = "C1", EstimatedArrivalDate = " " }));
            Assert.Throws<SqlException>(() => ContainerDALHelper.AddNewContainer(new NewContainerModel { InsideNO = "C1" }, Session));
        }

        [Fact]
        public void Loading_scan_needs_a_container_and_a_waybill()
        {
            // Each required field is left out on its own, once here and once on the next line, and
            // then both are given so that only the query can fail.
            Assert.Equal("柜子不能为空！", Assert.Throws<Exception>(() => ContainerDALHelper.ContainerLoadingScan(new ContainerLoadingModel { WayBillNumber = "W1" }, Session)).Message);
            Assert.Equal("运单号不能为空！", Assert.Throws<Exception>(() => ContainerDALHelper.ContainerLoadingScan(new ContainerLoadingModel { Id = 5 }, Session)).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.ContainerLoadingScan(new ContainerLoadingModel { Id = 5, WayBillNumber = "W1" }, Session));
        }

        [Fact]
        public void Resetting_IV_DO_numbers_checks_its_input_first()
        {
            // Neither a missing container id nor a missing number type reaches the query, and each
            // has a distinct message.
            Assert.Equal("柜子Id未传入", Assert.Throws<Exception>(() => ContainerDALHelper.RemoveNo(new RemoveNoModel { NoType = "DO" }, Session)).Message);
            Assert.Equal("No类型未传入", Assert.Throws<Exception>(() => ContainerDALHelper.RemoveNo(new RemoveNoModel { ContianerId = 3 }, Session)).Message);
            // An empty WaybillIds list is refused the same as one that was never passed.
            Assert.Equal("运单Id未传入", Assert.Throws<Exception>(() => ContainerDALHelper.RemoveIODO(new RemoveIODOModel { ContainerId = 3, WaybillIds = new List<long?>() }, Session)).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.RemoveNo(new RemoveNoModel { ContianerId = 3, NoType = "DO" }, Session));
        }

        [Fact]
        public void Cancelling_a_finished_loading_needs_the_container_id()
        {
            Assert.Equal("Id不允许为空！", Assert.Throws<Exception>(() => ContainerDALHelper.CancelLoading(Session, " ", null)).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.CancelLoading(Session, "7", null));
        }

        [Fact]
        public void Container_list_queries_go_to_the_database()
        {
            int count = 0;
            // count is passed by ref, but the query throws before count could be set, so it is
            // never asserted.
            Assert.Throws<SqlException>(() => ContainerDALHelper.QueryContainer(new ContainerModel { page = 1, limit = 10, Keywords = "C1" }, ref count, Session));
            Assert.Throws<SqlException>(() => ContainerDALHelper.QueryContainerDetail("7", ""));
        }

        [Fact]
        public void Pre_loading_by_volume_checks_the_container_and_its_waybills()
        {
            // An Id of 0 counts as no container chosen. An empty WayBillCollection is refused
            // next, and one waybill with a volume is enough to reach the query.
            Assert.Equal("柜号不允许为空，请选择柜子信息！", Assert.Throws<Exception>(() => ContainerDALHelper.EstimatedContainerToVolume(new ContainerModel { Id = 0 }, Session)).Message);
            Assert.Equal("运单信息不能为空！", Assert.Throws<Exception>(() => ContainerDALHelper.EstimatedContainerToVolume(new ContainerModel { Id = 7, WayBillCollection = new List<ContainerWaybillModel>() }, Session)).Message);
            var load = new ContainerModel { Id = 7, WayBillCollection = new List<ContainerWaybillModel> { new ContainerWaybillModel { Id = 1, VolumeId = 2 } } };
            Assert.Throws<SqlException>(() => ContainerDALHelper.EstimatedContainerToVolume(load, Session));
        }

        [Fact]
        public void Partner_container_sync_checks_before_the_database()
        {
            var push = new ContainerModels { Container = new ContainerModel { InsideNO = "C1", WayBillCollection = new List<ContainerWaybillModel>() } };
            Assert.Equal("推送柜子的目的国家没有", Assert.Throws<Exception>(() => ContainerDALHelper.AddContainerToYH(push)).Message);
            Assert.Equal("删除内容不能为空！", Assert.Throws<Exception>(() => ContainerDALHelper.DeleteContainerToYH(new ContainerModels { Container = new ContainerModel() })).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.DeleteContainerToYH(push));
        }

        [Fact]
        public void Unloading_a_delivery_checks_number_and_quantity()
        {
            // The same object is reused. UnloadQty 0 is refused because the limit is "not ≤ 0",
            // and changing it to 2 lets the call reach the query.
            var unload = new InsideNOCollectionModel { InsideNOCollection = new List<string> { "C1" }, WayBillNumber = "W1", UnloadQty = 0 };
            Assert.Equal("卸载件数不可以小于等于0", Assert.Throws<Exception>(() => ContainerDALHelper.YDCabinetUnloadingSige(Session, unload)).Message);
            unload.UnloadQty = 2;
            Assert.Throws<SqlException>(() => ContainerDALHelper.YDCabinetUnloadingSige(Session, unload));
        }

        [Fact]
        public void Waybills_waiting_for_shipment_are_queried_from_the_database()
        {
            // BatchMarks carries two marks separated by a newline, and that form passes every
            // check before the query.
            Assert.Throws<SqlException>(() => ContainerDALHelper.QueryWaitShipWayBill(new V_WayBillModel { page = 1, limit = 10, BatchMarks = "M1\nM2" }, Session));
        }

        [Fact]
        public void Send_list_exports_check_the_container_then_query()
        {
            // Id 0 is refused first. Id 7 without an InsideNO is refused next, and the GALDEVEL
            // export with both set reaches the query.
            Assert.Equal("柜号不允许为空，请选择柜子信息！", Assert.Throws<Exception>(() => ContainerDALHelper.ExportSendListToMarks_ZY(Session, new ContainerModel { Id = 0 })).Message);
            Assert.Equal("查询内部柜号不能为空！", Assert.Throws<Exception>(() => ContainerDALHelper.ExportSendListToMarks_ZY(Session, new ContainerModel { Id = 7 })).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.ExportSendListToMarks_GALDEVEL(Session, new ContainerModel { Id = 7, InsideNO = "C1" }));
        }

        [Fact]
        public void Quasadex_send_list_by_marks_alone_goes_to_the_database()
        {
            // Id stays at its default of 0, which the ZY export refuses, yet this variant reaches
            // the query with only Marks (trailing comma included) and InsideNO set.
            Assert.Throws<SqlException>(() => ContainerDALHelper.ExportSendListToMarks_Quasadex(Session, new ContainerModel { Marks = "M1,M2,", InsideNO = "C1" }));
        }

        [Fact]
        public void Customs_declaration_list_needs_a_container()
        {
            // An empty selection is refused. The JAJA variant with one container reaches the
            // query.
            Assert.Equal("请至少选择一个柜子！", Assert.Throws<Exception>(() => ContainerDALHelper.PrintCustomsDeclarationList(Session, new InsideNOCollectionModel { InsideNOCollection = new List<string>() })).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.PrintCustomsDeclarationList_JAJA(Session, new InsideNOCollectionModel { InsideNOCollection = new List<string> { "C1" } }));
        }

        [Fact]
        public void Delivery_info_and_container_tracks_check_their_input()
        {
            // A DeliverContainerModel whose WayBillCollection is never set is refused. One waybill
            // with a number and a volume reaches the query.
            Assert.Equal("运单信息不能为空！", Assert.Throws<Exception>(() => ContainerDALHelper.ModifyDeliverInfo(new DeliverContainerModel { Id = 7 }, Session)).Message);
            var deliver = new DeliverContainerModel { Id = 7, WayBillCollection = new List<ContainerWaybillModel> { new ContainerWaybillModel { Id = 1, Number = "W1", DeliverVolume = 1.5m } } };
            Assert.Throws<SqlException>(() => ContainerDALHelper.ModifyDeliverInfo(deliver, Session));
            // Message matches are exact, so the trailing space inside the expected string has to
            // stay.
            Assert.Equal("传入的参数不对，柜号不可为空! ", Assert.Throws<Exception>(() => ContainerDALHelper.BatchAddContainerTrackByInsideNO(Session, new InsideNOCollectionModel())).Message);
        }

        [Fact]
        public void Adding_or_removing_container_tracks_needs_a_track_type()
        {
            // No track code is set. Because any query would end in SqlException, both the add and
            // the delete produce this message without touching the database.
            var noType = new InsideNOCollectionModel { InsideNOCollection = new List<string> { "C1" } };
            Assert.Equal("传入的轨迹编码未找到，请配置相应轨迹 ", Assert.Throws<Exception>(() => ContainerDALHelper.BatchAddContainerTrackByInsideNO(Session, noType)).Message);
            Assert.Equal("传入的轨迹编码未找到，请配置相应轨迹 ", Assert.Throws<Exception>(() => ContainerDALHelper.BatchDelContainerTrackByInsideNO(Session, noType)).Message);
        }

        [Fact]
        public void Stock_and_cabinet_lists_need_a_selection()
        {
            Assert.Equal("请至少选择一个柜子！", Assert.Throws<Exception>(() => ContainerDALHelper.PrintCabinetList_DY(Session, new InsideNOCollectionModel { InsideNOCollection = new List<string>() })).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.PrintCabinetList_DY(Session, new InsideNOCollectionModel { InsideNOCollection = new List<string> { "C1" } }));
        }

        [Fact]
        public void Handover_list_and_payment_request_check_before_querying()
        {
            Assert.Equal("请至少选择一个柜子！", Assert.Throws<Exception>(() => ContainerDALHelper.PrintHandoverList(Session, new InsideNOCollectionModel { InsideNOCollection = new List<string>() })).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.PrintHandoverList(Session, new InsideNOCollectionModel { InsideNOCollection = new List<string> { "C1" } }));
            // FID 0 counts as no payment request chosen, and FID 3 reaches the query.
            Assert.Equal("请至少选择一个请款单！", Assert.Throws<Exception>(() => ContainerDALHelper.PrintPaymentRequest(Session, new PrintRequestPayment { FID = 0 })).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.PrintPaymentRequest(Session, new PrintRequestPayment { FID = 3 }));
        }

        [Fact]
        public void Finishing_and_unloading_a_container_check_before_the_database()
        {
            Assert.Equal("Id不允许为空！", Assert.Throws<Exception>(() => ContainerDALHelper.FinishContainer(Session, " ", null)).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.FinishContainer(Session, "7", null));
            // An InsideNOCollectionModel with nothing set is refused before any query.
            Assert.Equal("传入的参数不对，请选择需要同步的柜子! ", Assert.Throws<Exception>(() => ContainerDALHelper.CabinetUnloading(Session, new InsideNOCollectionModel())).Message);
        }

        [Fact]
        public void Container_timing_and_cabinet_type_check_their_input()
        {
            // A default TimeStatisticsModel has no container id and is refused. ContainerId 7 with
            // a value set reaches the query.
            Assert.Equal("柜子Id不能为空！", Assert.Throws<Exception>(() => ContainerDALHelper.ModifyTimeStatistics(new TimeStatisticsModel(), Session)).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.ModifyTimeStatistics(new TimeStatisticsModel { ContainerId = 7, WczgSubtractYkc = 3 }, Session));
            // Ids alone are not enough, because the cabinet type must also be chosen.
            Assert.Equal("传入的参数不对，柜型必须选择! ", Assert.Throws<Exception>(() => ContainerDALHelper.BatchModifyCabinetType(Session, new BatchCabinetType { Ids = "1" })).Message);
        }

        [Fact]
        public void Unloading_scan_needs_container_and_waybill()
        {
            // A whitespace-only DONO is refused as a missing waybill number, the same as a missing
            // container is refused on the line before.
            Assert.Equal("柜子不能为空！", Assert.Throws<Exception>(() => ContainerDALHelper.ContainerUnLoading(new CabinetWaybillModel { DONO = "AB123-07" }, Session)).Message);
            Assert.Equal("运单号不能为空！", Assert.Throws<Exception>(() => ContainerDALHelper.ContainerUnLoading(new CabinetWaybillModel { ContainerNo = "C1", DONO = " " }, Session)).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.ContainerUnLoading(new CabinetWaybillModel { ContainerNo = "C1", DONO = "AB123-07" }, Session));
        }

        [Fact]
        public void Warehousing_and_sign_for_check_their_input()
        {
            // An empty lstDONO is refused, and a sign-for with a waybill number but no picture is
            // refused. One number with a shelf reaches the query.
            Assert.Equal("请输入需要进仓的运单号", Assert.Throws<Exception>(() => ContainerDALHelper.ContainerWaybillWarehousing(Session, new OnShelfModel { lstDONO = new List<string>() })).Message);
            Assert.Equal("请传入签收图片", Assert.Throws<Exception>(() => ContainerDALHelper.ContainerWaybillSignFor(Session, new WaybillPhotoModel { WaybillNumber = "AB123" })).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.ContainerWaybillWarehousing(Session, new OnShelfModel { lstDONO = new List<string> { "AB123" }, ShelfNO = "S1" }));
        }

        [Fact]
        public void Fee_distribution_needs_a_fee()
        {
            // FeeId 0 counts as nothing selected, and FeeId 4 with a status reaches the query.
            Assert.Equal("请至少选择一条数据！", Assert.Throws<Exception>(() => ContainerDALHelper.QueryDistributionList(Session, new DistributionModel { FeeId = 0 })).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.QueryDistributionList(Session, new DistributionModel { FeeId = 4, FtStatus = "未分摊" }));
        }

        [Fact]
        public void Pre_loading_and_IV_DO_numbers_go_to_the_database()
        {
            // EstimatedContainer refuses an Id with no waybills using the same message as
            // EstimatedContainerToVolume. GenerateIVDONumber has no check that these arguments
            // trip, so it goes straight to the query.
            Assert.Equal("运单信息不能为空！", Assert.Throws<Exception>(() => ContainerDALHelper.EstimatedContainer(new ContainerModel { Id = 7 }, Session)).Message);
            Assert.Throws<SqlException>(() => ContainerDALHelper.GenerateIVDONumber(new DateTime(2026, 12, 1), "1,2", 7, Session, 5));
        }
    }
}
