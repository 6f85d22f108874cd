/*
 * Builds and registers the shared assets that the skill states read: a non-stacking shield buff,
 * three reserved custom damage types, a resized shield bubble, a dash explosion effect, and
 * several projectiles cloned from the game's void crab assets. CreatePrefabs must run before any
 * skill state enters, because the states read these static fields directly. Each clone is
 * configured in place and then registered with ContentAddition. The two scepter clones copy
 * prefabs that are already configured, so the order of steps decides what they inherit.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Projectile;
using System;
using UnityEngine.AddressableAssets;
using R2API;
using static R2API.DamageAPI;

namespace PlayableDevastator
{
    class Prefabs
    {
        internal static ModdedDamageType collapse;
        internal static ModdedDamageType missile;
        internal static ModdedDamageType missileScepter;

        internal static GameObject chargedBlackCannonProjectile;

        internal static GameObject missileProjectile;
        internal static GameObject missileScepterProjectile;
        internal static GameObject missileScepterProjectileGhost;
        internal static GameObject missileStuckProjectile;
        internal static GameObject missileStuckProjectileScepter;

        internal static GameObject dashEffect;

        internal static GameObject shieldAttachment;
        internal static BuffDef shieldBuff;

        internal static void CreatePrefabs()
        {
            // Non-stacking, so repeated grants leave a single instance; AltUtility adds it and
            // removes it.
            shieldBuff = ScriptableObject.CreateInstance<BuffDef>();
            shieldBuff.name = "Void Shield";
            shieldBuff.iconSprite = PlayableDevastator.Assets.MainAssetBundle.LoadAsset<Sprite>("shieldBuff");
            shieldBuff.buffColor = Color.white;
            shieldBuff.canStack = false;
            shieldBuff.isDebuff = false;
            shieldBuff.eliteDef = null;
            shieldBuff.isHidden = false;
            ContentAddition.AddBuffDef(shieldBuff);

            // Reserved each time this method runs; the projectiles below carry these values
            // through holder components.
            collapse = ReserveDamageType();
            missile = ReserveDamageType();
            missileScepter = ReserveDamageType();

            GameObject megaConstructBubbleShield = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/MajorAndMinorConstruct/MegaConstructBubbleShield.prefab").WaitForCompletion();
            // Cloned with network registration because AltUtility spawns it on the server and
            // attaches it to the body.
            shieldAttachment = PrefabAPI.InstantiateClone(megaConstructBubbleShield, "VoidDevastatorShieldAttachment", true);
            var netId = shieldAttachment.GetComponent<NetworkIdentity>();
            // Marks the spawned object as one the owning client holds authority over.
            netId.localPlayerAuthority = true;
            ParticleSystemRenderer fairies = shieldAttachment.transform.Find("Fairies").GetComponent<ParticleSystemRenderer>();
            fairies.material = Addressables.LoadAssetAsync<Material>("RoR2/DLC1/ChainLightningVoid/matLightningVoid.mat").WaitForCompletion();
            Transform collisionTransform = shieldAttachment.transform.Find("Collision");
            // Shrinks the bubble: the mesh collider is swapped for a sphere of radius 0.25, offset
            // from the body, and the visual is scaled to a quarter to match.
            collisionTransform.localPosition = new Vector3(1f, -4f, 0f);
            GameObject.Destroy(collisionTransform.GetComponent<MeshCollider>());
            SphereCollider sphereCollider = collisionTransform.gameObject.AddComponent<SphereCollider>();
            sphereCollider.radius = 0.25f;
            Transform activeVisualTransform = collisionTransform.Find("ActiveVisual");
            activeVisualTransform.localScale = Vector3.one * 0.25f;
            Renderer activeVisualRenderer = activeVisualTransform.GetComponent<Renderer>();
            activeVisualRenderer.sharedMaterials = new Material[1] { Addressables.LoadAssetAsync<Material>("RoR2/DLC1/VoidRaidCrab/matVoidRaidCrabTripleBeamSphere2.mat").WaitForCompletion() };

            GameObject megaCrabBlackCannonProjectile = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidMegaCrab/MegaCrabBlackCannonProjectile.prefab").WaitForCompletion();
            // The black cannon projectile is reused as a non-networked effect that lasts one
            // second and plays the explode sound; the dash plays it locally when it ends.
            dashEffect = PrefabAPI.InstantiateClone(megaCrabBlackCannonProjectile, "VoidDashExplosionEffect", false);
            Utils.RegisterEffect(dashEffect, 1f, "Play_voidman_m2_explode");

            GameObject missileVoidBigProjectile = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidMegaCrab/MissileVoidBigProjectile.prefab").WaitForCompletion();
            // The same source prefab is cloned a second time, this time networked, as the charged
            // cannon projectile tagged with the collapse damage type.
            chargedBlackCannonProjectile = PrefabAPI.InstantiateClone(megaCrabBlackCannonProjectile, "ChargedBlackCannonProjectile", true);
            chargedBlackCannonProjectile.AddComponent<ModdedDamageTypeHolderComponent>().Add(collapse);
            ContentAddition.AddProjectile(chargedBlackCannonProjectile);

            missileProjectile = PrefabAPI.InstantiateClone(missileVoidBigProjectile, "VoidMissileProjectile", true);
            missileProjectile.AddComponent<ModdedDamageTypeHolderComponent>().Add(missile);
            ContentAddition.AddProjectile(missileProjectile);

            GameObject megaCrabWhiteCannonStuckProjectile = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidMegaCrab/MegaCrabWhiteCannonStuckProjectile.prefab").WaitForCompletion();

            missileStuckProjectile = PrefabAPI.InstantiateClone(megaCrabWhiteCannonStuckProjectile, "VoidMissileStuckProjectile", true);
            var pc = missileStuckProjectile.GetComponent<ProjectileController>();
            // With prediction off, clients see only the instance the server spawns.
            pc.allowPrediction = false;

            // A small collider gives the stick component something to detect impacts with.
            missileStuckProjectile.AddComponent<SphereCollider>().radius = 0.5f;
            
            var missileStickOnImpact = missileStuckProjectile.AddComponent<ProjectileStickOnImpact>();
            missileStickOnImpact.ignoreWorld = false;
            missileStickOnImpact.ignoreCharacters = false;

            var missileStuckImpactExplosion = missileStuckProjectile.GetComponent<ProjectileImpactExplosion>();
            // Once stuck, the projectile waits 2 seconds and then explodes, and its overall
            // lifetime is also 2 seconds. Touching an enemy or the world does not destroy it, so
            // the blast comes from the timer.
            missileStuckImpactExplosion.lifetimeAfterImpact = 2f;
            missileStuckImpactExplosion.lifetime = 2f;
            missileStuckImpactExplosion.timerAfterImpact = true;
            missileStuckImpactExplosion.destroyOnEnemy = false;
            missileStuckImpactExplosion.destroyOnWorld = false;

            // The blast deals the full projectile damage and shows the void barnacle explosion on
            // both impact and detonation.
            missileStuckImpactExplosion.blastDamageCoefficient = 1f;
            GameObject voidBarnacleImpactExplosion = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidBarnacle/VoidBarnacleImpactExplosion.prefab").WaitForCompletion();
            missileStuckImpactExplosion.explosionEffect = voidBarnacleImpactExplosion;
            missileStuckImpactExplosion.impactEffect = voidBarnacleImpactExplosion;

            missileStuckProjectile.AddComponent<ModdedDamageTypeHolderComponent>().Add(collapse);

            ContentAddition.AddProjectile(missileStuckProjectile);

            // Cloned after all the setup above, so the scepter copy keeps the stick behaviour,
            // timer, effects and collapse tag, and differs only in its 6 unit blast radius.
            missileStuckProjectileScepter = PrefabAPI.InstantiateClone(missileStuckProjectile, "VoidMissileStuckScepterProjectile", true);
            missileStuckProjectileScepter.GetComponent<ProjectileImpactExplosion>().blastRadius = 6f;

            ContentAddition.AddProjectile(missileStuckProjectileScepter);

            // A ghost clone with a different trail material, so the scepter missile looks distinct
            // in flight.
            missileScepterProjectileGhost = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidMegaCrab/MissileVoidBigGhost.prefab").WaitForCompletion(), "VoidMissileScepterProjectileGhost", false);
            
            missileScepterProjectileGhost.GetComponentInChildren<TrailRenderer>().material = Addressables.LoadAssetAsync<Material>("RoR2/DLC1/RandomEquipmentTrigger/matBottledChaosTrail.mat").WaitForCompletion();

            missileScepterProjectile = PrefabAPI.InstantiateClone(missileVoidBigProjectile, "VoidMissileScepterProjectile", true);
            // The new ghost prefab is assigned here so the scepter missile shows the swapped
            // trail.
            missileScepterProjectile.GetComponent<ProjectileController>().ghostPrefab = missileScepterProjectileGhost;
            missileScepterProjectile.AddComponent<ModdedDamageTypeHolderComponent>().Add(missileScepter);

            ContentAddition.AddProjectile(missileScepterProjectile);
        }
    }
}
