/*
 * Exposes desktop helpers to the dashboard page: string encryption, GUIDs, the app version, save
 * and delete confirmation dialogs, image and import-file pickers, window-title updates and saving
 * change logs. The constructor binds each handler under ns.utilities and three dialog-result
 * functions under ns.utilities.DialogResults. Each handler reads positional JavaScript arguments
 * and answers synchronously through e.Result rather than through JSProxyBase's callback path.
 * Dialog answers travel as the int values of MessageBoxResult, which the page can compare against
 * the values returned by the DialogResults functions.
 */
namespace Telrirex.DashboardBuilder.JSWrappers
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows;

    using Awesomium.Core;
    using Awesomium.Windows.Controls;

    using Telrirex.DashboardBuilder.Resources;
    using Telrirex.DashboardBuilder.ViewModels;
    using Telrirex.DashboardBuilder.Views;
    using Jet.Encryption;
    using Telrirex.Services.Shared.Models;
    using GartaDex;

    using Microsoft.Win32;

    [Obfuscation(Exclude = true)]
    [Obfuscation(Exclude = true)]
    class UtilityProxy : JSProxyBase
    {
        public const string TempDirectory = "JetDashboardBuilder";
        public const string ImageName = "imageVisual_{0}.png";

        private MainWindow MainWindow { get; set; }

        public UtilityProxy(string ns, WebControl webControl, MainWindow window)
        {
            // With ns set to jetProxies, this creates jetProxies.utilities, so the page calls, for
            // example, jetProxies.utilities.newGuid(). The boolean is false for the two handlers
            // that never set e.Result.
            using (var utilities = (JSObject) webControl.CreateGlobalJavascriptObject(string.Format("{0}.{1}", ns, JSNames.Self)))
            {
                utilities.Bind(JSNames.Functions.Encrypt, true, Encrypt);
                utilities.Bind(JSNames.Functions.Decrypt, true, Decrypt);
                utilities.Bind(JSNames.Functions.NewGuid, true, NewGuid);
                utilities.Bind(JSNames.Functions.GetVersion, true, GetVersion);
                utilities.Bind(JSNames.Functions.ShowSaveDialog, true, ShowSaveDialog);
                utilities.Bind(JSNames.Functions.ShowDeleteDialog, true, ShowDeleteDialog);
                utilities.Bind(JSNames.Functions.LoadImage, true, LoadImage);
                utilities.Bind(JSNames.Functions.UpdateWindowTitle, false, UpdateWindowTitle);
                utilities.Bind(JSNames.Functions.SaveDataSourceChangeLogResults, false, SaveDataSourceChangeLogResults);
                utilities.Bind(JSNames.Functions.OpenDashboardImportFile, true, OpenDashboardImportFile);
                utilities.Bind(JSNames.Functions.ConvertImportDashboards, true, ConvertImportDashboards);
            }
            // The child object sits under utilities, so the page reaches these functions as
            // jetProxies.utilities.DialogResults.confirm() and so on.
            using (
                var dialogResults =
                    (JSObject) webControl.CreateGlobalJavascriptObject(string.Format("{0}.{1}.{2}", ns, JSNames.Self, JSNames.DialogResults)))
            {
                dialogResults.Bind(JSNames.Functions.Confirm, true, Confirm);
                dialogResults.Bind(JSNames.Functions.Deny, true, Deny);
                dialogResults.Bind(JSNames.Functions.Cancel, true, Cancel);
            }
            WebControl = webControl;
            MainWindow = window;
        }

        /// <summary>
        /// Save is the default button and Cancel is the cancel button. A null answer from
        /// JetMessageBox is mapped to Cancel.
        /// </summary>
        public MessageBoxResult ShowSaveDialog()
        {
            var confirmButton = new MessageBoxButtonViewModel
                                {Text = DashboardResources.SaveCaption, Data = MessageBoxResult.Confirm, IsDefault = true};
            var denyButton = new MessageBoxButtonViewModel
                             {Text = DashboardResources.DontSaveCaption, Data = MessageBoxResult.Deny};
            var cancelButton = new MessageBoxButtonViewModel
                               {Text = DashboardResources.CancelCaption, Data = MessageBoxResult.Cancel, IsCancel = true};
            var userResult = JetMessageBox.Show(DashboardResources.SaveChangesToDashboardMessage, DashboardResources.ConfirmCaption,
                new[] {confirmButton, denyButton, cancelButton});
            return userResult != null ? (MessageBoxResult) userResult : MessageBoxResult.Cancel;
        }

        private void Encrypt(object sender, JavascriptMethodEventArgs e)
        {
            // The first argument is converted with ToString. The same literal constant is passed
            // here and in Decrypt.
            var value = e.Arguments[0].ToString();
            e.Result = value.Encrypt(4172753472867136581ul);
        }

        private void Decrypt(object sender, JavascriptMethodEventArgs e)
        {
            var value = e.Arguments[0].ToString();
            e.Result = value.Decrypt(4172753472867136581ul);
        }

        private void NewGuid(object sender, JavascriptMethodEventArgs e)
        {
            // Uses the default Guid format: 32 hex digits in 8-4-4-4-12 groups, 36 characters
            // including hyphens.
            e.Result = System.Guid.NewGuid().ToString();
        }

        private void GetVersion(object sender, JavascriptMethodEventArgs e)
        {
            // This is the version of the assembly that contains this class, in the usual four-part
            // form such as 1.0.0.0.
            e.Result = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void ShowSaveDialog(object sender, JavascriptMethodEventArgs e)
        {
            // The enum is sent to the page as an int: Confirm 0, Deny 1, Cancel 2.
            e.Result = (int) ShowSaveDialog();
        }

        private void ShowDeleteDialog(object sender, JavascriptMethodEventArgs e)
        {
            // The message text comes from the page. Unlike the save dialog, the Delete button is
            // not the default; Cancel carries both IsDefault and IsCancel.
            var confirmText = e.Arguments[0].ToString();
            var confirmButton = new MessageBoxButtonViewModel
                                {Text = DashboardResources.DeleteCaption, Data = MessageBoxResult.Confirm};
            var cancelButton = new MessageBoxButtonViewModel
                               {Text = DashboardResources.CancelCaption, Data = MessageBoxResult.Cancel, IsCancel = true, IsDefault = true};
            var userResult = JetMessageBox.Show(confirmText, DashboardResources.ConfirmCaption, new[] {confirmButton, cancelButton});
            e.Result = (int) (userResult != null ? (MessageBoxResult) userResult : MessageBoxResult.Cancel);
        }

        /// <summary>
        /// Confirm, Deny and Cancel return the same ints the dialogs produce, so the page can
        /// compare results without hard-coding 0, 1 and 2.
        /// </summary>
        private void Confirm(object sender, JavascriptMethodEventArgs e)
        {
            e.Result = (int) MessageBoxResult.Confirm;
        }

        private void Deny(object sender, JavascriptMethodEventArgs e)
        {
            e.Result = (int) MessageBoxResult.Deny;
        }

        private void Cancel(object sender, JavascriptMethodEventArgs e)
        {
            e.Result = (int) MessageBoxResult.Cancel;
        }

        private void LoadImage(object sender, JavascriptMethodEventArgs e)
        {
            // Preset so that a cancelled dialog or a failed load returns an empty string instead
            // of an image object.
            e.Result = string.Empty;
            var openFileDialog = new OpenFileDialog();
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DereferenceLinks = true;
            // Expands to "Image Files (*.png, *.jpg, *.jpeg, *.bmp)|*.png;*.jpg;*.jpeg;*.bmp|All
            // Files|*.*", which gives one image filter and one catch-all.
            openFileDialog.Filter = string.Format("{0} (*.png, *.jpg, *.jpeg, *.bmp)|*.png;*.jpg;*.jpeg;*.bmp|{1}|*.*", "Image Files", "All Files");
            openFileDialog.FilterIndex = 0;
            openFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonPictures);
            openFileDialog.Multiselect = false;
            openFileDialog.Title = DashboardResources.SelectImageCaption;
            openFileDialog.ValidateNames = true;
            var dialogResult = openFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow);
            if ((dialogResult != null) && dialogResult.Value)
            {
                try
                {
                    using (var image = openFileDialog.OpenFile())
                    {
                        dynamic imageObject = new JSObject();
                        // Decoding the image first rejects files that are not images. The
                        // exception lands in the catch, which shows a message box and leaves
                        // e.Result as the empty string.
                        var img = Image.FromStream(image);
                        // FromStream has moved the stream position, so rewind before copying the
                        // raw file bytes.
                        image.Position = 0;
                        byte[] b = new byte[image.Length];
                        image.Read(b, 0, (int) image.Length);
                        // The original file bytes are base64-encoded unchanged; for example, 3
                        // bytes become 4 characters. Width and height come from the decoded image,
                        // and the page receives {imageByteString, imageWidth, imageHeight}.
                        imageObject.imageByteString = Convert.ToBase64String(b);
                        imageObject.imageWidth = img.Width;
                        imageObject.imageHeight = img.Height;
                        e.Result = (JSValue) imageObject;
                    }
                }
                catch (Exception x)
                {
                    JetMessageBox.Show(
                        string.Format(DashboardResources.SelectedImageCouldNotBeOpenedMessage, Environment.NewLine, x.Message),
                        DashboardResources.ErrorOpeningImageMessage, new[]
                                                                     {new MessageBoxButtonViewModel{IsDefault = true, Text = DashboardResources.OKCaption}});
                }
            }
        }

        private void UpdateWindowTitle(object sender, JavascriptMethodEventArgs e)
        {
            var dashboardName = e.Arguments[0].ToString();
            var windowTitle = string.Empty;
            // An empty name gives the plain caption. Otherwise the label format receives "Jet" and
            // the dashboard name.
            if (!string.IsNullOrEmpty(dashboardName))
            {
                windowTitle = string.Format(DashboardResources.TelrirexDashboardBuilderLabel, "Jet", dashboardName);
            }
            else
            {
                windowTitle = string.Format(DashboardResources.TelrirexDashboardBuilderCaption, "Jet");
            }
            MainWindow.Title = windowTitle;
        }

        private void SaveDataSourceChangeLogResults(object sender, JavascriptMethodEventArgs e)
        {
            // Newlines from JavaScript become Environment.NewLine, so on Windows "a\nb" is written
            // as "a\r\nb".
            var changeLogContent = e.Arguments[0].ToString().Replace("\n", Environment.NewLine);
            var fileDialog = new SaveFileDialog {Filter = "(*.txt)|*.txt", Title = DashboardResources.SaveDataSourceChangeLogResultsMessage};
            // The second argument is the suggested name; for example, Sales becomes "Sales change
            // log".
            fileDialog.FileName = (string) e.Arguments[1] + " change log";
            var userResult = fileDialog.ShowDialog();
            if ((userResult != null) && userResult.Value)
            {
                try
                {
                    // Write failures are reported in a message box only. Nothing goes back to the
                    // page, because this handler was bound without a return value.
                    File.WriteAllText(fileDialog.FileName, changeLogContent);
                }
                catch (Exception x)
                {
                    var okButton = new MessageBoxButtonViewModel
                                   {
                                       Text = DashboardResources.OKCaption,
                                       Data = MessageBoxResult.Cancel,
                                       IsCancel = true
                                   };
                    JetMessageBox.Show(x.Message, string.Format(DashboardResources.TelrirexDashboardBuilderCaption, "Jet"), new[] {okButton});
                }
            }
        }

        private void OpenDashboardImportFile(object sender, JavascriptMethodEventArgs e)
        {
            // The result is a two-element array: the file name without its folder, then the file's
            // full text, for example ["sales.jdb", "..."].
            var dashboardFileResults = new List<JSValue>();
            var fileName = string.Empty;
            var dashboardFile = string.Empty;
            var openFileDialog = new OpenFileDialog();
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DereferenceLinks = true;
            openFileDialog.Filter = "Jet Dashboard Files (*.jdb)|*.jdb";
            openFileDialog.FilterIndex = 0;
            openFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            openFileDialog.Multiselect = false;
            openFileDialog.Title = DashboardResources.SelectImportFileCaption;
            openFileDialog.ValidateNames = true;
            var dialogResult = openFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow);
            if ((dialogResult != null) && dialogResult.Value)
            {
                try
                {
                    fileName = openFileDialog.SafeFileName;
                    dashboardFileResults.Add(fileName);
                    using (var stream = openFileDialog.OpenFile())
                    {
                        stream.Position = 0;
                        using (var sr = new StreamReader(stream))
                        {
                            dashboardFile = sr.ReadToEnd();
                            dashboardFileResults.Add(dashboardFile);
                            // e.Result is assigned only after both entries exist. On cancel or a
                            // read error it is never assigned.
                            e.Result = new JSValue(dashboardFileResults.ToArray());
                        }
                    }
                }
                catch (Exception x)
                {
                    JetMessageBox.Show(
                        string.Format(DashboardResources.SelectedFileCouldNotBeOpenedMessage, Environment.NewLine, x.Message),
                        DashboardResources.ErrorOpeningFileMessage,
                        new[]
                        {new MessageBoxButtonViewModel{IsDefault = true, Text = DashboardResources.OKCaption}});
                }
            }
        }

        private void ConvertImportDashboards(object sender, JavascriptMethodEventArgs e)
        {
            // The first argument must be a JSON array of Dashboard objects. Each one is converted
            // to a JavaScript object, and the list is returned as an array.
            var dashboards = ((string) e.Arguments[0]).FromJson<Dashboard[]>();
            var dashboardList = new List<JSValue>();
            dashboards.ForEach(d => dashboardList.Add(d.ToJSObject()));
            using(new JSObject())
            {
                e.Result = dashboardList.ToArray();
            }
        }

        /// <summary>
        /// These names must match what the page calls, for example
        /// jetProxies.utilities.showSaveDialog or jetProxies.utilities.DialogResults.cancel.
        /// </summary>
        public static class JSNames
        {
            public const string Self = "utilities";
            public const string DialogResults = "DialogResults";

            [Obfuscation(Exclude = true)]
            public static class Functions
            {
                public const string Encrypt = "encrypt";
                public const string Decrypt = "decrypt";
                public const string NewGuid = "newGuid";
                public const string GetVersion = "getVersion";
                public const string ShowSaveDialog = "showSaveDialog";
                public const string ShowDeleteDialog = "showDeleteDialog";
                public const string Confirm = "confirm";
                public const string Deny = "deny";
                public const string Cancel = "cancel";
                public const string LoadImage = "loadImage";
                public const string UpdateWindowTitle = "updateWindowTitle";
                public const string SaveDataSourceChangeLogResults = "saveDataSourceChangeLogResults";
                public const string OpenDashboardImportFile = "openDashboardImportFile";
                public const string ConvertImportDashboards = "convertImportDashboards";
            }
        }

        /// <summary>
        /// The values are the implicit 0, 1 and 2 and reach JavaScript as ints, so reordering the
        /// members changes what the page receives from both the dialogs and DialogResults.
        /// </summary>
        public enum MessageBoxResult
        {
            Confirm,
            Deny,
            Cancel
        }
    }
}
