/*
 * Hosts the WCF service implementation on one ServiceHost, with a SOAP endpoint over
 * BasicHttpBinding and a REST-style endpoint over WebHttpBinding. Start closes any existing host
 * and opens a new one, returning false only when the address is already in use. Stop closes the
 * host. Both run under syncRoot. The HTTPS and authentication flags must be set before Start,
 * because the URI and bindings are built from them at that point.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using log4net;
using Server.Extensions.System;

namespace Server.Service
{
    internal class Host : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Host));

        private ServiceHost serviceHost;
        private readonly object syncRoot = new object();

        public Host()
        {
            // ServerAddress defaults to loopback and has only a private setter.
            ServerAddress = "127.0.0.1";
            ServerPort = 8080;
        }

        public string ServerAddress { get; private set; }
        public int ServerPort { get; set; }
        public bool IsRequiringAuthentication { get; set; }
        public bool IsHttpsEnabled { get; set; }

        public Uri ServiceUri
        {
            get { return new Uri("{0}://{1}:{2}".CurrentFormat(IsHttpsEnabled ? "https" : "http", ServerAddress, ServerPort)); }
        }

        public bool Start()
        {
            lock (syncRoot)
            {
                // Monitor locks are re-entrant, so calling Stop while holding syncRoot does not
                // deadlock; any running host is closed first.
                Stop();
                return StartWebService();
            }
        }

        public void Stop()
        {
            lock (syncRoot)
            {
                StopWebService();

                // Wakes any threads waiting on syncRoot once the host has been closed.
                Monitor.PulseAll(syncRoot);
            }
        }

        private bool StartWebService()
        {
            log.DebugFormat("StartWebService - Starting web service on URI: {0}", ServiceUri);

            serviceHost = new ServiceHost(typeof(Session), ServiceUri);

            var basicHttpBinding = CreateBasicHttpBinding();
            var webHttpBinding = CreateWebHttpBinding();

            // Relative address: the SOAP contract is served at the service URI plus
            // /SilverJukeBoxServer, while IFileServer uses the base URI itself.
            serviceHost.AddServiceEndpoint(typeof(IJukeBoxServer), basicHttpBinding, "SilverJukeBoxServer");
            serviceHost.AddServiceEndpoint(typeof(IFileServer), webHttpBinding, "")
                .Behaviors.Add(new WebHttpBehavior());
            // Because EnableMetadata carries the Conditional attribute, this call is dropped
            // unless the DEBUG symbol is defined.
            EnableMetadata(serviceHost);

            try
            {
                serviceHost.Open();
                log.Debug("StartWebService - Web service successfully started");
                return true;
            }
            catch (AddressAlreadyInUseException exception)
            {
                // Only an occupied address produces false; any other exception from Open
                // propagates to the caller of Start.
                log.Error("StartWebService - Unable to start web service", exception);
                return false;
            }
        }

        private BasicHttpBinding CreateBasicHttpBinding()
        {
            BasicHttpBinding basicHttpBinding;

            // HTTPS uses Transport security. Plain HTTP with authentication uses
            // TransportCredentialOnly, which sends Basic credentials without encryption. Otherwise
            // the mode is None.
            if (IsHttpsEnabled)
            {
                log.Debug("CreateBasicHttpBinding - Using HTTPS");
                basicHttpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
            }
            else
            {
                basicHttpBinding = new BasicHttpBinding(IsRequiringAuthentication ? BasicHttpSecurityMode.TransportCredentialOnly : BasicHttpSecurityMode.None);
            }

            log.DebugFormat("CreateBasicHttpBinding - Using authentication: {0}", IsRequiringAuthentication);
            // Basic credentials are requested whenever authentication is on, in either transport
            // mode.
            basicHttpBinding.Security.Transport.ClientCredentialType = IsRequiringAuthentication ? HttpClientCredentialType.Basic : HttpClientCredentialType.None;

            // Setup for transferring large amounts of data using streams
            basicHttpBinding.ReceiveTimeout = TimeSpan.FromHours(2);
            // Every reader quota is raised to the maximum so that large messages are not rejected
            // by size or depth limits.
            basicHttpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            basicHttpBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            basicHttpBinding.ReaderQuotas.MaxDepth = int.MaxValue;
            basicHttpBinding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            basicHttpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            return basicHttpBinding;
        }

        private WebHttpBinding CreateWebHttpBinding()
        {
            WebHttpBinding webHttpBinding;

            if (IsHttpsEnabled)
            {
                log.Debug("CreateWebHttpBinding - Using HTTPS");
                webHttpBinding = new WebHttpBinding(WebHttpSecurityMode.Transport);
            }
            else
            {
                webHttpBinding = new WebHttpBinding(IsRequiringAuthentication ? WebHttpSecurityMode.TransportCredentialOnly : WebHttpSecurityMode.None);
            }

            log.DebugFormat("CreateWebHttpBinding - Using authentication: {0}", IsRequiringAuthentication);
            // Mirrors the SOAP binding's security choice, but without the raised quotas or the
            // long timeout.
            webHttpBinding.Security.Transport.ClientCredentialType = IsRequiringAuthentication ? HttpClientCredentialType.Basic : HttpClientCredentialType.None;

            return webHttpBinding;
        }

        private void StopWebService()
        {
            if (serviceHost != null)
            {
                try
                {
                    serviceHost.Close();
                    log.Debug("StopWebService - Stopped web service");
                }
                catch (CommunicationObjectFaultedException exception)
                {
                    log.Error("StopWebService - Unable to stop web service", exception);
                }
                catch (TimeoutException exception)
                {
                    log.Error("StopWebService - Unable to stop web service", exception);
                }

                // Cleared even when Close failed, so the next Start builds a fresh host.
                serviceHost = null;
            }
        }

        [Conditional("DEBUG")]
        private void EnableMetadata(ServiceHostBase host)
        {
            var metadataBehavior = host.Description.Behaviors
                .Find<ServiceMetadataBehavior>();

            // An existing metadata behaviour is left unchanged. A new one exposes metadata over
            // HTTP GET or HTTPS GET, matching the scheme in use.
            if (metadataBehavior == null)
            {
                metadataBehavior = new ServiceMetadataBehavior();
                metadataBehavior.HttpGetEnabled = !IsHttpsEnabled;
                metadataBehavior.HttpsGetEnabled = IsHttpsEnabled;
                host.Description.Behaviors.Add(metadataBehavior);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && serviceHost != null)
            {
                // Unlike StopWebService, this does not catch exceptions from Close.
                serviceHost.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
