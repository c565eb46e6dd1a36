/*
 * Replaces the log4net SMTP appender's send step. A buffered batch of logging events is rendered
 * through the configured layout into one text body, between the optional header and footer. The
 * body is mailed with System.Net.Mail over an SSL connection, using the appender's host, port,
 * username and password settings. Failures of the listed exception types go to the appender's
 * ErrorHandler instead of reaching the logging call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Mail;
using log4net.Appender;
using log4net.Core;

namespace Server.Logging
{
    public class SmtpClientSmtpAppender : SmtpAppender
    {
        private const string errorMessage = "Error occurred while sending e-mail notification from SmtpClientSmtpAppender.";

        protected override void SendBuffer(LoggingEvent[] events)
        {
            try
            {
                // Invariant culture keeps the rendered body independent of the server's regional
                // settings.
                var writer = new StringWriter(CultureInfo.InvariantCulture);

                if (Layout.Header != null)
                {
                    writer.Write(Layout.Header);
                }

                foreach (LoggingEvent loggingEvent in events)
                {
                    RenderLoggingEvent(writer, loggingEvent);
                }

                if (Layout.Footer != null)
                {
                    writer.Write(Layout.Footer);
                }

                // SSL is always switched on here, whatever the other appender settings are.
                var smtpClient = new SmtpClient(SmtpHost, Port)
                                     {
                                         EnableSsl = true,
                                         Credentials = new NetworkCredential(Username, Password)
                                     };

                var message = new MailMessage(From, To, Subject, writer.ToString());

                smtpClient.Send(message);
            }
            catch (ArgumentNullException exception)
            {
                ErrorHandler.Error(errorMessage, exception);
            }
            catch (ArgumentOutOfRangeException exception)
            {
                ErrorHandler.Error(errorMessage, exception);
            }
            catch (InvalidOperationException exception)
            {
                ErrorHandler.Error(errorMessage, exception);
            }
            catch (SmtpFailedRecipientsException exception)
            {
                // This handler must come before the SmtpException handler, because
                // SmtpFailedRecipientsException derives from SmtpException and would otherwise be
                // unreachable.
                ErrorHandler.Error(errorMessage, exception);
            }
            catch (SmtpException exception)
            {
                ErrorHandler.Error(errorMessage, exception);
            }
        }
    }
}
