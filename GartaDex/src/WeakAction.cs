using System;

namespace GartaDex
{
  /// <summary>
  /// This class holds a delegate's target weakly so that the containing object can still be garbage collected.
  /// It is necessary for these situations: http://msdn.microsoft.com/en-us/library/aa970850.aspx
  /// </summary>
  internal class WeakAction
  {
    /// <summary>
    /// Gets the action's target if it is still alive.
    /// </summary>
    public WeakReference Target { get; private set; }

    /// <summary>
    /// Gets the action's method name if it is still alive.
    /// </summary>
    private string MethodName { get; set; }

    /// <summary>
    /// Initializes an instance of the <see cref="WeakAction"/> class.
    /// </summary>
    /// <param name="action">Action to create reference from.</param>
    public WeakAction(Delegate action)
    {
      if (action == null)
      {
        throw new ArgumentNullException("action");
      }
      // Only the target is held weakly. A static method has a null target, so ToAction then
      // returns null.
      this.Target = new WeakReference(action.Target);
      // Only the name is kept. CreateDelegate later binds an instance method of that name whose
      // signature matches T.
      this.MethodName = action.Method.Name;
    }

    /// <summary>
    /// Converts this object to a delagate.
    /// </summary>
    /// <typeparam name="T">A delegate of one of the invoke methods.</typeparam>
    /// <returns>The constructed delegate.</returns>
    public T ToAction<T>() where T : class
    {
      // Returns null once the target has been garbage collected.
      if (Target.Target != null)
      {
        return Delegate.CreateDelegate(typeof(T), Target.Target, MethodName) as T;
      }
      return default(T);
    }
  }
}
