/*
 * Keeps per-thread, client-side settings for a data source and the values the service sends back.
 * Callers set the request values through public setters, and NavDataServiceClientMessageInspector
 * copies them into outgoing SOAP headers. On each reply, that inspector calls SyncServiceContext
 * with the returned drilldown and tenant values. Those reply-derived properties have private
 * setters, and their getters throw InvalidOperationException until SyncServiceContext has set
 * ServiceContextSynchronized. TenantId is sticky: once stored, it survives later syncs unless
 * Reset is raised first.
 */
using System;

namespace Telrirex.Services.Shared.CustomContexts
{
    internal class NavClientDataSourceContext : ClientDataSourceContextBase, INavDataSourceContext, IDataSourceContext
    {
        /// <summary>
        /// ThreadStatic gives each thread its own instance, so values set on one thread are not
        /// seen through Current on another. The lazy creation in Current is used instead of a field
        /// initializer because a ThreadStatic initializer would run only on the first thread.
        /// </summary>
        [ThreadStatic]
        private static NavClientDataSourceContext myCurrent;

        /// <summary>
        /// Creates the thread's instance on first access. The private constructor makes this the
        /// only way to obtain one.
        /// </summary>
        public static NavClientDataSourceContext Current => myCurrent ?? (myCurrent = new NavClientDataSourceContext());

        /// <summary>
        /// Header name shared by the client inspector and NavServiceDataSourceContext, so the
        /// culture header written on the client and the one read on the service match.
        /// </summary>
        public static string ClientCultureLCIDSoapHeader = "ClientCultureLCID";

        private string myDrilldownServer;
        public string DrilldownServer
        {
            get
            { 
                // Every reply-derived property has this guard: reading it before the first
                // SyncServiceContext throws instead of returning null or 0.
                if (!ServiceContextSynchronized)
                {
                    throw new InvalidOperationException(ServiceContextNotSynchronizedMessage);
                }

                return myDrilldownServer;
            }
            private set => myDrilldownServer = value;
        }

        private bool myDrilldownUsesSsl;
        public bool DrilldownUsesSsl
        {
            get
            {
                if (!ServiceContextSynchronized)
                {
                    throw new InvalidOperationException(ServiceContextNotSynchronizedMessage);
                }

                return myDrilldownUsesSsl;
            }
            private set => myDrilldownUsesSsl = value;
        }

        /// <summary>
        /// Unlike the neighbouring reply values, this has a public setter and no synchronization
        /// guard, so it reads false before any sync instead of throwing.
        /// </summary>
        public bool DatabaseIsBusinessCentral { get; set; }

        private string myRoleTailoredClientInstance;
        public string RoleTailoredClientInstance
        {
            get
            {
                if (!ServiceContextSynchronized)
                {
                    throw new InvalidOperationException(ServiceContextNotSynchronizedMessage);
                }

                return myRoleTailoredClientInstance;
            }
            private set => myRoleTailoredClientInstance = value;
        }

        private int myRoleTailoredClientDrilldownPort;
        public int RoleTailoredClientDrilldownPort
        {
            get
            {
                if (!ServiceContextSynchronized)
                {
                    throw new InvalidOperationException(ServiceContextNotSynchronizedMessage);
                }

                return myRoleTailoredClientDrilldownPort;
            }
            private set => myRoleTailoredClientDrilldownPort = value;
        }

        private string myWebClientDrilldownInstance;
        public string WebClientDrilldownInstance
        {
            get
            {
                if (!ServiceContextSynchronized)
                {
                    throw new InvalidOperationException(ServiceContextNotSynchronizedMessage);
                }

                return myWebClientDrilldownInstance;
            }
            private set => myWebClientDrilldownInstance = value;
        }

        private int myWebClientDrilldownPort;
        public int WebClientDrilldownPort
        {
            get
            {
                if (!ServiceContextSynchronized)
                {
                    throw new InvalidOperationException(ServiceContextNotSynchronizedMessage);
                }

                return myWebClientDrilldownPort;
            }
            private set => myWebClientDrilldownPort = value;
        }

        private string myWebClientDrilldownRegionFormat;

        public string WebClientDrilldownRegionFormat
        {
            get
            {
                if (!ServiceContextSynchronized)
                {
                    throw new InvalidOperationException(ServiceContextNotSynchronizedMessage);
                }

                return myWebClientDrilldownRegionFormat;
            }
            private set => myWebClientDrilldownRegionFormat = value;
        }

        private string myTenantId;
        public string TenantId
        {
            get
            {
                if (!ServiceContextSynchronized)
                {
                    throw new InvalidOperationException(ServiceContextNotSynchronizedMessage);
                }

                return myTenantId;
            }
            private set => myTenantId = value;
        }

        /// <summary>
        /// These request-side values, through ClientCultureLCID, are plain settable properties. The
        /// inspector sends each one as a header on every request, so whatever they hold, defaults
        /// included, goes out with the call.
        /// </summary>
        public int UserRoleType { get; set; }

        public string NavUserId { get; set; }

        public string NavPassword { get; set; }

        public int LCID { get; set; }

        public int DropFormat { get; set; }

        public int DrilldownType { get; set; }

        public string Domain { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public int ClientCultureLCID { get; set; }

        /// <summary>
        /// When true, the next SyncServiceContext replaces TenantId with the reply value and clears
        /// this flag.
        /// </summary>
        public bool Reset { get; set; }

        private NavClientDataSourceContext()
        {
        }

        /// <summary>
        /// Overwrites every drilldown value and DatabaseIsBusinessCentral on each call, but
        /// replaces TenantId only when Reset is set or no tenant is stored yet. Example: with "A"
        /// stored, Reset false and a reply of "B", TenantId stays "A". With Reset true, it becomes
        /// "B" and Reset goes back to false.
        /// </summary>
        public void SyncServiceContext(string drilldownServer, bool drilldownUsesSsl, string rtcInstance, int rtcPort, string webClientInstance, int webClientPort, string webClientDrilldownRegionFormat, string tenantId, bool databaseIsBusinessCentral)
        {
            DrilldownServer = drilldownServer;
            DrilldownUsesSsl = drilldownUsesSsl;
            RoleTailoredClientInstance = rtcInstance;
            RoleTailoredClientDrilldownPort = rtcPort;
            WebClientDrilldownInstance = webClientInstance;
            WebClientDrilldownPort = webClientPort;
            WebClientDrilldownRegionFormat = webClientDrilldownRegionFormat;
            DatabaseIsBusinessCentral = databaseIsBusinessCentral;
            // Reads the backing field rather than TenantId, because on the first call
            // ServiceContextSynchronized is not yet set and the getter would throw.
            if(Reset || string.IsNullOrEmpty(myTenantId))
            {
                TenantId = tenantId;
                Reset = false;
            }
            // Set last, so the getters unlock only after every value above has been written.
            ServiceContextSynchronized = true;
        }
    }
}
