using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace SYDANIA.Megastore {
    /// <summary>
    /// Finds store, checkout, customer and spawn members by conventional names through reflection.
    /// It then admits at most one new customer per Admit call.
    /// </summary>
    internal sealed class ShopHooks {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
        private readonly List<Probe> store = new List<Probe>();
        private readonly List<Probe> queue = new List<Probe>();
        private readonly List<Register> registers = new List<Register>();
        private readonly List<MethodInfo> spawns = new List<MethodInfo>();
        private readonly List<Type> customers = new List<Type>();
        private readonly HashSet<MethodInfo> incompatible = new HashSet<MethodInfo>();

        internal ShopHooks(IEnumerable<Type> types) {
            // Only concrete MonoBehaviour types are kept, because Active looks them up as scene
            // objects. Null entries in the input are ignored.
            foreach (var c in types.Where(t => t != null && !t.IsAbstract && typeof(MonoBehaviour).IsAssignableFrom(t))) {
                var n = c.Name;
                if (Is(n, "Customer", "CustomerAI", "CustomerAgent", "CustomerController", "CustomerBehaviour", "CustomerBehavior", "CustomerNPC", "Shopper", "ShopperAI")) {
                    customers.Add(c);
                }

                // A shop-family name also makes the type eligible as a spawn-hook owner below.
                var shop = Is(n, "StoreManager", "ShopManager", "MarketManager", "SupermarketManager", "StoreStatus", "StoreStatusManager", "StoreController", "Store", "Shop", "OpenCloseSign", "OpenClosedSign");
                var open = Readable(c, typeof(bool), "IsStoreOpen", "IsShopOpen", "IsMarketOpen", "IsSupermarketOpen", "StoreOpen", "ShopOpen", "MarketOpen");
                // Generic open flags are accepted only on the above owner family.
                if (open == null && shop) {
                    open = Readable(c, typeof(bool), "IsOpen", "Opened", "IsOpened");
                }
                if (open != null) {
                    store.Add(new Probe(c, open));
                }

                var available = Readable(c, typeof(bool), "HasAvailableCheckout", "HasOpenCheckout", "HasActiveCheckout", "HasOpenRegister", "HasAvailableCashRegister", "HasAvailableCheckoutQueue");
                if (available != null) {
                    queue.Add(new Probe(c, available));
                }

                if (Is(n, "CashRegister", "Checkout", "CheckoutCounter", "CashierDesk", "CheckoutRegister", "SelfCheckout", "CashRegisterController", "CheckoutController")) {
                    var registerOpen = Readable(c, typeof(bool), "IsOpen", "IsCheckoutOpen", "IsAvailable", "IsRegisterOpen", "IsActive");
                    var list = Readable(c, null, "CustomerQueue", "CheckoutQueue", "Queue", "QueueManager", "QueuePositions", "QueuePoints", "QueueTransforms", "WaitingCustomers");
                    if (registerOpen != null && list != null) {
                        registers.Add(new Register(c, registerOpen, list));
                    }
                }

                if (shop || Is(n, "CustomerSpawner", "CustomerManager", "CustomerSpawnManager", "CustomerControllerManager", "CustomerGenerator", "CustomerSpawnController", "CustomerSpawnSystem", "CustomerSystem", "CustomerFactory", "NPCManager", "ShopperManager", "ShopperSpawner", "SpawnManager", "GameManager", "GameplayManager")) {
                foreach (var method in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly)) {
                    // Only parameterless instance methods are kept, because Admit invokes them on
                    // a live owner with no arguments.
                    if (!method.IsStatic && !method.IsGenericMethod && method.GetParameters().Length == 0 && Is(method.Name, "TrySpawnCustomer", "SpawnCustomer", "SpawnNewCustomer", "SpawnSingleCustomer", "SpawnOneCustomer", "TrySpawnNewCustomer", "SpawnShopper")) {
                        var result = method.ReturnType;
                        if (result == typeof(void) || result == typeof(bool) || result == typeof(GameObject) || typeof(Component).IsAssignableFrom(result)) {
                                spawns.Add(method);
                            }
                        }
                    }
                }
            }
        }

        internal string Admit(Action<GameObject> mark) {
            // Every active instance of every probed type gets a vote. If none are found, the shop
            // counts as unknown rather than open.
            var open = store.SelectMany(p => p.Values()).ToArray();
            if (open.Length == 0) {
                return "Skipped. No active shop-open binding.";
            }
            if (open.Any(value => !value)) {
                return "Skipped. Shop closed or shop-open readings disagree.";
            }

            var queued = queue.SelectMany(p => p.Values()).ToArray();
            // A single checkout-available flag anywhere outranks the registers. When such flags
            // exist, every active reading must be true. The register check runs only when no such
            // flag was read.
            if (queued.Length != 0 ? !queued.All(a => a) : !registers.Any(r => r.HasQueue())) {
                return "Skipped. No available checkout queue could be confirmed.";
            }

            var choices = spawns.SelectMany(method => Active(method.DeclaringType).Select(owner => new {Method = method, Owner = owner})).ToList();
            // This narrows choices only when every candidate sits on one owner instance. For
            // example, TrySpawnCustomer and SpawnCustomer on the same manager leave just
            // TrySpawnCustomer. Hooks on two different owners stay ambiguous and are skipped
            // below.
            if (choices.Select(x => x.Owner).Distinct().Count() == 1 && choices.Any(x => x.Method.Name.StartsWith("Try"))) {
                choices.RemoveAll(x => !x.Method.Name.StartsWith("Try"));
            }

            if (choices.Count != 1) {
                return "Skipped. Expected one active native customer spawn hook, found " + choices.Count + ".";
            }
            if (customers.Count == 0) {
                return "Skipped. No customer component binding for the viewer name.";
            }

            // This snapshot must be taken before Invoke. Only visitors that appear during the call
            // itself count, so a spawn deferred to a later frame reads as zero new visitors.
            var before = ActiveCustomers();
            var selected = choices[0];
            var label = selected.Method.DeclaringType.Name + "." + selected.Method.Name + "()";
            if (incompatible.Contains(selected.Method)) {
                return "Skipped. " + label + " did not identify a single visitor earlier this session.";
            }
            var result = selected.Method.Invoke(selected.Owner, null);
            var after = ActiveCustomers();
            after.ExceptWith(before);
            // Zero new visitors does not suspend the hook, so a later call can try it again.
            if (after.Count == 0) {
                return "No customer appeared synchronously after " + label + ". No retry.";
            }
            // A single call that adds two or more visitors gives no way to choose which one to
            // name, so the hook is barred for the rest of this instance's life.
            if (after.Count != 1) {
                incompatible.Add(selected.Method);
                return label + " activated multiple customers. Hook suspended for this session.";
            }

            var created = after.Single();

            // Trust validation is intentionally indirect. A Try* method returning true
            // declares acceptance, and any GameObject it returns must be the object
            // that actually changed scene. Reject only contradictory evidence.
            if (result is bool accepted && !accepted) {
                incompatible.Add(selected.Method);
                return label + " declined admission despite a scene change. Hook suspended for this session.";
            }
            // A returned Component is compared through its GameObject.
            var returnedObject = result as GameObject ?? (result as Component)?.gameObject;
            if (returnedObject != null && returnedObject != created) {
                incompatible.Add(selected.Method);
                return label + " returned a different object from the new visitor. Hook suspended for this session.";
            }

            mark(created);
            return "Admitted one named customer via " + label + ".";
        }

        private HashSet<GameObject> ActiveCustomers() {
            return new HashSet<GameObject>(customers.SelectMany(Active).Select(c => c.gameObject));
        }

        private static IEnumerable<Behaviour> Active(Type type) {
            // Disabled components on active objects are filtered out by isActiveAndEnabled.
            return UnityEngine.Object.FindObjectsByType(type, FindObjectsSortMode.None).OfType<Behaviour>().Where(o => o.isActiveAndEnabled);
        }

        private static bool Is(string value, params string[] candidates) {
            return candidates.Contains(value, StringComparer.OrdinalIgnoreCase);
        }

        private static MemberInfo Readable(Type type, Type required, params string[] names) {
            var members = type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            // The names list sets the priority. An earlier name wins over a later one, whatever
            // order the members come back in.
            foreach (var name in names) {
                foreach (var member in members) {
                    // Leading underscores go first, then one "m_" prefix. "__m_isOpen" becomes
                    // "m_isOpen" and then "isOpen", which matches "IsOpen" without regard to case.
                    var clean = member.Name.TrimStart('_');
                    if (clean.StartsWith("m_", StringComparison.Ordinal)) {
                        clean = clean.Substring(2);
                    }
                    if (!clean.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                        continue;
                    }
                    Type value;
                    if (member is PropertyInfo property && property.CanRead && property.GetIndexParameters().Length == 0) {
                        value = property.PropertyType;
                    } else if (member is FieldInfo field) {
                        value = field.FieldType;
                    } else if (member is MethodInfo method && required == typeof(bool) && !method.IsGenericMethod && method.GetParameters().Length == 0) {
                        value = method.ReturnType;
                    } else {
                        continue;
                    }
                    // With no required type, only reference types other than string pass, such as
                    // queue containers, components or arrays. Methods are accepted only for bool
                    // readings.
                    if (required != null && value != required || required == null && (value.IsValueType || value == typeof(string))) {
                        continue;
                    }
                    return member;
                }
            }
            return null;
        }

        private static object Read(MemberInfo member, Behaviour obj) {
            if (member is PropertyInfo property) {
                return property.GetValue(obj);
            }
            if (member is FieldInfo field) {
                return field.GetValue(obj);
            }
            return ((MethodInfo)member).Invoke(obj, null);
        }

        private sealed class Probe {
            private readonly Type type;
            private readonly MemberInfo member;

            internal Probe(Type type, MemberInfo member) {
                this.type = type;
                this.member = member;
            }

            internal IEnumerable<bool> Values() {
                // The cast holds because Readable accepted this member only with a bool type.
                return ShopHooks.Active(type).Select(o => (bool)Read(member, o));
            }
        }

        private sealed class Register {
            private readonly Type type;
            private readonly MemberInfo open;
            private readonly MemberInfo queue;

            internal Register(Type type, MemberInfo open, MemberInfo queue) {
                this.type = type;
                this.open = open;
                this.queue = queue;
            }

            internal bool HasQueue() {
                return ShopHooks.Active(type).Any(o => {
                    // A register counts only when it is open and its queue member is present and
                    // active.
                    if (!(bool)Read(open, o)) {
                        return false;
                    }
                    var value = Read(queue, o);
                    if (value is Behaviour behaviour) return behaviour.isActiveAndEnabled;
                    if (value is Component component) return component != null && component.gameObject.activeInHierarchy;
                    if (value is GameObject gameObject) return gameObject != null && gameObject.activeInHierarchy;
                    return value != null;
                });
            }
        }
    }
}
