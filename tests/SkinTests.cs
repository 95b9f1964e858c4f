/*
 * xUnit tests of the extra-slots skin on the world Host.Start builds. The static constructor first
 * copies ygg_slot.png to CookedMeat.png in the Icons folder, so the plugin loads a sprite named
 * after that food's prefab. It then starts the host and records each bar's starting local position
 * in Origins. xUnit makes a new instance per test, so the instance constructor also resets the
 * style to Yggdrasil and runs two frames, whatever the previous test changed. Helpers reach a slot
 * by bar and index, and the skin's parts through the slot's YggSkin child.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UIReforge;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The plugin, its patches and the skin's caches live for the whole process, so every test runs
// in this one class on the example's game world, and each starts from the Auto layout.
public class SkinTests
{
    const string Ammo = ExtraSlotsSkin.AmmoBar, Food = ExtraSlotsSkin.FoodBar, Quick = ExtraSlotsSkin.QuickBar;
    static readonly Vector3[] Origins;

    static SkinTests()
    {
        var icons = Path.Combine(AppContext.BaseDirectory, "Icons");
        // Must happen before Host.Start, whose plugin Awake reads the folder; overwriting lets the
        // tests run again.
        File.Copy(Path.Combine(icons, "ygg_slot.png"), Path.Combine(icons, "CookedMeat.png"), true);
        Host.Start();
        // Taken before any frame, while the bars are still where the game put them.
        Origins = Host.BarNames.Select(name => Bar(name).localPosition).ToArray();
    }

    public SkinTests()
    {
        HudUpdatePlugin.ExtraSlotsLayout.Value = ExtraSlotsLayoutMode.Auto;
        HudUpdatePlugin.Style.Value = HudStyle.Yggdrasil;
        Host.Frames();
    }

    static Transform Bar(string name) => Host.Root.Find(name);
    static Transform Slot(string bar, int index) => Bar(bar).Find("slot" + index);
    static Graphic Part(string bar, int index, string name) => Slot(bar, index).Find("YggSkin").Find(name).GetComponent<Graphic>();
    static Graphic Tip(string bar, int index) => Slot(bar, index).Find("YggSkin").Find("icon").Find("tip").GetComponent<Graphic>();
    static string Icon(string bar, int index) => ((Image)Part(bar, index, "icon")).sprite.name;
    static bool Original(Transform slot, string name) => slot.Find(name).GetComponent<Graphic>().enabled;

    static void AssertAt(Vector2 expected, Vector2 actual)
    {
        // Equal to two decimal places.
        Assert.Equal(expected.x, actual.x, 2);
        Assert.Equal(expected.y, actual.y, 2);
    }

    [Fact]
    public void EverySlotIsSkinnedInOneRow()
    {
        foreach (var name in Host.BarNames)
        {
            var slots = Bar(name).Cast<Transform>().ToList();
            for (int index = 0; index < slots.Count; index++)
            {
                Assert.True(slots[index].Find("YggSkin") != null);
                // None of the four original parts may stay enabled.
                Assert.DoesNotContain(new[] { "bkg", "icon", "amount", "binding" }, part => Original(slots[index], part));
                // Every slot shares slot 0's height and steps right by 55 panel units on the food
                // bar, 52 on the others.
                AssertAt(Host.Centre(slots[0]) + new Vector2(index * (name == Food ? 55f : 52f), 0f), Host.Centre(slots[index]));
            }
        }
    }

    [Theory]
    [InlineData(HudStyle.Yggdrasil, 340f, 176f, 340f, 36f)]
    [InlineData(HudStyle.Chevron, 300f, 185f, 300f, 25f)]
    [InlineData(HudStyle.Classic, 377.5f, 166f, 371.5f, 44f)]
    public void FirstSlotsLandOnTheStyleRowStarts(HudStyle style, float ammoX, float ammoY, float foodX, float foodY)
    {
        HudUpdatePlugin.Style.Value = style;
        Host.Frames();
        AssertAt(new Vector2(ammoX, ammoY), Host.Centre(Slot(Ammo, 0)));
        AssertAt(new Vector2(foodX, foodY), Host.Centre(Slot(Food, 0)));
        var corners = new Vector3[4];
        ((RectTransform)Slot("HotKeyBar", 0).Find("bkg")).GetWorldCorners(corners);
        // The quick bar's first centre sits 22.5 right of and 32.5 below the bottom-left corner of
        // the vanilla hotbar's first slot background.
        AssertAt(Host.OnPanel(corners[0]) + new Vector2(22.5f, -32.5f), Host.Centre(Slot(Quick, 0)));
    }

    // The bars were moved in several frames and styles; only their first place counts.
    [Fact]
    public void SwitchingTheLayoutOffRestoresTheBars()
    {
        HudUpdatePlugin.Style.Value = HudStyle.Chevron;
        Host.Frames();
        HudUpdatePlugin.ExtraSlotsLayout.Value = ExtraSlotsLayoutMode.Off;
        // One frame with Off must be enough to restore the first positions, unit scale and
        // original parts.
        Host.Frames(1);
        for (int bar = 0; bar < Host.BarNames.Length; bar++)
        {
            Assert.Equal(Origins[bar], Bar(Host.BarNames[bar]).localPosition);
            Assert.Equal(Vector3.one, Bar(Host.BarNames[bar]).localScale);
            foreach (Transform slot in Bar(Host.BarNames[bar]))
                Assert.True(slot.Find("YggSkin") == null && Original(slot, "bkg") && Original(slot, "icon") && Original(slot, "amount"));
        }
    }

    [Fact]
    public void TheCountKeepsOnlyThePartBeforeTheSlash()
    {
        // Ammo slot 1 holds 12 of 100 frost arrows, so the text 12/100 shows as 12.
        Assert.Equal("12", ((TMP_Text)Part(Ammo, 1, "amount")).text);
        Slot(Ammo, 1).Find("amount").GetComponent<TMP_Text>().text = "/50";
        // Calls the postfix directly, without a frame; with nothing before the slash, the whole
        // text is kept.
        ExtraSlotsSkin.AfterUpdateIcons(Bar(Ammo).GetComponent<HotkeyBar>());
        Assert.Equal("/50", ((TMP_Text)Part(Ammo, 1, "amount")).text);
    }

    [Fact]
    public void ArrowsAndBoltsShareTheStoneWithATintedTip()
    {
        // Fire and frost arrows and the iron bolt all show the ygg_ammo sprite; the two arrows get
        // differently tinted tips, the bolt none, and the stone keeps its own item icon.
        Assert.Equal(("ygg_ammo", new Color(0.93f, 0.42f, 0.19f)), (Icon(Ammo, 0), Tip(Ammo, 0).color));
        Assert.Equal(("ygg_ammo", new Color(0.55f, 0.85f, 1f)), (Icon(Ammo, 1), Tip(Ammo, 1).color));
        Assert.Equal(("ygg_ammo", false), (Icon(Ammo, 2), Tip(Ammo, 2).enabled));
        Assert.Equal(("Stone_icon", false), (Icon(Ammo, 3), Tip(Ammo, 3).enabled));

        var items = Bar(Ammo).GetComponent<HotkeyBar>().m_items;
        var bolt = items[2];
        items[2] = Host.Item("BoltIceFire", 5, 100);
        // One frame with a BoltIceFire in slot 2 gives its tip the fire arrow's colour; the old
        // bolt is put back without a frame, so the check still sees that frame's result.
        Host.Frames(1);
        items[2] = bolt;
        Assert.Equal(new Color(0.93f, 0.42f, 0.19f), Tip(Ammo, 2).color);
    }

    [Fact]
    public void FramesAndTintsFollowTheSlotState()
    {
        // The equipped fire arrow shows a white frame and its marks; the unequipped frost arrow
        // shows no frame.
        Assert.Equal((true, true, Color.white), (Part(Ammo, 0, "frame").enabled, Part(Ammo, 0, "marks").enabled, Part(Ammo, 0, "frame").color));
        Assert.False(Part(Ammo, 1, "frame").enabled);
        // The empty slot shows only a frame tinted (0.7, 0.7, 0.7, 0.35), with no marks, icon or
        // count.
        Assert.Equal((true, false, new Color(0.7f, 0.7f, 0.7f, 0.35f)), (Part(Ammo, 4, "frame").enabled, Part(Ammo, 4, "marks").enabled, Part(Ammo, 4, "frame").color));
        Assert.Equal((false, false), (Part(Ammo, 4, "icon").enabled, Part(Ammo, 4, "amount").enabled));
        Assert.Equal((true, Color.white), (Part(Food, 0, "frame").enabled, Part(Food, 0, "frame").color));
        // Quick slot 1 holds the equipped torch; its frame takes the same colour as the frost
        // arrow's tip.
        Assert.Equal(new Color(0.55f, 0.85f, 1f, 1f), Part(Quick, 1, "frame").color);
    }

    [Fact]
    public void FoodIconOverrideAndItsFallback()
    {
        // The copied CookedMeat.png overrides that food's icon; Honey has no file and keeps its
        // item icon.
        Assert.Equal("CookedMeat", Icon(Food, 0));
        Assert.Equal("Honey_icon", Icon(Food, 1));
    }

    [Fact]
    public void WithoutTheVanillaHotbarTheQuickBarSitsAboveTheAmmoRow()
    {
        var hotbar = Bar("HotKeyBar");
        // For one frame the hotbar can't be found by name; the name comes back before the check,
        // with no frame in between.
        hotbar.name = "elsewhere";
        Host.Frames(1);
        hotbar.name = "HotKeyBar";
        AssertAt(Host.Centre(Slot(Ammo, 0)) + new Vector2(0f, 60f), Host.Centre(Slot(Quick, 0)));
    }

    [Fact]
    public void AHiddenBarIsLeftAlone()
    {
        HudUpdatePlugin.ExtraSlotsLayout.Value = ExtraSlotsLayoutMode.Off;
        Host.Frames(1);
        Bar(Food).gameObject.SetActive(false);
        HudUpdatePlugin.ExtraSlotsLayout.Value = ExtraSlotsLayoutMode.Auto;
        Host.Frames();
        Bar(Food).gameObject.SetActive(true);
        // Origins[1] is the food bar because Host.BarNames lists it second; the bar was hidden
        // during the Auto frames, which skip inactive bars, so it stayed where Off had put it.
        Assert.Equal((Origins[1], Vector3.one), (Bar(Food).localPosition, Bar(Food).localScale));
    }
}
