/*
 * Exposes the audit cmdlet's message texts as static read-only properties of the partial
 * CmdletResources class. Each getter asks ResourceManager for the string stored under a key
 * spelled exactly like the property's name, using the class's resourceCulture. Nothing is cached,
 * so every read repeats the lookup. A renamed property keeps its text only if its key literal and
 * the resource entry are renamed with it.
 */
namespace Telrirex.Services.Management.Resources {
    // The members of CmdletResources that the audit cmdlet reads.
    internal partial class CmdletResources {
        
        internal static string AuditBackupCanceled {
            get {
                // The lookup uses the key literal, not the property name, so the two stay equal
                // only as long as the literal and the resource entry change together.
                return ResourceManager.GetString("AuditBackupCanceled", resourceCulture);
            }
        }
        
        internal static string AuditBackupQuit {
            get {
                return ResourceManager.GetString("AuditBackupQuit", resourceCulture);
            }
        }
        
        internal static string AuditBackupSuccessful {
            get {
                return ResourceManager.GetString("AuditBackupSuccessful", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key and property both read "UnSuccessful" with a capital S; renaming only the property
        /// leaves the lookup on this literal, and renaming only the literal needs a matching
        /// resource entry.
        /// </summary>
        internal static string AuditBackupUnSuccessful {
            get {
                return ResourceManager.GetString("AuditBackupUnSuccessful", resourceCulture);
            }
        }
        
        internal static string AuditComplete {
            get {
                return ResourceManager.GetString("AuditComplete", resourceCulture);
            }
        }
        
        internal static string AuditConfirmPreResolveBackupMessage {
            get {
                return ResourceManager.GetString("AuditConfirmPreResolveBackupMessage", resourceCulture);
            }
        }
        
        internal static string AuditConfirmResolveMessage {
            get {
                return ResourceManager.GetString("AuditConfirmResolveMessage", resourceCulture);
            }
        }
        
        internal static string AuditConfirmRetryBackup {
            get {
                return ResourceManager.GetString("AuditConfirmRetryBackup", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every getter here, it returns whatever the lookup returns, with no fallback text of
        /// its own.
        /// </summary>
        internal static string AuditConfirmStopJetService {
            get {
                return ResourceManager.GetString("AuditConfirmStopJetService", resourceCulture);
            }
        }
        
        internal static string AuditFoundErrors {
            get {
                return ResourceManager.GetString("AuditFoundErrors", resourceCulture);
            }
        }
        
        internal static string AuditFoundErrorsSkippedResolution {
            get {
                return ResourceManager.GetString("AuditFoundErrorsSkippedResolution", resourceCulture);
            }
        }
        
        internal static string AuditFoundNoErrors {
            get {
                return ResourceManager.GetString("AuditFoundNoErrors", resourceCulture);
            }
        }
        
        internal static string AuditResolutionCanceled {
            get {
                return ResourceManager.GetString("AuditResolutionCanceled", resourceCulture);
            }
        }
        
        internal static string AuditResolutionComplete {
            get {
                return ResourceManager.GetString("AuditResolutionComplete", resourceCulture);
            }
        }
        
        internal static string AuditStartedService {
            get {
                return ResourceManager.GetString("AuditStartedService", resourceCulture);
            }
        }
        
        /// <summary>
        /// AuditStartingService and AuditStartedService are separate entries, so each has to exist
        /// in the resources for its own message to be found.
        /// </summary>
        internal static string AuditStartingService {
            get {
                return ResourceManager.GetString("AuditStartingService", resourceCulture);
            }
        }
        
        /// <summary>
        /// The last three keys carry no Audit prefix but follow the same rule: key literal and
        /// property name are identical.
        /// </summary>
        internal static string DatabaseIsntAuditable {
            get {
                return ResourceManager.GetString("DatabaseIsntAuditable", resourceCulture);
            }
        }
        
        internal static string JetServiceStopped {
            get {
                return ResourceManager.GetString("JetServiceStopped", resourceCulture);
            }
        }
        
        internal static string StoppingJetService {
            get {
                return ResourceManager.GetString("StoppingJetService", resourceCulture);
            }
        }
    }
}
