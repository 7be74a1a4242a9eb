/*
 * Declares the routed commands that the licensing views can bind their controls to. Each is a
 * shared static RoutedUICommand with FrameworkElement as its owner type. The first constructor
 * argument is the command's display text and the second is its name. A routed command carries no
 * logic of its own: invoking it raises routed events through the element tree until a
 * CommandBinding for that command handles them. The work of the activation, e-mail, retry, back
 * and cancel steps therefore lives wherever those bindings are registered.
 */
using System.Windows;
using System.Windows.Input;

namespace Telrirex.Licensing.Views
{
	[global::System.Reflection.Obfuscation(Exclude = true)]
	internal static class LicensingCommands
	{
		public static RoutedUICommand ActivateViaPlatformCommand = new RoutedUICommand(
			"Activates the license via Platform using Microsoft 365 single sig-on",
			"ActivateViaPlatformCommand",
			typeof(FrameworkElement));

		public static RoutedUICommand ReactivateCommand = new RoutedUICommand(
			"Reactivates the license using the activation code stored in the registry or activation token.",
			"ReactivateCommand",
			typeof(FrameworkElement));

		public static RoutedUICommand ActivateOnlineCommand = new RoutedUICommand(
			"Takes the user to a page where they can enter their activation code to activate online.",
			"ActivateOnlineCommand",
			typeof(FrameworkElement));

		public static RoutedUICommand ActivateViaServiceTierCommand = new RoutedUICommand(
			"Takes the user to a page where they can activate via the PrinoRio.",
			"ActivateViaServiceTierCommand",
			typeof(FrameworkElement));

		public static RoutedUICommand ActivateViaEmailCommand = new RoutedUICommand(
			"Takes the user to a page where they can enter their activation code to activate online.",
			"ActivateViaEmailCommand",
			typeof(FrameworkElement));

		public static RoutedUICommand CancelCommand = new RoutedUICommand(
			"Cancels the license activation.",
			"CancelCommand",
			typeof(FrameworkElement));

		/// <summary>
		/// The invoking control passes the target as the command parameter, and the handler reads
		/// it from there.
		/// </summary>
		public static RoutedUICommand HyperlinkCommand = new RoutedUICommand(
			"Navigates to the hyperlink specified in the command parameter.",
			"HyperlinkCommand",
			typeof(FrameworkElement));

		public static RoutedUICommand ActivateCommand = new RoutedUICommand(
			"Activates Jet.",
			"ActivateCommand",
			typeof(FrameworkElement));

		public static RoutedUICommand EmailCommand = new RoutedUICommand(
			"Takes the user to a page where they can request an activation token via email.",
			"EmailCommand",
			typeof(FrameworkElement));

		public static RoutedUICommand EmailTokenCommand = new RoutedUICommand(
			"Takes the user to a page where they can enter the activation token they received via email.",
			"EmailTokenCommand",
			typeof(FrameworkElement));
			
		public static RoutedUICommand EmailCompleteCommand = new RoutedUICommand(
			"Takes the user to a page where they are given a confirmation and instructions on how to enter the token hash they receive.",
			"EmailCompleteCommand",
			typeof(FrameworkElement));

		/// <summary>
		/// Retry starts a new activation from the first page, while Back returns to the options
		/// page.
		/// </summary>
		public static RoutedUICommand RetryCommand = new RoutedUICommand(
			"Takes the user to the initial activation page where they can begin the process of a new activation.",
			"RetryCommand",
			typeof(FrameworkElement));

		public static RoutedUICommand BackCommand = new RoutedUICommand(
			"Takes the user back to the Jet activation options page.",
			"CancelCommand",
			typeof(FrameworkElement));
	}
}
