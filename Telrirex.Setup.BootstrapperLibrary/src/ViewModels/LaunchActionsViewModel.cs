/*
 * Lets the user choose what to do with an existing installation. Whether modify is allowed decides
 * both the header text and the default action.
 */
using System;
using System.Reflection;

using Telrirex.Setup.BootstrapperLibrary.Resources;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class LaunchActionsViewModel : PageViewModelBase
    {
        #region Variables

        LaunchAction myLaunchAction;
        readonly bool myModifyAllowed;

        #endregion

        #region Properties


        public LaunchAction Action
        {
            get
            {
                return myLaunchAction;
            }
            set
            {
                if (myLaunchAction != value)
                {
                    myLaunchAction = value;
                    OnPropertyChanged("Action");
                }
            }
        }

        public bool ModifyAllowed
        {
            get
            {
                return myModifyAllowed;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The header comes from a static helper because the base constructor runs before this
        /// body. For example, allowModify false gives the limited caption and a default of Repair.
        /// </summary>
        public LaunchActionsViewModel(bool allowModify) : base(GetHeader(allowModify))
        {
            myModifyAllowed = allowModify;
            myLaunchAction = allowModify ? LaunchAction.Modify : LaunchAction.Repair;
            IsRequiredFieldsTagVisible = false;
        }

        static string GetHeader(bool allowModify)
        {
            if (allowModify)
                return String.Format(BootstrapperResources.LaunchActionsFullCaptionV2, "Telrirex");
            return String.Format(BootstrapperResources.LaunchActionsLimitedCaptionV2, "Telrirex");
        }


        #endregion

        public override bool IsNextEnabled
        {
            get
            {
                // An action always has a value, so Next is never blocked.
                return true;
            }
        }
    }
}
