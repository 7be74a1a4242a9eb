// The scheduler objects of Interop/V1 and V2 are plain objects here, not COM wrappers (see ComMarshal).
global using Marshal = Telrirex.Scheduler.Interop.ComMarshal;
global using ErrorHandler = TalbeTia.ErrorHandler;
global using Telrirex.Excel.Shared.Interfaces;
// The batch-report wizard stands on Telrirex.ReportWizard's step and filter view models (the same StepViewModel and
// TableViewModel as this part's copies, built once there).
global using StepViewModel = Telrirex.ReportWizard.ViewModels.StepViewModel;
global using TableViewModel = Telrirex.ReportWizard.ViewModels.TableViewModel;
global using FieldViewModel = Telrirex.ReportWizard.ViewModels.FieldViewModel;
global using ReportFilterItemsViewModelBase = Telrirex.ReportWizard.ViewModels.ReportFilterItemsViewModelBase;
global using ReportFilterItemViewModelBase = Telrirex.ReportWizard.ViewModels.ReportFilterItemViewModelBase;
global using Direction = Telrirex.ReportWizard.ViewModels.Direction;
