/*
 * Callback types: one is handed an interactive flag, the other returns a yes/no answer.
 */
namespace Telrirex.Framework
{
	internal delegate void SetUIInteractive(bool interactive);
    internal delegate bool AllowPromptingDelegate();
}
