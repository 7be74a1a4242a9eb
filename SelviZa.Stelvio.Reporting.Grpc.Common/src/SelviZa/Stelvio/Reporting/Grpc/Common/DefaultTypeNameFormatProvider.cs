/*
 * Picks a string format pattern for a type name, ignoring any assembly details after the first
 * comma; only System.DateTime gets a pattern, and every other name yields null.
 */
namespace SelviZa.Stelvio.Reporting.Grpc.Common
{
    public class DefaultTypeNameFormatProvider : ITypeNameFormatProvider
    {
        public string GetFormat(string typeName)
        {
            if (typeName == null)
            {
                throw new System.ArgumentNullException(nameof(typeName));
            }

            var typeNameWithoutAssemblyInfo = typeName.Split(',')[0];
            switch (typeNameWithoutAssemblyInfo)
            {
                case "System.DateTime":
                    return "yyyy-MM-dd HH:mm:ss";
                default:
                    return null;
            }
        }
    }
}
