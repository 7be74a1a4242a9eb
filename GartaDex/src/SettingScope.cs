/*
 * Lists where a setting applies; only Shared, User and Machine carry a ResourceKey, and Shared, at
 * zero, is the default value.
 */
using GartaDex.Attributes;

namespace GartaDex
{
    public enum SettingScope
    {
        [ResourceKey("SettingScope_Shared", null, null)]
        Shared,

        [ResourceKey("SettingScope_User", null, null)]
        User,

        [ResourceKey("SettingScope_Machine", null, null)]
        Machine,

        None,
        MachineUser,
        Server,
        Global,
        Common,
        DataSource,
        Local,
        ReportSpecific,
        Jcm,
        ShareWithAllDataSources
    }
}
