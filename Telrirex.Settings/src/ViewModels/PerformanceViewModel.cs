/*
 * Exposes seven boolean performance options of the shared JetSettings.Instance to a settings page.
 * The view model holds no state of its own, so every getter reads the current setting. Each setter
 * writes straight through to JetSettings only when the value differs, then raises PropertyChanged
 * for itself and for WarningVisibility, which is derived from all seven. Refresh re-raises every
 * property so bindings re-read values that changed outside this view model.
 */
using System.Reflection;
using System.Windows;

using TalbeTia;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Settings.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class PerformanceViewModel : PageViewModel
	{
		#region Properties
		/// <summary>
		/// Bound under this name but stored in JetSettings as NFValueReplicationEnabled;
		/// WarningVisibility and Refresh refer to it by this property name.
		/// </summary>
		public bool EnableBatchFunctionExecution
		{
			get
			{
				return JetSettings.Instance.NFValueReplicationEnabled;
			}
			set
			{
				// The comparison stops a binding that pushes back the same value from writing the
				// setting again and raising notifications.
				if (JetSettings.Instance.NFValueReplicationEnabled != value)
				{
					JetSettings.Instance.NFValueReplicationEnabled = value;
					OnPropertyChanged(nameof(EnableBatchFunctionExecution));
					// WarningVisibility has no setter and no backing field, so it must be raised
					// by hand whenever any of its seven inputs changes.
					OnPropertyChanged(nameof(WarningVisibility));
				}
			}
		}

		public bool EnablePreCacheJoins
		{
			get
			{
				return JetSettings.Instance.EnablePreCacheJoins;
			}
			set
			{
				if (JetSettings.Instance.EnablePreCacheJoins != value)
				{
					JetSettings.Instance.EnablePreCacheJoins = value;
					OnPropertyChanged(nameof(EnablePreCacheJoins));
					OnPropertyChanged(nameof(WarningVisibility));
				}
			}
		}

		public bool CacheFunctionResults
		{
			get
			{
				return JetSettings.Instance.CacheFunctionResults;
			}
			set
			{
				if (JetSettings.Instance.CacheFunctionResults != value)
				{
					JetSettings.Instance.CacheFunctionResults = value;
					OnPropertyChanged(nameof(CacheFunctionResults));
					OnPropertyChanged(nameof(WarningVisibility));
				}
			}
		}

		public bool EnableCalculationWhenRestoringFormulas
		{
			get
			{
				return JetSettings.Instance.EnableCalculationWhenRestoringFormulas;
			}
			set
			{
				if (JetSettings.Instance.EnableCalculationWhenRestoringFormulas != value)
				{
					JetSettings.Instance.EnableCalculationWhenRestoringFormulas = value;
					OnPropertyChanged(nameof(EnableCalculationWhenRestoringFormulas));
					OnPropertyChanged(nameof(WarningVisibility));
				}
			}
		}

		public bool EnableMultithreadedCalculation
		{
			get
			{
				return JetSettings.Instance.EnableMultithreadedCalculation;
			}
			set
			{
				if (JetSettings.Instance.EnableMultithreadedCalculation != value)
				{
					JetSettings.Instance.EnableMultithreadedCalculation = value;
					OnPropertyChanged(nameof(EnableMultithreadedCalculation));
					OnPropertyChanged(nameof(WarningVisibility));
				}
			}
		}

		public bool EnableCacheTablesForBusinessCentral
		{
			get => JetSettings.Instance.EnableCacheTablesForBusinessCentral;
			set
			{
				if (JetSettings.Instance.EnableCacheTablesForBusinessCentral != value)
				{
					JetSettings.Instance.EnableCacheTablesForBusinessCentral = value;
					OnPropertyChanged(nameof(EnableCacheTablesForBusinessCentral));
					OnPropertyChanged(nameof(WarningVisibility));
				}
			}
		}

		public bool EnableNoCalcAsDefault
		{
			get
			{
				return JetSettings.Instance.EnableNoCalcAsDefault;
			}
			set
			{
				if (JetSettings.Instance.EnableNoCalcAsDefault != value)
				{
					JetSettings.Instance.EnableNoCalcAsDefault = value;
					// Set only on a real change and never cleared here, so it stays true even if
					// the option is later switched back to its first value.
					JetSettings.Instance.NoCalcValueChanged = true;
					OnPropertyChanged(nameof(EnableNoCalcAsDefault));
					OnPropertyChanged(nameof(WarningVisibility));
				}
			}
		}

		/// <summary>
		/// Collapsed only when all seven options are on; for example, turning off multithreaded
		/// calculation alone makes the warning Visible.
		/// </summary>
		public Visibility WarningVisibility
		{
			get
			{
				return (EnableBatchFunctionExecution && CacheFunctionResults && EnableCalculationWhenRestoringFormulas &&
					EnableMultithreadedCalculation && EnableNoCalcAsDefault && EnablePreCacheJoins && EnableCacheTablesForBusinessCentral)
					? Visibility.Collapsed
					: Visibility.Visible;
			}
		}
		#endregion Properties

		public PerformanceViewModel() : base(StringResources.PerformanceSettingsPageHeader, StringResources.PerformanceCaption)
		{
		}

		/// <summary>
		/// Raises all eight names, including the derived WarningVisibility, without touching
		/// JetSettings.
		/// </summary>
		public override void Refresh()
		{
			OnPropertyChanged(nameof(EnableBatchFunctionExecution));
			OnPropertyChanged(nameof(EnablePreCacheJoins));
			OnPropertyChanged(nameof(CacheFunctionResults));
			OnPropertyChanged(nameof(EnableCalculationWhenRestoringFormulas));
			OnPropertyChanged(nameof(EnableMultithreadedCalculation));
			OnPropertyChanged(nameof(EnableCacheTablesForBusinessCentral));
			OnPropertyChanged(nameof(EnableNoCalcAsDefault));
			OnPropertyChanged(nameof(WarningVisibility));
		}
	}
}
