// Jet* and Telrirex* names of one thing: the callers' name points at the class that exists.
global using TelrirexDialogIcon = TalbeTia.UI.Windows.JetDialogIcon;
global using TelrirexDialogButtons = TalbeTia.UI.Windows.JetDialogButtons;
global using TelrirexDialogResult = TalbeTia.UI.Windows.JetDialogResult;
global using TelrirexTags = GartaDex.Resources.JetTags;
global using TelrirexHelpManager = Telrirex.Framework.JetHelpManager;
global using TelrirexHelpTopics = Telrirex.Framework.JetHelpTopics;
