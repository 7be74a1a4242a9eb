/*
 * Upgrades dashboards by running transform classes found through reflection in namespaces under
 * this one that start with an underscore and encode a version range. The constructor keeps the
 * namespaces whose source version is at or above the given version, creates each chart transform
 * once and orders them by that source version. Update then passes every chart visual to each
 * transform in turn, so later steps see the output of earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Setup.BootstrapperLibrary.DashboardSchemaUpdates
{
    /// <summary>
    /// Base for one upgrade step on one kind of visual; subclasses need a parameterless constructor
    /// because Activator creates them.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal abstract class TransformVisualBase<T> where T : VisualBase
    {
        public abstract void Transform(T item);
    }

    [Obfuscation(Exclude = true)]
    internal class DashboardUpdater
    {
        private IEnumerable<TransformVisualBase<ChartBase>> ChartBaseTransforms { get; set; }
        
        /// <summary>
        /// The version must be at least 1.0. A namespace whose numbers cannot be parsed gives a
        /// null source version, which any Version compares greater than, so that namespace is
        /// skipped.
        /// </summary>
        public DashboardUpdater(int majorVersion, int minorVersion)
        {
            if (majorVersion <= 0) 
                throw new ArgumentOutOfRangeException("majorVersion");
            if (minorVersion < 0) 
                throw new ArgumentOutOfRangeException("minorVersion");

            var currentNamespace = GetType().Namespace + "._";
            // For version 2.2 the namespace "..._2_2_to_2_3" starts at 2.2 and is picked up,
            // while "..._2_1_to_2_2" starts earlier and is skipped.
            var assemblyTypes = Assembly.GetExecutingAssembly()
                .GetTypes()
                .Where(t => t.Namespace != null 
                    && t.Namespace.StartsWith(currentNamespace)
                    && new Version(majorVersion, minorVersion).CompareTo(GetSourceVersion(t.Namespace)) <= 0);

            // Copying into a list creates the transform instances once, so repeated Update calls
            // reuse them instead of re-running the lazy query.
            this.ChartBaseTransforms = new List<TransformVisualBase<ChartBase>>(GetTransforms<ChartBase>(assemblyTypes));
        }

        public void Update(Dashboard dashboard)
        {
            if (dashboard == null) 
                throw new ArgumentNullException("dashboard");

            // Visuals other than charts are left unchanged.
            foreach (var visual in dashboard.Visuals) 
            {
                switch (visual.VisualType)
                {
                    case VisualType.Chart:
                        this.ChartBaseTransforms.ForEach(t => t.Transform(visual as ChartBase));
                        break;
                }
            }
        }

        private IEnumerable<TransformVisualBase<T>> GetTransforms<T>(IEnumerable<Type> assemblyTypes) where T : VisualBase
        {
            // Ordering by source version runs the steps in upgrade order, for example "_2_2_to_2_3"
            // before "_2_3_to_2_4".
            var transformTypes = assemblyTypes.Where(
                    t => t.UnderlyingSystemType.IsSubclassOf(typeof(TransformVisualBase<T>)))
                .OrderBy(t => GetSourceVersion(t.Namespace)).ThenBy(t => t.Namespace);
            return transformTypes.Select(t => (TransformVisualBase<T>) Activator.CreateInstance(t));
        }

        private static Version GetSourceVersion(string ns)
        {
            // Skips the dot and underscore, so "_2_2_to_2_3" becomes "2_2_to_2_3", which splits
            // into 2, 2, to, 2, 3 and gives version 2.2.
            var parts = ns.Substring(typeof(DashboardUpdater).Namespace.Length + 2).Split('_');
            int major, minor;
            return parts.Length > 1 && int.TryParse(parts[0], out major) && int.TryParse(parts[1], out minor)
                ? new Version(major, minor) : null;
        }
    }
}
