namespace TalbeTia {
	using System.Windows.Forms;
	using Properties;
	using System.Drawing;
	using WindowState = System.Windows.WindowState;

	/// <summary>
	/// Provides shared functionality for setting and storing form locations and sizes that is also accessible to Jet Financials.
	/// </summary>
	internal static class FormUtility {
		#region Properties

		/// <summary>
		/// Gets the saved Jet For Excel location.
		/// </summary>
		public static Point JfxLocation {
			// Each getter reads the persisted setting straight from Settings.Default. Nothing is
			// cached here, so a value stored by a Save method shows on the next read.
			get { return Settings.Default.JfxLocation; }
		}

		/// <summary>
		/// Gets the saved Jet For Excel size.
		/// </summary>
		public static Size JfxSize {
			get { return Settings.Default.JfxSize; }
		}

		/// <summary>
		/// Gets the saved Jet For Excel window state.
		/// </summary>
		public static FormWindowState JfxWindowState {
			get { return Settings.Default.JfxWindowState; }
		}
		#endregion Properties


		#region ReportOptionDesigner members
		/// <summary>
		/// Gets the previously manually saved ReportOptionDesigner location.
		/// </summary>
		public static Point ReportOptionDesignerLocation {
			get { return Settings.Default.ReportOptionDesignerLocation; }
		}
		/// <summary>
		/// Gets the previously manually saved ReportOptionDesigner size.
		/// </summary>
		public static Size ReportOptionDesignerSize {
			get { return Settings.Default.ReportOptionDesignerSize; }
		}
		/// <summary>
		/// Gets the previously manually saved ReportOptionDesigner state (Minimized, Maximized or Normal)
		/// </summary>
		public static WindowState ReportOptionDesignerWindowState {
			// WindowState is the WPF enum brought in by the alias at the top of the file. The
			// Windows Forms windows use FormWindowState instead.
			get { return Settings.Default.ReportOptionDesignerWindowState; }
		}
		#endregion ReportOptionDesigner members

		#region Scheduler members

		/// <summary>
		/// Gets the previously manually saved Scheduler location.
		/// </summary>
		public static Point SchedulerLocation {
			get { return Settings.Default.SchedulerLocation; }
		}

		/// <summary>
		/// Gets the previously manually saved Scheduler size.
		/// </summary>
		public static Size SchedulerSize {
			get { return Settings.Default.SchedulerSize; }
		}

		/// <summary>
		/// Gets the previously manually saved Scheduler window state.
		/// </summary>
		public static FormWindowState SchedulerWindowState {
			get { return Settings.Default.SchedulerWindowState; }
		}

		/// <summary>
		/// Gets whether or not to show all tasks in the scheduler.
		/// </summary>
		public static bool SchedulerShowAllTasks {
			get { return Settings.Default.SchedulerShowAllTasks; }
		}

		#endregion Scheduler members

		#region Browser members

		/// <summary>
		/// Gets the previously manually saved Browser location.
		/// </summary>
		public static Point BrowserLocation {
			get { return Settings.Default.BrowserLocation; }
		}

		/// <summary>
		/// Gets the previously manually saved Browser size.
		/// </summary>
		public static Size BrowserSize {
			get { return Settings.Default.BrowserSize; }
		}

		/// <summary>
		/// Gets the previously manually saved Browser window state.
		/// </summary>
		public static FormWindowState BrowserWindowState {
			get { return Settings.Default.BrowserWindowState; }
		}

		/// <summary>
		/// Gets the previously manually saved Browser table column width.
		/// </summary>
		public static double BrowserTableColumnWidth {
			get { return Settings.Default.BrowserTableColumnWidth; }
		}

		/// <summary>
		/// Gets the previously manually saved Browser detail row value.
		/// </summary>
		public static bool BrowserDetailRowExpanded {
			get { return Settings.Default.BrowserDetailRowExpanded; }
		}

		#endregion Browser members

