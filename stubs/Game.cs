// Stand-in for the game's own types: only the members that the plug-in and the start use.
using System.Collections.Generic;
using UnityEngine;

public class ZNetScene : MonoBehaviour {
    public List<GameObject> m_prefabs = new List<GameObject>();

    // The plug-in's patch runs before it.
    private void Awake() {
    }
}

public class ZNetView : MonoBehaviour {
    // Set by the host when it places the piece.
    public bool m_valid;

    public bool IsValid() {
        return m_valid;
    }
}

public class ItemDrop : MonoBehaviour {
    public ItemData m_itemData = new ItemData();

    public class ItemData {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
    }

    public class SharedData {
        public PieceTable m_buildPieces;
    }
}

public class PieceTable {
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour {
}

public class Piece : MonoBehaviour {
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources;

    public class Requirement {
        public ItemDrop m_resItem;
        public int m_amount;
        public bool m_recover;
    }
}

public class Container : MonoBehaviour {
    // Null until the host sets it.
    public Inventory m_inventory;
}

public class Inventory {
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() {
        return m_inventory;
    }
}
