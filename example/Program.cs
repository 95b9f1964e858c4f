// Plays the engine and the loader: loads the plugin, builds the game's HUD, bars and items,
// runs frames and prints what the plugin made of the three extra-slots bars.
using System;
using System.Reflection;
using UIReforge;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Order matters: Print walks the bars in this order, and the tests index the bars' saved start
    /// positions by it.
    /// </summary>
    public static readonly string[] BarNames = { "ExtraSlotsAmmoHotBar", "ExtraSlotsFoodHotBar", "ExtraSlotsQuickSlotsHotBar" };
    public static Hud Hud;
    /// <summary>
    /// Makes Start run once per process, so the tests and Main can both call it and share one
    /// world.
    /// </summary>
    static bool started;

    /// <summary>
    /// Valid only after Start has set Hud; reading it before then throws.
    /// </summary>
    public static Transform Root => Hud.m_rootObject.transform;
    /// <summary>
    /// Expects a child named UIReforgePanel directly under the HUD root; OnPanel and Centre measure
    /// against it.
    /// </summary>
    public static RectTransform Panel => (RectTransform)Root.Find("UIReforgePanel");

    public static void Start()
    {
        if (started)
            return;
        started = true;
        // The plugin's object comes first so its Awake binds the config entries and applies the
        // patches before the Hud below is created and runs its own Awake.
        new GameObject("BepInEx_Manager").AddComponent<HudUpdatePlugin>();
        new GameObject("ObjectDB").AddComponent<ObjectDB>();
        // Needed before any frame: a bar refreshes its icons only while a local player exists.
        new GameObject("Player").AddComponent<Player>();
        Hud = new GameObject("Hud").AddComponent<Hud>();
        // The vanilla hotbar gets one equipped club with a 1/1 stack.
        Root.Find("HotKeyBar").GetComponent<HotkeyBar>().m_items.Add(Item("Club", 1, 1, true));
        // The trailing null gives the ammo bar an empty fifth slot, as the tests expect.
        ExtraSlots.AddBars(Hud,
            new[] { Item("ArrowFire", 40, 100, true), Item("ArrowFrost", 12, 100), Item("BoltIron", 20, 100), Item("Stone", 30, 50), null },
            new[] { Item("CookedMeat", 5, 20), Item("Honey", 3, 50) },
            new[] { Item("MeadHealthMinor", 4, 10), Item("Torch", 1, 1, true) });
    }

    /// <summary>
    /// Needs ObjectDB.instance, so Start creates the ObjectDB before the first call. The icon
    /// sprite is named prefab plus "_icon", e.g. Honey_icon, and every call registers one more
    /// object in the database.
    /// </summary>
    public static ItemDrop.ItemData Item(string prefab, int stack, int maxStack, bool equipped = false)
    {
        var drop = new GameObject(prefab).AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_icons = new[] { new Sprite { name = prefab + "_icon" } };
        drop.m_itemData.m_shared.m_maxStackSize = maxStack;
        drop.m_itemData.m_stack = stack;
        drop.m_itemData.m_equipped = equipped;
        ObjectDB.instance.m_items.Add(drop.gameObject);
        return drop.m_itemData;
    }

    // Each active bar's update, then the HUD's.
    public static void Frames(int count = 2)
    {
        for (int frame = 0; frame < count; frame++)
        {
            // Inactive bars are skipped, so a hidden bar gets no update at all.
            foreach (var bar in Hud.m_rootObject.GetComponentsInChildren<HotkeyBar>(false))
                Call(bar, "Update");
            Call(Hud, "Update");
        }
    }

    /// <summary>
    /// Finds only non-public instance methods; a public or missing Update gives null, and Invoke
    /// then throws.
    /// </summary>
    static void Call(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);

    public static Vector2 OnPanel(Vector3 world)
    {
        // Measures from the panel's origin in the panel's own units, e.g. a world offset of (50,
        // 20) at panel scale 0.5 reads (100, 40); this holds only because nothing is rotated.
        var offset = world - Panel.position;
        return new Vector2(offset.x / Panel.lossyScale.x, offset.y / Panel.lossyScale.y);
    }

    public static Vector2 Centre(Transform slot)
    {
        // Throws for a slot without a YggSkin child.
        var skin = (RectTransform)slot.Find("YggSkin");
        return OnPanel(skin.TransformPoint(skin.rect.center));
    }

    static string Shown(Transform parent, string name, Func<Graphic, string> text)
    {
        var graphic = parent.Find(name).GetComponent<Graphic>();
        // Trim drops the trailing space when the text is empty, so bkg prints as just its name;
        // only the part's own active flag counts, not its parents'.
        return graphic.enabled && graphic.gameObject.activeSelf ? (name + " " + text(graphic)).Trim() : "-";
    }

    static void Print(string title)
    {
        Console.WriteLine("== " + title);
        foreach (var name in BarNames)
        {
            var bar = Root.Find(name);
            Console.WriteLine($"{name}: local {bar.localPosition}, on panel {OnPanel(bar.position)}, scale {bar.localScale.x:0.###}");
            foreach (Transform slot in bar)
            {
                var skin = slot.Find("YggSkin");
                // A slot without the skin is printed from its original parts.
                if (skin == null)
                {
                    Console.WriteLine($"  {slot.name} original: {Shown(slot, "bkg", g => "")} {Shown(slot, "icon", g => ((Image)g).sprite.name)}"
                        + $" {Shown(slot, "amount", g => ((TMPro.TMP_Text)g).text)} {Shown(slot, "binding", g => ((TMPro.TMP_Text)g).text)}");
                    continue;
                }
                // Only the original bkg decides whether the originals count as hidden.
                Console.WriteLine($"  {slot.name} at {Centre(slot)}: {Shown(skin, "frame", g => g.color.ToString())} {Shown(skin, "marks", g => "")}"
                    + $" {Shown(skin, "icon", g => ((Image)g).sprite.name)} {Shown(skin.Find("icon"), "tip", g => g.color.ToString())}"
                    + $" {Shown(skin, "binding", g => "key " + ((TMPro.TMP_Text)g).text)} {Shown(skin, "amount", g => ((TMPro.TMP_Text)g).text)}"
                    + $" | originals hidden: {!slot.Find("bkg").GetComponent<Graphic>().enabled}");
            }
        }
    }

    static void Main()
    {
        Start();
        Print("Before the first frame");
        foreach (var style in new[] { HudStyle.Yggdrasil, HudStyle.Chevron, HudStyle.Classic })
        {
            HudUpdatePlugin.Style.Value = style;
            Frames();
            var vanilla = new Vector3[4];
            ((RectTransform)Root.Find("HotKeyBar").Find("slot0").Find("bkg")).GetWorldCorners(vanilla);
            Print($"Style {style} (vanilla hotbar's first slot bottom left on panel {OnPanel(vanilla[0])})");
        }
        // Switching off is followed by the same two frames before printing.
        HudUpdatePlugin.ExtraSlotsLayout.Value = ExtraSlotsLayoutMode.Off;
        Frames();
        Print("Layout Off");
    }
}
