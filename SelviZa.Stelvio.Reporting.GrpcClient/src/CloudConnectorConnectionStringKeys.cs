namespace SelviZa.Stelvio.Reporting.GrpcClient
{
	/// <summary>
	///     Defines constants containing connection string key names;
	/// </summary>
	public static class CloudConnectorConnectionStringKeys
	{
		/// <summary>
		///     The name of the access token key.
		/// </summary>
		public const string ACCESS_TOKEN = "AccessToken";
		
		/// <summary>
		///     The name of the authenticate key.
		/// </summary>
		public const string AUTHENTICATE = "Authenticate";

		/// <summary>
		///     The name of the host key.
		/// </summary>
		public const string HOST = "Host";

		/// <summary>
		///     The name of the port key.
		/// </summary>
		public const string PORT = "Port";

		/// <summary>
		///     The name of the trust store key.
		/// </summary>
		public const string TRUSTSTORE = "TrustStore";
	}
}
