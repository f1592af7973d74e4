/*
 * Registers Quartz jobs on the process-wide default scheduler and shuts that scheduler down. Show
 * schedules its job every time it is called. Every other starter schedules only when its gate
 * passes: either the ConnectString setting contains a given marker, or WxPushRpaHelper.IsEnabled
 * reports a matching catalog. Each starter takes its cron expression from appSettings or from a
 * fixed string. The starters are async void, so callers cannot await them, and exceptions inside
 * each try end only in a log or console line. All starters share one scheduler, so job and trigger
 * names must be unique across them; scheduling a name that already exists throws and is only
 * logged.
 */
using log4net;
using Quartz;
using Quartz.Impl;
using System;
using System.Configuration;
using System.Threading.Tasks;
using MIROVIA.Services.LY.DAL.Job;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// All members are static. The only shared state is the logger, the ConnectString value and the
    /// Quartz default scheduler that every method fetches.
    /// </summary>
    public class ScheduleManage
    {
        /// <summary>
        /// A single named logger is shared by all starters, but the PelvoLin starters write their
        /// failures to the console instead.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// 停止单例调度器
        /// </summary>
        public static void ShutdownAll()
        {
            // GetDefaultScheduler returns the instance the starters registered if one exists;
            // otherwise it creates a new one, which is then shut down here.
            try
            {
                // GetDefaultScheduler() 返回的是同一个进程级单例调度器；
                // 在 AppDomain 卸载前显式关一次，避免作业线程被强杀。
                var scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
                // The null and IsShutdown checks let repeated calls pass without shutting down a
                // second time.
                if (scheduler != null && !scheduler.IsShutdown)
                {
                    // With waitForJobsToComplete, the shutdown task finishes only after running
                    // jobs end. Wait returns false after 15 seconds without cancelling that task,
                    // and that false selects the second log message.
                    var done = scheduler.Shutdown(waitForJobsToComplete: true)
                                        .Wait(TimeSpan.FromSeconds(15));
                    logger.Info(done
                        ? "Scheduler Shutdown ...(任务已跑完)"
                        : "Scheduler Shutdown ...(等待超时，仍有任务未完成，将随AppDomain卸载中断)");
                }
            }
            catch (Exception ex)
            {
                logger.Error("Scheduler关闭失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Schedules GrabExchangeRate with no gate. Quartz cron fields are seconds, minutes, hours,
        /// day of month, month and day of week, so "0 0/30 * * * ?" fires at second 0 of minutes 0
        /// and 30 of every hour, for example 10:00:00 and 10:30:00.
        /// </summary>
        public static async void Show()
        {
            try
            {
                logger.Info("Job Start ...");
                Task<IScheduler> tsk = StdSchedulerFactory.GetDefaultScheduler();
                // Result blocks the calling thread until the shared scheduler is available; only
                // the awaits after it run asynchronously.
                IScheduler scheduler= tsk.Result;
                IJobDetail job = JobBuilder.Create<GrabExchangeRate>().WithIdentity("17track注册自动追踪").Build();
                CronScheduleBuilder cronScheduleBuilder = CronScheduleBuilder.CronSchedule("0 0/30 * * * ?");
                ITrigger _CronTrigger = TriggerBuilder.Create().WithIdentity("定时任务执行").WithCronSchedule("0 0/30 * * * ?").StartNow().Build();
                // The job and its trigger must be registered before Start begins firing. A second
                // call to Show throws here because the job name already exists, and that error is
                // only logged.
                await scheduler.ScheduleJob(job, _CronTrigger);
                await scheduler.Start();
                logger.Info("Schedule Start ...");
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Read once, when the class is first used, and searched by every marker check below. A
        /// missing key leaves it null, so those checks throw and end in their method's catch.
        /// </summary>
        private static string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

        /// <summary>
        /// 启动RPA租约回收调度任务，每分钟执行。
        /// </summary>
        public static async void WxPushRpaReaper()
        {
            try
            {
                // IsEnabled yields the catalog name; a null or empty result means the feature is
                // off and nothing is scheduled.
                var currentCatalog = WxPushRpaHelper.IsEnabled();
                if (string.IsNullOrEmpty(currentCatalog)) return;

                // Fires at second 0 of every minute, for example 10:00:00 and then 10:01:00.
                string time = "0 0/1 * * * ?";

                IScheduler scheduler = await StdSchedulerFactory.GetDefaultScheduler();

                IJobDetail job = JobBuilder.Create<WxPushRpaReaperJob>()
                                    .WithIdentity("RPA租约回收").Build();

                // Job and trigger can share one name because Quartz keeps job keys and trigger
                // keys in separate spaces.
                ITrigger trigger = TriggerBuilder.Create()
                                    .WithIdentity("RPA租约回收")
                                    .WithCronSchedule(time).StartNow().Build();

                await scheduler.ScheduleJob(job, trigger);
                await scheduler.Start();
                logger.Info("RPA租约回收已启动(Catalog=" + currentCatalog + ",cron=" + time + ")");
            }
            catch (Exception ex)
            {
                logger.Error("调度启动RPA租约回收失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 启动RPA每日轨迹拉取调度任务（每日一更）。
        /// </summary>
        public static async void TrackPullTask()
        {
            try
            {
                var currentCatalog = WxPushRpaHelper.IsEnabled();
                // Only the catalog value RENTALOR gets this job; any other value, null included,
                // returns here.
                if (currentCatalog != "RENTALOR") return;
                if (string.IsNullOrEmpty(currentCatalog)) return;

                IScheduler scheduler = await StdSchedulerFactory.GetDefaultScheduler();

                IJobDetail job = JobBuilder.Create<TrackPullTaskJob>()
                                    .WithIdentity("RPA每日轨迹拉取任务").Build();

                ITrigger trigger = TriggerBuilder.Create()
                                    .WithIdentity("RPA每日轨迹拉取任务")
                                    .WithCronSchedule("0 0 1 * * ?").Build(); // 每天 01:00 执行一次

                await scheduler.ScheduleJob(job, trigger);
                await scheduler.Start();
                logger.Info("RPA每日轨迹拉取调度已启动(Catalog=" + currentCatalog + ",cron=0 0 1 * * ?)");
            }
            catch (Exception ex)
            {
                // Unlike the other starters, this one passes the exception itself to the logger,
                // so its stack trace is recorded as well as its message.
                logger.Error("调度启动RPA每日轨迹拉取失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 悟空作业推送
        /// </summary>
        public static async void WuKongWork()
        {
            // Setting WukongTime replaces this 10-minute default and also the 5-minute default in
            // YiJingTongWork, which reads the same key.
            string WukongTime = ConfigurationManager.AppSettings["WukongTime"] == null ? "0 0/10 * * * ?" : ConfigurationManager.AppSettings["WukongTime"].ToString();
            try
            {
                // Either marker found anywhere in the connection string is enough to schedule the
                // job.
                if (ConnectString.LastIndexOf("PRIVORIO") > -1 || ConnectString.LastIndexOf("ZQZN") > -1)
                {
                    string time = WukongTime;
                    logger.Info("WuKongJob Start ...");
                    Task<IScheduler> tsk = StdSchedulerFactory.GetDefaultScheduler();
                    IScheduler scheduler = tsk.Result;
                    IJobDetail job = JobBuilder.Create<WuKongJob>().WithIdentity("悟空作业推送").Build();
                    CronScheduleBuilder cronScheduleBuilder = CronScheduleBuilder.CronSchedule(time);
                    ITrigger _CronTrigger = TriggerBuilder.Create().WithIdentity("悟空作业推送").WithCronSchedule(time).StartNow().Build();
                    await scheduler.ScheduleJob(job, _CronTrigger);
                    await scheduler.Start();
                    logger.Info("Schedule Start ...");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// 易境通
        /// </summary>
        public static async void YiJingTongWork()
        {
            // The same WukongTime key as in WuKongWork is read here, so this 5-minute default
            // applies only while that key is absent.
            string WukongTime = ConfigurationManager.AppSettings["WukongTime"] == null ? "0 0/5 * * * ?" : ConfigurationManager.AppSettings["WukongTime"].ToString();
            try
            {
                if (ConnectString.LastIndexOf("SELTAREL") > -1)
                {
                    string time = WukongTime;
                    logger.Info("YiJingTonog Start ...");
                    Task<IScheduler> tsk = StdSchedulerFactory.GetDefaultScheduler();
                    IScheduler scheduler = tsk.Result;
                    IJobDetail job = JobBuilder.Create<YiJingTongJob>().WithIdentity("易境通推送").Build();
                    CronScheduleBuilder cronScheduleBuilder = CronScheduleBuilder.CronSchedule(time);
                    ITrigger _CronTrigger = TriggerBuilder.Create().WithIdentity("易境通推送").WithCronSchedule(time).StartNow().Build();
                    await scheduler.ScheduleJob(job, _CronTrigger);
                    await scheduler.Start();
                    // GetCurrentlyExecutingJobs returns a task, and this line logs that task's
                    // Status, not the jobs themselves.
                    logger.Info("YiJingTonog s Start ..." + scheduler.GetCurrentlyExecutingJobs().Status.ToString());
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// 扬城推送
        /// </summary>
        public static async void EvmedorWork_YC_New()
        {
            // EvmedorTime is shared by EvmedorWork_YC, EvmedorWork and
            // PelvoLinPush_Waybill. When the key is unset, each method falls back to its own
            // default.
            string EvmedorTime = ConfigurationManager.AppSettings["EvmedorTime"] == null ? "0 0/10 * * * ?" : ConfigurationManager.AppSettings["EvmedorTime"].ToString();
            try
            {

                // Contains is an ordinal, case-sensitive substring test on the connection string.
                if (ConnectString.Contains("DORVOVIA"))
                {
                    string time = EvmedorTime;
                    Task<IScheduler> tsk = StdSchedulerFactory.GetDefaultScheduler();
                    IScheduler scheduler = tsk.Result;
                    // Same job class as EvmedorWork_YC but with different identities. If both
                    // methods are called, two independent schedules of EvmedorYCJob run side
                    // by side.
                    IJobDetail job = JobBuilder.Create<EvmedorYCJob>().WithIdentity("EvmedorYCJob扬城新推送").Build();
                    CronScheduleBuilder cronScheduleBuilder = CronScheduleBuilder.CronSchedule(time);
                    ITrigger _CronTrigger = TriggerBuilder.Create().WithIdentity("Evmedor扬城新推送").WithCronSchedule(time).StartNow().Build();
                    await scheduler.ScheduleJob(job, _CronTrigger);
                    await scheduler.Start();
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// 扬城推送
        /// </summary>
        public static async void EvmedorWork_YC()
        {
            string EvmedorTime = ConfigurationManager.AppSettings["EvmedorTime"] == null ? "0 0/10 * * * ?" : ConfigurationManager.AppSettings["EvmedorTime"].ToString();
            try
            {
                
                if (ConnectString.Contains("DORVOVIA"))
                {
                    string time = EvmedorTime;
                    Task<IScheduler> tsk = StdSchedulerFactory.GetDefaultScheduler();
                    IScheduler scheduler = tsk.Result;
                    IJobDetail job = JobBuilder.Create<EvmedorYCJob>().WithIdentity("EvmedorYCJob扬城推送").Build();
                    CronScheduleBuilder cronScheduleBuilder = CronScheduleBuilder.CronSchedule(time);
                    ITrigger _CronTrigger = TriggerBuilder.Create().WithIdentity("Evmedor扬城推送").WithCronSchedule(time).StartNow().Build();
                    await scheduler.ScheduleJob(job, _CronTrigger);
                    await scheduler.Start();
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }

        public static async void PelvoLinPush_Customer()
        {
            // The schedule is fixed rather than read from configuration: second 0 of minute 0 of
            // every hour, for example 09:00:00 and then 10:00:00.
            string EvmedorTime = "0 0 0/1 * * ?"; // 每小时执行一次
            try
            {
                if (ConnectString.Contains("PELVOLIN"))
                {
                    string time = EvmedorTime;
                    // Awaiting GetDefaultScheduler yields the same shared instance that the Result
                    // calls elsewhere block for.
                    IScheduler scheduler = await StdSchedulerFactory.GetDefaultScheduler();
                    IJobDetail job = JobBuilder.Create<PelvoLinPushJob>().WithIdentity("东马推送用户").Build();
                    ITrigger _CronTrigger = TriggerBuilder.Create().WithIdentity("东马推送用户").StartNow().WithCronSchedule(time).Build();
                    await scheduler.ScheduleJob(job, _CronTrigger);
                    await scheduler.Start();
                }
            }
            catch (Exception ex)
            {
                // Failures here go to the console, not to the logger, so they are absent from the
                // log4net output.
                Console.WriteLine("调度启动东马推送【用户】失败：" + ex.Message);
            }
        }
        /// <summary>
        /// 东马发送Gmail邮件
        /// </summary>
        public static async void PelvoLinSendEmail()
        {
            // Fires at second 0 every five minutes, for example 10:00:00, 10:05:00 and 10:10:00.
            string EvmedorTime = "0 0/5 * * * ?"; // 每5分钟执行一次
            try
            {
                if (ConnectString.Contains("PELVOLIN"))
                {
                    string time = EvmedorTime;
                    IScheduler scheduler = await StdSchedulerFactory.GetDefaultScheduler();
                    IJobDetail job = JobBuilder.Create<PelvoLinSendEmailJob>().WithIdentity("东马Gmail推送").Build();
                    ITrigger _CronTrigger = TriggerBuilder.Create().WithIdentity("东马Gmail推送").StartNow().WithCronSchedule(time).Build();
                    await scheduler.ScheduleJob(job, _CronTrigger);
                    await scheduler.Start();
                }
            }
            catch (Exception ex)
            {
                // The message text is the same as in PelvoLinPush_Customer, so this log line alone
                // does not say which starter failed.
                Console.WriteLine("调度启动东马推送【用户】失败：" + ex.Message);
            }
        }
        public static async void PelvoLinPush_Waybill()
        {
            // The default fires every minute. Setting EvmedorTime also changes this schedule.
            string EvmedorTime = ConfigurationManager.AppSettings["EvmedorTime"] == null ? "0 0/1 * * * ?" : ConfigurationManager.AppSettings["EvmedorTime"].ToString();
            try
            {
                if (ConnectString.Contains("PELVOLIN"))
                {
                    string time = EvmedorTime;
                    IScheduler scheduler = await StdSchedulerFactory.GetDefaultScheduler();
                    // The job class and name differ from those in PelvoLinPush_Customer, so both
                    // jobs can run side by side under the same connection-string marker.
                    IJobDetail job = JobBuilder.Create<PelvoLinPushJob_Waybill>().WithIdentity("东马推送运单").Build();
                    ITrigger _CronTrigger = TriggerBuilder.Create().WithIdentity("东马推送运单").StartNow().WithCronSchedule(time).Build();
                    await scheduler.ScheduleJob(job, _CronTrigger);
                    await scheduler.Start();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("调度启动东马推送【运单】失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Shares the EvmedorTime key and its 10-minute default with the EvmedorYCJob starters but
        /// checks a different marker, so one connection string can enable either group or both.
        /// </summary>
        public static async void EvmedorWork()
        {
            string EvmedorTime = ConfigurationManager.AppSettings["EvmedorTime"] == null ? "0 0/10 * * * ?" : ConfigurationManager.AppSettings["EvmedorTime"].ToString();
            try
            {
                if (ConnectString.LastIndexOf("ELROTIA") > -1)
                {
                    string time = EvmedorTime;
                    logger.Info("EvmedorJob Start ...");
                    Task<IScheduler> tsk = StdSchedulerFactory.GetDefaultScheduler();
                    IScheduler scheduler = tsk.Result;
                    IJobDetail job = JobBuilder.Create<EvmedorJob>().WithIdentity("Evmedor作业推送").Build();
                    CronScheduleBuilder cronScheduleBuilder = CronScheduleBuilder.CronSchedule(time);
                    ITrigger _CronTrigger = TriggerBuilder.Create().WithIdentity("Evmedor作业推送").WithCronSchedule(time).StartNow().Build();
                    // As with the other starters, a second call throws here on the existing job
                    // name and only logs the message.
                    await scheduler.ScheduleJob(job, _CronTrigger);
                    await scheduler.Start();
                    logger.Info("Schedule Start ...");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }
    }
}
