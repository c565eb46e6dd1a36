/*
 * Event data carrying one audit-log line, set once at construction and read-only afterward.
 */
using System;

namespace Server.Process
{
    internal class AuditLogEventArgs : EventArgs
    {
        public AuditLogEventArgs(string line)
        {
            Line = line;
        }

        public string Line { get; private set; }
    }
}
