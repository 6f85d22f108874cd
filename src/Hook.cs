/*
 * Registers two global hooks: one reacts at run start, and the other wraps health damage to add
 * extra effects before normal damage is applied. The damage wrapper checks its cases in turn. A
 * shield buff reflects doubled damage to the attacker, a fracture proc or the collapse damage type
 * adds fracture damage-over-time, and the missile damage types fire a stuck projectile at the
 * victim.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using System.Runtime.CompilerServices;
using RoR2;
using RoR2.Projectile;
using R2API;
using EntityStates;
using R2API.Utils;
using UnityEngine.AddressableAssets;

namespace PlayableDevastator
{
    internal class Hook
    {
        /// <summary>
        /// Calling this twice subscribes each handler twice.
        /// </summary>
        internal static void Hooks()
        {
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            Run.onRunStartGlobal += Run_onRunStartGlobal;
        }

        /// <summary>
        /// If any network user's body prefab name contains the survivor name and the config option
        /// is on, opens a web page in the system browser.
        /// </summary>
        private static void Run_onRunStartGlobal(Run obj)
        {
            bool crabRave = false;
            foreach (NetworkUser networkUser in NetworkUser.readOnlyInstancesList)
            {
                if (networkUser && networkUser.master && networkUser.master.bodyPrefab && networkUser.master.bodyPrefab.name.Contains(MainPlugin.SURVIVORNAME))
                {
                    crabRave = true;
                }
            }

            if (crabRave && MainPlugin.openCrabRave.Value)
            {
                Application.OpenURL("https://www.youtube.com/watch?v=LDU_Txk06tM");
            }
        }



        private static void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            CharacterBody attackerBody = null;

            if (damageInfo.attacker)
            {
                attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
            }

            // Needs the buff, a live attacker body and an active server. A hit of 30 sends 60 back
            // with a zero proc coefficient.
            if (self.body && self.body.HasBuff(Prefabs.shieldBuff) && attackerBody && NetworkServer.active)
            {
                DamageInfo shieldRetaliation = new DamageInfo
                {
                    attacker = self.body.gameObject,
                    inflictor = self.body.gameObject,
                    damage = damageInfo.damage * 2,
                    procCoefficient = 0,
                    damageType = DamageType.Generic,
                    damageColorIndex = DamageColorIndex.Void,
                    position = self.body.corePosition,
                    rejected = false
                };

                // This call passes through this same hook again, with the shielded body as
                // attacker.
                attackerBody.healthComponent.TakeDamage(shieldRetaliation);

                // The effect prefab is loaded synchronously from Addressables on every reflected
                // hit.
                EffectManager.SimpleEffect(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidBarnacle/VoidBarnacleImpactExplosion.prefab").WaitForCompletion(), 
                    self.body.corePosition, Quaternion.identity, true);
            }

            // Unlike the other branches, this check has no server test. It needs only the
            // attacker's object name to contain the survivor body name and the FractureOnHit proc
            // flag.
            if (damageInfo.attacker && damageInfo.attacker.name.Contains(MainPlugin.SURVIVORNAME + "Body") && damageInfo.procChainMask.HasProc(ProcType.FractureOnHit))
            {
                var fractureDotDef = DotController.GetDotDef(DotController.DotIndex.Fracture);

                // Duration equals one tick interval, with a damage multiplier of 1.
                DotController.InflictDot(self.body.gameObject, damageInfo.attacker, DotController.DotIndex.Fracture, fractureDotDef.interval, 1f);
            }

            if (self.body && DamageAPI.HasModdedDamageType(damageInfo, Prefabs.collapse) && NetworkServer.active)
            {
                var fractureDotDef = DotController.GetDotDef(DotController.DotIndex.Fracture);

                // The two calls give collapse hits two fracture stacks each.
                DotController.InflictDot(self.body.gameObject, damageInfo.attacker, DotController.DotIndex.Fracture, fractureDotDef.interval, 1f);
                DotController.InflictDot(self.body.gameObject, damageInfo.attacker, DotController.DotIndex.Fracture, fractureDotDef.interval, 1f);
            }

            if (attackerBody && self.body && NetworkServer.active)
            {
                if (DamageAPI.HasModdedDamageType(damageInfo, Prefabs.missile))
                {
                    bool wasAlive = self.alive;
                    float speedOverride = 5f;
                    Vector3 position = damageInfo.position;
                    Vector3 vector = self.body.corePosition - position;
                    float magnitude = vector.magnitude;
                    // A hit exactly at the core position gives a zero vector, so a random rotation
                    // replaces the look rotation.
                    Quaternion rotation = magnitude != 0f ? Util.QuaternionSafeLookRotation(vector) : UnityEngine.Random.rotationUniform;
                    float procCoefficient = 0.5f;
                    float damage = Util.OnHitProcDamage(damageInfo.damage, attackerBody.damage, procCoefficient);

                    // The last argument is a speed override. For a target alive before this hit it
                    // is distance times 5, so 4 units gives 20. Otherwise -1 keeps the prefab's
                    // own speed.
                    ProjectileManager.instance.FireProjectile(Prefabs.missileStuckProjectile, position, rotation, damageInfo.attacker, damage, 100f, damageInfo.crit, DamageColorIndex.Item, null, wasAlive ? magnitude * speedOverride : -1f);
                }
                else if (DamageAPI.HasModdedDamageType(damageInfo, Prefabs.missileScepter))
                {
                    // Mirrors the missile branch with the scepter projectile. Because of the
                    // else-if, a hit carrying both types fires only the first.
                    bool wasAlive = self.alive;
                    float speedOverride = 5f;
                    Vector3 position = damageInfo.position;
                    Vector3 vector = self.body.corePosition - position;
                    float magnitude = vector.magnitude;
                    Quaternion rotation = magnitude != 0f ? Util.QuaternionSafeLookRotation(vector) : UnityEngine.Random.rotationUniform;
                    float procCoefficient = 0.5f;
                    float damage = Util.OnHitProcDamage(damageInfo.damage, attackerBody.damage, procCoefficient);

                    ProjectileManager.instance.FireProjectile(Prefabs.missileStuckProjectileScepter, position, rotation, damageInfo.attacker, damage, 100f, damageInfo.crit, DamageColorIndex.Item, null, wasAlive ? magnitude * speedOverride : -1f);
                }
            }

            // Runs after every extra effect, with the original damage info passed on unchanged.
            orig.Invoke(self, damageInfo);
        }
    }
}
