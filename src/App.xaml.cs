using System.Reflection;
using System.Windows;
using log4net;
using log4net.Config;

namespace IxtaNix
{
    /// <summary>
    /// The start: reads the startup options, creates the view model and shows the popup. The
    /// program ends when the popup is closed.
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            BasicConfigurator.Configure();

            // "-language <code>" and "-country <three-letter country code>" override Windows'
            // settings.
            for (int i = 0; i + 1 < e.Args.Length; i++)
            {
                if (e.Args[i] == StartupArgs.LANGUAGE || e.Args[i] == StartupArgs.COUNTRY)
                {
                    Util.m_GlobalSettings[e.Args[i]] = e.Args[i + 1];
                    log.Info("Startup option " + e.Args[i] + " " + e.Args[i + 1]);
                    i++;
                }
            }

            TrayPopup popup = new TrayPopup();
            popup.DataContext = new TrayPopupViewModel();
            popup.Show();
        }
    }
}