		#region UniversalDrilldown Members
		/// <summary>
		/// Gets the previously manually saved UniversalDrilldown location.
		/// </summary>
		public static Point UniversalDrilldownLocation {
			get { return Settings.Default.UniversalDrilldownLocation; }
		}

		/// <summary>
		/// Gets the previously manually saved UniversalDrilldown size.
		/// </summary>
		public static Size UniversalDrilldownSize {
			get { return Settings.Default.UniversalDrilldownSize; }
		}

		/// <summary>
		/// Gets the previously manually saved UniversalDrilldown window state.
		/// </summary>
		public static FormWindowState UniversalDrilldownWindowState {
			get { return Settings.Default.UniversalDrilldownWindowState; }
		}

		#endregion UniversalDrilldown Members

		#region Report Parameters members

		/// <summary>
		/// Gets the previously manually saved Report Parameters location.
		/// </summary>
		public static Point ReportOptionsLocation {
			get { return Settings.Default.ReportOptionsLocation; }
		}

		/// <summary>
		/// Gets the previously manually saved Report Parameters size.
		/// </summary>
		public static Size ReportOptionsSize {
			get { return Settings.Default.ReportOptionsSize; }
		}

		#endregion Report Parameters members

		#region Report Wizard members

		/// <summary>
		/// Gets the previously manually saved Report Wizard location.
		/// </summary>
		public static Point ReportWizardLocation {
			get { return Settings.Default.ReportWizardLocation; }
		}

		/// <summary>
		/// Gets the previously manually saved Report Wizard size.
		/// </summary>
		public static Size ReportWizardSize {
			get { return Settings.Default.ReportWizardSize; }
		}

		#endregion Report Wizard members

		#region Data Source Settings members

		/// <summary>
		/// Gets the previously manually saved Data Source Settings size.
		/// </summary>
		public static Size DataSourceSettingsSize {
			get { return Settings.Default.DataSourceSettingsSize; }
		}

		#endregion Data Source Settings members

		#region Snippets members

		/// <summary>
		/// Gets the previously manually saved Snippets location.
		/// </summary>
		public static Point SnippetsLocation {
			get { return Settings.Default.SnippetsLocation; }
		}

		/// <summary>
		/// Gets the previously manually saved Snippets size.
		/// </summary>
		public static Size SnippetsSize {
			get { return Settings.Default.SnippetsSize; }
		}

		#endregion Snippets members

		#region DashboardBuilder Members
		/// <summary>
		/// Gets the previously manually saved DashboardBuilder location.
		/// </summary>
		public static System.Windows.Point DashboardBuilderLocation {
			// DashboardBuilder and Financials store WPF Point and Size, which hold doubles, unlike
			// the System.Drawing integer types used for the other windows.
			get { return Settings.Default.DashboardBuilderLocation; }
		}
		/// <summary>
		/// Gets the previously manually saved DashboardBuilder size.
		/// </summary>
		public static System.Windows.Size DashboardBuilderSize {
			get { return Settings.Default.DashboardBuilderSize; }
		}
		/// <summary>
		/// Gets the previously manually saved DashboardBuilder state (Minimzed, Maximized or Normal)
		/// </summary>
		public static WindowState DashboardBuilderWindowState {
			get { return Settings.Default.DashboardBuilderWindowState; }
		}
		#endregion DashboardBuilder Members

		#region Financials Members

		/// <summary>
		/// Gets the previously manually saved Financials location.
		/// </summary>
		public static System.Windows.Point FinancialsLocation {
			get { return Settings.Default.FinancialsLocation; }
		}

		/// <summary>
		/// Gets the previously manually saved Financials selected account field flags.
		/// </summary>
		public static int FinancialsSelectedAccountFieldFlags {
			// The property name and the setting name differ: the value lives in the
			// FinancialsSelectedAccountFields setting.
			get { return Settings.Default.FinancialsSelectedAccountFields; }
		}

		/// <summary>
		/// Gets the previously manually saved Financials size.
		/// </summary>
		public static System.Windows.Size FinancialsSize {
			get { return Settings.Default.FinancialsSize; }
		}

