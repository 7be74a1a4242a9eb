/*
 * Declares conversions between strings and objects; each method returns a bool and passes its
 * converted value out through an out parameter.
 */
namespace SelviZa.Stelvio.Reporting.Abstractions
{
    public interface IObjectMapper
    {
        bool ToObject(ValueDescriptor<string> valueDescriptor, out object result);

        bool ToString(ValueDescriptor<object> valueDescriptor, out string result);
    }
}
