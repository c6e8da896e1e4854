/*
 * Shows a tray icon whose only menu item exits the application, and starts a Quartz scheduler that
 * fires the MainClass job every second for as long as the process runs.
 */
using System.Drawing;
using System.Windows.Forms;
using Quartz;
using Quartz.Impl;

namespace RaltaBex
{
    class FormMain : Form
    {
        readonly NotifyIcon notifyIcon = new NotifyIcon();

        public FormMain()
        {
            notifyIcon.Icon = Icon.FromHandle(Properties.Resources.Beldarel.GetHicon());
            notifyIcon.Text = Program.Name;
            notifyIcon.ContextMenu = new ContextMenu(new[] { new MenuItem("Zamknij", (sender, e) => Application.Exit()) });
            notifyIcon.Visible = true;
            StartScheduler();
        }

        async void StartScheduler()
        {
            IScheduler scheduler = await new StdSchedulerFactory().GetScheduler();
            await scheduler.Start();
            // The job fires at once and then every second; firings that overlap a slow run are
            // turned away by the guard in MainClass.Execute.
            await scheduler.ScheduleJob(JobBuilder.Create<MainClass>().Build(),
                TriggerBuilder.Create().StartNow().WithSimpleSchedule(x => x.WithIntervalInSeconds(1).RepeatForever()).Build());
        }
    }
}
