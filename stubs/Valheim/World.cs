// Stand-in for the game Valheim (assembly_valheim): items and inventory, the network objects (ZNet, ZNetScene,
// ZNetView, ZRoutedRpc with this process as the only peer), the camera, the player controller and the UI checks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            None,
            Material,
            Utility = 18,
            Trinket = 24
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
        }

        public SharedData m_shared = new SharedData();
        public int m_quality = 1;
        public float m_durability = 100f;
        public bool m_equipped;
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public void AddItem(ItemDrop.ItemData item) => m_inventory.Add(item);
    public void RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);
    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.Where(i => i.m_equipped).ToList();
}

// A crafting recipe; stations and resources by prefab name.
public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public string m_craftingStation;
    public string m_repairStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = Array.Empty<Piece.Requirement>();
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public string m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }
}

public class ZNet : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        ZRoutedRpc.instance = new ZRoutedRpc();
    }
}

public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public readonly List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p.name == name);

    public void Destroy(GameObject go) => UnityEngine.Object.Destroy(go);
}

// Routed RPCs by name; this process is the only peer, so Everybody and its own id both reach its handlers.
public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    private readonly long m_id = 1L;
    private readonly Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    public void Register<T1, T2, T3>(string name, Action<long, T1, T2, T3> f) => m_functions.Add(name.GetStableHashCode(), f);

    public void Register<T1, T2, T3, T4, T5, T6>(string name, Action<long, T1, T2, T3, T4, T5, T6> f) => m_functions.Add(name.GetStableHashCode(), f);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        Debug.Log("routed RPC " + methodName + " to " + (targetPeerID == Everybody ? "everybody" : targetPeerID.ToString()));
        // Calls are only delivered locally: a target that is neither Everybody nor this peer's id
        // is logged and dropped, and nothing is sent to other peers as the game does.
        if ((targetPeerID == Everybody || targetPeerID == m_id) && m_functions.TryGetValue(methodName.GetStableHashCode(), out Delegate f))
        {
            f.DynamicInvoke(new object[] { m_id }.Concat(parameters).ToArray());
        }
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;

    private void LateUpdate() => UpdateMouseCapture();

    // In play the camera keeps the cursor locked and hidden.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        // Locks and hides the cursor every frame unconditionally; the game's camera frees the
        // cursor while menus or text input are open.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}

// Feeds the mouse movement to the local player's look.
public class PlayerController : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        Player.m_localPlayer?.SetMouseLook(new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")));
    }
}

public class TextInput : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class Console : MonoBehaviour
{
    /// <summary>
    /// This stub's Console, Menu, InventoryGui and Minimap always report closed, unlike the game,
    /// which reports whether each is open.
    /// </summary>
    public static bool IsVisible() => false;
}

public class Menu : MonoBehaviour
{
    public static bool IsVisible() => false;
}

public class InventoryGui : MonoBehaviour
{
    public static bool IsVisible() => false;
}

public class Minimap : MonoBehaviour
{
    public static bool IsOpen() => false;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;

    public bool HasFocus() => false;
}
