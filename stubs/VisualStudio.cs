// Stand-in for Visual Studio's part in loading the plug-in: it composes the plug-in's MEF parts
// with the editor stand-ins using Visual Studio's own MEF engine.
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.Composition;

namespace Stubs
{
    public static class VisualStudio
    {
        /// <summary>
        /// Composes the parts of the given assemblies with those of this one. Part types that cannot
        /// load here (WPF) and parts whose imports cannot be met are left out, as the MEF engine
        /// does.
        /// </summary>
        public static ExportProvider Compose(params Assembly[] assemblies)
        {
            Resolver resolver = Resolver.DefaultInstance;
            PartDiscovery discovery = PartDiscovery.Combine(
                new AttributedPartDiscoveryV1(resolver),
                new AttributedPartDiscovery(resolver, isNonPublicSupported: true));
            DiscoveredParts parts = discovery.CreatePartsAsync(assemblies.Append(typeof(VisualStudio).Assembly).Distinct()).GetAwaiter().GetResult();
            ComposableCatalog catalog = ComposableCatalog.Create(resolver).AddParts(parts);
            return CompositionConfiguration.Create(catalog).CreateExportProviderFactory().CreateExportProvider();
        }
    }
}
