// The start: does the mod loader's, the engine's and the game's part for the plug-in, no more.
using System;
using System.Linq;
using UnityEngine;

namespace QuaroVan {
    public static class Program {
        static GameObject Item(string name) {
            var prefab = new GameObject(name);
            // Each item's data points back to its own prefab, so code holding only the item data
            // can still reach the object and its name.
            prefab.AddComponent<ItemDrop>().m_itemData.m_dropPrefab = prefab;
            return prefab;
        }

        public static void Main(string[] args) {
            var loader = new GameObject("BepInEx");
            loader.AddComponent<Launch>();
            loader.SendMessage("Awake");

            var workbench = new GameObject("piece_workbench");
            workbench.AddComponent<CraftingStation>();
            var table = new PieceTable();
            table.m_pieces.Add(workbench);
            var hammer = Item("Hammer");
            hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;
            // Each command-line word becomes an item prefab; the same objects go into the scene
            // and, later, into the basket's inventory.
            var items = args.Select(Item).ToList();
            var scene = new GameObject("_NetScene").AddComponent<ZNetScene>();
            scene.m_prefabs.Add(hammer);
            scene.m_prefabs.AddRange(new[] { "IronNails", "Wood", "LeatherScraps" }.Select(Item));
            scene.m_prefabs.AddRange(items);
            // SendMessage runs every component's Awake, private ones too. The hammer's table must
            // be filled by then, since the piece is looked up in it next.
            scene.gameObject.SendMessage("Awake");

            // Find gives null if no piece named rockShed was added, and the next line would then
            // throw.
            var basket = table.m_pieces.Find(x => x.name == "rockShed");
            var piece = basket.GetComponent<Piece>();
            Console.WriteLine($"{basket.name} at {piece.m_craftingStation.name}, costing:");
            foreach (var req in piece.m_resources) {
                Console.WriteLine($"  {req.m_amount} {req.m_resItem.name}" + (req.m_recover ? ", given back" : ""));
            }

            // The view must be valid before FixedUpdate; the tests show every slot stays empty
            // while it is not.
            basket.GetComponent<ZNetView>().m_valid = true;
            basket.SendMessage("Start");
            var inventory = new Inventory();
            inventory.GetAllItems().AddRange(items.Select(x => x.GetComponent<ItemDrop>().m_itemData));
            basket.GetComponent<Container>().m_inventory = inventory;
            basket.SendMessage("FixedUpdate");
            var index = 0;
            // Each child of the basket is a slot, and each slot's children are models. Only active
            // models are printed, so an empty slot prints nothing after the colon.
            foreach (Transform slot in basket.transform) {
                var shown = slot.Cast<Transform>().Where(x => x.gameObject.activeSelf).Select(x => x.name);
                Console.WriteLine($"slot {index++}: {string.Join(", ", shown)}");
            }

            loader.SendMessage("OnDestroy");
        }
    }
}
