/*
 * Wraps one Outlook session for composing mail through a lazily created singleton. Building the
 * instance first attaches to a running Outlook process or starts a new one and records which
 * happened. It then logs on to the MAPI namespace, taking a different logon path for major version
 * 15 and later. The mail item is a Redemption SafeMailItem wrapping a new Outlook mail item,
 * created by the first call that needs it. The subject, body, attachment and recipient setters all
 * fill that same item and turn COM and reflection errors into JetMailException. Dispose logs off,
 * quits Outlook only if this class started it, and releases the COM objects it holds.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Timers;

using TalbeTia;
using TalbeTia.UI;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

using Microsoft.Office.Interop.Outlook;

using Microsoft.Win32;

using Redemption;

namespace Telrirex.AutoPilot {
    internal partial class OutlookMail : IDisposable, IJetMail {
        private const string OutlookApplicationFullName = "Outlook.Application";
        private const string SafeMailItemGuid = "1D235500-298B-47C9-83BB-AB7DA59F799E";
        private const string MapiUtilsGuid = "EAF9C514-C349-4AFE-A17B-AD967A56B4A3";
        private const string MapiString = "MAPI";
        private const string OutlookProcessName = "OUTLOOK";
        private const string SubjectProperty = "Subject";

        private const string OutlookProfileRegistryKey = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
        private const string OutlookDefaultProfile = "DefaultProfile";

        private const int Outlook2013MajorVersion = 15;

        private static OutlookMail myInstance;

        /// <summary>
        /// Initialized is set only after construction succeeds. A constructor failure leaves both
        /// fields unset, so the next access tries again.
        /// </summary>
        public static OutlookMail Instance {
            get {
                if (myInstance == null) {
                    myInstance = new OutlookMail();
                    Initialized = true;
                }

                return myInstance;
            }
        }

        /// <summary>
        /// Lets callers check whether an instance exists without creating one through Instance.
        /// </summary>
        public static bool Initialized { get; private set; }

        public void ClearRecipients()
        {
            if (MailItem == null) InitMailItem();
            // Recipients is 1-based and deleting shifts later entries down, so the loop runs from
            // Count to 1. With 3 recipients it deletes 3, then 2, then 1.
            if (MailItem != null && MailItem.Recipients != null)
                for (int i = MailItem.Recipients.Count; i >= 1; i--) {
                    ((Recipient)MailItem.Recipients[i]).Delete();
                }
        }

        private bool Disposed { get; set; }
        private SafeMailItem MailItem { get; set; }
        private NameSpace MapiNamespace { get; set; }
        private MAPIUtils MapiUtilities { get; set; }
        private Application Outlook { get; set; }
        /// <summary>
        /// True when Outlook was already running before this class attached. It decides whether
        /// logon uses a profile and whether Dispose quits Outlook.
        /// </summary>
        private bool OriginalOutlookRunState { get; set; }

        private bool syncFinished;
        /// <summary>
        /// Set by the sync error, sync end and timer handlers below; any of the three marks the
        /// sync as over.
        /// </summary>
        private bool SyncFinished {
            get {
                return syncFinished;
            }
            set {
                syncFinished = value;
            }
        }
        private SyncObject SyncObject { get; set; }
        private int SyncTimeOut => 30;

        /// <summary>
        /// Takes the major number from Outlook.Version: "15.0.0.4420" gives 15, which counts as
        /// 2013 or newer, while "14.0.7015.1000" gives 14. A first part that is not a number makes
        /// Convert.ToInt32 throw FormatException, which LogonToOutlook does not catch.
        /// </summary>
        private bool OutlookIs2013OrNewer => Convert.ToInt32(Outlook.Version.Split('.')[0]) >= Outlook2013MajorVersion;

        /// <summary>
        /// The order matters: InitOutlook sets Outlook and OriginalOutlookRunState, and
        /// LogonToOutlook reads both.
        /// </summary>
        private OutlookMail() {
            InitOutlook();
            LogonToOutlook();
        }

        private void AddAttachment(string attachmentPath) {
            JetLogger.Instance.Log(() => "Attachment path: " + attachmentPath);

            // As in the other setters, the mail item is created on first use, so fields can be set
            // in any order.
            if (MailItem == null) InitMailItem();

            try {
                // The three Type.Missing values leave the optional type, position and display name
                // of Attachments.Add at their defaults.
                MailItem.Attachments.Add(attachmentPath, Type.Missing, Type.Missing, Type.Missing);
            } catch (COMException ex) {
                throw new JetMailException(string.Format(StringResources.OutlookAttachmentFailedMessage, attachmentPath), ex);
            }
        }

        private void SetSubject(string subject) {
            JetLogger.Instance.Log(() => "Subject: " + subject);
            if (MailItem == null) InitMailItem();

            try {
                // Subject is set late-bound. The type is looked up from its class id and Subject
                // is written through InvokeMember on the existing MailItem. Every COM or
                // reflection failure below becomes the same JetMailException naming the subject.
                var safeMailItemType = Type.GetTypeFromCLSID(new Guid(SafeMailItemGuid));
                var instanceSetProperty = BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty;

                safeMailItemType.InvokeMember(SubjectProperty, instanceSetProperty, null, MailItem, new object[] {subject});
            } catch (COMException ex) {
                throw new JetMailException(string.Format(StringResources.OutlookSubjectFailedMessage, subject), ex);
            } catch (InvalidOperationException ex) {
                throw new JetMailException(string.Format(StringResources.OutlookSubjectFailedMessage, subject), ex);
            } catch (ArgumentException ex) {
                throw new JetMailException(string.Format(StringResources.OutlookSubjectFailedMessage, subject), ex);
            } catch (MissingFieldException ex) {
                throw new JetMailException(string.Format(StringResources.OutlookSubjectFailedMessage, subject), ex);
            } catch (NotSupportedException ex) {
                throw new JetMailException(string.Format(StringResources.OutlookSubjectFailedMessage, subject), ex);
            } catch (AmbiguousMatchException ex) {
                throw new JetMailException(string.Format(StringResources.OutlookSubjectFailedMessage, subject), ex);
            } catch (MissingMethodException ex) {
                throw new JetMailException(string.Format(StringResources.OutlookSubjectFailedMessage, subject), ex);
            } catch (MethodAccessException ex) {
                throw new JetMailException(string.Format(StringResources.OutlookSubjectFailedMessage, subject), ex);
            }
        }

        private void SetBody(string body) {
            JetLogger.Instance.Log(() => "Body: " + body);

            if (MailItem == null) InitMailItem();

            try {
                MailItem.Body = body;
            } catch (COMException) {
                throw new JetMailException(string.Format(StringResources.OutlookBodyFailedMessage, body));
            }
        }

        private void InitMailItem() {
            JetLogger.Instance.Log();

            try {
                // The SafeMailItem is created from its class id and then given a fresh Outlook
                // mail item as its Item. If the as cast yields null, the next line throws
                // NullReferenceException, which is caught below and wrapped like the other
                // failures.
                var safeMailItemType = Type.GetTypeFromCLSID(new Guid(SafeMailItemGuid));
                MailItem = Activator.CreateInstance(safeMailItemType) as SafeMailItem;
                MailItem.Item = Outlook.CreateItem(OlItemType.olMailItem);
            } catch (COMException ex) {
                throw new JetMailException(StringResources.OutlookMailItemCreationFailedMessage, ex);
            } catch (NullReferenceException ex) {
                throw new JetMailException(StringResources.OutlookMailItemCreationFailedMessage, ex);
            } catch (ArgumentNullException ex) {
                throw new JetMailException(StringResources.OutlookMailItemCreationFailedMessage, ex);
            } catch (NotSupportedException ex) {
                throw new JetMailException(StringResources.OutlookMailItemCreationFailedMessage, ex);
            } catch (TargetInvocationException ex) {
                throw new JetMailException(StringResources.OutlookMailItemCreationFailedMessage, ex);
            } catch (MethodAccessException ex) {
                throw new JetMailException(StringResources.OutlookMailItemCreationFailedMessage, ex);
            } catch (MemberAccessException ex) {
                throw new JetMailException(StringResources.OutlookMailItemCreationFailedMessage, ex);
            } catch (InvalidComObjectException ex) {
                throw new JetMailException(StringResources.OutlookMailItemCreationFailedMessage, ex);
            } catch (TypeLoadException ex) {
                throw new JetMailException(StringResources.OutlookMailItemCreationFailedMessage, ex);
            }
        }

        private void InitOutlook() {
            JetLogger.Instance.Log();

            try {
                // Assumed true until a new instance has to be started below.
                OriginalOutlookRunState = true;

                JetLogger.Instance.Log(() => $"Outlook is running: {OutlookProcessExists()}");
                // When an OUTLOOK process is running, the live Application object is fetched from
                // the running object table. Otherwise a new instance is created from its class id
                // and the run state is marked false.
                if (OutlookProcessExists()) {
                    Outlook = Marshal.GetActiveObject(OutlookApplicationFullName) as Application;
                }
                else {
                    Outlook = (Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
                    OriginalOutlookRunState = false;
                }
            } catch (COMException ex) {
                throw new JetMailException(StringResources.OutlookConnectionFailedMessage, ex);
            } catch (Win32Exception ex) {
                throw new JetMailException(StringResources.OutlookConnectionFailedMessage, ex);
            } catch (InvalidOperationException ex) {
                throw new JetMailException(StringResources.OutlookConnectionFailedMessage, ex);
            } catch (PlatformNotSupportedException ex) {
                throw new JetMailException(StringResources.OutlookConnectionFailedMessage, ex);
            }
        }

        private void LogonToOutlook() {
            JetLogger.Instance.Log();

            try {
                JetLogger.Instance.Log(() => "Outlook Version: " + Outlook.Version);
                // The namespace is fetched before the version check because both logon paths use
                // it.
                MapiNamespace = Outlook.GetNamespace(MapiString);

                if (OutlookIs2013OrNewer)
                    LogonToOutlookPost2013();
                else
                    LogonToOutlookPre2013();
            } catch (COMException ex) {
                throw new JetMailException(StringResources.OutlookLogonFailedMessage, ex);
            }
        }

        private void LogonToOutlookPost2013() {
            // An Outlook that was already running keeps its own session and nothing is done. For
            // an Outlook this class started, a configured profile is passed to Logon. Without a
            // profile, the default Inbox folder is requested instead and the result is discarded.
            if (!OriginalOutlookRunState) {
                if (!string.IsNullOrEmpty(JetSettings.Instance.OutlookProfile)) {
                    MapiNamespace.Logon(JetSettings.Instance.OutlookProfile, Type.Missing, Type.Missing, Type.Missing);
                }
                else {
                    MapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                }
            }
        }

        private void LogonToOutlookPre2013() {
            // Missing.Value lets Logon run with no profile named when Outlook was already running.
            // Unlike the newer path, Logon is called in every case. A started Outlook gets the
            // configured profile or, when none is set, the default from the registry.
            object profile = Missing.Value;

            if (!OriginalOutlookRunState) {
                profile = !string.IsNullOrEmpty(JetSettings.Instance.OutlookProfile) 
                            ? JetSettings.Instance.OutlookProfile 
                            : GetDefaultOutlookProfilePre2013();
            }

            MapiNamespace.Logon(profile, Type.Missing, Type.Missing, Type.Missing);
        }

        /// <summary>
        /// Reads DefaultProfile under the current user's messaging profiles key. A missing key or
        /// an empty value throws JetMailException with no inner exception; security, argument and
        /// IO errors are wrapped instead. The key is closed in finally on every path.
        /// </summary>
        private string GetDefaultOutlookProfilePre2013() {
            RegistryKey outlookProfileKey = null;

            try {
                outlookProfileKey = Registry.CurrentUser.OpenSubKey(OutlookProfileRegistryKey);

                if (outlookProfileKey != null)
                {
                    var defaultProfile = Convert.ToString(outlookProfileKey.GetValue(OutlookDefaultProfile));
                    if (!string.IsNullOrEmpty(defaultProfile)) {
                        return defaultProfile;
                    }
                }

                throw new JetMailException(StringResources.OutlookDefaultProfileNotRetrievedMessage);
            } catch (SecurityException ex) {
                throw new JetMailException(StringResources.OutlookDefaultProfileNotRetrievedMessage, ex);
            } catch (ArgumentException ex) {
                throw new JetMailException(StringResources.OutlookDefaultProfileNotRetrievedMessage, ex);
            } catch (IOException ex) {
                throw new JetMailException(StringResources.OutlookDefaultProfileNotRetrievedMessage, ex);
            } finally {
                outlookProfileKey?.Close();
            }
        }

        private bool OutlookProcessExists() {
            return Process.GetProcessesByName(OutlookProcessName).Length > 0;
        }

        /// <summary>
        /// Ends the sync state and writes the error code and description to the per-command logs.
        /// </summary>
        private void syncObject_OnError(int code, string description)
        {
            SyncFinished = true;
            AutoPilotProgram.Log(string.Format(StringResources.OutlookSyncFailedMessage, code, description));
        }

        private void syncObject_SyncEnd()
        {
            SyncFinished = true;
        }

        /// <summary>
        /// Logs the timeout and ends the sync state, the same way the sync end does.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            AutoPilotProgram.Log(StringResources.OutlookTimeOutMessage);
            SyncFinished = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Disposed makes repeat calls do nothing. Failures in Logoff, Cleanup or Quit go to
            // ErrorHandler. The finally block still releases each held COM object, clears the
            // references, runs GC.Collect and marks the instance disposed.
            if (!Disposed) {
                try {
                    MapiNamespace?.Logoff();

                    MapiUtilities?.Cleanup();

                    // Only an Outlook this class started is quit, so an Outlook the user already
                    // had open stays open.
                    if (!OriginalOutlookRunState) {
                        Outlook.Quit();
                    }
                } catch (System.Exception exception) {
                    ErrorHandler.Handle(exception);
                } finally {
                    if (Outlook != null)          Marshal.FinalReleaseComObject(Outlook);

                    if (MapiNamespace != null)    Marshal.FinalReleaseComObject(MapiNamespace);

                    if (SyncObject != null)       Marshal.FinalReleaseComObject(SyncObject);

                    if (MailItem != null)         Marshal.FinalReleaseComObject(MailItem);

                    if (MapiUtilities != null)    Marshal.FinalReleaseComObject(MapiUtilities);

                    Outlook =      null;
                    MapiNamespace = null;
                    SyncObject =   null;
                    MailItem =     null;
                    MapiUtilities = null;

                    GC.Collect();

                    Disposed = true;
                }
            }
        }

        /// <summary>
        /// Runs the cleanup if Dispose was never called; Dispose suppresses finalization, so
        /// cleanup does not run twice.
        /// </summary>
        ~OutlookMail()
        {
            Dispose(false);
        }

        public string Subject {
            set { SetSubject(value); }
        }
        public string AttachmentPath {
            // A null or empty path adds no attachment.
            set { if (!string.IsNullOrEmpty(value)) AddAttachment(value); }
        }
        public string Body {
            set { SetBody(value); }
        }

        public void AddRecipient(string emailAddress, MailRecipientType recipientType) {
            JetLogger.Instance.Log();

            if (MailItem == null) {
                InitMailItem();
            }

            try {
                MailItem.Recipients.Add(emailAddress);
                // Add appends to the 1-based collection, so index Count is the recipient just
                // added. Its Type is set from the enum's integer value.
                MailItem.Recipients[MailItem.Recipients.Count].Type = (int)recipientType;
            } catch (COMException) {
                throw new JetMailException(string.Format(StringResources.OutlookRecipientFailedMessage, emailAddress));
            }
        }
    }
}
