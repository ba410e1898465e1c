// Stand-in for the usage analytics client that the program calls. It is not the real client:
// each call writes one log4net line with its arguments and nothing is sent anywhere.
using System.Reflection;
using log4net;

namespace CaltaRen
{
    /// <summary>
    /// How an exception that is reported was dealt with.
    /// </summary>
    public enum ErrorCode
    {
        Handled
    }

    /// <summary>
    /// Logs analytics events and exceptions instead of sending them.
    /// </summary>
    public static class GASender
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void trackEvent(string screen, string category, string action, string label, string value,
            bool interactive, bool immediate)
        {
            log.Info(string.Format("trackEvent {0} {1} {2} {3} {4} {5} {6}",
                screen, category, action, label, value, interactive, immediate));
        }

        public static void trackException(string description, string fatal)
        {
            log.Info(string.Format("trackException {0} {1}", description, fatal));
        }
    }
}
