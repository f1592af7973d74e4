/*
 * Drives the scheduler service's static starters and helpers against a SQL Server address on this
 * machine, so each test checks what happens before or at a failing connection. UseConnectString
 * rewrites the private static ConnectString fields that ScheduleManage and WxPushRpaHelper read,
 * so the catalog in that string decides which starters schedule jobs. The theory puts the Backend
 * catalog back afterwards, and the other tests rely on it. The WST stock-in tests answer the
 * outgoing HTTP call with LocalService after placing a token in MemoryCache. Tests in the
 * "scheduler" collection do not run in parallel with each other, so they can share the default
 * Quartz scheduler.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
using System.Threading;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.DAL.Job;
using MIROVIA.Services.LY.DAL.WstDAL;
using MIROVIA.Services.LY.Model.Wst;
using Newtonsoft.Json;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The scheduler service: which jobs each config schedules, the RPA queue's checks, and the push jobs
    /// up to the database (none listens here).
    /// </summary>
    [Collection("scheduler")]
    public class StartTests
    {
        /// <summary>
        /// Connect Timeout=2 keeps each failing connection attempt short. A catalog name is
        /// appended after Initial Catalog= to form the full string.
        /// </summary>
        private const string Server = "Data Source=127.0.0.1,1433;User ID=sa;Password=;Connect Timeout=2;Initial Catalog=";

        /// <summary>ConnectString is read once into these static fields; the test sets them as the config would.</summary>
        private static void UseConnectString(string value)
        {
            // Each of the two types holds its own copy, so both must be set. If either field is
            // renamed or stops being static, GetField returns null and SetValue throws
            // NullReferenceException.
            foreach (Type type in new[] { typeof(ScheduleManage), typeof(WxPushRpaHelper) })
                type.GetField("ConnectString", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>
        /// Each row pairs a catalog with the job names left scheduled by all eleven starters,
        /// sorted ordinally and joined with commas. The first name appears in every row.
        /// </summary>
        [Theory]
        [InlineData("Backend", "17track注册自动追踪,RPA租约回收")]
        [InlineData("RENTALOR", "17track注册自动追踪,RPA每日轨迹拉取任务,RPA租约回收")]
        [InlineData("DORVOVIA", "17track注册自动追踪,EvmedorYCJob扬城推送,EvmedorYCJob扬城新推送")]
        [InlineData("PELVOLIN", "17track注册自动追踪,东马Gmail推送,东马推送用户,东马推送运单")]
        [InlineData("ELROTIA", "17track注册自动追踪,Evmedor作业推送")]
        [InlineData("ZQZN", "17track注册自动追踪,悟空作业推送")]
        [InlineData("SELTAREL", "17track注册自动追踪,易境通推送")]
        public void StartersScheduleWhatTheConfigSelects(string catalog, string expected)
        {
            string before = WxPushRpaHelper.IsEnabled();
            UseConnectString(Server + catalog);
            try
            {
                // Every starter is called for every catalog. Starters the config does not select
                // must add nothing, so the joined list has to equal the row exactly.
                ScheduleManage.Show();
                ScheduleManage.WxPushRpaReaper();
                ScheduleManage.TrackPullTask();
                ScheduleManage.WuKongWork();
                ScheduleManage.YiJingTongWork();
                ScheduleManage.EvmedorWork();
                ScheduleManage.EvmedorWork_YC();
                ScheduleManage.EvmedorWork_YC_New();
                ScheduleManage.PelvoLinPush_Customer();
                ScheduleManage.PelvoLinPush_Waybill();
                ScheduleManage.PelvoLinSendEmail();
                // The starters are expected to register on the default scheduler instance that
                // StdSchedulerFactory hands out.
                IScheduler scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
                string jobs = "";
                // Jobs may register after the starters return, so the keys are polled up to 50
                // times with a 100 ms sleep after each read (about five seconds in all). Ordinal
                // sorting gives the same order under any culture.
                for (int i = 0; i < 50 && jobs != expected; i++, Thread.Sleep(100))
                    jobs = string.Join(",", scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result.Select(k => k.Name).OrderBy(n => n, StringComparer.Ordinal));
                Assert.Equal(expected, jobs);
                Assert.True(scheduler.IsStarted);
            }
            finally
            {
                // This runs even when an assertion fails. Restoring the Backend catalog keeps the
                // later IsEnabled check, which expects "Backend", independent of which row ran
                // last.
                ScheduleManage.ShutdownAll();
                UseConnectString(Server + "Backend");
            }
            // After ShutdownAll, the default scheduler must hold no job keys. It is then shut down
            // so the next test starts with no running scheduler.
            IScheduler after = StdSchedulerFactory.GetDefaultScheduler().Result;
            Assert.True(after.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result.Count == 0);
            after.Shutdown().Wait();
        }

        /// <summary>
        /// Every call here is rejected on its arguments, either returning -1, listing per-item
        /// errors or throwing ArgumentException, so no connection is attempted.
        /// </summary>
        [Fact]
        public void RpaQueueChecksItsInputBeforeTheDatabase()
        {
            Assert.Equal("Backend", WxPushRpaHelper.IsEnabled());
            Assert.Equal(-1, WxPushRpaHelper.CreateTask("", "W1", RpaBusinessTaskType.WaybillImport, 1));
            Assert.Equal(-1, WxPushRpaHelper.CreateTask("{}", "W1", RpaBusinessTaskType.WaybillImport, null));
            Assert.Throws<ArgumentException>(() => WxPushRpaHelper.GetTrackPullWaybills(new[] { " " }));
            var result = WxPushRpaHelper.ImportWaybillTracksBatch(new[]
            {
                new TrackPullImportItem { clientKey = 1, waybillId = 0, supplierCode = "SF" },
                new TrackPullImportItem { clientKey = 2, waybillId = 5, supplierCode = "" },
            });
            // Errors come back per item, in input order. waybillId 0 fails the greater-than-zero
            // rule, and the empty supplierCode fails the non-empty, at-most-50-characters rule.
            Assert.Equal(new[] { "运单ID必须大于0！", "供应商代码不能为空且不能超过50个字符！" }, result.items.Select(r => r.error));
            Assert.All(result.items, r => Assert.False(r.accepted));
            Assert.Throws<ArgumentException>(() => WxPushRpaHelper.ImportWaybillTracksBatch(new TrackPullImportItem[0]));
        }

        /// <summary>
        /// The notice drops the event whose TrackName is only whitespace and orders the others by
        /// CreateDate, so 1 May 10:00 comes before 2 May 09:00. It trims " M1 " to "M1" and adds a
        /// location in brackets only where one is given.
        /// </summary>
        [Fact]
        public void ExternalTrackNoticeListsNamedEventsOldestFirst()
        {
            string json = new WxPushRpaTemplate_QS().ExternalTrackTemplatePush(
                new ExternalTrackPushWaybill { Contact = "G1", Marks = " M1 ", ExpressQTY = 3 },
                new[]
                {
                    new ExternalTrackPushEvent { CreateDate = new DateTime(2024, 5, 2, 9, 0, 0), TrackName = "已到港", Location = "Lagos" },
                    new ExternalTrackPushEvent { CreateDate = new DateTime(2024, 5, 1, 10, 0, 0), TrackName = "已开船" },
                    new ExternalTrackPushEvent { CreateDate = new DateTime(2024, 5, 3), TrackName = " " },
                });
            TaskPayload payload = JsonConvert.DeserializeObject<TaskPayload>(json);
            Assert.Equal("G1", payload.Contact);
            // Line endings are normalised so the check holds whether the template writes \r\n or
            // \n.
            Assert.Equal("运单状态更新通知✨\nM1 3 件\n\n2024-05-01 10:00 已开船\n2024-05-02 09:00 已到港（Lagos）\n",
                payload.Message.Replace("\r\n", "\n"));
        }

        /// <summary>
        /// These calls need the database from their first step, so each lets the SqlException
        /// through instead of returning a sentinel.
        /// </summary>
        [Fact]
        public void RpaQueueLeaseWorkGoesToTheDatabase()
        {
            Assert.Throws<SqlException>(() => WxPushRpaHelper.ReapExpiredTasks());
            Assert.Throws<SqlException>(() => WxPushRpaHelper.ClaimTaskBatch(RpaTaskType.WX_SEND, 500));
            Assert.Throws<SqlException>(() => WxPushRpaHelper.CreateDailyTrackPullTask(DateTime.Today));
        }

        [Fact]
        public void WuKongQueueWriteReportsZeroWhenTheDatabaseIsDown()
        {
            // callers in the parcel flows log the result; a failed queue write must not throw into them
            Assert.Equal(0, WuKongDALHelper.InsertPushData("{\"expressno\":\"E1\"}", "入库", "E1", "1"));
        }

        /// <summary>
        /// Each push job queries its queue first, so with no server the SqlException escapes. The
        /// WST pushes fail there too, even with empty models.
        /// </summary>
        [Fact]
        public void PushJobsReadTheirQueueFromTheDatabase()
        {
            Assert.Throws<SqlException>(() => SeventeenTrackDALHelper.QueryToBeTrackWaybill());
            Assert.Throws<SqlException>(() => WuKongDALHelper.WuKongPush());
            Assert.Throws<SqlException>(() => DiPaiOrderDALHelper.PushDiPaiOrderTrackToYiJingTong());
            Assert.Throws<SqlException>(() => EvmedorDALHelper.EvmedorPush());
            Assert.Throws<SqlException>(() => EvmedorDALHelper.EvmedorPush_YC_New());
            Assert.Throws<SqlException>(() => WstDALHelper.PushCustomerToWst(new WstCustomerPushModel(), "Asax"));
            Assert.Throws<SqlException>(() => WstDALHelper.PushWayBillToWst(new WstWayBillPushModel(), "Asax"));
        }

        [Fact]
        public void WstStockInWithEveryWaybillAcceptedIsASuccess()
        {
            // PushWayBillToWst labels the push by this result; the token is already cached
            MemoryCache.Default.Set(WstConstKey.WstTokenMemoryCacheKey, "Bearer T", DateTime.Now.AddMinutes(1));
            // The listener is started before StockIn is invoked, so it is already accepting when
            // the request is sent.
            var request = LocalService.Serve("http://127.0.0.1:18770/", "{\"success\":true,\"error\":[]}");
            // StockIn is private and static, so it is found and invoked through reflection.
            var stockIn = typeof(WstDALHelper).GetMethod("StockIn", BindingFlags.NonPublic | BindingFlags.Static);
            var result = (WstRequstResult)stockIn.Invoke(null, new object[] { new List<WstStockInRequest> { new WstStockInRequest { tracking_number = new List<string> { "WB-AIR-1" } } } });
            // request.Result waits for the one served request and shows that the cached token went
            // out unchanged as the Authorization header.
            Assert.Equal("Bearer T", request.Result.headers["Authorization"]);
            Assert.Equal(ResultType.Success, result.Result);
            // The reply reports success with an empty error list, so the single tracking number
            // sent is counted as successful.
            Assert.Equal(new[] { "WB-AIR-1" }, result.SuccessNumber);
        }

        [Fact]
        public void WstStockInWithEveryWaybillRefusedIsAnError()
        {
            // a total failure must not be labelled a success
            MemoryCache.Default.Set(WstConstKey.WstTokenMemoryCacheKey, "Bearer T", DateTime.Now.AddMinutes(1));
            var request = LocalService.Serve("http://127.0.0.1:18770/", "{\"success\":false,\"error\":[\"bad\"]}");
            var stockIn = typeof(WstDALHelper).GetMethod("StockIn", BindingFlags.NonPublic | BindingFlags.Static);
            var result = (WstRequstResult)stockIn.Invoke(null, new object[] { new List<WstStockInRequest> { new WstStockInRequest { tracking_number = new List<string> { "WB-AIR-2" } } } });
            // Waiting for the served request ensures the listener has answered and stopped before
            // another test listens on port 18770 again.
            request.Wait();
            Assert.Equal(ResultType.Error, result.Result);
        }

        /// <summary>
        /// The test passes only if Execute, given a null context, completes without fault. Wait
        /// would rethrow any fault wrapped in AggregateException.
        /// </summary>
        [Theory]
        [InlineData(typeof(GrabExchangeRate))]
        [InlineData(typeof(WxPushRpaReaperJob))]
        [InlineData(typeof(TrackPullTaskJob))]
        [InlineData(typeof(WuKongJob))]
        [InlineData(typeof(YiJingTongJob))]
        [InlineData(typeof(EvmedorJob))]
        [InlineData(typeof(EvmedorYCJob))]
        [InlineData(typeof(PelvoLinPushJob))]
        [InlineData(typeof(PelvoLinPushJob_Waybill))]
        [InlineData(typeof(PelvoLinSendEmailJob))]
        public void JobsLogFailuresAndKeepTheirTrigger(Type jobType)
        {
            // a run that fails at the database ends normally, so the scheduler keeps the trigger
            ((IJob)Activator.CreateInstance(jobType)).Execute(null).Wait();
        }
    }
}
