/*
 * A view model for one simulation mode option. It exposes the mode, a display caption and an
 * enabled flag, and raises change notifications through the base class's OnPropertyChanged.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using TalbeTia;
using GartaDex;

namespace Telrirex.Settings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class SimulationModeViewModel : ViewModelBase
    {
        #region Member Variables

        private SimulationMode myMode;
        private string myCaption;

        #endregion

        #region Public Properties

        public SimulationMode Mode
        {
            get { return myMode; }
            set
            {
                if (myMode != value)
                {
                    myMode = value;
                    OnPropertyChanged(nameof(Mode));
                }
            }
        }

        public string Caption
        {
            get
            {
                // The caption is derived from Mode on the first read and cached, so changing Mode
                // afterwards does not change it. A mode not matched by the switch yields null,
                // which is not cached and is recomputed on the next read.
                if (myCaption == null)
                {
                    switch (Mode)
                    {
                            case SimulationMode.None:
                            return myCaption = GartaDex.Resources.StringResources.NoneCaption;
                            case SimulationMode.Viewer:
                            return myCaption = GartaDex.Resources.StringResources.ViewerCaption;
                            case SimulationMode.Express:
                            return myCaption = "Telrirex Basics";
                    }
                }

                return myCaption;
            }
        }

        public bool IsEnabled
        {
            get { return myIsEnabled; }
            set
            {
                if (myIsEnabled != value)
                {
                    myIsEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        /// <summary>
        /// Options start enabled.
        /// </summary>
        private bool myIsEnabled = true;

        #endregion
    }
}
