/*
 * Exception type for monitor failures, offering the standard empty, message-only and
 * message-with-inner-exception constructors that pass straight to System.Exception.
 */
namespace Evmeto.AutomationPortal.Monitor.Domain.Exception
{
    public class PortalMonitorException : System.Exception
    {
        public PortalMonitorException()
        {
        }

        public PortalMonitorException(string message)
            : base(message)
        {
        }

        public PortalMonitorException(string message, System.Exception inner)
            : base(message, inner)
        {
        }
    }
}
