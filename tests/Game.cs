using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The stand-in's scene is shared and static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYDANIA.Megastore.Tests {
    /// <summary>
    /// The base of the tests: it sets objects into the shared scene and leaves no active one behind.
    /// </summary>
    public abstract class Scene : IDisposable {
        internal static T Add<T>() where T : Component {
            return new GameObject(typeof(T).Name).AddComponent<T>();
        }

        public void Dispose() {
            foreach (Component component in UnityEngine.Object.FindObjectsByType(typeof(Component), FindObjectsSortMode.None)) {
                component.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The game's store manager, with its open flag.
    /// </summary>
    public class StoreManager : MonoBehaviour {
        public bool IsStoreOpen = true;
    }

    /// <summary>
    /// The game's cash register, with its open flag and its queue.
    /// </summary>
    public class CashRegister : MonoBehaviour {
        public bool IsOpen = true;
        public object CustomerQueue = new List<Customer>();
    }

    /// <summary>
    /// The game's customer.
    /// </summary>
    public class Customer : MonoBehaviour {
    }

    /// <summary>
    /// The game's customer spawner, whose spawn method creates Count customers.
    /// </summary>
    public class CustomerSpawner : MonoBehaviour {
        public int Count = 1;

        public Customer SpawnCustomer() {
            Customer last = null;
            for (var i = 0; i < Count; i++) {
                last = Scene.Add<Customer>();
            }
            return last;
        }
    }
}
