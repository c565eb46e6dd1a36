using System;
using System.Runtime.CompilerServices;

using log4net;
using Server.Extensions.System;

namespace Server.Process
{
    /// <summary>
    /// Internal audit logging.
    /// </summary>
    internal static class AuditLog
    {
        /// <summary>
        /// Notifies when a new audit log message has occurred.
        /// </summary>
        public static event EventHandler<AuditLogEventArgs> NewAuditMessage;

        /// <summary>
        /// Add a new audit log message.
        /// </summary>
        /// <param name="address">Address to log.</param>
        /// <param name="user">User to log.</param>
        /// <param name="message">Message to log.</param>
        public static void AddAuditMessage(string address, string user, string message)
        {
            if (NewAuditMessage != null)
            {
                string fullMessage = "[{0} {1}] {2}{3}{4}".CurrentFormat(DateTime.Now.ToShortDateString(), 
                    DateTime.Now.ToLongTimeString(), string.IsNullOrEmpty(address) ? string.Empty : address + " ", 
                    string.IsNullOrEmpty(user) ? string.Empty : user + " - ", message);
                log.InfoFormat("AddAuditMessage - '{0}'", fullMessage);
                NewAuditMessage(null, new AuditLogEventArgs(fullMessage));
            }
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(AuditLog));
    }
}
