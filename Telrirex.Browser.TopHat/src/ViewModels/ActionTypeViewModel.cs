/*
 * Pairs a display name with an ActionTypes value as a view model whose equality and hash depend on
 * both, so instances built from the same pair compare equal.
 */
using System.Reflection;
using Telrirex.Framework;
using GartaDex;

namespace Telrirex.Browser.TopHat.ViewModels;

[Obfuscation(Exclude = true)]
internal class ActionTypeViewModel : ViewModelBase
{
	public string Name { get; }

	public ActionTypes Action { get; }

	public ActionTypeViewModel(string    name,
							   ActionTypes action)
	{
		this.Name   = name;
		this.Action = action;
	}

	public override bool Equals(object? obj)
	{
		// Requires the exact runtime type, so a subclass instance never equals a base instance.
		if (obj == null || this.GetType() != obj.GetType())
		{
			return false;
		}

		ActionTypeViewModel v = (ActionTypeViewModel)obj;
		return this.Name == v.Name && this.Action.Equals(v.Action);
	}

	public override int GetHashCode()
	{
		return 0 ^ (this.Name?.GetHashCode() ?? 0) ^ this.Action.GetHashCode();
	}
}
