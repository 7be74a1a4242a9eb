// Telrirex* names of the Jet* function types, kept under their Jet* names.
global using TelrirexFunction = Telrirex.Functions.JetFunction;
global using TelrirexFunctionInfo = Telrirex.Functions.JetFunctionInfo;
global using TelrirexFunctionNames = Telrirex.Functions.JetFunctionNames;
global using TelrirexFunctionKeyword = Telrirex.Functions.JetFunctionKeyword;
global using TelrirexFunctionKeywordCollection = Telrirex.Functions.JetFunctionKeywordCollection;
global using TelrirexFunctionArgumentException = GartaDex.JetFunctionArgumentException;
global using TelrirexTags = GartaDex.Resources.JetTags;
global using JetBrains.Annotations;
