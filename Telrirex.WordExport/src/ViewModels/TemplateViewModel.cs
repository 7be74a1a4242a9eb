/*
 * Backs the template page of the Word export settings and exposes whether its Open action is
 * enabled. IsOpenEnabled requires three things: no error text, no open already in progress, and a
 * true answer from the caller-supplied CanEdit delegate.
 */
using System;
using System.Reflection;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.WordExport.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class TemplateViewModel : ConfigureWordPageViewModel
    {
        #region Fields

        private bool myIsOpening;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// <para>Constructor</para>
        /// </summary>
        /// <param name="exportSettings"></param>
        /// <param name="canEdit"></param>
        public TemplateViewModel(DataExportSettings exportSettings, Func<bool> canEdit)
            : base(StringResources.TemplateCaption, string.Empty, StringResources.TemplatePageSubheaderCaption, exportSettings)
        {
            // Setting IsOpening to false raises nothing here, since the field already starts
            // false; the explicit notification below comes once CanEdit is assigned.
            this.IsOpening = false;
            this.CanEdit = canEdit;

            this.OnPropertyChanged(nameof(this.IsOpenEnabled));
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// CanEdit is invoked on every read and never cached, so a change in its answer shows only
        /// when IsOpenEnabled is raised again.
        /// </summary>
        public bool IsOpenEnabled => string.IsNullOrWhiteSpace(this.ErrorText) && !this.IsOpening && this.CanEdit();

        public bool IsOpening
        {
            get => this.myIsOpening;
            set
            {
                if (this.myIsOpening != value)
                {
                    this.myIsOpening = value;

                    this.OnPropertyChanged(nameof(this.IsOpenEnabled));
                }
            }
        }

        private Func<bool> CanEdit { get; set; }

        #endregion Properties
    }
}
