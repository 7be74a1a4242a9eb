// Stand-in for Microsoft ASP.NET Web Optimization (System.Web.Optimization), which NuGet does not serve:
// bundles are named lists of files, and Styles/Scripts.Render write one tag per file, unbundled.
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Optimization
{
    public class Bundle
    {
        public Bundle(string virtualPath)
        {
            Path = virtualPath;
        }

        public string Path { get; }

        public IList<string> Files { get; } = new List<string>();

        /// <summary>
        /// Paths are added exactly as given, unlike the real Bundle.Include, which expands wildcard
        /// and {version} patterns.
        /// </summary>
        public Bundle Include(params string[] virtualPaths)
        {
            foreach (var path in virtualPaths)
            {
                Files.Add(path);
            }
            return this;
        }
    }

    public class BundleCollection : List<Bundle>
    {
        public Bundle GetBundleFor(string virtualPath) => this.LastOrDefault(b => string.Equals(b.Path, virtualPath, StringComparison.OrdinalIgnoreCase));
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths) => BundleRenderer.Render("<link href=\"{0}\" rel=\"stylesheet\"/>", paths);
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths) => BundleRenderer.Render("<script src=\"{0}\"></script>", paths);
    }

    internal static class BundleRenderer
    {
        internal static IHtmlString Render(string tagFormat, string[] paths)
        {
            var files = paths.SelectMany(p => BundleTable.Bundles.GetBundleFor(p)?.Files ?? (IEnumerable<string>)new[] { p });
            return new HtmlString(string.Join(Environment.NewLine, files.Select(f => string.Format(tagFormat, HttpUtility.HtmlAttributeEncode(VirtualPathUtility.ToAbsolute(f))))));
        }
    }
}