		/// <summary>
		/// Gets the previously manually saved Financials state (Minimzed, Maximized or Normal)
		/// </summary>
		public static WindowState FinancialsWindowState {
			get { return Settings.Default.FinancialsWindowState; }
		}
		#endregion Financials Members

		#region ConfigureWordExport Members
		/// <summary>
		/// Gets the previously manually saved ConfigureWordExport size.
		/// </summary>
		public static Size ConfigureWordExportSize {
			get { return Settings.Default.ConfigureWordExportSize; }
		}

		/// <summary>
		/// Gets the previously manually saved ConfigureWordExport location.
		/// </summary>
		public static Point ConfigureWordExportLocation {
			get { return Settings.Default.ConfigureWordExportLocation; }
		}
		#endregion ConfigureWordExport Members

		#region GenerateWordExport Members
		/// <summary>
		/// Gets the previously manually saved GenerateWordExport size.
		/// </summary>
		public static Size GenerateWordExportSize {
			get { return Settings.Default.GenerateWordExportSize; }
		}

		/// <summary>
		/// Gets the previously manually saved GenerateWordExport location.
		/// </summary>
		public static Point GenerateWordExportLocation {
			get { return Settings.Default.GenerateWordExportLocation; }
		}
		#endregion GenerateWordExport Members

