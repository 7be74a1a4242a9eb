// Telrirex* names of the fault base and the unexpected fault, kept under their Jet* names.
global using TelrirexUnexpectedFault = Telrirex.Services.Shared.JetUnexpectedFault;
global using TelrirexExpectedFaultBase = Telrirex.Services.Shared.JetExpectedFaultBase;
