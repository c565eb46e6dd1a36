/*
 * Exercises three logging paths: the log4net setup that writes to a per-user log file, the SMTP
 * crash-report appender passing send failures to its error handler, and the static AuditLog event
 * that formats audit lines. Each test triggers its path once and checks what it captured, by
 * reading the file back, through a recording IErrorHandler, or through a temporary event
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using log4net;
using log4net.Core;
using log4net.Layout;
using Server.Logging;
using Server.Process;
using Xunit;

namespace Server.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void InitializedLoggingWritesToTheLogFileInTheProgramsApplicationDataFolder()
        {
            // A fresh GUID makes the line unique, so Single below finds this run's entry even when
            // the file already holds lines from earlier runs.
            string line = "Logged " + Guid.NewGuid();
            string logFile = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MusicServer", "1.0.1.0", "SilverJukeBoxServer.log");

            Log4NetConfiguration.Initialize();
            LogManager.GetLogger(typeof(LoggingTests)).Info(line);

            // FileShare.ReadWrite lets the file open while the logger may still hold it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // Only the level prefix of the layout is pinned down; what follows the bracket is
                // not checked.
                Assert.Contains("INFO  [", reader.ReadToEnd().Split('\n').Single(l => l.Contains(line)));
            }
        }

        [Fact]
        public void CrashReportThatCannotBeSentGoesToTheErrorHandler()
        {
            var errors = new ErrorRecorder();
            var appender = new SmtpClientSmtpAppender
            {
                To = "crash-reports@jukebox.example",
                From = "dummy@nomail.com",
                Subject = "Crash",
                SmtpHost = "127.0.0.1",
                Port = Library.FreePort(),
                BufferSize = 1024,
                Lossy = true,
                Evaluator = new LevelEvaluator(Level.Fatal),
                Layout = new PatternLayout("%message"),
                ErrorHandler = errors
            };
            // The appender takes its properties into use only once ActivateOptions runs, so it
            // must come after every setting above.
            appender.ActivateOptions();

            // A Fatal event meets the LevelEvaluator threshold, so with lossy buffering it
            // triggers a send instead of only being buffered; the send to the local port is
            // expected to fail with an SmtpException.
            appender.DoAppend(new LoggingEvent(typeof(LoggingTests), null, "test", Level.Fatal, "Crashed", null));

            Assert.Equal("Error occurred while sending e-mail notification from SmtpClientSmtpAppender.", errors.Messages.Single());
            Assert.IsType<SmtpException>(errors.Exceptions.Single());
        }

        [Fact]
        public void AuditLineHoldsAddressUserAndMessageOnlyWhenGiven()
        {
            var lines = new List<string>();
            // The delegate is kept in a variable so the very same instance can be removed in
            // finally; AuditLog's event is static, and a leftover subscription would keep
            // collecting lines from other tests.
            EventHandler<AuditLogEventArgs> handler = (sender, e) => lines.Add(e.Line);
            AuditLog.NewAuditMessage += handler;
            try
            {
                AuditLog.AddAuditMessage("127.0.0.1", "alice", "Streaming track 7");
                // With a null address and an empty user, the expected line below drops both and
                // the " - " separator too.
                AuditLog.AddAuditMessage(null, string.Empty, "Searching album art");
            }
            finally
            {
                AuditLog.NewAuditMessage -= handler;
            }

            Assert.Matches(@"^\[[^\]]+\] 127\.0\.0\.1 alice - Streaming track 7$", lines[0]);
            Assert.Matches(@"^\[[^\]]+\] Searching album art$", lines[1]);
        }

        /// <summary>
        /// Records every call; the two shorter overloads forward to the three-argument one, so all
        /// messages and exceptions land in the same two lists in call order.
        /// </summary>
        private class ErrorRecorder : IErrorHandler
        {
            public readonly List<string> Messages = new List<string>();

            public readonly List<Exception> Exceptions = new List<Exception>();

            public void Error(string message, Exception e, ErrorCode errorCode)
            {
                this.Messages.Add(message);
                this.Exceptions.Add(e);
            }

            public void Error(string message, Exception e)
            {
                this.Error(message, e, ErrorCode.GenericFailure);
            }

            public void Error(string message)
            {
                this.Error(message, null, ErrorCode.GenericFailure);
            }
        }
    }
}
