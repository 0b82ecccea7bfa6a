/*
 * Checks the plug-in's Launch class through the engine stub. Load sends Awake to a loader object
 * holding Launch. Scene builds a hammer whose build table is passed in, plus the three cost items.
 * Shown lists, slot by slot, the names of each slot's active children. The first test runs the
 * scene's Awake twice and expects the basket added once with its station and costs, then sends
 * OnDestroy and expects a new scene's table to stay empty. The second drives the basket's Start
 * and FixedUpdate and expects slots to fill only once its view is valid, and to clear when an item
 * leaves the inventory.
 */
using System.Linq;
using QuaroVan;
using UnityEngine;
using Xunit;

// The patch is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaroVan.Tests {
    public class LaunchTests {
        static GameObject Load() {
            var loader = new GameObject("BepInEx");
            loader.AddComponent<Launch>();
            loader.SendMessage("Awake");
            return loader;
        }

        static ZNetScene Scene(PieceTable table) {
            var hammer = new GameObject("Hammer");
            hammer.AddComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;
            var scene = new GameObject("_NetScene").AddComponent<ZNetScene>();
            scene.m_prefabs.Add(hammer);
            foreach (var name in new[] { "IronNails", "Wood", "LeatherScraps" }) {
                var item = new GameObject(name);
                item.AddComponent<ItemDrop>();
                scene.m_prefabs.Add(item);
            }
            return scene;
        }

        static string[] Shown(GameObject basket) {
            return basket.transform.Cast<Transform>()
                .Select(slot => string.Join(",", slot.Cast<Transform>().Where(m => m.gameObject.activeSelf).Select(m => m.name)))
                .ToArray();
        }

        [Fact]
        public void LoadRegistersBasketOnceAndUnloadRemovesPatch() {
            var loader = Load();
            Assert.Equal("rockShed", Launch.oreBasket.name);
            Assert.NotNull(Launch.oreBasket.GetComponent<TopStone>());

            var workbench = new GameObject("piece_workbench");
            var station = workbench.AddComponent<CraftingStation>();
            var table = new PieceTable();
            table.m_pieces.Add(workbench);
            var scene = Scene(table);
            scene.gameObject.SendMessage("Awake");
            // Awake is sent twice on purpose: the Assert.Single below only passes if the second
            // call adds no second basket.
            scene.gameObject.SendMessage("Awake");

            var piece = Launch.oreBasket.GetComponent<Piece>();
            Assert.Same(station, piece.m_craftingStation);
            Assert.Equal(new[] { "50 IronNails True", "20 Wood True", "20 LeatherScraps True" },
                piece.m_resources.Select(r => $"{r.m_amount} {r.m_resItem.name} {r.m_recover}"));
            Assert.Single(table.m_pieces, Launch.oreBasket);
            Assert.Contains(Launch.oreBasket, scene.m_prefabs);

            loader.SendMessage("OnDestroy");
            var untouched = new PieceTable();
            // A fresh table and scene, built after OnDestroy. The table staying empty shows the
            // scene's Awake no longer adds the basket.
            Scene(untouched).gameObject.SendMessage("Awake");
            Assert.Empty(untouched.m_pieces);
        }

        [Fact]
        public void BasketShowsItsItemsOnceTheViewIsValid() {
            var loader = Load();
            var basket = Launch.oreBasket;
            basket.SendMessage("Start");
            var items = new Inventory();
            foreach (var name in new[] { "Stone", "CopperOre", "Wood" }) {
                items.GetAllItems().Add(new ItemDrop.ItemData { m_dropPrefab = new GameObject(name) });
            }
            basket.GetComponent<Container>().m_inventory = items;

            basket.SendMessage("FixedUpdate");
            // All slots stay empty while m_valid is false, even though the inventory is already
            // set.
            Assert.Equal(new[] { "", "", "" }, Shown(basket));

            basket.GetComponent<ZNetView>().m_valid = true;
            basket.SendMessage("FixedUpdate");
            // After the view turns valid, CopperOre and Stone each show in a slot and the first
            // slot shows nothing. Wood, the third item, shows in no slot.
            Assert.Equal(new[] { "", "CopperOre", "Stone" }, Shown(basket));

            // Removing Stone at index 0 must hide its model again on the next FixedUpdate, so
            // models are turned off as well as on.
            items.GetAllItems().RemoveAt(0);
            basket.SendMessage("FixedUpdate");
            Assert.Equal(new[] { "", "CopperOre", "" }, Shown(basket));
            loader.SendMessage("OnDestroy");
        }
    }
}
