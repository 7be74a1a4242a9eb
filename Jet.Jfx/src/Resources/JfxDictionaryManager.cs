using System;
using System.Windows;

namespace Telrirex.Jfx.Resources
{
	internal static class JfxDictionaryManager
	{
		// singleton utility class used to prevent recurring resource initialization for each new object

		private static ResourceDictionary myDictionary;

		internal static ResourceDictionary Dictionary
		{
			get
			{
				// Loaded on first access. Every later call returns that same instance.
				if (myDictionary == null)
					myDictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/Jet.Jfx;component/Resources/JfxDictionary.xaml", UriKind.Relative));
				return myDictionary;
			}
		}
	}
}
