using System;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using FileMode=System.IO.FileMode;

namespace Telrirex.Framework
{
    /// <summary>
    /// This class has several static methods for serializing
    /// objects to and from binary.
    /// </summary>
    internal class BinarySerializer
    {
        /// <summary>
        /// Serialize the given object into binary format at the given path.
        /// </summary>
        /// <typeparam name="T">The type of the object to be serialized.</typeparam>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <param name="path">The path to serialize the object to.</param>
        public static void Serialize<T>(T objectToSerialize, string path) where T: class
        {
            ValidateType(typeof(T));

            if (objectToSerialize == null)
                throw new ArgumentNullException("objectToSerialize");

            // An existing file at the path is overwritten.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(fs, objectToSerialize);
            }
        }

        /// <summary>
        /// Deserialize an object of type T from binary format at the given path.
        /// </summary>
        /// <typeparam name="T">The type of the object to be deserialized.</typeparam>
        /// <param name="path">The path to deserialize from.</param>
        /// <returns>The object, or null.</returns>
        public static T Deserialize<T>(string path) where T:class
        {
            ValidateType(typeof(T));

            // The handler is attached only while this call runs, so a stored type whose assembly
            // fails to bind can be served by an already loaded one.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    // A stored object of another type yields null here rather than an exception.
                    return bf.Deserialize(fs) as T;
                }
            }
            finally
            {
                // Removing with a new delegate works because delegates compare equal by target and
                // method, and the finally detaches it even when reading throws.
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            }
        }

        private static void ValidateType(Type t)
        {
            if (!t.IsSerializable)
            {
                throw new InvalidOperationException("Cannot deserialize a class not marked as serializable.");
            }
        }

        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            //This handler is called only when the common language runtime tries to bind to the assembly and fails.

            //Retrieve the assemblies already loaded in the current domain.
            string assemblyName = args.Name.Split(',')[0];
            System.Reflection.Assembly[] arrAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            
            //Loop through the loaded assemblies.
            foreach (System.Reflection.Assembly currAssmName in arrAssemblies)
            {
                //Check for the assembly names that have raised the "AssemblyResolve" event.
                if (assemblyName == currAssmName.FullName.Split(',')[0])
                {
                    return currAssmName;
                }
            }

            // Returning null leaves the original bind failure in place.
            return null;
        }
    }
}
