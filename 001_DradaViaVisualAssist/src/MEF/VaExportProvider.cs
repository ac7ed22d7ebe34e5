using System;
using System.ComponentModel.Composition;
using System.Reflection;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Shell;

namespace DradaVia.VisualAssist.MEF
{
    /// <summary>
    /// Finds services and satisfies imports in the composition the plug-in was loaded into: Visual
    /// Studio's component model, reached through the service provider the composition hands to
    /// this part. The parts that need it import it, which creates it.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class VaExportProvider
    {
        private static IServiceProvider sServiceProvider;
        private static readonly MethodInfo sGetService = typeof(IComponentModel).GetMethod(nameof(IComponentModel.GetService));

        [ImportingConstructor]
        public VaExportProvider(SVsServiceProvider serviceProvider)
        {
            sServiceProvider = serviceProvider;
        }

        private static IComponentModel ComponentModel
        {
            get { return sServiceProvider?.GetService(typeof(SComponentModel)) as IComponentModel; }
        }

        /// <summary>
        /// Fills the imports of a part that the composition did not create; false when there is no
        /// composition or an import cannot be met.
        /// </summary>
        public static bool SatisfyImports(object part)
        {
            try
            {
                IComponentModel componentModel = ComponentModel;
                if (componentModel == null)
                    return false;

                componentModel.DefaultCompositionService.SatisfyImportsOnce(part);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryGetService(Type serviceType, out object service)
        {
            service = null;
            try
            {
                IComponentModel componentModel = ComponentModel;
                if (componentModel != null && serviceType != null)
                    service = sGetService.MakeGenericMethod(serviceType).Invoke(componentModel, null);
            }
            catch (Exception)
            {
                // A service that is not exported is not found.
            }

            return service != null;
        }

        public static bool TryGetService<T>(out T service) where T : class
        {
            bool found = TryGetService(typeof(T), out object value);
            service = value as T;
            return found && service != null;
        }
    }
}
