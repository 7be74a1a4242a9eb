/*
 * A paged view: a ListBox supplied by the template lists the pages, and a ContentPresenter shows
 * the current one. Both are filled from dependency properties in OnApplyTemplate, and the
 * presenter is filled again whenever CurrentPage goes through its CLR setter. A shared change
 * callback sends each new value back through its CLR property. For CurrentPage it also copies that
 * page's error visibility and, when ValidateOnErrors is on, revalidates every page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TalbeTia.UI.ViewModels;

namespace TalbeTia.UI.Controls
{
    /// <summary>
    /// Expects a template with a ListBox named PART_Pages and a ContentPresenter named
    /// PART_CurrentPage. Either part may be absent, in which case it is simply not filled.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    [TemplatePart(Name = "PART_Pages", Type = typeof(ListBox))]
    [TemplatePart(Name = "PART_CurrentPage", Type = typeof(ContentPresenter))]
    public class PageNavigationControl : UserControl
    {
        public static readonly DependencyProperty PagesProperty =
            DependencyProperty.Register("Pages", typeof(IEnumerable<PageViewModel>), typeof(PageNavigationControl),
                                        new FrameworkPropertyMetadata(PropertyChanged));

        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(PageViewModel), typeof(PageNavigationControl),
                                        new FrameworkPropertyMetadata(PropertyChanged));

        public static readonly DependencyProperty ErrorProperty =
            DependencyProperty.Register("Error", typeof(object), typeof(PageNavigationControl),
                                        new FrameworkPropertyMetadata(PropertyChanged));

        public static readonly DependencyProperty ErrorIsVisibleProperty =
            DependencyProperty.Register("ErrorIsVisible", typeof(bool), typeof(PageNavigationControl),
                                        new FrameworkPropertyMetadata(false, PropertyChanged));

        public static readonly DependencyProperty ValidateOnErrorsProperty =
            DependencyProperty.Register("ValidateOnErrors", typeof(bool), typeof(PageNavigationControl),
                                        new FrameworkPropertyMetadata(false, PropertyChanged));

        public IEnumerable<PageViewModel> Pages
        {
            get { return GetValue(PagesProperty) as IEnumerable<PageViewModel>; }
            set { SetValue(PagesProperty, value); }
        }

        public PageViewModel CurrentPage
        {
            get { return GetValue(CurrentPageProperty) as PageViewModel; }

            set
            {
                SetValue(CurrentPageProperty, value);

                // Before the template is applied GetTemplateChild returns null, so the presenter
                // is filled later by OnApplyTemplate instead.
                var currentPresenter = GetTemplateChild("PART_CurrentPage") as ContentPresenter;
                currentPresenter?.SetValue(ContentControl.ContentProperty, value);
            }
        }

        public object Error
        {
            get { return GetValue(ErrorProperty); }
            set { SetValue(ErrorProperty, value); }
        }

        public bool ErrorIsVisible
        {
            get { return (bool) GetValue(ErrorIsVisibleProperty); }
            set { SetValue(ErrorIsVisibleProperty, value); }
        }

        public bool ValidateOnErrors
        {
            get { return (bool) GetValue(ValidateOnErrorsProperty); }
            set { SetValue(ValidateOnErrorsProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var pages = GetTemplateChild("PART_Pages") as ListBox;
            // ItemsSource is copied once from the Pages value present when the template is
            // applied.
            pages?.SetValue(ItemsControl.ItemsSourceProperty, Pages);

            var currentPresenter = GetTemplateChild("PART_CurrentPage") as ContentPresenter;
            currentPresenter?.SetValue(ContentControl.ContentProperty, CurrentPage);
        }

        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as PageNavigationControl;
            if (c != null)
            {
                if (e.Property == CurrentPageProperty)
                {
                    // Values set by binding or style bypass the CLR setter, so routing them
                    // through it here keeps the presenter content in step. Writing back the same
                    // value raises no second change, so the callback does not recurse.
                    c.CurrentPage = e.NewValue as PageViewModel;
                    c.ErrorIsVisible = c.CurrentPage != null && c.CurrentPage.ErrorIsVisible;

                    // Pages is enumerated directly, so it must be non-null whenever
                    // ValidateOnErrors is true. Example: with pages A, B and C and C becoming
                    // current, A and B get validation styling and C does not, and all three are
                    // revalidated.
                    if (c.ValidateOnErrors)
                    {
                        foreach (var page in c.Pages)
                        {
                            page.IsValidationStylingEnabled = (page != c.CurrentPage);
                            page.ValidatePage();
                        }
                    }
                }

                if (e.Property == PagesProperty)
                {
                    c.Pages = e.NewValue as IEnumerable<PageViewModel>;
                }

                if (e.Property == ErrorProperty)
                {
                    c.Error = e.NewValue;
                }

                if (e.Property == ErrorIsVisibleProperty)
                {
                    c.ErrorIsVisible = (bool)e.NewValue;
                }

                if (e.Property == ValidateOnErrorsProperty)
                {
                    c.ValidateOnErrors = (bool)e.NewValue;
                }
            }
        }
    }
}
