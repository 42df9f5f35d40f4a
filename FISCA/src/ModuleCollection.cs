/*
 * Wraps a copied list of modules as an indexable, enumerable collection, and adds an extension
 * that hands each auto-updating module to UpdateManager.
 */
using System.Collections.Generic;
using System.Collections;

namespace FISCA
{
    public class ModuleCollection : IEnumerable<Module>
    {
        private List<Module> Modules { get; set; }

        public ModuleCollection()
        {
            this.Modules = new List<Module>();
        }

        public ModuleCollection(IList<Module> modules)
        {
            // The list is copied, so later changes to the caller's list do not show here.
            this.Modules = new List<Module>(modules);   
        }

        public Module this[int index]
        {
            get { return Modules[index]; }
        }


        public IEnumerator<Module> GetEnumerator()
        {
            return Modules.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Modules.GetEnumerator();
        }
    }


    public static class UpdateModules_Extensions
    {
        public static void UdpateAllAsync(this IEnumerable<Module> modules)
        {
            foreach (Module module in modules)
            {
                // Modules with IsAutoUpdate off are left out.
                if (module.IsAutoUpdate)
                    UpdateManager.UpdateAsync(module);
            }
        }
    }
}
