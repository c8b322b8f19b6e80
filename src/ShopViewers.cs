using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace SYDANIA.Megastore {
    /// <summary>
    /// The mod's component, which the game adds. It builds its one ShopHooks when it wakes, so a
    /// hook suspended once stays suspended for the life of the component.
    /// </summary>
    public sealed class ShopViewers : MonoBehaviour {
        private ShopHooks hooks;

        private void Awake() {
            hooks = new ShopHooks(AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types));
        }

        /// <summary>
        /// Admits at most one new customer, named after the viewer, and returns what ShopHooks says.
        /// </summary>
        public string Admit(string viewer) {
            return hooks.Admit(customer => customer.name = viewer);
        }

        private static Type[] Types(Assembly assembly) {
            // An assembly that loads only in part gives the types it can, nulls included.
            try {
                return assembly.GetTypes();
            } catch (ReflectionTypeLoadException e) {
                return e.Types;
            }
        }
    }
}
