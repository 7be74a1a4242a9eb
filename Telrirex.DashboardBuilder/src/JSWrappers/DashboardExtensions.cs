/*
 * Converts a Dashboard model into an Awesomium JSObject so script in the embedded browser can read
 * it. Scalar fields are copied under camelCase names, while visuals, viewers and pages become
 * arrays built from each item's own ToJSObject, and the lock becomes a nested object.
 */
using Awesomium.Core;
using Telrirex.Services.Shared.Models;
using System;
using System.Linq;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    static class DashboardExtensions
    {
        public static JSObject ToJSObject(this Dashboard dashboard)
        {
            if (dashboard == null)
                throw new ArgumentNullException("dashboard");

            // Declared dynamic so that assigning to a member name sets that property on the script
            // object.
            dynamic dashboardObj = new JSObject();
            dashboardObj.name = dashboard.Name;
            dashboardObj.description = dashboard.Description;
            dashboardObj.dataSourceId = (int)dashboard.DataSourceId;
            dashboardObj.cube = dashboard.Cube;
            // Requires Id to have a value, since Value is read without a check.
            dashboardObj.id = (int)dashboard.Id.Value;
            dashboardObj.imageByteString = dashboard.ImageByteString;
            dashboardObj.visuals = (from v in dashboard.Visuals select v.ToJSObject()).ToArray();
            dashboardObj.width = dashboard.Width;
            dashboardObj.height = dashboard.Height;
            dashboardObj.gridSize = dashboard.GridSize;
            dashboardObj.theme = dashboard.Theme;
            dashboardObj.isShared = dashboard.IsShared;
            dashboardObj.version = dashboard.Version;
            dashboardObj.isIncompatible = dashboard.IsIncompatible;
            dashboardObj.viewers = (from v in dashboard.Viewers select v.ToJSObject()).ToArray();
            dashboardObj.pages = (from p in dashboard.Pages select p.ToJSObject()).ToArray();
            dashboardObj.updateDataSourceRequired = dashboard.UpdateDataSourceRequired;
            // Milliseconds since the Unix epoch, as JavaScript Date uses; for example, 1970-01-02
            // 00:00 gives 86400000.
            dashboardObj.modifiedDate = (dashboard.ModifiedDate - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

            dynamic dashboardLockObj = new JSObject();
            // Sends null unless a locking user exists with a non-empty full name.
            dashboardLockObj.lockingUser = dashboard.DashboardLock.LockingUser != null && !string.IsNullOrEmpty(dashboard.DashboardLock.LockingUser.FullName) ? dashboard.DashboardLock.LockingUser.ToJSObject() : null;
            dashboardLockObj.type = (int)dashboard.DashboardLock.Type;

            dashboardObj.dashboardLock = dashboardLockObj;

            return (JSObject)dashboardObj;
        }
    }
}
