/*
 * Exposes one read-write value of type T through a shared interface.
 */
namespace GartaDex
{
    public interface ISerializableProperty<T>
    {
        T Value { get; set; }
    }
}
