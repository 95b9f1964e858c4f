/*
 * Replaces the look of the ExtraSlots ammo, food and quick-slot HotkeyBars with overlay art and
 * keeps those bars positioned on the HUD panel. AfterUpdateIcons works per bar: it reads the bar's
 * private element list through reflection, builds or reuses an overlay for each slot, and lays the
 * active slots out in one row. AfterHudUpdate works on the whole HUD: it rescales and moves each
 * bar so its leftmost skinned slot lands on a target point. Both share the Skins map, keyed by
 * slot object, and the Bars map of original transforms. A bar that has no skins yet is not moved,
 * so AfterUpdateIcons must run first; RefreshBars forces that when the layout turns on, and
 * RestoreAll undoes everything when it turns off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UIReforge
{
    // Reskins the ExtraSlots ammo, food and quick-use bars and moves them
    // onto the HUD panel; restores the original bars when switched off.
    internal static class ExtraSlotsSkin
    {
        /// <summary>
        /// TryKind matches bar names against these three strings exactly, and RefreshBars and
        /// AfterHudUpdate look them up as direct children of the HUD root.
        /// </summary>
        internal const string AmmoBar = "ExtraSlotsAmmoHotBar";
        internal const string FoodBar = "ExtraSlotsFoodHotBar";
        internal const string QuickBar = "ExtraSlotsQuickSlotsHotBar";
        /// <summary>
        /// Only used to find the vanilla hotbar whose leftmost slot anchors the quick bar.
        /// </summary>
        const string VanillaBar = "HotKeyBar";
        const string SkinName = "YggSkin";

        /// <summary>
        /// Original local position and scale of each moved bar, captured once by Remember so
        /// RestoreAll can put the bar back.
        /// </summary>
        static readonly Dictionary<RectTransform, BarState> Bars = new Dictionary<RectTransform, BarState>();
        /// <summary>
        /// Keyed by the slot's root GameObject; an entry whose overlay has been destroyed is
        /// rebuilt by GetSkin.
        /// </summary>
        static readonly Dictionary<GameObject, ElementSkin> Skins = new Dictionary<GameObject, ElementSkin>();

        /// <summary>
        /// Resolved once; if it is null, RefreshBars's null-conditional Invoke does nothing.
        /// </summary>
        static readonly MethodInfo UpdateIconsMethod =
            AccessTools.Method(typeof(HotkeyBar), "UpdateIcons");
        /// <summary>
        /// Resolved lazily by BindFields; once a bind has failed, goField stays null and that is
        /// what disables the skin.
        /// </summary>
        static FieldInfo elementsField;
        static FieldInfo goField;
        static FieldInfo iconField;
        static FieldInfo amountField;
        static FieldInfo equipedField;
        static FieldInfo usedField;

        /// <summary>
        /// When this is false, AfterHudUpdate restores every bar and AfterUpdateIcons leaves bars
        /// untouched.
        /// </summary>
        internal static bool Active => HudState.Initialized
            && HudState.Panel != null
            && HudUpdatePlugin.ExtraSlotsLayout != null
            && HudUpdatePlugin.ExtraSlotsLayout.Value == ExtraSlotsLayoutMode.Auto;

        /// <summary>
        /// Returns true for every kind, so only Active decides whether a bar is skinned.
        /// </summary>
        static bool Handles(Kind kind)
        {
            return true;
        }

        // Panel positions of the first ammo and food slots.
        static void RowStarts(out Vector2 ammo, out Vector2 food)
        {
            // Chevron and the default style use fixed panel coordinates, while Yggdrasil reads its
            // start points from HudState.
            switch (HudState.ActiveStyle)
            {
                case HudStyle.Chevron:
                    ammo = new Vector2(300f, 185f);
                    food = new Vector2(300f, 25f);
                    break;
                case HudStyle.Yggdrasil:
                    ammo = HudState.YggAmmoStart;
                    food = HudState.YggFoodStart;
                    break;
                default:
                    ammo = new Vector2(377.5f, 166f);
                    food = new Vector2(371.5f, 44f);
                    break;
            }
        }

        /// <summary>
        /// Holds the previous Active value, so RefreshBars runs once on each switch from inactive
        /// to active.
        /// </summary>
        static bool wasActive;

        internal static void RestoreAll()
        {
            // Graphics that Hide disabled are re-enabled before the overlays are destroyed; the
            // null checks cover objects Unity has already destroyed.
            foreach (var skin in Skins.Values)
            {
                foreach (var graphic in skin.Hidden)
                    if (graphic != null)
                        graphic.enabled = true;
                skin.Hidden.Clear();
                if (skin.Skin != null)
                    UnityEngine.Object.Destroy(skin.Skin.gameObject);
            }
            Skins.Clear();

            // Bars that still exist get back the local position and scale recorded before their
            // first move.
            foreach (var state in Bars.Values)
                if (state.Rect != null)
                {
                    state.Rect.localPosition = state.Position;
                    state.Rect.localScale = state.Scale;
                }
            Bars.Clear();
            // Refreshing after the maps are cleared makes the bars redraw with their own graphics;
            // if Active still holds, AfterUpdateIcons rebuilds every skin from scratch during this
            // refresh.
            RefreshBars();
        }

        static void RefreshBars()
        {
            // UpdateIcons is invoked with the local player, so nothing is refreshed until both the
            // HUD and the player exist.
            if (Hud.instance == null || Hud.instance.m_rootObject == null || Player.m_localPlayer == null)
                return;

            foreach (var name in new[] { AmmoBar, FoodBar, QuickBar })
            {
                var child = Hud.instance.m_rootObject.transform.Find(name);
                var bar = child != null ? child.GetComponent<HotkeyBar>() : null;
                if (bar == null)
                    continue;
                // A failure on one bar is logged and the loop moves on to the next bar.
                try { UpdateIconsMethod?.Invoke(bar, new object[] { Player.m_localPlayer }); }
                catch (Exception error) { Debug.LogWarning("[UIReforge] ExtraSlots refresh: " + error.Message); }
            }
        }

        static bool BindFields()
        {
            // After the first attempt the result is cached: success is remembered as goField being
            // non-null. If m_elements itself was not found, elementsField stays null and the
            // lookup repeats on every call.
            if (elementsField != null)
                return goField != null;
            elementsField = AccessTools.Field(typeof(HotkeyBar), "m_elements");
            // The element type is the first generic argument of m_elements' type, so a List<T>
            // yields T; a non-generic field type yields null and binding fails.
            var elementType = elementsField?.FieldType.IsGenericType == true
                ? elementsField.FieldType.GetGenericArguments()[0] : null;
            if (elementType == null)
                return false;
            goField = AccessTools.Field(elementType, "m_go");
            iconField = AccessTools.Field(elementType, "m_icon");
            amountField = AccessTools.Field(elementType, "m_amount");
            equipedField = AccessTools.Field(elementType, "m_equiped");
            usedField = AccessTools.Field(elementType, "m_used");
            // usedField is optional; Dress treats a missing field as "not used", which hides the
            // amount and the icon.
            bool ok = goField != null && iconField != null && amountField != null && equipedField != null;
            if (!ok)
            {
                Debug.LogWarning("[UIReforge] HotkeyBar layout changed, ExtraSlots skin disabled");
                // Clearing goField makes every later call return false at the cache check without
                // retrying.
                goField = null;
            }
            return ok;
        }
        /// <summary>
        /// Maps each icon sprite to the first ObjectDB item that lists it; the map is rebuilt
        /// whenever the item count changes.
        /// </summary>
        static readonly Dictionary<Sprite, ItemDrop.ItemData> ItemsByIcon = new Dictionary<Sprite, ItemDrop.ItemData>();
        /// <summary>
        /// -1 never equals a real count, so the first lookup always builds the map.
        /// </summary>
        static int itemsByIconCount = -1;
        enum Kind { Ammo, Food, Quick }

        /// <summary>
        /// Takes one bar whose icons have just been updated, dresses every slot, then reflows the
        /// active ones into a single row.
        /// </summary>
        internal static void AfterUpdateIcons(HotkeyBar bar)
        {
            // Bars whose name is not one of the three ExtraSlots names are ignored.
            if (bar == null || !TryKind(bar.name, out var kind))
                return;
            if (!Active || !Handles(kind))
                return;
            if (!BindFields())
                return;
            var elements = elementsField.GetValue(bar) as IList;
            if (elements == null)
                return;

            var dressed = new List<ElementSkin>();
            foreach (var data in elements)
            {
                var go = goField.GetValue(data) as GameObject;
                if (go == null)
                    continue;
                var skin = GetSkin(go, kind);
                if (skin == null)
                    continue;
                Dress(skin, data, kind);
                // Inactive slots are still dressed but take no place in the row.
                if (go.activeSelf)
                    dressed.Add(skin);
            }

            // Sort top to bottom, then left to right, and lay the slots
            // out in a single row.
            dressed.Sort((a, b) =>
            {
                var pa = a.Root.transform.localPosition;
                var pb = b.Root.transform.localPosition;
                // Negated so a higher y, meaning higher on screen, sorts first.
                int byRow = -pa.y.CompareTo(pb.y);
                // Slots whose y differs by at most one unit count as one row and are ordered by x.
                // For example, (50, 10.5) comes after (0, 10), and both come before (0, -40).
                return Mathf.Abs(pa.y - pb.y) > 1f ? byRow : pa.x.CompareTo(pb.x);
            });
            // Spacing is in the bar's local units. With 64-wide slots, UnitsPerLocal is 45/64, so
            // food spacing is 55*64/45 ≈ 78.2 and other spacing is 52*64/45 ≈ 74.0. After Move
            // scales the bar by 45/64, these become 55 and 52 panel units.
            float spacing = (kind == Kind.Food ? 55f : 52f) / UnitsPerLocal(dressed);
            for (int index = 0; index < dressed.Count; index++)
                dressed[index].Root.transform.localPosition = new Vector3(index * spacing, 0f, 0f);
        }

        // Ratio of the 45 px slot to the first measurable slot width.
        static float UnitsPerLocal(List<ElementSkin> skins)
        {
            // An empty list, or one with no slot wider than one unit, falls back to 45/64.
            foreach (var skin in skins)
            {
                float width = SlotWidth(skin);
                if (width > 1f)
                    return 45f / width;
            }
            return 45f / 64f;
        }

        static float SlotWidth(ElementSkin skin)
        {
            // Uses the bkg graphic's rect, then the root rect; 64 is used if neither is a
            // RectTransform.
            var rect = skin.Background != null
                ? skin.Background.rectTransform : skin.Root.transform as RectTransform;
            return rect != null ? rect.rect.width : 64f;
        }

        static ElementSkin GetSkin(GameObject go, Kind kind)
        {
            // Unity's overloaded null check also catches an overlay that was destroyed, and a new
            // skin is built in that case.
            if (Skins.TryGetValue(go, out var skin) && skin.Skin != null)
                return skin;

            skin = new ElementSkin { Root = go };
            var bkg = go.transform.Find("bkg");
            skin.Background = bkg != null ? bkg.GetComponent<Graphic>() : null;
            var backgroundRect = skin.Background != null
                ? skin.Background.rectTransform : go.transform as RectTransform;

            skin.Skin = new GameObject(SkinName, typeof(RectTransform)).GetComponent<RectTransform>();
            skin.Skin.SetParent(go.transform, false);
            // The overlay copies the bkg rect so it sits exactly over the slot background; without
            // a separate bkg it stretches over the whole slot.
            if (backgroundRect != null && backgroundRect != go.transform)
            {
                skin.Skin.anchorMin = backgroundRect.anchorMin;
                skin.Skin.anchorMax = backgroundRect.anchorMax;
                skin.Skin.pivot = backgroundRect.pivot;
                skin.Skin.anchoredPosition = backgroundRect.anchoredPosition;
                skin.Skin.sizeDelta = backgroundRect.sizeDelta;
            }
            else
            {
                skin.Skin.anchorMin = Vector2.zero;
                skin.Skin.anchorMax = Vector2.one;
                skin.Skin.offsetMin = skin.Skin.offsetMax = Vector2.zero;
            }
            // Scale the 45 px art to the slot's actual width.
            float artScale = SlotWidthOf(skin.Skin) / 45f;
            skin.Frame = NewImage("frame", skin.Skin, "ygg_slot", Vector2.zero, Vector2.one * 45f * artScale);
            skin.Marks = NewImage("marks", skin.Skin, "ygg_slot_marks", Vector2.zero, Vector2.one * 61f * artScale);
            skin.Icon = NewImage("icon", skin.Skin, null, Vector2.zero, Vector2.one * 24f * artScale);
            skin.Icon.preserveAspect = true;
            // The tip is a child of the icon stretched to its full size, so it follows every later
            // Place of the icon.
            skin.Tip = NewImage("tip", skin.Icon.rectTransform, "ygg_ammo_tip", Vector2.zero, Vector2.zero);
            StretchFull(skin.Tip.rectTransform);

            // Uses the first TextMeshPro text in the slot, inactive ones included, as the font
            // template for both new texts.
            var template = go.GetComponentInChildren<TextMeshProUGUI>(true);
            skin.Binding = NewText("binding", skin.Skin, template, 10f * artScale);
            float foodSize = HudState.ActiveStyle == HudStyle.Chevron ? 11f
                : HudState.ActiveStyle == HudStyle.Yggdrasil ? 10f
                : 14f;
            skin.Amount = NewText("amount", skin.Skin, template,
                (kind == Kind.Food ? foodSize : kind == Kind.Ammo ? 10f : 9f) * artScale);
            // NewText always sets bold, so Chevron food counts are switched back to normal here.
            if (kind == Kind.Food && HudState.ActiveStyle == HudStyle.Chevron)
                skin.Amount.fontStyle = FontStyles.Normal;
            if (kind == Kind.Ammo)
            {
                PlaceText(skin.Binding, new Vector2(-1f, 9.5f) * artScale, new Vector2(44f, 14f) * artScale, TextAlignmentOptions.Center);
                PlaceText(skin.Amount, new Vector2(0f, -10.5f) * artScale, new Vector2(44f, 14f) * artScale, TextAlignmentOptions.Center);
                Place(skin.Icon.rectTransform, new Vector2(0.5f, 0f) * artScale, new Vector2(32f, 5f) * artScale);
            }
            else
            {
                PlaceText(skin.Binding, new Vector2(0.5f, 11.5f) * artScale, new Vector2(44f, 14f) * artScale, TextAlignmentOptions.Center);
                PlaceText(skin.Amount, new Vector2(kind == Kind.Food ? -3f : 1f, -11.5f) * artScale,
                    new Vector2(42f, kind == Kind.Food ? 18f : 12f) * artScale, TextAlignmentOptions.Right);
                Place(skin.Icon.rectTransform, new Vector2(0.5f, -3.5f) * artScale,
                    (kind == Kind.Food ? 21f : 24f) * artScale * Vector2.one);
            }
            // Moved to the last sibling so the overlay draws above the slot's own children.
            skin.Skin.SetAsLastSibling();

            Skins[go] = skin;
            return skin;
        }

        // Width of the skin rectangle, 64 px when it has no size yet.
        static float SlotWidthOf(RectTransform rt)
        {
            float width = rt.rect.width;
            return width > 1f ? width : 64f;
        }

        /// <summary>
        /// Runs on every icon update: it hides the slot's own graphics and copies their state into
        /// the overlay.
        /// </summary>
        static void Dress(ElementSkin skin, object element, Kind kind)
        {
            var icon = iconField.GetValue(element) as Image;
            var amount = amountField.GetValue(element) as TMP_Text;
            var marker = equipedField.GetValue(element) as GameObject;
            bool used = usedField != null && (bool)usedField.GetValue(element);
            // The original binding label is looked up only as a direct child named "binding" of
            // the slot root.
            var bindingOld = skin.Root.transform.Find("binding")?.GetComponent<TMP_Text>();
            // The equipped state is read from the marker's activeSelf before its graphics are
            // hidden; Hide disables components, not objects, so this flag still reflects the
            // game's state.
            bool equipped = marker != null && marker.activeSelf;

            if (marker != null)
                foreach (var graphic in marker.GetComponentsInChildren<Graphic>(true))
                    Hide(skin, graphic);
            Hide(skin, skin.Background);
            Hide(skin, icon);
            Hide(skin, amount);
            Hide(skin, bindingOld);
            // The overlay is reactivated each time, in case it was deactivated since the last
            // update.
            skin.Skin.gameObject.SetActive(true);

            skin.Binding.text = bindingOld != null ? bindingOld.text : "";
            // activeInHierarchy can be tested on the original label even though Hide disabled its
            // component, because hiding leaves the GameObject active.
            skin.Binding.enabled = bindingOld != null && bindingOld.gameObject.activeInHierarchy
                && !string.IsNullOrEmpty(bindingOld.text);
            skin.Amount.text = amount != null ? CountOnly(amount.text) : "";
            skin.Amount.enabled = used && amount != null && amount.gameObject.activeSelf;

            // Unused slots and hidden icons give no sprite, which disables the overlay icon.
            var sprite = used && icon != null && icon.gameObject.activeSelf ? icon.sprite : null;
            var item = sprite != null ? FindItem(sprite) : null;
            bool arrowLike = kind == Kind.Ammo && IsArrowLike(item, sprite);
            skin.Icon.enabled = sprite != null;
            skin.Tip.enabled = false;
            if (sprite != null)
            {
                // Arrow-like ammo swaps to the shared ygg_ammo sprite with a tinted tip; when that
                // sprite is missing, it falls through to the normal icon branch.
                if (arrowLike && HudState.SpritesByName.TryGetValue("ygg_ammo", out var stone))
                {
                    skin.Icon.sprite = stone;
                    skin.Icon.preserveAspect = false;
                    skin.Icon.color = Color.white;
                    // The prefab name is preferred over the sprite name; FindItem fills in a
                    // missing m_dropPrefab when it builds its map.
                    Color? cue = TipColor(item != null && item.m_dropPrefab != null
                        ? item.m_dropPrefab.name : sprite.name);
                    skin.Tip.enabled = cue.HasValue;
                    if (cue.HasValue)
                        skin.Tip.color = cue.Value;
                }
                else
                {
                    // Food may take an icon from HudState.ResolveItemIcon; a null result keeps the
                    // bar's own sprite.
                    var foodIcon = kind == Kind.Food ? HudState.ResolveItemIcon(item, null) : null;
                    skin.Icon.sprite = foodIcon ?? sprite;
                    skin.Icon.preserveAspect = true;
                    skin.Icon.color = icon != null ? icon.color : Color.white;
                }
            }

            bool emptyAmmo = kind == Kind.Ammo && !used;
            // Food and quick slots are always framed. Ammo slots are framed only when equipped or
            // empty. With no loaded sprite, the frame stays off.
            skin.Frame.enabled = (kind != Kind.Ammo || equipped || emptyAmmo)
                && skin.Frame.sprite != null;
            skin.Marks.enabled = kind == Kind.Ammo && equipped && skin.Marks.sprite != null;
            // An equipped food or quick slot gets a blue frame, and the rest of the method is
            // skipped.
            if (kind != Kind.Ammo && equipped && skin.Frame.enabled)
            {
                skin.Frame.color = new Color(0.55f, 0.85f, 1f, 1f);
                return;
            }
            // emptyAmmo already implies ammo, so this reduces to "empty and not equipped". Those
            // slots get a faint grey frame; every other slot gets white.
            skin.Frame.color = (kind != Kind.Ammo || !equipped) && emptyAmmo
                ? new Color(0.7f, 0.7f, 0.7f, 0.35f) : Color.white;
        }

        static string CountOnly(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            // "12/50" gives "12"; a text with no slash, or one starting with a slash such as "/5",
            // is returned unchanged.
            int slash = text.IndexOf('/');
            return slash > 0 ? text.Substring(0, slash).Trim() : text;
        }

        static void Hide(ElementSkin skin, Graphic graphic)
        {
            // A graphic that is already disabled is not recorded, so RestoreAll never turns on
            // something the game itself had turned off.
            if (graphic == null || !graphic.enabled)
                return;
            graphic.enabled = false;
            if (!skin.Hidden.Contains(graphic))
                skin.Hidden.Add(graphic);
        }

        /// <summary>
        /// Restores everything once the layout stops being Active; otherwise it moves the three
        /// bars onto the panel on every call.
        /// </summary>
        internal static void AfterHudUpdate(Hud hud)
        {
            if (hud == null || hud.m_rootObject == null)
                return;

            // Undo the skin as soon as this layout is no longer in use.
            if (!Active)
            {
                wasActive = false;
                if (Bars.Count > 0 || Skins.Count > 0)
                    RestoreAll();
                return;
            }
            // On the switch to active, the bars are forced to redraw so AfterUpdateIcons builds
            // their skins; until then, Place and PlaceQuick find no skin and leave the bars alone.
            if (!wasActive)
            {
                wasActive = true;
                RefreshBars();
            }

            var root = hud.m_rootObject.transform;
            var panelRect = HudState.Panel.transform as RectTransform;
            RowStarts(out var ammoStart, out var foodStart);
            Place(root.Find(AmmoBar) as RectTransform, panelRect, ammoStart);
            Place(root.Find(FoodBar) as RectTransform, panelRect, foodStart);
            PlaceQuick(root.Find(QuickBar) as RectTransform,
                root.Find(VanillaBar) as RectTransform, panelRect);
        }

        /// <summary>
        /// Moves a bar so the centre of its leftmost skinned slot lands on firstSlot, given in
        /// panel-local coordinates.
        /// </summary>
        static void Place(RectTransform bar, RectTransform panel, Vector2 firstSlot)
        {
            // Inactive or unskinned bars are neither recorded nor moved.
            if (bar == null || !bar.gameObject.activeInHierarchy)
                return;
            var skin = FirstSkin(bar);
            if (skin == null)
                return;

            // Remember runs before the first Move, so it captures the bar's own transform.
            Remember(bar);
            float scale = panel.localScale.x;
            var target = panel.TransformPoint(new Vector3(firstSlot.x, firstSlot.y, 0f));
            Move(bar, skin, target, scale);
        }

        static void PlaceQuick(RectTransform bar, RectTransform hotbar, RectTransform panel)
        {
            if (bar == null || !bar.gameObject.activeInHierarchy)
                return;
            var skin = FirstSkin(bar);
            if (skin == null)
                return;

            Remember(bar);
            float scale = panel.localScale.x;
            Vector3 target;
            // The quick bar is anchored to the leftmost active slot background of the vanilla
            // hotbar.
            var vanillaSlot = hotbar != null ? FirstVanillaSlot(hotbar) : null;
            if (vanillaSlot != null)
            {
                var corners = new Vector3[4];
                vanillaSlot.GetWorldCorners(corners);
                // corners[0] is the bottom-left world corner. With panel scale 1 and parent scale
                // 1, the target is 22.5 units right of it and 32.5 units below it.
                float barScale = bar.parent.lossyScale.y;
                target = corners[0] + new Vector3(22.5f * scale * barScale,
                    -32.5f * scale * barScale, 0f);
            }
            else
            {
                // Without a vanilla slot, the target is 60 units above the Yggdrasil ammo start in
                // panel space, whatever the active style.
                target = panel.TransformPoint(new Vector3(HudState.YggAmmoStart.x,
                    HudState.YggAmmoStart.y + 60f, 0f));
            }
            Move(bar, skin, target, scale);
        }

        // Leftmost active slot background of the vanilla hotbar.
        static RectTransform FirstVanillaSlot(RectTransform hotbar)
        {
            RectTransform best = null;
            float minX = float.MaxValue;
            // Only direct children are checked, and slots are compared by world x.
            foreach (Transform child in hotbar)
            {
                if (!child.gameObject.activeSelf)
                    continue;
                var slot = child.Find("bkg") as RectTransform;
                if (slot == null)
                    continue;
                float x = slot.position.x;
                if (x < minX) { minX = x; best = slot; }
            }
            return best;
        }

        /// <summary>
        /// Finds the leftmost active child that has a live skin, by local x; after AfterUpdateIcons
        /// reflows the row, this is the slot at x = 0.
        /// </summary>
        static ElementSkin FirstSkin(RectTransform bar)
        {
            ElementSkin best = null;
            float minX = float.MaxValue;
            foreach (Transform child in bar)
            {
                if (!child.gameObject.activeSelf)
                    continue;
                if (!Skins.TryGetValue(child.gameObject, out var skin) || skin.Skin == null)
                    continue;
                float x = child.localPosition.x;
                if (x < minX) { minX = x; best = skin; }
            }
            return best;
        }

        static void Move(RectTransform bar, ElementSkin first, Vector3 target, float scale)
        {
            float slotWidth = SlotWidthOf(first.Skin);
            // With a 64-wide overlay and panel scale 1, the bar scale becomes 45/64 ≈ 0.70, so
            // each slot shows 45 units wide. Near-equal values are not rewritten, so the scale is
            // not set again on every call.
            float barScale = 45f / slotWidth * scale;
            if (Mathf.Abs(bar.localScale.x - barScale) > 0.0001f)
                bar.localScale = new Vector3(barScale, barScale, 1f);

            // The first slot's centre is measured after scaling, and only the x and y difference
            // is applied, so the bar keeps its z.
            var firstCenter = first.Skin.TransformPoint(first.Skin.rect.center);
            var offset = target - firstCenter;
            if (offset.sqrMagnitude > 0.000001f)
                bar.position += new Vector3(offset.x, offset.y, 0f);
        }

        static void Remember(RectTransform bar)
        {
            if (Bars.ContainsKey(bar))
                return;
            // Only the first state seen is kept, so repeated moves never overwrite the original
            // transform.
            Bars[bar] = new BarState { Rect = bar, Position = bar.localPosition, Scale = bar.localScale };
        }

        static bool TryKind(string barName, out Kind kind)
        {
            // The out parameter must be assigned on every path, including the false one.
            kind = Kind.Ammo;
            switch (barName)
            {
                case AmmoBar:
                    kind = Kind.Ammo;
                    return true;
                case FoodBar:
                    kind = Kind.Food;
                    return true;
                case QuickBar:
                    kind = Kind.Quick;
                    return true;
                default:
                    return false;
            }
        }

        static ItemDrop.ItemData FindItem(Sprite icon)
        {
            var objectDb = ObjectDB.instance;
            if (objectDb == null || objectDb.m_items == null)
                return null;
            // Only a change in the number of items triggers a rebuild.
            if (itemsByIconCount != objectDb.m_items.Count)
            {
                itemsByIconCount = objectDb.m_items.Count;
                ItemsByIcon.Clear();
                foreach (var go in objectDb.m_items)
                {
                    var drop = go != null ? go.GetComponent<ItemDrop>() : null;
                    if (drop?.m_itemData?.m_shared?.m_icons == null)
                        continue;
                    // A missing m_dropPrefab is set to its ObjectDB prefab, so IsArrowLike and
                    // TipColor can read the prefab name later.
                    if (drop.m_itemData.m_dropPrefab == null)
                        drop.m_itemData.m_dropPrefab = go;
                    foreach (var candidate in drop.m_itemData.m_shared.m_icons)
                        if (candidate != null && !ItemsByIcon.ContainsKey(candidate))
                            ItemsByIcon[candidate] = drop.m_itemData;
                }
            }
            return ItemsByIcon.TryGetValue(icon, out var item) ? item : null;
        }

        // Arrows and bolts are recognised by their prefab or sprite name.
        static bool IsArrowLike(ItemDrop.ItemData item, Sprite sprite)
        {
            string name = item != null && item.m_dropPrefab != null
                ? item.m_dropPrefab.name
                : sprite != null ? sprite.name : "";
            // The match is case-insensitive and by substring, so "ArrowFire" and "BoltIron" both
            // count.
            name = name.ToLowerInvariant();
            return name.Contains("arrow") || name.Contains("bolt");
        }

        // Tip tint by the ammo's name. Null leaves the tip hidden.
        static Color? TipColor(string prefab)
        {
            // Tests run in order and the first substring match wins; "ArrowFire" gets the fire
            // tint and "BoltCarapace" gets the carapace tint.
            string name = (prefab ?? "").ToLowerInvariant();
            if (name.Contains("fire"))   return new Color(0.93f, 0.42f, 0.19f);
            if (name.Contains("frost") || name.Contains("ice"))
                                         return new Color(0.55f, 0.85f, 1f);
            if (name.Contains("poison")) return new Color(0.48f, 0.85f, 0.29f);
            if (name.Contains("silver")) return new Color(0.78f, 0.8f, 0.88f);
            if (name.Contains("carapace")) return new Color(0.25f, 0.65f, 0.63f);
            if (name.Contains("charred")) return new Color(0.55f, 0.25f, 0.85f);
            return null;
        }

        /// <summary>
        /// Images are created disabled and ignore raycasts; Dress enables them. A missing sprite
        /// key leaves the sprite null, which keeps Frame and Marks off.
        /// </summary>
        static Image NewImage(string name, Transform parent, string spriteKey, Vector2 pos, Vector2 size)
        {
            var image = new GameObject(name, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            image.transform.SetParent(parent, false);
            Place(image.rectTransform, pos, size);
            if (spriteKey != null && HudState.SpritesByName.TryGetValue(spriteKey, out var sprite))
                image.sprite = sprite;
            image.raycastTarget = false;
            image.enabled = false;
            return image;
        }

        static void Place(RectTransform rt, Vector2 pos, Vector2 size)
        {
            // Centred anchors and pivot make pos an offset from the parent's centre; scale and
            // rotation are reset so a reused transform carries nothing over.
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            rt.localScale = Vector3.one;
            rt.localRotation = Quaternion.identity;
        }

        static void StretchFull(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }

        // Copies the slot's own text, when there is one, so the font matches.
        static TextMeshProUGUI NewText(string name, Transform parent, TextMeshProUGUI template, float size)
        {
            TextMeshProUGUI text;
            if (template != null)
            {
                // The copy's child objects are destroyed, so only the text component itself
                // carries over.
                text = UnityEngine.Object.Instantiate(template, parent, false);
                foreach (Transform child in text.transform)
                    UnityEngine.Object.Destroy(child.gameObject);
            }
            else
            {
                text = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                text.transform.SetParent(parent, false);
            }
            text.name = name;
            // Enabled and activated explicitly because the template may be disabled or inactive.
            text.enabled = true;
            text.gameObject.SetActive(true);
            text.enableAutoSizing = false;
            text.fontSize = size;
            text.fontStyle = FontStyles.Bold;
            text.color = Color.white;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Overflow;
            text.raycastTarget = false;
            text.outlineColor = new Color32(12, 10, 8, 255);
            text.outlineWidth = 0.2f;
            return text;
        }

        static void PlaceText(TextMeshProUGUI text, Vector2 pos, Vector2 size, TextAlignmentOptions align)
        {
            Place(text.rectTransform, pos, size);
            text.alignment = align;
        }

        /// <summary>
        /// A bar's transform as recorded before its first move.
        /// </summary>
        class BarState { public RectTransform Rect; public Vector3 Position; public Vector3 Scale; }
        /// <summary>
        /// One slot's overlay: Root is the game's slot, Skin is the added child holding the new
        /// images and texts, and Background is the slot's bkg graphic.
        /// </summary>
        class ElementSkin
        {
            public GameObject Root;
            public RectTransform Skin;
            public Image Frame;
            public Image Marks;
            public Image Icon;
            public Image Tip;
            public TextMeshProUGUI Binding;
            public TextMeshProUGUI Amount;
            public Graphic Background;
            /// <summary>
            /// The slot's own graphics that Hide disabled, which RestoreAll re-enables.
            /// </summary>
            public readonly List<Graphic> Hidden = new List<Graphic>();
        }
    }
}
