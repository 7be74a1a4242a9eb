/*
 * An Expander whose template header toggles IsExpanded on a release of any mouse button. The
 * handler is attached in OnApplyTemplate because PART_Header exists only once the template is
 * applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TalbeTia.UI.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    [TemplatePart(Name = "PART_Header", Type = typeof(DependencyObject))]
    public class JetExpander : Expander
    {
        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            System.Windows.Input.Mouse.AddMouseUpHandler(this.GetTemplateChild("PART_Header"), this.Header_MouseUp);
        }

        private void Header_MouseUp(object sender, MouseEventArgs e)
        {
            this.IsExpanded = !this.IsExpanded;
        }

        #endregion
    }
}
