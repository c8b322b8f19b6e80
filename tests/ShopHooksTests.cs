using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace SYDANIA.Megastore.Tests {
    /// <summary>
    /// The rules that the jobs rest on: how ShopHooks finds its members, why it refuses and how it
    /// guards against hooks that misbehave.
    /// </summary>
    public class ShopHooksTests : Scene {
        private const string Closed = "Skipped. Shop closed or shop-open readings disagree.";
        private const string NoQueue = "Skipped. No available checkout queue could be confirmed.";
        private readonly StoreManager store;
        private readonly CashRegister register;
        private GameObject named;

        public ShopHooksTests() {
            store = Add<StoreManager>();
            register = Add<CashRegister>();
        }

        // Builds ShopHooks from the open shop's types and the given ones.
        private static ShopHooks Hooks(params Type[] types) {
            return new ShopHooks(types.Concat(new[] { typeof(StoreManager), typeof(CashRegister), typeof(Customer) }));
        }

        private string Admit(ShopHooks hooks) {
            named = null;
            return hooks.Admit(customer => named = customer);
        }

        [Fact]
        public void ReadsOnlyLiveFlagsOfConcreteTypes() {
            store.enabled = false;
            Add<Kiosk>();
            Add<Branch>();
            Assert.Equal("Skipped. No active shop-open binding.", Admit(Hooks(null, typeof(Kiosk), typeof(Outlet))));
        }

        [Fact]
        public void ReadsShopOpenFlagsByTheirNames() {
            Add<Shop>();
            Add<Mart>();
            // A generic flag counts on the shop family.
            Assert.Equal(Closed, Admit(Hooks(typeof(Shop))));
            // Underscores, "m_" and case are set aside, and the earlier name wins.
            Assert.Equal(Closed, Admit(Hooks(typeof(Mart))));
        }

        [Fact]
        public void CheckoutFlagsOutrankTheRegisters() {
            var first = Add<CheckoutArea>();
            var second = Add<CheckoutArea>();
            first.Open = true;
            Assert.Equal(NoQueue, Admit(Hooks(typeof(CheckoutArea))));
            second.Open = true;
            register.IsOpen = false;
            Assert.Equal("Skipped. Expected one active native customer spawn hook, found 0.", Admit(Hooks(typeof(CheckoutArea))));
        }

        [Fact]
        public void ARegisterCountsOnlyWhenOpenWithALiveQueue() {
            var idle = new GameObject("Idle");
            idle.SetActive(false);
            var lane = Add<Lane>();
            lane.enabled = false;
            foreach (var queue in new object[] { null, idle, idle.AddComponent<Spot>(), lane }) {
                register.CustomerQueue = queue;
                Assert.Equal(NoQueue, Admit(Hooks()));
            }
            register.CustomerQueue = new List<Customer>();
            register.IsOpen = false;
            Assert.Equal(NoQueue, Admit(Hooks()));
        }

        [Fact]
        public void NeedsExactlyOneLiveSpawnHook() {
            Assert.Equal("Skipped. Expected one active native customer spawn hook, found 0.", Admit(Hooks(typeof(CustomerSpawner))));
            // Static and parametered hooks are passed over.
            Add<SpawnManager>();
            Assert.Equal("Admitted one named customer via SpawnManager.SpawnOneCustomer().", Admit(Hooks(typeof(SpawnManager))));
            // A Try* hook wins only on one owner.
            Add<CustomerManager>();
            Add<CustomerSpawner>();
            Assert.Equal("Skipped. Expected one active native customer spawn hook, found 3.", Admit(Hooks(typeof(CustomerManager), typeof(CustomerSpawner))));
        }

        [Fact]
        public void NeedsACustomerType() {
            Add<CustomerSpawner>();
            Assert.Equal("Skipped. No customer component binding for the viewer name.", new ShopHooks(new[] { typeof(StoreManager), typeof(CashRegister), typeof(CustomerSpawner) }).Admit(customer => named = customer));
        }

        [Fact]
        public void RetriesAHookThatSpawnedNobody() {
            var spawner = Add<CustomerSpawner>();
            spawner.Count = 0;
            var hooks = Hooks(typeof(CustomerSpawner));
            Assert.Equal("No customer appeared synchronously after CustomerSpawner.SpawnCustomer(). No retry.", Admit(hooks));
            spawner.Count = 1;
            Assert.Equal("Admitted one named customer via CustomerSpawner.SpawnCustomer().", Admit(hooks));
        }

        [Fact]
        public void SuspendsAHookWhoseAnswerContradictsTheScene() {
            Add<CustomerManager>();
            var hooks = Hooks(typeof(CustomerManager));
            Assert.Equal("CustomerManager.TrySpawnCustomer() declined admission despite a scene change. Hook suspended for this session.", Admit(hooks));
            Assert.Equal("Skipped. CustomerManager.TrySpawnCustomer() did not identify a single visitor earlier this session.", Admit(hooks));
            Add<ShopperSpawner>();
            Add<GameManager>();
            Assert.Equal("ShopperSpawner.SpawnShopper() returned a different object from the new visitor. Hook suspended for this session.", Admit(Hooks(typeof(ShopperSpawner))));
            Assert.Equal("GameManager.SpawnShopper() returned a different object from the new visitor. Hook suspended for this session.", Admit(Hooks(typeof(GameManager))));
            Assert.Null(named);
        }

        /// <summary>
        /// A generic open flag off the shop family.
        /// </summary>
        public class Kiosk : MonoBehaviour {
            public bool IsOpen;
        }

        /// <summary>
        /// A store flag on an abstract type.
        /// </summary>
        public abstract class Outlet : MonoBehaviour {
            public bool IsStoreOpen;
        }

        /// <summary>
        /// A concrete type under the abstract one.
        /// </summary>
        public class Branch : Outlet {
        }

        /// <summary>
        /// A generic open flag on the shop family.
        /// </summary>
        public class Shop : MonoBehaviour {
            public bool IsOpen;
        }

        /// <summary>
        /// A later name that comes first, and an earlier one with underscores, "m_" and another case.
        /// </summary>
        public class Mart : MonoBehaviour {
            public bool __m_isstoreopen;

            public bool IsShopOpen() {
                return true;
            }
        }

        /// <summary>
        /// A checkout-available flag read through a method.
        /// </summary>
        public class CheckoutArea : MonoBehaviour {
            public bool Open;

            public bool HasOpenCheckout() {
                return Open;
            }
        }

        /// <summary>
        /// A queue that is a Behaviour.
        /// </summary>
        public class Lane : MonoBehaviour {
        }

        /// <summary>
        /// A queue that is a plain Component.
        /// </summary>
        public class Spot : Component {
        }

        /// <summary>
        /// Hooks that are passed over beside one that spawns a customer.
        /// </summary>
        public class SpawnManager : MonoBehaviour {
            public static Customer SpawnCustomer() {
                return null;
            }

            public void SpawnNewCustomer(int count) {
            }

            public void SpawnOneCustomer() {
                Add<Customer>();
            }
        }

        /// <summary>
        /// A Try* hook that declines although a customer appeared, beside a plain hook.
        /// </summary>
        public class CustomerManager : MonoBehaviour {
            public bool TrySpawnCustomer() {
                Add<Customer>();
                return false;
            }

            public void SpawnCustomer() {
            }
        }

        /// <summary>
        /// A hook that returns its own GameObject instead of the new customer's.
        /// </summary>
        public class ShopperSpawner : MonoBehaviour {
            public GameObject SpawnShopper() {
                Add<Customer>();
                return gameObject;
            }
        }

        /// <summary>
        /// A hook that returns its own component instead of the new customer.
        /// </summary>
        public class GameManager : MonoBehaviour {
            public Component SpawnShopper() {
                Add<Customer>();
                return this;
            }
        }
    }
}
