#pragma warning disable 1591

namespace Telrirex.Browser.Views {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    /// <summary>
    /// Browser
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal class Browser : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line 5 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal Telrirex.Browser.Views.Browser browser;
        
        #line default
        #line hidden
        
        
        #line 12 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.Grid LayoutRoot;
        
        #line default
        #line hidden
        
        
        #line 20 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.ColumnDefinition TablesColumn;
        
        #line default
        #line hidden
        
        
        #line 26 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.ColumnDefinition TableFieldSplitterColumn;
        
        #line default
        #line hidden
        
        
        #line 36 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.ColumnDefinition FieldsColumn;
        
        #line default
        #line hidden
        
        
        #line 44 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.RowDefinition ToolBarRow;
        
        #line default
        #line hidden
        
        
        #line 48 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.RowDefinition SchemaDisplayRow;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.RowDefinition SchemaGridSplitter;
        
        #line default
        #line hidden
        
        
        #line 60 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.RowDefinition SchemaDetailsRow;
        
        #line default
        #line hidden
        
        
        #line 62 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal Telrirex.Browser.Views.BrowserToolBarControl BrowserToolBar;
        
        #line default
        #line hidden
        
        
        #line 67 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal Telrirex.Browser.Views.TableListControl TablesListView;
        
        #line default
        #line hidden
        
        
        #line 74 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.RowDefinition DetailHeaderRow;
        
        #line default
        #line hidden
        
        
        #line 75 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.RowDefinition DetailsRow;
        
        #line default
        #line hidden
        
        
        #line 82 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.Grid DetailsHeaderGrid;
        
        #line default
        #line hidden
        
        
        #line 87 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.Expander DetailsExpander;
        
        #line default
        #line hidden
        
        
        #line 98 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.TextBlock Header;
        
        #line default
        #line hidden
        
        
        #line 115 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.ScrollViewer SchemaScrollViewer;
        
        #line default
        #line hidden
        
        
        #line 118 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal Telrirex.Browser.Views.Nav.NavSchemaDetailsControl SchemaDetails;
        
        #line default
        #line hidden
        
        
        #line 127 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.GridSplitter DetailsSplitter;
        
        #line default
        #line hidden
        
        
        #line 133 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal Telrirex.Browser.Views.FieldListControl FieldsListView;
        
        #line default
        #line hidden
        
        
        #line 141 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal Telrirex.Browser.Views.Cubes.CubeMembersControl CubeMembersListView;
        
        #line default
        #line hidden
        
        
        #line 167 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
        internal System.Windows.Controls.GridSplitter Splitter;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// ViewModel
        /// </summary>
        public Telrirex.Browser.ViewModels.BrowserViewModel ViewModel {
            get {
                return DataContext as Telrirex.Browser.ViewModels.BrowserViewModel;
            }
        }
        
        private bool DraggingDetailSplitter { get; set; }
        
        private double LastSchemaRowHeight { get; set; }
        
        public Browser() {
            InitializeComponent();
        }
        
