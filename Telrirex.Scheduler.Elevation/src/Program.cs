/*
 * Reads a task name and two encrypted credentials from the command line, decrypts the credentials
 * with a fixed key, and passes all three to JetTaskScheduler.SetHighestPrivilegeLevel. Exceptions
 * from that call, and a wrong argument count, are reported through ErrorHandler.ShowError.
 */
using System;
using TalbeTia.UI;
using Jet.Encryption;
using Telrirex.Scheduler;

namespace Telrirex.Scheduler.Elevation {
    /// <summary>
    /// Helper process that raises one scheduled task to highest privileges; takes exactly three
    /// arguments: task name, encrypted account, encrypted password.
    /// </summary>
    class Program {
        static void Main ( string [] args) {
            const int expectedArgumentCount = 3;
            // Arguments 1 and 2 must arrive encrypted under this key.
            const ulong decryptionKey = 4353992509381601693ul;

            if ( args.Length == expectedArgumentCount ) {
                string taskName      = args [ 0];
                string account       = args [ 1];
                string password      = args [ 2];

                // Decryption sits outside the try block, so an exception here is not passed to
                // ShowError.
                account = account.Decrypt ( decryptionKey);
                password = password.Decrypt ( decryptionKey);

                try {
                    JetTaskScheduler.SetHighestPrivilegeLevel ( taskName, account, password);
                }
                catch ( Exception e) {
                    ErrorHandler.ShowError ( e);
                }
            }
            else {
                // Any count other than three, zero included, ends here before any argument is read
                // or decrypted.
                ErrorHandler.ShowError ( new InvalidOperationException ( String.Format (
                    "Incorrect number of arguments.  Expected {0} arguments; actual was {1} arguments.",
                    expectedArgumentCount, args.Length)));
            }
        }
    }
}
