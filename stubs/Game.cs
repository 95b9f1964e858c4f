// Stand-in for the game's own types that the plugin reads: the HUD, the local player, the hotkey
// bars, the item database and items. Only what the plugin touches, doing its part for real.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;

    void Awake()
    {
        instance = this;
        m_rootObject = new GameObject("hudroot", typeof(RectTransform));
        m_rootObject.transform.SetParent(transform, false);
        ((RectTransform)m_rootObject.transform).sizeDelta = new Vector2(1920f, 1080f);
        HotkeyBar.Create(m_rootObject.transform, "HotKeyBar", new Vector2(-900f, 480f));
    }

    /// <summary>
    /// Empty in this stub, while the game's HUD refreshes its elements here every frame.
    /// </summary>
    void Update()
    {
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    void Awake() => m_localPlayer = this;
}

// Shows its items one slot each, from left to right; a null item is an empty slot.
public class HotkeyBar : MonoBehaviour
{
    public List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();
    public float m_elementSpace = 70f;
    List<ElementData> m_elements = new List<ElementData>();

    class ElementData
    {
        public GameObject m_go;
        public Image m_icon;
        public TMP_Text m_amount;
        public GameObject m_equiped;
        public bool m_used;
    }

    internal static HotkeyBar Create(Transform parent, string name, Vector2 position)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(HotkeyBar));
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).anchoredPosition = position;
        return go.GetComponent<HotkeyBar>();
    }

    void Update()
    {
        if (Player.m_localPlayer != null)
            UpdateIcons(Player.m_localPlayer);
    }

    /// <summary>
    /// The player argument is ignored and the items come from m_items, whereas the game's bar reads
    /// the bound items from the player's inventory.
    /// </summary>
    void UpdateIcons(Player player)
    {
        for (int index = m_elements.Count; index < m_items.Count; index++)
            m_elements.Add(NewElement(index));
        for (int index = 0; index < m_elements.Count; index++)
        {
            var element = m_elements[index];
            var item = index < m_items.Count ? m_items[index] : null;
            ((RectTransform)element.m_go.transform).anchoredPosition = new Vector2(index * m_elementSpace, 0f);
            element.m_used = item != null;
            element.m_icon.gameObject.SetActive(item != null);
            element.m_amount.gameObject.SetActive(item != null && item.m_shared.m_maxStackSize > 1);
            element.m_equiped.SetActive(item != null && item.m_equipped);
            if (item == null)
                continue;
            element.m_icon.sprite = item.m_shared.m_icons[0];
            element.m_amount.text = item.m_stack + "/" + item.m_shared.m_maxStackSize;
        }
    }

    ElementData NewElement(int index)
    {
        var go = new GameObject("slot" + index, typeof(RectTransform));
        go.transform.SetParent(transform, false);
        NewGraphic<Image>(go, "bkg", 64f);
        var element = new ElementData
        {
            m_go = go,
            m_icon = NewGraphic<Image>(go, "icon", 32f),
            m_amount = NewGraphic<TextMeshProUGUI>(go, "amount", 60f),
        };
        NewGraphic<TextMeshProUGUI>(go, "binding", 60f).text = (index + 1).ToString();
        element.m_equiped = NewGraphic<Image>(go, "equiped", 64f).gameObject;
        return element;
    }

    static T NewGraphic<T>(GameObject slot, string name, float size) where T : Graphic
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(T));
        go.transform.SetParent(slot.transform, false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(size, size);
        return go.GetComponent<T>();
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    void Awake() => instance = this;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public GameObject m_dropPrefab;
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public bool m_equipped;

        public class SharedData
        {
            public Sprite[] m_icons;
            public int m_maxStackSize = 1;
        }
    }
}
