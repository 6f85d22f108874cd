/*
 * Stand-in for the game's generated hooks (On.RoR2.HealthComponent): a hook added to TakeDamage runs around the game's
 * own step, the last one added outermost, and calls orig to go on.
 */
namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        public static event hook_TakeDamage TakeDamage;

        internal static void RunTakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo)
        {
            orig_TakeDamage orig = (component, info) => component.TakeDamageStep(info);
            foreach (hook_TakeDamage hook in TakeDamage?.GetInvocationList() ?? new System.Delegate[0])
            {
                orig_TakeDamage next = orig;
                orig = (component, info) => hook(next, component, info);
            }
            orig(self, damageInfo);
        }
    }
}
