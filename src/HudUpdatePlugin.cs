/*
 * Binds two config entries on Awake, kept in static fields the rest of the code reads. It then
 * loads every PNG in an Icons folder next to the plugin's assembly into HudState.SpritesByName,
 * keyed by file name, and applies this assembly's Harmony patches. The three postfixes hand the
 * HUD to HudState.CreatePanel after Hud.Awake, and run ExtraSlotsSkin after each Hud.Update and
 * HotkeyBar.UpdateIcons.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace UIReforge
{
    public enum ExtraSlotsLayoutMode { Auto, Off }

    public enum HudStyle { Yggdrasil, Chevron, Classic }

    [BepInPlugin("uireforge", "UIReforge", "1.0.0")]
    public class HudUpdatePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static so the patches and the host can read and set them; null until this plugin's Awake
        /// has run.
        /// </summary>
        public static ConfigEntry<ExtraSlotsLayoutMode> ExtraSlotsLayout;
        public static ConfigEntry<HudStyle> Style;

        void Awake()
        {
            ExtraSlotsLayout = Config.Bind("ExtraSlots", "Layout", ExtraSlotsLayoutMode.Auto,
                "Auto moves the extra-slots bars onto the HUD panel; Off leaves them as the game has them.");
            Style = Config.Bind("HUD", "Style", HudStyle.Yggdrasil, "Look of the HUD panel.");
            // The skin's art by its file name; any other image overrides the icon of the food
            // whose prefab it is named after.
            var art = Path.Combine(Path.GetDirectoryName(typeof(HudUpdatePlugin).Assembly.Location), "Icons");
            // A missing Icons folder throws here, before the patches below are applied.
            foreach (var file in Directory.GetFiles(art, "*.png"))
            {
                // The 2 by 2 size is only a start; LoadImage replaces it with the image's own
                // size.
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                var sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprite.name = Path.GetFileNameWithoutExtension(file);
                // A later file with the same name replaces the earlier sprite.
                HudState.SpritesByName[sprite.name] = sprite;
            }
            new Harmony("uireforge").PatchAll();
        }
    }

    [HarmonyPatch(typeof(Hud), "Awake")]
    internal static class HudAwakePatch
    {
        static void Postfix(Hud __instance) => HudState.CreatePanel(__instance);
    }

    [HarmonyPatch(typeof(Hud), "Update")]
    internal static class HudUpdatePatch
    {
        static void Postfix(Hud __instance) => ExtraSlotsSkin.AfterHudUpdate(__instance);
    }

    [HarmonyPatch(typeof(HotkeyBar), "UpdateIcons")]
    internal static class UpdateIconsPatch
    {
        static void Postfix(HotkeyBar __instance) => ExtraSlotsSkin.AfterUpdateIcons(__instance);
    }
}
