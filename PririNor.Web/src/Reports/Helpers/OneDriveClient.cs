/*
 * Obtains OAuth access tokens from the Microsoft account token endpoint and uploads files into the
 * OneDrive app folder, returning a link that opens the uploaded item in Excel online. Connect
 * reuses a cached, unexpired access token; otherwise it exchanges an authorization code or refresh
 * token through GetAccessToken, which stores the new tokens and expiry on the instance. Upload
 * calls the parameterless Connect first, so it succeeds only once the instance holds a valid
 * access token or a stored refresh token.
 */
using Jet.Encryption;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Web.Helpers;

namespace PririNor.Web.Areas.Reports.Helpers
{
	/// <summary>
	/// Helper class to emulate the OneDrive REST API classic calls.
	/// </summary>
	internal class OneDriveClient
	{
		private const string ClientId = "YOUR_CLIENT_ID";
		private const string RedirectUri = "https://auth.storage.example/";
		private const string ConnectWithCodeUri = "https://login.live.com/oauth20_token.srf?client_id={0}&redirect_uri={1}&client_secret={2}&code={3}&grant_type=authorization_code";
		private const string ConnectWithRefreshTokenUri = "https://login.live.com/oauth20_token.srf?client_id={0}&redirect_uri={1}&client_secret={2}&refresh_token={3}&grant_type=refresh_token";
		private const string UploadUri = "https://api.onedrive.com/v1.0/drive/special/approot:/{0}:/content?access_token={1}&%40name.conflictBehavior=replace";
		private const string ViewUri = "https://onedrive.live.com/view.aspx?resid={0}&app=Excel";

		public string RefreshToken { get; private set; }
		public string AccessToken { get; private set; }
		public DateTime TokenExpiration { get; private set; }
		private string Code { get; set; }

		/// <summary>
		/// Sources are tried in order: unexpired cached token, then code, then the refreshToken
		/// argument, then the stored RefreshToken. If both code and refreshToken are passed, the
		/// code wins. Returns false when none is available.
		/// </summary>
		public async Task<bool> Connect(string code = null, string refreshToken = null)
		{
			if (!string.IsNullOrEmpty(AccessToken) && TokenExpiration > DateTime.Now)
			{
				return true;
			}

			if (!string.IsNullOrEmpty(code))
			{
				string url = string.Format(ConnectWithCodeUri, ClientId, HttpUtility.UrlEncode(RedirectUri), EncryptedConstants.GetConstant("OneDriveKey"), code);
				return await this.GetAccessToken(url);
			}
			else if (!string.IsNullOrEmpty(refreshToken))
			{
				string url = string.Format(ConnectWithRefreshTokenUri, ClientId, HttpUtility.UrlEncode(RedirectUri), EncryptedConstants.GetConstant("OneDriveKey"), refreshToken);
				return await this.GetAccessToken(url);
			}
			else if (!string.IsNullOrEmpty(RefreshToken))
			{
				string url = string.Format(ConnectWithRefreshTokenUri, ClientId, HttpUtility.UrlEncode(RedirectUri), EncryptedConstants.GetConstant("OneDriveKey"), RefreshToken);
				return await this.GetAccessToken(url);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The supplied token is kept even if already expired; in that case Connect falls back to
		/// the stored RefreshToken, or returns false.
		/// </summary>
		public async Task<bool> Connect(string accessToken, DateTime tokenExpiration) 
		{
			if(string.IsNullOrEmpty(accessToken))
			{
				throw new ArgumentNullException("accessToken");
			}
			
			AccessToken = accessToken;
			TokenExpiration = tokenExpiration;
			return await this.Connect();
		}
		
		public async Task<string> Upload(string fileName, byte[] bytes)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException("fileName");
			}

			if (bytes == null)
			{
				throw new ArgumentNullException("bytes");
			}

			if (!await this.Connect())
			{
				return string.Empty;
			}

			// The file name is path-encoded into the app-folder path, and conflictBehavior=replace
			// overwrites an existing file of the same name.
			string url = string.Format(UploadUri, HttpUtility.UrlPathEncode(fileName), AccessToken);

			using (WebClient client = new WebClient())
			{
				try
				{
					byte[] responseBytes = await client.UploadDataTaskAsync(url, "PUT", bytes);
					dynamic result = Json.Decode(System.Text.Encoding.ASCII.GetString(responseBytes));
					// The uploaded item's id from the JSON response becomes the resid of the view
					// link; any failure yields an empty string.
					string id = result.id;
	
					return string.Format(ViewUri, id);
				}
				catch
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Any exception, whether from the network, missing JSON fields or expires_in conversion,
		/// returns false; fields assigned before the failure keep their new values.
		/// </summary>
		private async Task<bool> GetAccessToken(string url)
		{
			using (WebClient client = new WebClient())
			{
				try
				{
					string authString = await client.DownloadStringTaskAsync(url);

					dynamic auth = Json.Decode(authString);

					this.AccessToken = auth.access_token;
					this.RefreshToken = auth.refresh_token;

					int expirationSeconds = auth.expires_in;
					// For example, expires_in of 3600 sets expiry one hour after the local clock
					// time, which Connect later compares against DateTime.Now.
					this.TokenExpiration = DateTime.Now.AddSeconds(expirationSeconds);

					return true;
				}
				catch
				{
					return false;
				}
			}
		}
	}
}
