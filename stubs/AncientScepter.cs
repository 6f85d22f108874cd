/*
 * Small working replacement for the AncientScepter plug-in (GUID com.DestroyedClone.AncientScepter): its plug-in makes
 * the item, RegisterScepterSkill keeps a replacement skill for a body that the game's content holds, and GiveTo, the
 * host's side, gives a body the scepter, so that each registered slot takes its replacement.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;

namespace AncientScepter
{
    [BepInPlugin("com.DestroyedClone.AncientScepter", "StandaloneAncientScepter", "1.0.0")]
    public class AncientScepterMain : BaseUnityPlugin
    {
        private void Awake()
        {
            ItemBase<AncientScepterItem>.instance = new AncientScepterItem();
        }
    }

    public abstract class ItemBase<T> where T : ItemBase<T>
    {
        public static T instance;
    }

    public class AncientScepterItem : ItemBase<AncientScepterItem>
    {
        private class ScepterReplacer
        {
            public string bodyName;
            public SkillSlot slotIndex;
            public int variantIndex;
            public SkillDef replacementDef;
        }

        private readonly List<ScepterReplacer> scepterReplacers = new List<ScepterReplacer>();

        public bool RegisterScepterSkill(SkillDef replacingDef, string targetBodyName, SkillSlot targetSlot, int targetVariant)
        {
            if (!ContentManager.bodyPrefabs.Any(b => b.name == targetBodyName))
            {
                return false;
            }
            scepterReplacers.Add(new ScepterReplacer { bodyName = targetBodyName, slotIndex = targetSlot, variantIndex = targetVariant, replacementDef = replacingDef });
            return true;
        }

        public void GiveTo(CharacterBody body)
        {
            SkillLocator skillLocator = body.GetComponent<SkillLocator>();
            foreach (ScepterReplacer replacer in scepterReplacers.Where(r => body.name.Replace("(Clone)", "") == r.bodyName))
            {
                GenericSkill slot = new[] { skillLocator.primary, skillLocator.secondary, skillLocator.utility, skillLocator.special }[(int)replacer.slotIndex];
                if (slot.skillDef == slot.skillFamily.variants[replacer.variantIndex].skillDef)
                {
                    slot.SetBaseSkill(replacer.replacementDef);
                }
            }
        }
    }
}
