/*
 * Declares Load and Save operations that each take a string-keyed dictionary of string values.
 */
using System.Collections.Generic;

namespace SelviZa.Stelvio.Core.Configuration
{
    public interface IMapStore
    {
        void Load(IDictionary<string, string> map);

        void Save(IDictionary<string, string> map);
    }
}
