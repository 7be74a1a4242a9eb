/*
 * Base for the wizard's step pages that forwards name, tooltip, header and subheader to
 * PageViewModel and reports no ribbon template.
 */
using System.Reflection;
using TalbeTia.UI.ViewModels;

namespace Telrirex.ReportWizard.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal partial class StepViewModel : PageViewModel
    {
        #region Properties
        /// <summary>
        /// Steps that do not override this return an empty string, not null.
        /// </summary>
        public override string RibbonTemplateName
        {
            get { return string.Empty; }
        }
        #endregion

        #region Constructors
        public StepViewModel(string name, string tooltip, string header, string subHeader)
            : base(name, tooltip, header, subHeader)
        {
        }
        #endregion
    }
}
