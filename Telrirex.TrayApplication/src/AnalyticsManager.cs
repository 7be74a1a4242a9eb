/*
 * Keeps one lazily created instance that passes events, system information and sessions to the
 * base class, adding the CEIP user ID and enabled flag from TelrirexSettings. LogSession should
 * run first, since it sets the session ID that each Log call sends.
 */
using Telrirex.Analytics;
using Telrirex.Analytics.Models;
using TalbeTia;
using System.Diagnostics.CodeAnalysis;
using System;

namespace Telrirex.TrayApplication
{
	/// <summary>
	/// Application analytics.
	/// </summary>
		class AnalyticsManager : AnalyticsManagerBase
	{
		private const string EngineName = "Telrirex Reporting Queue";

		private static AnalyticsManager myInstance;

		public static AnalyticsManager Instance
		{
			get
			{
				if (myInstance == null)
				{
					myInstance = new AnalyticsManager();
				}
				return myInstance;
			}
		}

		private Guid SessionId { get; set; }

		private AnalyticsManager()
			: base(EngineName)
		{
		}

		public void Log(EventModelBase model, bool shouldWait = false)
		{
			// The CEIP flag is read on every call, so a settings change applies to the next event.
			this.Log(model, this.SessionId, TelrirexSettings.Instance.IsCeipEnabled(), shouldWait);
		}

		public void LogSystemInformation()
		{
			base.LogSystemInformation(TelrirexSettings.Instance.CEIPUserId, TelrirexSettings.Instance.IsCeipEnabled(), null);
		}

		public Guid LogSession()
		{
			// The returned ID is stored so that later Log calls send it.
			this.SessionId = base.LogSession(TelrirexSettings.Instance.CEIPUserId, TelrirexSettings.Instance.IsCeipEnabled());
			return this.SessionId;
		}
	}
}
