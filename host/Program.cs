using log4net;
using log4net.Config;
using Mono.Unix;
using Mono.Unix.Native;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using MIROVIA.Services.LY.DAL;

namespace Backend.Host
{
    /// <summary>
    /// The start of the scheduler service: calls every ScheduleManage starter (each one schedules
    /// its job only when ConnectString / RpaEnabledCatalogs select it), logs the jobs scheduled,
    /// runs until SIGINT (Ctrl+C) or SIGTERM, then shuts the scheduler down.
    /// </summary>
    internal static class Program
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        private static void Main()
        {
            XmlConfigurator.Configure();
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

            IScheduler scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
            foreach (JobKey job in scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result)
                foreach (ITrigger trigger in scheduler.GetTriggersOfJob(job).Result)
                    logger.Info("已调度：" + job.Name + "，下次执行：" + trigger.GetNextFireTimeUtc()?.ToLocalTime());
            logger.Info("Backend.Host 已启动（Ctrl+C 或 SIGTERM 停止）");

            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
            logger.Info("Backend.Host 停止中 ...");
            ScheduleManage.ShutdownAll();
        }
    }
}
