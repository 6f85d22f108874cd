/*
 * Detects whether the AncientScepter plugin is loaded and, if so, registers the scepter skill
 * variant for this body's special slot. The detection result is cached after its first read.
 */
using AncientScepter;
using BepInEx.Bootstrap;
using R2API;
using RoR2;
using RoR2.Skills;

namespace PlayableDevastator
{
    public static class ModCompat
    {
        private static bool? emoteEnabled;
        private static bool? skillsEnabled;
        private static bool? ancientEnabled;
        public static bool AncientScepterEnabled
        {
            get
            {
                // The nullable field holds the lookup result, so the plugin table is searched only
                // once.
                if (ancientEnabled == null)
                {
                    ancientEnabled = Chainloader.PluginInfos.ContainsKey("com.DestroyedClone.AncientScepter");
                }
                return (bool)ancientEnabled;
            }
        }
        /// <summary>
        /// Call only when AncientScepterEnabled is true, since this touches AncientScepter types.
        /// </summary>
        public static void AddScepterSupport()
        {
            ItemBase<AncientScepterItem>.instance.RegisterScepterSkill(MainPlugin.scepterOverrideDef, "「Vօid Devastator』Body", SkillSlot.Special, 0);
        }
    }
}
