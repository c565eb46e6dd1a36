using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Security.Permissions;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using Server.Extensions.System;

namespace Server.Logging
{
    /// <summary>
    /// Adds two appenders to the log4net root: a size-rolled file log at Debug and up, and an
    /// e-mail report triggered by Fatal events.
    /// </summary>
    internal static class Log4NetConfiguration
    {
        private const long kilobyte = 1024;
        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes, so the log file rolls at 10,485,760 bytes and keeps at
        /// most 10 backups.
        /// </summary>
        private const long megabyte = kilobyte*kilobyte;
        private const string layout = "%date  %-5level [%4thread] %logger - %message%newline";
        private static FileVersionInfo fileInfo;

        [FileIOPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        internal static void Initialize()
        {
            if (!Directory.Exists(LogDir))
            {
                Directory.CreateDirectory(LogDir);
            }

            // Each BasicConfigurator.Configure call adds its appender to the root logger rather
            // than replacing the previous one, so both stay active.
            BasicConfigurator.Configure(
                CreateRollingFileAppender("SilverJukeBoxServerFileAppender",
                Path.Combine(LogDir, "SilverJukeBoxServer.log"),
                megabyte * 10,
                10,
                Level.Debug));

            // The buffer holds the last 1024 events; with Lossy set, older events are dropped
            // until a Fatal event sends the buffer as one mail.
            BasicConfigurator.Configure(
                CreateSmtpAppender("SilverJukeBoxServerSmtpAppender",
                "crash-reports@jukebox.example",
                "Silver JukeBox Server crash (OS version:'{0}'; Version:'{1}'; Machine name:'{2}'; Username:'{3}'; User domain name:'{4}')".CurrentFormat(
                    Environment.OSVersion,
                    Environment.Version,
                    Environment.MachineName,
                    Environment.UserName,
                    Environment.UserDomainName),
                Properties.Settings.Default.ErrorReportingSmtpHost,
                Properties.Settings.Default.ErrorReportingSmtpPort,
                Properties.Settings.Default.ErrorReportingUserName,
                Properties.Settings.Default.ErrorReportingPassword,
                (int)kilobyte));
        }

        private static RollingFileAppender CreateRollingFileAppender(string name, string filePath, long fileSize, int maxSizeRollBackups, Level threshold)
        {
            var appender = new RollingFileAppender
                               {
                                   Name = name,
                                   File = filePath,
                                   LockingModel = new FileAppender.ExclusiveLock(),
                                   RollingStyle = RollingFileAppender.RollingMode.Size,
                                   MaxFileSize = fileSize,
                                   MaxSizeRollBackups = maxSizeRollBackups,
                                   Layout = new PatternLayout(layout),
                                   Threshold = threshold
                               };

            // ActivateOptions must run after every property is set, because it applies them and
            // opens the file.
            appender.ActivateOptions();

            return appender;
        }

        private static SmtpAppender CreateSmtpAppender(string name, string to, string subject, string smtpHost, int port, string userName, string password, int bufferSize)
        {
            var appender = new SmtpClientSmtpAppender
                               {
                                   Name = name,
                                   To = to,
                                   From = "dummy@nomail.com",
                                   Subject = subject,
                                   SmtpHost = smtpHost,
                                   Port = port,
                                   Authentication = SmtpAppender.SmtpAuthentication.Basic,
                                   Username = userName,
                                   Password = password,
                                   BufferSize = bufferSize,
                                   Lossy = true,
                                   Evaluator = new LevelEvaluator(Level.Fatal),
                                   Layout = new PatternLayout(layout),
                               };

            appender.ActivateOptions();

            return appender;
        }

        /// <summary>
        /// Gives ApplicationData\ProductName\ProductVersion, so each product version logs to its
        /// own folder.
        /// </summary>
        private static string LogDir
        {
            get
            {
                // Version info is read once and cached; there is no lock, so concurrent first
                // calls may each read it.
                if (fileInfo == null)
                {
                    string fileName = Assembly.GetExecutingAssembly().Location;

                    var permission = new FileIOPermission(FileIOPermissionAccess.Read, fileName);
                    // The assert stays in force until this getter returns.
                    permission.Assert();

                    fileInfo = FileVersionInfo.GetVersionInfo(fileName);
                }

                string directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Path.Combine throws if the assembly carries no ProductName or ProductVersion.
                directoryPath = Path.Combine(directoryPath, fileInfo.ProductName);
                directoryPath = Path.Combine(directoryPath, fileInfo.ProductVersion);

                return directoryPath;
            }
        }
    }
}
