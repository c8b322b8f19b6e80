// Plays the game's part: it sets up a small shop, adds the mod's component as the game would and
// admits each viewer named on the command line in turn.
using System;
using System.Collections.Generic;
using SYDANIA.Megastore;
using UnityEngine;

new GameObject("Store").AddComponent<StoreManager>();
new GameObject("Register").AddComponent<CashRegister>();
new GameObject("Spawner").AddComponent<CustomerSpawner>();
var mod = new GameObject("Mod").AddComponent<ShopViewers>();
foreach (var viewer in args) {
    Console.WriteLine(mod.Admit(viewer));
}
foreach (Customer customer in UnityEngine.Object.FindObjectsByType(typeof(Customer), FindObjectsSortMode.None)) {
    Console.WriteLine(customer.gameObject.name);
}

/// <summary>
/// The game's store manager, with its open flag.
/// </summary>
internal sealed class StoreManager : MonoBehaviour {
    public bool IsStoreOpen = true;
}

/// <summary>
/// The game's cash register, open, with its queue.
/// </summary>
internal sealed class CashRegister : MonoBehaviour {
    public bool IsOpen = true;
    public List<Customer> CustomerQueue = new List<Customer>();
}

/// <summary>
/// The game's customer.
/// </summary>
internal sealed class Customer : MonoBehaviour {
}

/// <summary>
/// The game's customer spawner, whose spawn method creates one customer.
/// </summary>
internal sealed class CustomerSpawner : MonoBehaviour {
    public Customer SpawnCustomer() {
        return new GameObject("Customer").AddComponent<Customer>();
    }
}
