// Stand-in for Telerik UI for WinForms' Office 2013 Light theme (Telerik.WinControls.Themes.Office2013Light),
// which is not served: only the theme's name, which the Word add-in makes the application theme.
namespace Telerik.WinControls.Themes
{
    public class Office2013LightTheme
    {
        public string ThemeName => "Office2013Light";
    }
}
