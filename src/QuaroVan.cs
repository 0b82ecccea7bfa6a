/*
 * Adds a custom buildable storage piece from an embedded asset bundle and shows its contents as
 * models on shelf slots. At startup the plugin loads the bundle, takes the prefab, attaches
 * TopStone, and then applies its Harmony patches. When ZNetScene wakes, the patch gives the prefab
 * a workbench requirement and a material cost, registers it as a network prefab, and puts it in
 * the Hammer's build table. Each placed copy's TopStone then redraws its slot models from the
 * container inventory on every physics tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace QuaroVan {
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Launch : BaseUnityPlugin {
        public const string PluginGUID = "brivovel.beldevio.QuaroVan";
        public const string PluginName = "QuaroVan";
        public const string PluginVersion = "1.0.1";
        /// <summary>
        /// Keyed by PluginGUID, so UnpatchSelf in OnDestroy removes only this plugin's patches.
        /// </summary>
        private readonly Harmony harmony = new Harmony(PluginGUID);

        private static AssetBundle assetBundle;
        public static GameObject oreBasket;

        private void Awake() {
            init();
        }

        private void init() {
            LoadAllAssetBundles();
            // The bundle must load before patching, because the ZNetScene prefix reads oreBasket
            // and would throw if it were still null.
            harmony.PatchAll();
        }

        private void OnDestroy() {
            harmony.UnpatchSelf();
        }


        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        public static class ZNetScene_Awake_Patch {
            /// <summary>
            /// As a Harmony prefix this runs before the original Awake, so the prefab is already in
            /// m_prefabs when the scene processes that list.
            /// </summary>
            public static void Prefix(ZNetScene __instance) {
                if (__instance == null)
                    return;
                var hammer = __instance.m_prefabs.Find(x => x.name == "Hammer");
                ItemDrop hammerItemDrop = hammer.GetComponent<ItemDrop>();
                PieceTable hammerPieceTable = hammerItemDrop.m_itemData.m_shared.m_buildPieces;
                var shelf = oreBasket.GetComponent<Piece>();

                if (hammerPieceTable == null) { Debug.Log("Cant load piece table"); }

                // Takes the CraftingStation from the Hammer's own workbench piece, so the basket
                // can only be built near a workbench.
                shelf.m_craftingStation = hammerPieceTable.m_pieces
                    .Find(x => x.name == "piece_workbench")
                    .GetComponent<CraftingStation>();

                // The cost is 50 IronNails, 20 Wood and 20 LeatherScraps. m_recover is set on each
                // one, so the materials come back when the piece is removed.
                List<Piece.Requirement> reqs = new List<Piece.Requirement>();
                Piece.Requirement req1 = new Piece.Requirement();
                req1.m_amount = 50;
                req1.m_recover = true;
                req1.m_resItem = __instance.m_prefabs.Find(x => x.name == "IronNails").GetComponent<ItemDrop>();

                Piece.Requirement req2 = new Piece.Requirement();
                req2.m_amount = 20;
                req2.m_recover = true;
                req2.m_resItem = __instance.m_prefabs.Find(x => x.name == "Wood").GetComponent<ItemDrop>();

                Piece.Requirement req3 = new Piece.Requirement();
                req3.m_amount = 20;
                req3.m_recover = true;
                req3.m_resItem = __instance.m_prefabs.Find(x => x.name == "LeatherScraps").GetComponent<ItemDrop>();
                reqs.Add(req1);
                reqs.Add(req2);
                reqs.Add(req3);

                shelf.m_resources = reqs.ToArray();

                // The name check keeps a second scene Awake from adding the piece to the Hammer
                // table twice.
                var found = hammerPieceTable.m_pieces.Find(x => x.name == oreBasket.name);

                __instance.m_prefabs.Add(oreBasket);
                if (found == null) {
                    hammerPieceTable.m_pieces.Add(oreBasket);
                }
            }
        }

        public static void LoadAllAssetBundles() {
            assetBundle = GetAssetBundleFromResources("topstone");

            LoadPrefabs(assetBundle);
        }

        private static void LoadPrefabs(AssetBundle assetBundle) {
            oreBasket = assetBundle.LoadAsset<GameObject>("Assets/CustomItems/FoodBarrell/rockShed.prefab");
            // TopStone goes on the prefab itself, so every copy the game spawns from it gets the
            // display behaviour.
            oreBasket.AddComponent<TopStone>();
        }

        public static AssetBundle GetAssetBundleFromResources(string filename) {
            var execAssembly = Assembly.GetExecutingAssembly();
            // Single throws unless exactly one embedded resource name ends with the given
            // filename.
            var resourceName = execAssembly.GetManifestResourceNames()
                .Single(str => str.EndsWith(filename));

            // The stream is disposed once LoadFromStream returns, so the bundle is fully read
            // inside the using block.
            using (var stream = execAssembly.GetManifestResourceStream(resourceName)) {
                return AssetBundle.LoadFromStream(stream);
            }
        }
    }

    [Serializable]
    public class TopStone : MonoBehaviour {
        public Container container;
        public Piece piece;
        public ZNetView znet;
        public Inventory inventory;
        public int prevAmount = 0;
        public List<GameObject> shelfSlots = new List<GameObject>();
        /// <summary>
        /// One entry per slot index holds the model currently shown there. It is sized for at most
        /// 24 slots.
        /// </summary>
        public GameObject[] activeModels = new GameObject[24];

        void Start() {
            piece = gameObject.GetComponent<Piece>();
            znet = gameObject.GetComponent<ZNetView>();
            container = gameObject.GetComponent<Container>();
            if (container == null) {
                Debug.Log("container  NOT found");

            } else {
                // Only direct children named "slot" are collected, in hierarchy order, and that
                // order sets the slot index.
                foreach (Transform t in transform) {
                    if (t.name == "slot") {
                        shelfSlots.Add(t.gameObject);
                    }
                }
                inventory = container.m_inventory;
            }
        }

        void FixedUpdate() {
            if (container == null)
                return;
            if (znet.IsValid()) {
                if (inventory == null) {
                    inventory = container.m_inventory;
                }
                if (inventory != null) {
                    List<ItemDrop.ItemData> items = inventory.GetAllItems();
                    var count = items.Count;
                    // Every model shown on the last tick is hidden first, so items that were taken
                    // out leave no model behind.
                    for (var i = 0; i < activeModels.Length; i++) {
                        if (activeModels[i] != null) {
                            activeModels[i].SetActive(false);
                            activeModels[i] = null;
                        }
                    }
                    if (count > 0) {
                        int v = 1;
                        foreach (var item in items) {
                            // Items fill the slots in reverse. With 3 items the first goes to slot
                            // 2 and the last to slot 0. There must be at least as many slot
                            // children as items, or the shelfSlots index goes out of range.
                            int index = count - v;
                            checkSlot(shelfSlots[index], item.m_dropPrefab.name, index);
                            v++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the child of the slot named after the item's drop prefab, shows it, and records it
        /// in activeModels. Items with no matching child leave the slot empty.
        /// </summary>
        void checkSlot(GameObject slot, string name, int index) {
            //if model already displayed, return
            if (activeModels[index] != null && activeModels[index].name == name) {

                return;
            }

            //check if the slot has that model
            Transform trans = slot.transform.Find(name);

            //if slot is empty, return
            if (trans == null) {

                if (activeModels[index] != null) { // Clear previous if slot is empty
                    activeModels[index].SetActive(false);
                    activeModels[index] = null;
                }
                return;
            }

            if (activeModels[index] != null) {
                activeModels[index].SetActive(false);
            }
            // The previous model was hidden just above, so only one model per slot is ever active.
            activeModels[index] = trans.gameObject;
            activeModels[index].SetActive(true);
        }
    }
}
