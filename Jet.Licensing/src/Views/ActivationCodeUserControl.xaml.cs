/*
 * Code-behind for the activation code view; its constructor only loads the control's markup
 * through InitializeComponent.
 */
using System.Windows;
using TalbeTia;
using GartaDex;

namespace Telrirex.Licensing.Views
{
	/// <summary>
	/// Interaction logic for ActivationCodeUserControl.xaml
	/// </summary>
	[global::System.Reflection.Obfuscation(Exclude = true)]
	partial class ActivationCodeUserControl
	{
		public ActivationCodeUserControl()
		{
			InitializeComponent();
		}
	}
}