		/// <summary>
		/// Whether a point is visible on the screen
		/// </summary>
		/// <param name="point">The point to check against screen visibility</param>
		/// <returns>Whether the point is on any screen</returns>
		public static bool LocationOnScreen(Point point) {
			// Rectangle.Contains includes the left and top edges but not the right and bottom
			// ones, so a point exactly on a screen's right edge is off that screen. With no
			// screens the loop never runs and the result is false.
			foreach (Screen screen in Screen.AllScreens) {
				if (screen.Bounds.Contains(point)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Whether a point is visible on the screen
		/// </summary>
		/// <param name="point">The point to check against screen visibility</param>
		/// <returns>Whether the point is on any screen</returns>
		public static bool LocationOnScreen(System.Windows.Point point) {
			// Convert.ToInt32 rounds to the nearest integer, with halves going to the even
			// neighbour: 10.5 becomes 10 and 11.5 becomes 12. A NaN or out-of-range coordinate
			// throws OverflowException.
			var newPoint = new Point(System.Convert.ToInt32(point.X), System.Convert.ToInt32(point.Y));
			foreach (Screen screen in Screen.AllScreens) {
				if (screen.Bounds.Contains(newPoint)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Saves Jet For Excel location, size and state to settings file
		/// </summary>
		/// <param name="location">Saved location</param>
		/// <param name="size">Saved size</param>
		/// <param name="state">Saved window state (Minimized, Maximized or Normal)</param>
		public static void SaveJfxProperties(Point location, Size size, FormWindowState state) {
			// A minimized Windows Forms window does not report its normal position, so nothing is
			// stored while minimized. The last non-minimized location, size and state stay in the
			// settings.
			if (state != FormWindowState.Minimized) {
				Settings.Default.JfxLocation = location;
				Settings.Default.JfxSize = size;
				Settings.Default.JfxWindowState = state;
				// Save persists every setting in Settings.Default, not just the three assigned
				// above.
				Settings.Default.Save();
			}
		}

		/// <summary>
		/// Saves ReportOptionDesigner location, size and state to settings file
		/// </summary>
		/// <param name="location">Saved location</param>
		/// <param name="size">Saved size</param>
		/// <param name="state">Saved window state (Minimized, Maximized or Normal)</param>
		public static void SaveReportOptionDesignerProperties(Point location, Size size, WindowState state) {
			// Same minimized rule as the Jet For Excel window, here applied to the WPF window
			// state.
			if (state != WindowState.Minimized) {
				Settings.Default.ReportOptionDesignerLocation = location;
				Settings.Default.ReportOptionDesignerSize = size;
				Settings.Default.ReportOptionDesignerWindowState = state;
				Settings.Default.Save();
			}
		}

		#region Scheduler methods

		/// <summary>
		/// Saves Scheduler location, size and state to settings file
		/// </summary>
		/// <param name="location">Saved location</param>
		/// <param name="size">Saved size</param>
		/// <param name="state">Saved window state (Minimzed, Maximized or Normal)</param>
		/// <param name="showAllTasks">Whether or not to show all tasks for the render account</param>
		public static void SaveSchedulerProperties(Point location, Size size, FormWindowState state, bool showAllTasks) {
			if (state != FormWindowState.Minimized) {
				Settings.Default.SchedulerLocation = location;
				Settings.Default.SchedulerSize = size;
				Settings.Default.SchedulerWindowState = state;
				// showAllTasks is also dropped when the window is minimized. The single-argument
				// overload below stores it regardless of window state.
				Settings.Default.SchedulerShowAllTasks = showAllTasks;
				Settings.Default.Save();
			}
		}

		/// <summary>
		/// Saves Scheduler show all tasks state to settings file
		/// </summary>
		/// <param name="showAllTasks">Whether or not to show all tasks for the render account</param>
		public static void SaveSchedulerProperties(bool showAllTasks) {
			// Stores only the flag, with no window-state check, so it can be called while the
			// scheduler is minimized.
			Settings.Default.SchedulerShowAllTasks = showAllTasks;
			Settings.Default.Save();
		}

		#endregion Scheduler methods

		#region Browser methods

		/// <summary>
		/// Saves Browser location, size and state to settings file
		/// </summary>
		/// <param name="location">Saved location</param>
		/// <param name="size">Saved size</param>
		/// <param name="state">Saved window state (Minimized, Maximized or Normal)</param>
		/// <param name="tableColumnWidth">The width to set the table column to</param>
		/// <param name="detailRowExpanded">Whether or not the detail row is expanded</param>
		public static void SaveBrowserProperties(
			Point location, 
			Size size, 
			FormWindowState state, 
			double tableColumnWidth, 
			bool detailRowExpanded) {
				// The table column width and the detail row flag are skipped together with the
				// bounds when the window is minimized.
				if (state != FormWindowState.Minimized) {
					Settings.Default.BrowserLocation = location;
					Settings.Default.BrowserSize = size;
					Settings.Default.BrowserWindowState = state;
					Settings.Default.BrowserDetailRowExpanded = detailRowExpanded;
					Settings.Default.BrowserTableColumnWidth = tableColumnWidth;
					Settings.Default.Save();
				}
		}

	#endregion Browser methods

	#region UniversalDrilldown methods

	/// <summary>
	/// Saves UniversalDrilldown location, size and state to settings file
	/// </summary>
	/// <param name="location">Saved location</param>
	/// <param name="size">Saved size</param>
	/// <param name="state">Saved window state (Minimized, Maximized or Normal)</param>
	public static void SaveUniversalDrilldownProperties(Point location, Size size, FormWindowState state) {
		// Same minimized rule as the other Windows Forms windows.
		if (state != FormWindowState.Minimized) {
			Settings.Default.UniversalDrilldownLocation = location;
			Settings.Default.UniversalDrilldownSize = size;
			Settings.Default.UniversalDrilldownWindowState = state;
			Settings.Default.Save();
		}
	}

	#endregion UniversalDrilldown methods

	#region Report Parameters methods

		/// <summary>
		/// Saves Report Parameters location and size to settings file
		/// </summary>
		/// <param name="location">Saved location</param>
		/// <param name="size">Saved size</param>
		public static void SaveReportOptionsProperties(Point location, Size size) {
			// No window state is passed in, so location and size are always stored, including
			// whatever a minimized window reports.
			Settings.Default.ReportOptionsLocation = location;
			Settings.Default.ReportOptionsSize = size;
			Settings.Default.Save();
		}

	#endregion Report Parameters methods

	#region Report Wizard methods

		/// <summary>
		/// Saves Report Wizard location and size to settings file
		/// </summary>
		/// <param name="location">Saved location</param>
		/// <param name="size">Saved size</param>
		public static void SaveReportWizardProperties(Point location, Size size) {
			// Stored unconditionally, with no window-state check.
			Settings.Default.ReportWizardLocation = location;
			Settings.Default.ReportWizardSize = size;
			Settings.Default.Save();
		}

	#endregion Report Wizard methods

	#region Data Source Settings methods

		/// <summary>
		/// Saves Data Source Settings size to settings file
		/// </summary>
		/// <param name="size">Saved size</param>
		public static void SaveDataSourceSettingsProperties(Size size) {
			// Only the size is kept. There is no stored location for this window.
			Settings.Default.DataSourceSettingsSize = size;
			Settings.Default.Save();
		}

	#endregion Data Source Settings methods

	#region Snippets methods

	/// <summary>
	/// Saves Snippets location and size to settings file
	/// </summary>
	/// <param name="location">Saved location</param>
	/// <param name="size">Saved size</param>
	public static void SaveSnippetsProperties(Point location, Size size) {
		// Stored unconditionally, like the other location-and-size windows.
		Settings.Default.SnippetsLocation = location;
		Settings.Default.SnippetsSize = size;
		Settings.Default.Save();
	}

	#endregion Snippets methods

	#region DashboardBuilder methods

		/// <summary>
		/// Saves DashboardBuilder location, size and state to settings file
		/// </summary>
		/// <param name="location">Saved location</param>
		/// <param name="size">Saved size</param>
		/// <param name="state">Saved window state (Minimized, Maximized or Normal)</param>
		public static void SaveDashboardBuilderProperties(System.Windows.Point location, System.Windows.Size size, WindowState state) {
		// Location and size are WPF doubles, and the same minimized rule applies.
		if (state != WindowState.Minimized) {
			Settings.Default.DashboardBuilderLocation = location;
			Settings.Default.DashboardBuilderSize = size;
			Settings.Default.DashboardBuilderWindowState = state;
			Settings.Default.Save();
		}
	}
	#endregion DashboardBuilder methods

	#region Financials methods

	/// <summary>
	/// Saves Financials location size and state to settings file
	/// </summary>
	/// <param name="location">Saved location</param>
	/// <param name="size">Saved size</param>
	/// <param name="state">Saved window state (Minimized, Maximized or Normal)</param>
	/// <param name="selectedAccountFieldFlags">Flags for the selected account fields</param>
	public static void SaveFinancialsProperties(System.Windows.Point location, System.Windows.Size size, WindowState state, int selectedAccountFieldFlags) {
		if (state != WindowState.Minimized) {
			Settings.Default.FinancialsLocation = location;
			Settings.Default.FinancialsSize = size;
			Settings.Default.FinancialsWindowState = state;
			// The account field flags are skipped along with the bounds if the window is minimized
			// when this is called.
			Settings.Default.FinancialsSelectedAccountFields = selectedAccountFieldFlags;
			Settings.Default.Save();
		}
	}
	#endregion Financials methods


	#region ConfigureWordExport methods

	/// <summary>
	/// Saves Configure Word Export location, size to settings file
	/// </summary>
	/// <param name="location">Saved location</param>
	/// <param name="size">Saved size</param>
	public static void SaveConfigureWordExportProperties(Point location, Size size) {
		// No window-state check: location and size are always stored.
		Settings.Default.ConfigureWordExportLocation = location;
		Settings.Default.ConfigureWordExportSize = size;
		Settings.Default.Save();
	}
		#endregion ConfigureWordExport methods

	#region GenerateWordExport methods

	/// <summary>
	/// Saves GenerateWordExport location, size to settings file
	/// </summary>
	/// <param name="location">Saved location</param>
	/// <param name="size">Saved size</param>
	public static void SaveGenerateWordExportProperties(Point location, Size size) {
		// Like ConfigureWordExport, stored with no window-state check.
		Settings.Default.GenerateWordExportLocation = location;
		Settings.Default.GenerateWordExportSize = size;
		Settings.Default.Save();
	}
	#endregion GenerateWordExport methods
}
}
