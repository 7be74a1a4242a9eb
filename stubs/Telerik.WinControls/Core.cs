// Stand-in for Telerik UI for WinForms' core assembly (Telerik.WinControls), which is not served: the
// element, item, control and theme types the Word add-in's task pane uses, as plain WinForms code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public enum ElementVisibility
    {
        Visible,
        Hidden,
        Collapsed
    }

    public static class ThemeResolutionService
    {
        public static string ApplicationThemeName { get; set; }
    }

    public class RadElement
    {
        public ElementVisibility Visibility { get; set; }
    }

    public class RadItem : RadElement
    {
        public string Text { get; set; }

        public event EventHandler Click;
    }

    public class RadControl : Control, ISupportInitialize
    {
        /// <summary>
        /// Telerik's controls may take a transparent background.
        /// </summary>
        public RadControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        protected List<RadElement> Elements { get; } = new List<RadElement>();

        public RadElement GetChildAt(int index) => Elements[index];

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
