/*
 * Base for wizard pages: passes name, tooltip, header and subheader to PageViewModel and returns
 * an empty ribbon template name, so the page adds no ribbon.
 */
#region Using
using TalbeTia.UI.ViewModels;
using System;
using System.Windows;
#endregion Using

namespace Telrirex.Scheduler.ViewModels
{
   [System.Reflection.Obfuscation(Exclude = true)]
   internal class StepViewModel : PageViewModel
   {
      public override string RibbonTemplateName
      {
         get { return String.Empty; }
      }

      public StepViewModel(string name, string tooltip, string header, string subHeader)
         : base(name, tooltip, header, subHeader)
      {

      }
   }
}
