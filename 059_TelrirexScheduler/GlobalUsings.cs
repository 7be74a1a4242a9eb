// The scheduler objects of Interop/V1 and V2 are plain objects here, not COM wrappers (see ComMarshal).
global using Marshal = Telrirex.Scheduler.Interop.ComMarshal;
global using ErrorHandler = TalbeTia.ErrorHandler;
global using Telrirex.Excel.Shared.Interfaces;
