// Half-renamed names: point them at the classes that exist.
global using CorruptTelrirexActivationTokenException = GartaDex.CorruptJetActivationTokenException;
global using TelrirexActivationTokenInUseException = GartaDex.JetActivationTokenInUseException;
