/*
 * Event arguments that carry a user name to UserAccessFiltersRequested handlers and return the
 * filters they set; AccessFilters is created empty on first read, so it is never null.
 */
using System;

namespace Telrirex.Data.Nav;

class UserAccessFiltersRequestedEventArgs : EventArgs {
    private NavTableFilterDictionary myAccessFilters;

    public string User { get; private set; }

    public NavTableFilterDictionary AccessFilters {
        get => myAccessFilters ?? (myAccessFilters = new NavTableFilterDictionary());
        set => myAccessFilters = value;
    }

    public UserAccessFiltersRequestedEventArgs(string user) : this() {
        this.User = user;
    }

    /// <summary>
    /// Private and empty; only reached through the public constructor's chain.
    /// </summary>
    UserAccessFiltersRequestedEventArgs() {
    }
}
