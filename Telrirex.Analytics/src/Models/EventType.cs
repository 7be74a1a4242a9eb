/*
 * Kinds of analytics event, numbered from 0 (SystemInfo) to 17 (DragDrop) in declaration order.
 * Reordering or inserting members changes any value stored as a number.
 */
using System.Reflection;

namespace Telrirex.Analytics.Models {
    [Obfuscation( Exclude = true )]
	public enum EventType {
        SystemInfo,
        Click,
        Run,
        Function,
        Window,
        Error,
        DataSource,
        Setting,
        BrowserInfo,
        CompatibilityReport,
        DataVisual,
		Refresh,
		Session,
		User,
		Detail,
        Conversion,
        ReportOptionLookup,
        DragDrop
    }
}
