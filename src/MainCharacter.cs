/*
 * Defines the skill states of the playable void crab body. Each state builds on a game state by
 * filling its fields before calling base.OnEnter, so the base logic reads them. The primary
 * charges and then fires a ten-shot volley, one shot per physics tick; the secondary charges the
 * black cannon; the two specials swap the shared missile prefab. The utility is a short dash with
 * hurtboxes off that ends in a stunning blast, and the alternate utility keeps a server-spawned
 * shield bubble and buff up for four seconds. All of them need Prefabs.CreatePrefabs to have run
 * first.
 */
using EntityStates;
using EntityStates.GravekeeperBoss;
using EntityStates.VoidMegaCrab.BackWeapon;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace PlayableDevastator
{
    /// <summary>
    /// Clears the animator's sprint flag every frame after base.Update, so the model does not play
    /// its sprint animation even while the body sprints.
    /// </summary>
    class CharacterMain : GenericCharacterMain
    {
        public override void Update()
        {
            base.Update();
            base.modelAnimator.SetBool("isSprinting", false);
        }
    }

    class Primary : EntityStates.VoidMegaCrab.Weapon.ChargeCrabWhiteCannon
    {
        /// <summary>
        /// Hands the finished charge to FirePrimary, so charging leads into the ten-shot volley.
        /// </summary>
        public override EntityStates.VoidMegaCrab.Weapon.FireCrabCannonBase GetNextState()
        {
            return new FirePrimary();
        }

        public override void OnEnter()
        {
            // Set before base.OnEnter so the base charge logic uses these values; 0.6 is the base
            // charge time.
            baseDuration = 0.6f;
            chargeEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidMegaCrab/VoidMegacrabWhiteSphereChargeFX.prefab").WaitForCompletion();
            chargeMuzzleName = "MuzzleWhiteCannon";
            soundName = "Play_voidDevastator_m1_chargeUp";
            animationLayerName = "Left Gun Override (Arm)";
            animationStateName = "LeftShootPrepAndCharge";
            animationPlaybackRateParam = "LeftCharge.playbackRate";
            animationCrossfadeDuration = 0.2f;
            base.OnEnter();
        }
    }

    class FirePrimary : EntityStates.VoidMegaCrab.Weapon.FireCrabWhiteCannon
    {
        public override void OnEnter()
        {
            // Ten projectiles per volley; the muzzle, sound and projectile come from the void
            // crab's white cannon assets.
            projectileCount = 10;
            muzzleflashEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidMegaCrab/MegaCrabWhiteMuzzleFlash.prefab").WaitForCompletion();
            projectilePrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidMegaCrab/MegaCrabWhiteCannonProjectile.prefab").WaitForCompletion();
            totalYawSpread = 2f;
            // The spread is taken from FireHook's static value rather than fixed here.
            spread = FireHook.spread;
            muzzleName = "MuzzleWhiteCannon";
            attackSound = "Play_voidDevastator_m1_fire";
            base.OnEnter();
            // Assigned after base.OnEnter so it stays at zero whatever the base setup wrote;
            // FixedUpdate below then paces the volley.
            fireDuration = 0f;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Fires one projectile per physics tick until projectilesFired reaches
            // projectileCount, so ten ticks finish the volley. The counter rises on every
            // instance, so non-authority copies stop as well.
            if (projectilesFired < projectileCount)
            {
                MyFireProjectile();
            }
        }

        private void MyFireProjectile()
        {
            // The sound and muzzle flash play locally on every instance; only the authority spawns
            // the projectile.
            Util.PlaySound(attackSound, base.gameObject);
            base.characterBody.SetAimTimer(3f);
            if (muzzleflashEffectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(muzzleflashEffectPrefab, base.gameObject, muzzleName, transmit: false);
            }
            if (base.isAuthority)
            {
                Ray aimRay = GetAimRay();
                // The yaw and pitch offsets are each drawn from minus spread to spread and then
                // halved; with a spread of 4, each falls within 2 degrees either side of the aim
                // ray.
                float pitch = UnityEngine.Random.Range(-spread, spread) / 2f;
                float yaw = UnityEngine.Random.Range(-spread, spread) / 2f;
                Vector3 forward = Util.ApplySpread(aimRay.direction, 0f, 0f, 1f, 1f, yaw, pitch);
                Vector3 position = muzzleTransform.position;
                // Crit is rolled per projectile, so one volley can mix crits and normal hits.
                ProjectileManager.instance.FireProjectile(projectilePrefab, position, Util.QuaternionSafeLookRotation(forward), base.gameObject, damageStat * damageCoefficient, force, Util.CheckRoll(critStat, base.characterBody.master));
            }
            projectilesFired++;
        }
    }

    class Secondary : EntityStates.VoidMegaCrab.Weapon.ChargeCrabBlackCannon
    {
        public override void OnEnter()
        {
            // Set before base.OnEnter so the black cannon charge uses a one second base time and
            // its own effect, sound and right arm animation.
            baseDuration = 1f;
            chargeEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidMegaCrab/VoidMegacrabBlackSphereChargeFX.prefab").WaitForCompletion();
            chargeMuzzleName = "MuzzleBlackCannon";
            soundName = "Play_voidDevastator_m2_chargeUp";
            animationLayerName = "Right Gun Override (Arm)";
            animationStateName = "RightShootPrepAndCharge";
            animationPlaybackRateParam = "RightCharge.playbackRate";
            animationCrossfadeDuration = 0.2f;
            base.OnEnter();
        }
    }

    class Special : EntityStates.VoidMegaCrab.BackWeapon.FireVoidMissiles
    {
        public override void OnEnter()
        {
            // projectilePrefab is a static field shared by every FireVoidMissiles state, so it is
            // reassigned on each entry before base.OnEnter reads it.
            EntityStates.VoidMegaCrab.BackWeapon.FireVoidMissiles.projectilePrefab = Prefabs.missileProjectile;
            base.OnEnter();
        }
    }

    class SpecialScepter : EntityStates.VoidMegaCrab.BackWeapon.FireVoidMissiles
    {
        private float previousDurationBetweenMissiles;
        public override void OnEnter()
        {
            EntityStates.VoidMegaCrab.BackWeapon.FireVoidMissiles.projectilePrefab = Prefabs.missileScepterProjectile;
            // Also a shared static field; it is set here to 0.1 between missiles for the scepter
            // volley and put back on exit.
            previousDurationBetweenMissiles = EntityStates.VoidMegaCrab.BackWeapon.FireVoidMissiles.baseDurationBetweenMissiles;
            EntityStates.VoidMegaCrab.BackWeapon.FireVoidMissiles.baseDurationBetweenMissiles = 0.1f;
            base.OnEnter();
        }

        public override void OnExit()
        {
            EntityStates.VoidMegaCrab.BackWeapon.FireVoidMissiles.baseDurationBetweenMissiles = previousDurationBetweenMissiles;
            base.OnExit();
        }
    }

    class Utility : BaseSkillState
    {
        /// <summary>
        /// The dash lasts 0.25 seconds. Each tick adds move speed × 5 × tick length, so a move
        /// speed of 7 covers about 35 × 0.25 = 8.75 units.
        /// </summary>
        private float duration = 0.25f;
        public float speedCoefficient = 5f;
        private Vector3 blinkVector = Vector3.zero;

        private HurtBoxGroup hurtboxGroup;
        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("Play_voidman_m2_shoot", base.gameObject);
            blinkVector = GetBlinkVector();
            EffectManager.SimpleEffect(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Brother/BrotherDashEffect.prefab").WaitForCompletion(), base.characterBody.corePosition, Util.QuaternionSafeLookRotation(base.characterDirection.forward, Vector3.up), transmit: false);
            Transform modelTransform = GetModelTransform();
            if (modelTransform)
            {
                hurtboxGroup = modelTransform.GetComponent<HurtBoxGroup>();
                if (hurtboxGroup)
                {
                    // Raising the deactivator counter turns the model's hurtboxes off for the
                    // dash. OnExit lowers it by one, so the two steps must stay paired.
                    hurtboxGroup.hurtBoxesDeactivatorCounter++;
                }
                PrintController printController = modelTransform.GetComponent<PrintController>();
                if (printController)
                {
                    printController.printTime = 0.8f;
                    printController.enabled = true;
                }
            }
        }
        private Vector3 GetBlinkVector()
        {
            // With no movement input, the dash follows the direction the body faces. The vector is
            // fixed on entry, so steering during the dash does not change it.
            return (base.inputBank.moveVector == Vector3.zero ? base.characterDirection.forward : base.inputBank.moveVector).normalized;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            base.characterBody.isSprinting = true;
            if (base.fixedAge >= duration && base.isAuthority)
            {
                outer.SetNextStateToMain();
            }
            if (base.characterMotor && base.characterDirection)
            {
                // Velocity is cleared every tick and movement is applied as root motion, so
                // earlier momentum does not carry into the dash path.
                base.characterMotor.velocity = Vector3.zero;
                base.characterMotor.rootMotion += blinkVector * (moveSpeedStat * speedCoefficient * Time.fixedDeltaTime);
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if (hurtboxGroup)
            {
                hurtboxGroup.hurtBoxesDeactivatorCounter--;
            }
            // The effect plays locally on each instance, while only the authority fires the blast,
            // so it lands once.
            EffectManager.SimpleEffect(Prefabs.dashEffect, base.characterBody.corePosition, Quaternion.identity, false);
            if (base.isAuthority)
            {
                // A 15 unit radius that deals 2.8 times body damage with no falloff, stuns for one
                // second and never hits the user. For example, at 12 damage every enemy in range
                // takes 33.6.
                new BlastAttack
                {
                    radius = 15f,
                    procCoefficient = 1f,
                    position = base.transform.position,
                    attacker = base.gameObject,
                    crit = Util.CheckRoll(characterBody.crit, characterBody.master),
                    baseDamage = characterBody.damage * 2.8f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    damageType = DamageType.Stun1s,
                    baseForce = 200f,
                    teamIndex = TeamComponent.GetObjectTeam(characterBody.gameObject),
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only states of skill priority or higher can cut the dash short.
            return InterruptPriority.Skill;
        }
    }

    class AltUtility : BaseSkillState
    {
        /// <summary>
        /// The shield lasts four seconds, after which the authority returns to the main state.
        /// </summary>
        private float duration = 4f;

        private NetworkedBodyAttachment attachment;
        private CameraTargetParams.AimRequest request;
        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("Play_voidman_shift_end", base.gameObject);
            if (this.cameraTargetParams)
            {
                // Switches the camera to the aura aim mode; OnExit disposes the request to restore
                // the camera.
                this.request = this.cameraTargetParams.RequestAimType(CameraTargetParams.AimType.Aura);
            }
            if (NetworkServer.active)
            {
                // The buff and bubble are created only on the server, and the bubble is spawned as
                // a networked attachment on the body.
                this.characterBody.AddBuff(Prefabs.shieldBuff);
                GameObject attachmentObject = UnityEngine.Object.Instantiate<GameObject>(Prefabs.shieldAttachment, new Vector3(0f, 0f, 0.1f), Quaternion.identity);
                attachment = attachmentObject.GetComponent<NetworkedBodyAttachment>();
                attachment.AttachToGameObjectAndSpawn(characterBody.gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if (this.cameraTargetParams)
            {
                this.request.Dispose();
            }
            // Cleanup runs only on the server and needs the attachment that OnEnter stored; the
            // buff is removed and the bubble destroyed together.
            if (NetworkServer.active && this.attachment)
            {
                this.characterBody.RemoveBuff(Prefabs.shieldBuff);
                Destroy(this.attachment.gameObject);
            }
        }
    }
}
