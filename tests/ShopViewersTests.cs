using System.Linq;
using UnityEngine;
using Xunit;

namespace SYDANIA.Megastore.Tests {
    /// <summary>
    /// One test a job, through the mod's component as the example joins it.
    /// </summary>
    public class ShopViewersTests : Scene {
        private readonly StoreManager store;
        private readonly CustomerSpawner spawner;

        public ShopViewersTests() {
            store = Add<StoreManager>();
            Add<CashRegister>();
            spawner = Add<CustomerSpawner>();
        }

        private static string[] Names() {
            return UnityEngine.Object.FindObjectsByType(typeof(Customer), FindObjectsSortMode.None).Select(c => ((Customer)c).gameObject.name).ToArray();
        }

        [Fact]
        public void FindsTheShopAndAdmitsEachViewerAsTheirOwnCustomer() {
            var mod = Add<ShopViewers>();
            Assert.Equal("Admitted one named customer via CustomerSpawner.SpawnCustomer().", mod.Admit("alice"));
            Assert.Equal("Admitted one named customer via CustomerSpawner.SpawnCustomer().", mod.Admit("bob"));
            Assert.Equal(new[] { "alice", "bob" }, Names());
        }

        [Fact]
        public void RefusesAClosedShopAndSpawnsNothing() {
            store.IsStoreOpen = false;
            Assert.Equal("Skipped. Shop closed or shop-open readings disagree.", Add<ShopViewers>().Admit("alice"));
            Assert.Empty(Names());
        }

        [Fact]
        public void SuspendsAHookThatSpawnsSeveralForTheLifeOfTheComponent() {
            spawner.Count = 2;
            var mod = Add<ShopViewers>();
            Assert.Equal("CustomerSpawner.SpawnCustomer() activated multiple customers. Hook suspended for this session.", mod.Admit("alice"));
            spawner.Count = 1;
            Assert.Equal("Skipped. CustomerSpawner.SpawnCustomer() did not identify a single visitor earlier this session.", mod.Admit("bob"));
            Assert.Equal(new[] { "Customer", "Customer" }, Names());
        }
    }
}
