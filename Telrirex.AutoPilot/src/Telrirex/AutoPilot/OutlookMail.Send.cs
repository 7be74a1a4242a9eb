using System.Threading;
using System.Timers;
using GartaDex;
using Timer = System.Timers.Timer;

namespace Telrirex.AutoPilot {
    internal partial class OutlookMail {
        /// <summary>
        /// Sends the mail item built so far, then starts the first send/receive group and waits
        /// until it ends, reports an error or SyncTimeOut seconds pass, so the mail leaves the
        /// outbox before Outlook is closed. The next mail starts a new item.
        /// </summary>
        public void Send() {
            JetLogger.Instance.Log();

            if (MailItem == null) InitMailItem();

            MailItem.Send();
            MailItem = null;

            SyncObject = MapiNamespace.SyncObjects[1];
            SyncObject.SyncEnd += syncObject_SyncEnd;
            SyncObject.OnError += syncObject_OnError;
            SyncFinished = false;

            using (var timer = new Timer(SyncTimeOut * 1000) { AutoReset = false }) {
                timer.Elapsed += timer_Elapsed;
                SyncObject.Start();
                timer.Start();
                while (!SyncFinished) Thread.Sleep(100);
            }
        }
    }
}
