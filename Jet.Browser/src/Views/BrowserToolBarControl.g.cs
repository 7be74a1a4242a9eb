#pragma warning disable 1591

namespace Telrirex.Browser.Views {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    /// <summary>
    /// BrowserToolBarControl
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class BrowserToolBarControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line 18 "..\..\..\..\..\Jet.Browser\Views\BrowserToolBarControl.xaml"
        internal System.Windows.Controls.ComboBox DataSourceComboBox;
        
        #line default
        #line hidden
        
        
        #line 31 "..\..\..\..\..\Jet.Browser\Views\BrowserToolBarControl.xaml"
        internal System.Windows.Controls.ComboBox CompanyComboBox;
        
        #line default
        #line hidden
        
        
        #line 44 "..\..\..\..\..\Jet.Browser\Views\BrowserToolBarControl.xaml"
        internal System.Windows.Controls.ComboBox ActionListBox;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\..\..\..\Jet.Browser\Views\BrowserToolBarControl.xaml"
        internal System.Windows.Controls.ComboBox DropResultComboBox;
        
        #line default
        #line hidden
        
        
        #line 68 "..\..\..\..\..\Jet.Browser\Views\BrowserToolBarControl.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton ShowFavorites;
        
        #line default
        #line hidden
        
        
        #line 74 "..\..\..\..\..\Jet.Browser\Views\BrowserToolBarControl.xaml"
        internal System.Windows.Controls.Button HelpButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        public BrowserToolBarControl() {
            InitializeComponent();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Jet.Browser;component/views/browsertoolbarcontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Jet.Browser\Views\BrowserToolBarControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="Member", Justification="Generated code.")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.DataSourceComboBox = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 2:
            this.CompanyComboBox = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 3:
            this.ActionListBox = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 4:
            this.DropResultComboBox = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 5:
            this.ShowFavorites = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 6:
            this.HelpButton = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
