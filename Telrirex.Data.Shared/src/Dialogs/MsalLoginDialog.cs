/*
 * Runs a WebView2 browser inside a WinForms dialog to sign the user in at the Microsoft authorize
 * endpoint and capture the OAuth authorization code. The constructor starts InitializeWebView
 * without awaiting it. If that task faults, a continuation shows the error and closes the form.
 * Once the page is loaded, WebView_WebResourceRequested watches every request for the redirect
 * URL, stores its code in AuthorizationCode and closes the dialog. AuthorizationCode stays null if
 * the user closes the window first.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

namespace Telrirex.Data.Shared.Dialogs
{
	/// <summary>
	/// This class opens the Microsoft 365 sign-in page to obtain an authorization code
	/// Step 1 - Open the WebView with the Microsoft 365 login URL
	/// Step 2 - Get the authorization code from the above WebView
	/// </summary>
	public class MsalLoginDialog:Form
	{
		
		/// <summary>
		/// Application ID that will be issued from Azure active directory
		/// </summary>
		const string ResourceId = "00000000-0000-0000-0000-000000000000";
		private string myJetHubDataSourceRedirectUrl {get;}
		private string MfaClientId {get;}

		const string M365AuthenticationUrl = "https://login.microsoftonline.com/common/oauth2/authorize";
		private IContainer components;
		public string AuthorizationCode { get; private set; }
		public  MsalLoginDialog(string jetHubDataSourceRedirectUrl, string mfaClientId)
		{
			InitializeComponent();
			myJetHubDataSourceRedirectUrl = jetHubDataSourceRedirectUrl;
			MfaClientId = mfaClientId;
			// FromCurrentSynchronizationContext needs the constructor to run on the UI thread, so
			// that MessageBox and Close run there too.
			InitializeWebView().ContinueWith(t =>
			{
				MessageBox.Show(this, t.Exception.GetBaseException().Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				Close();
			}, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private async Task InitializeWebView()
		{
			var option = new CoreWebView2EnvironmentOptions("--disable-features=RendererCodeIntegrity");
			// The profile data lives in a fixed folder under the roaming AppData folder, so every
			// dialog instance shares one cache.
			var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Fabrikam Insights", "AddInMsalWebView2Cache");
			var webView2Environment = await CoreWebView2Environment.CreateAsync(null, folderPath, option);
			var webview = new Microsoft.Web.WebView2.WinForms.WebView2();
			webview.Dock = System.Windows.Forms.DockStyle.Fill;
			await webview.EnsureCoreWebView2Async(webView2Environment);
			Controls.Add(webview);
			webview.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false; 
			// The "*" filter with All makes every request raise WebResourceRequested, so the
			// redirect is seen whatever page sends it.
			webview.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
			webview.CoreWebView2.WebResourceRequested += WebView_WebResourceRequested;
			var url = $"{M365AuthenticationUrl}?client_id={MfaClientId}&response_type=code&redirect_uri={myJetHubDataSourceRedirectUrl}&resource={ResourceId}";
			webview.CoreWebView2.Navigate(url);

		}

		private async void WebView_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
		{
			if (e.Request.Uri.StartsWith(myJetHubDataSourceRedirectUrl))
			{
				var uri = new Uri(e.Request.Uri);
				var  queryString = HttpUtility.ParseQueryString(uri.Query);
				AuthorizationCode = queryString.Get("code");
				// Clearing browsing data means the next dialog does not reuse this sign-in
				// session.
				await (sender  as CoreWebView2).Profile.ClearBrowsingDataAsync();
				(sender as CoreWebView2).Stop();
				Close();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			AutoScaleDimensions = new SizeF(9F, 20F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new Size(1030, 1405);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			Name = "MsalLoginDialog";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Sign in to your account";
			ResumeLayout(false);
		}
	}
}
