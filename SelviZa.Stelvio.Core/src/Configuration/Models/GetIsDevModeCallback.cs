/*
 * Declares a parameterless callback type that returns a bool.
 */
namespace SelviZa.Stelvio.Core.Configuration.Models
{
    public delegate bool GetIsDevModeCallback();
}