        private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            this.SchemaDetailsRow.MaxHeight = this.ActualHeight / 4 * 3;
        }
        
        private void TableDetails_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                if (!DraggingDetailSplitter)
                {
                    this.SchemaDetailsRow.Height = new GridLength(SchemaDetails.DesiredSize
                        .Height, GridUnitType.Star);
                }
            }
        }
        
        private void DetailsExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            this.LastSchemaRowHeight = this.SchemaDetailsRow.ActualHeight;
            this.SchemaDetailsRow.Height = GridLength.Auto;
            this.DetailsRow.Height = GridLength.Auto;
        }
        
        private void DetailsExpander_Expanded(object sender, RoutedEventArgs e)
        {
            if (this.SchemaDetailsRow.ActualHeight > 0)
            {
                var height = Math.Max(this.SchemaDetailsRow.ActualHeight, this.LastSchemaRowHeight);
                this.SchemaDetailsRow.Height = new GridLength(height, GridUnitType.Star);
                this.DetailsRow.Height = new GridLength(1, GridUnitType.Star);
            }
        }
        
        private void DetailsSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.DraggingDetailSplitter = false;
        }
        
        private void DetailsSplitter_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.DraggingDetailSplitter = true;
        }
        
        private void SchemaScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            SchemaScrollViewer.ScrollToVerticalOffset(SchemaScrollViewer.VerticalOffset - e.Delta);
        }
        
        private void DetailsGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool)
            {
                if ((bool)e.NewValue && ViewModel.CurrentDataSource.DetailsVisible)
                {
                    this.DetailsExpander.IsExpanded = true;
                }
                else if (ViewModel.CurrentDataSource.DetailsVisible)
                {
                    this.DetailsExpander.IsExpanded = false;
                }
            }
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
            System.Uri resourceLocater = new System.Uri("/Jet.Browser;component/views/browser.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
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
            this.browser = ((Telrirex.Browser.Views.Browser)(target));
            
            #line 5 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
            this.browser.SizeChanged += new System.Windows.SizeChangedEventHandler(this.UserControl_SizeChanged);
            
            #line default
            #line hidden
            return;
            case 2:
            this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.TablesColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 4:
            this.TableFieldSplitterColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 5:
            this.FieldsColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 6:
            this.ToolBarRow = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 7:
            this.SchemaDisplayRow = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 8:
            this.SchemaGridSplitter = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 9:
            this.SchemaDetailsRow = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 10:
            this.BrowserToolBar = ((Telrirex.Browser.Views.BrowserToolBarControl)(target));
            return;
            case 11:
            this.TablesListView = ((Telrirex.Browser.Views.TableListControl)(target));
            return;
            case 12:
            
            #line 70 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
            ((System.Windows.Controls.Grid)(target)).IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.DetailsGrid_IsVisibleChanged);
            
            #line default
            #line hidden
            return;
            case 13:
            this.DetailHeaderRow = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 14:
            this.DetailsRow = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 15:
            this.DetailsHeaderGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 16:
            this.DetailsExpander = ((System.Windows.Controls.Expander)(target));
            
            #line 92 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
            this.DetailsExpander.Expanded += new System.Windows.RoutedEventHandler(this.DetailsExpander_Expanded);
            
            #line default
            #line hidden
            
            #line 95 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
            this.DetailsExpander.Collapsed += new System.Windows.RoutedEventHandler(this.DetailsExpander_Collapsed);
            
            #line default
            #line hidden
            return;
            case 17:
            this.Header = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 18:
            this.SchemaScrollViewer = ((System.Windows.Controls.ScrollViewer)(target));
            
            #line 123 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
            this.SchemaScrollViewer.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.SchemaScrollViewer_PreviewMouseWheel);
            
            #line default
            #line hidden
            return;
            case 19:
            this.SchemaDetails = ((Telrirex.Browser.Views.Nav.NavSchemaDetailsControl)(target));
            return;
            case 20:
            this.DetailsSplitter = ((System.Windows.Controls.GridSplitter)(target));
            
            #line 131 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
            this.DetailsSplitter.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(this.DetailsSplitter_DragCompleted);
            
            #line default
            #line hidden
            
            #line 132 "..\..\..\..\..\Jet.Browser\Views\Browser.xaml"
            this.DetailsSplitter.DragStarted += new System.Windows.Controls.Primitives.DragStartedEventHandler(this.DetailsSplitter_DragStarted);
            
            #line default
            #line hidden
            return;
            case 21:
            this.FieldsListView = ((Telrirex.Browser.Views.FieldListControl)(target));
            return;
            case 22:
            this.CubeMembersListView = ((Telrirex.Browser.Views.Cubes.CubeMembersControl)(target));
            return;
            case 23:
            this.Splitter = ((System.Windows.Controls.GridSplitter)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
