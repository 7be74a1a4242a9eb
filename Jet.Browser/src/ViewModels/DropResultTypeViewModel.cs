using System.Reflection;
using Telrirex.Framework;
using GartaDex;

namespace Telrirex.Browser.ViewModels
{
    /// <summary>
    /// One choice of what a drop writes: records or values.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DropResultTypeViewModel : ViewModelBase
    {
        public DropResultTypeViewModel(string name, DropResultTypes dropResultType)
        {
            Name = name;
            DropResultType = dropResultType;
        }

        public string Name { get; }

        public DropResultTypes DropResultType { get; }
    }
}
