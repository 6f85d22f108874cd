/*
 * Small working replacement for the R2API library (R2API, R2API.Utils): ContentAddition adds to the game's content,
 * LanguageAPI feeds its Language, PrefabAPI clones prefabs, DamageAPI reserves damage types and carries them on damage.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EntityStates;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class ContentAddition
    {
        // Refuses what the content holds already.
        private static bool Add<T>(List<T> list, T item)
        {
            if (item == null || list.Contains(item))
            {
                return false;
            }
            list.Add(item);
            return true;
        }

        public static bool AddBody(GameObject bodyPrefab)
        {
            return bodyPrefab.GetComponent<CharacterBody>() && Add(ContentManager.bodyPrefabs, bodyPrefab);
        }

        public static bool AddMaster(GameObject masterPrefab)
        {
            return masterPrefab.GetComponent<CharacterMaster>() && Add(ContentManager.masterPrefabs, masterPrefab);
        }

        public static bool AddProjectile(GameObject projectilePrefab)
        {
            return projectilePrefab.GetComponent<ProjectileController>() && Add(ContentManager.projectilePrefabs, projectilePrefab);
        }

        public static bool AddEffect(GameObject effectPrefab)
        {
            return effectPrefab.GetComponent<EffectComponent>() && Add(ContentManager.effectPrefabs, effectPrefab);
        }

        public static bool AddSurvivorDef(SurvivorDef survivorDef)
        {
            return Add(ContentManager.survivorDefs, survivorDef);
        }

        public static bool AddSkillDef(SkillDef skillDef)
        {
            return Add(ContentManager.skillDefs, skillDef);
        }

        public static bool AddSkillFamily(SkillFamily skillFamily)
        {
            return Add(ContentManager.skillFamilies, skillFamily);
        }

        public static bool AddBuffDef(BuffDef buffDef)
        {
            return Add(ContentManager.buffDefs, buffDef);
        }

        public static void AddEntityState<T>(out bool wasAdded) where T : EntityState
        {
            wasAdded = Add(ContentManager.entityStateTypes, typeof(T));
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value)
        {
            Language.strings[key] = value;
        }
    }

    public static class PrefabAPI
    {
        internal static List<GameObject> networkPrefabs = new List<GameObject>();

        /// <summary>Copies the prefab as a new prefab of that name, which runs nothing until it is instantiated.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork)
        {
            GameObject clone = (GameObject)UnityEngine.Object.Clone(g, nameToSet, true)[g];
            if (registerNetwork)
            {
                networkPrefabs.Add(clone);
            }
            return clone;
        }
    }

    public static class DamageAPI
    {
        public enum ModdedDamageType
        {
        }

        private static int reservedCount;

        public static ModdedDamageType ReserveDamageType()
        {
            return (ModdedDamageType)(++reservedCount);
        }

        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType moddedDamageType)
        {
            return damageInfo.moddedDamageTypes.Contains(moddedDamageType);
        }

        /// <summary>On a projectile: its types go onto the damage that it deals and the blasts that it makes.</summary>
        public class ModdedDamageTypeHolderComponent : MonoBehaviour
        {
            private List<ModdedDamageType> moddedDamageTypes = new List<ModdedDamageType>();

            public void Add(ModdedDamageType moddedDamageType)
            {
                moddedDamageTypes.Add(moddedDamageType);
            }

            internal void CopyTo(List<ModdedDamageType> target)
            {
                target.AddRange(moddedDamageTypes);
            }
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel
    {
        NoNeedForSync,
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        DifferentModVersionsAreOk,
        EveryoneNeedSameModVersion
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        /// <summary>
        /// Both arguments are dropped in this stub, while R2API's attribute stores them in its
        /// properties.
        /// </summary>
        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness)
        {
        }
    }

    public static class Reflection
    {
        public static void SetFieldValue<T>(this object instance, string fieldName, T value)
        {
            instance.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(instance, value);
        }
    }
}
