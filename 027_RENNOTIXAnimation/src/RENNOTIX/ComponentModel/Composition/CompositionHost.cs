/*
 * Lazily builds one shared MEF container from the loaded animation assemblies and uses it to fill
 * [Import] fields, as the packer constructors do.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition;

namespace RENNOTIX.ComponentModel.Composition
{
    public class CompositionHost
    {
        public static CompositionContainer Container
        {
            get
            {
                EnsureContainerInitialized();
                return _container;
            }
        }

        public static void SatisfyImportsOnce(Object obj)
        {
            EnsureContainerInitialized();
            // Composes the given object once, without registering it for later recomposition.
            AttributedModelServices.SatisfyImportsOnce(_container, obj);
        }

        private static void EnsureContainerInitialized()
        {
            // Checked again inside the lock, so concurrent first callers build the container only
            // once.
            if (_container == null)
            {
                lock (typeof(CompositionHost))
                {
                    if (_container == null)
                    {
                        CreateCompositionCatalog();
                    }
                }
            }
        }

        private static void CreateCompositionCatalog()
        {
            AggregateCatalog catalog = new AggregateCatalog();
            // Only assemblies already loaded at first use are included; assemblies loaded later
            // never join the catalog.
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Both checks are needed because 'RENNOTIX.Apps.Animation' does not contain
                // 'RENNOTIX.Animation'; matching ignores case and may hit anywhere in the full
                // name.
                if (assembly.FullName.IndexOf("RENNOTIX.Animation", StringComparison.InvariantCultureIgnoreCase) != -1 || // model, packers, etc
                    assembly.FullName.IndexOf("RENNOTIX.Apps.Animation", StringComparison.InvariantCultureIgnoreCase) != -1) // plugin editors
                {
                    catalog.Catalogs.Add(new AssemblyCatalog(assembly));
                }
            }
            _container = new CompositionContainer(catalog);
        }

        static CompositionContainer _container;
    }
}
