/*
 * Page view model that carries only a title, set once by its constructor.
 */
using System.Reflection;

namespace Telrirex.Licensing.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class EmailCompleteViewModel : PageViewModel
    {
        public EmailCompleteViewModel(string title)
        {
            Title = title;
        }

        public override string Title { get; }
    }
}
