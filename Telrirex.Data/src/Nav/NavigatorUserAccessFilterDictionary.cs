/*
 * Caches a table filter dictionary per user, loading each user's filters through the constructor's
 * delegate the first time that user is requested.
 */
using System;
using System.Collections.Generic;

namespace Telrirex.Data.Nav
{
	internal class NavigatorUserAccessFilterDictionary
	{
		#region Constructor
		public NavigatorUserAccessFilterDictionary(Func<string, NavTableFilterDictionary> loadUserAccessFiltersDelegate)
		{
			if (loadUserAccessFiltersDelegate == null)
			{
				throw new ArgumentNullException("loadUserAccessFiltersDelegate");
			}

			LoadUserAccessFiltersDelegate = loadUserAccessFiltersDelegate;
			UserAccessFilters = new Dictionary<string, NavTableFilterDictionary>();
		}
		#endregion

		#region Indexer

		/// <summary>
		/// A null result from the delegate is cached as an empty dictionary, so each user is loaded
		/// only once unless the delegate throws. A null user key makes the dictionary lookup throw.
		/// </summary>
		public NavTableFilterDictionary this[string user]
		{
			get
			{
                if (!UserAccessFilters.ContainsKey(user))
				{
					NavTableFilterDictionary userTableFilters = LoadUserAccessFiltersDelegate(user);

					if (userTableFilters == null)
					{
						userTableFilters = new NavTableFilterDictionary();
					}

                    UserAccessFilters[user] = userTableFilters;
				}

                return UserAccessFilters[user];
			}
		}
		#endregion

		#region Properties

		private Func<string, NavTableFilterDictionary> LoadUserAccessFiltersDelegate { get; set; }

		private Dictionary<string, NavTableFilterDictionary> UserAccessFilters { get; set; }

		#endregion
	}
}
