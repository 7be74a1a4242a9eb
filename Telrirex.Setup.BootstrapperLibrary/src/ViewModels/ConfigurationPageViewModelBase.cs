/*
 * Base for configuration pages that read and write the bundle engine's string variables, which
 * must be supplied non-null at construction. Reads convert text to the requested type through
 * TypeDescriptor and report failure instead of throwing, while writes store the raw string.
 */
using System;
using System.ComponentModel;
using System.Linq;
using static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    abstract class ConfigurationPageViewModelBase : PageViewModelBase
    {
        public abstract int PageOrder { get; }

        private Variables<string> EngineVariables { get; }

        protected ConfigurationPageViewModelBase(string headerText, Variables<string> engineVariables)
            : base(headerText)
        {
            if (engineVariables == null)
            {
                throw new ArgumentNullException(nameof(engineVariables));
            }

            this.EngineVariables = engineVariables;
        }

        protected ConfigurationPageViewModelBase(string header, string text, string linkText, string linkRef, Variables<string> engineVariables)
            : base(header, text, linkText, linkRef)
        {
            if (engineVariables == null)
            {
                throw new ArgumentNullException(nameof(engineVariables));
            }

            this.EngineVariables = engineVariables;
        }

        protected bool TryReadVariable<T>(string key, out T value)
        {
            // Value stays default whenever false is returned.
            value = default(T);
            try
            {
                if (this.EngineVariables.Contains(key))
                {
                    var variableValue = this.EngineVariables[key];
                    // A missing, empty or whitespace-only variable counts as absent.
                    if (!string.IsNullOrWhiteSpace(variableValue))
                    {
                        // For example, "42" read as int gives 42; "yes" read as bool fails to
                        // convert and falls into the catch.
                        value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(variableValue);
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                // Any failure, from lookup or conversion, becomes false rather than an exception.
                return false;
            }
        }

        protected void WriteVariable(string key, string value)
        {
            // An empty key is rejected too, though it is reported as null; the value itself may be
            // null.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            this.EngineVariables[key] = value;
        }
    }
}
