// Half-renamed names of one thing: the callers use the Telrirex name of the Jet class.
global using TelrirexPrincipal = GartaDex.Identity.JetPrincipal;
