/*
 * Stand-in for the game (RoR2, RoR2.Skills, RoR2.Projectile, EntityStates, KinematicCharacterController) and for the
 * addressable assets that src/ loads, built in code under the same addresses. A plain host: bodies, stats, damage,
 * state machines, skills, projectiles and blasts follow the few rules that the plug-in rests on, nothing more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public CapsuleCollider Capsule;
    }
}

namespace RoR2.ContentManagement
{
    /// <summary>What the game holds of its content; R2API's ContentAddition adds to it.</summary>
    public static class ContentManager
    {
        public static List<GameObject> bodyPrefabs = new List<GameObject>();
        public static List<GameObject> masterPrefabs = new List<GameObject>();
        public static List<GameObject> projectilePrefabs = new List<GameObject>();
        public static List<GameObject> effectPrefabs = new List<GameObject>();
        public static List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static List<SkillDef> skillDefs = new List<SkillDef>();
        public static List<SkillFamily> skillFamilies = new List<SkillFamily>();
        public static List<BuffDef> buffDefs = new List<BuffDef>();
        public static List<Type> entityStateTypes = new List<Type>();
    }
}

namespace RoR2
{
    public enum TeamIndex
    {
        None = -1,
        Neutral,
        Player,
        Monster
    }

    [Flags]
    public enum DamageType
    {
        Generic = 0,
        Stun1s = 32
    }

    public enum DamageColorIndex
    {
        Default,
        Item,
        Void
    }

    public enum ProcType
    {
        FractureOnHit = 60
    }

    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }

    public enum AttackerFiltering
    {
        Default,
        NeverHitSelf
    }

    public struct PickupIndex
    {
    }

    public struct ProcChainMask
    {
        public ulong mask;

        public bool HasProc(ProcType procType)
        {
            return (mask & (1UL << (int)procType)) != 0;
        }
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public float procCoefficient = 1f;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public Vector3 position;
        public bool rejected;
        public bool crit;
        public ProcChainMask procChainMask;
        internal List<DamageAPI.ModdedDamageType> moddedDamageTypes = new List<DamageAPI.ModdedDamageType>();
    }

    public class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear
        }

        public float radius;
        public float procCoefficient;
        public Vector3 position;
        public GameObject attacker;
        public bool crit;
        public float baseDamage;
        public FalloffModel falloffModel;
        public DamageType damageType;
        public float baseForce;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;
        internal List<DamageAPI.ModdedDamageType> moddedDamageTypes = new List<DamageAPI.ModdedDamageType>();

        /// <summary>Hits every alive body of another team, hurtboxes on, whose core lies within the radius.</summary>
        public void Fire()
        {
            // falloffModel, baseForce and attackerFiltering are not read here, so every body in
            // range takes the full baseDamage and is not pushed; the game's blast lowers damage
            // with distance under Linear falloff and applies the force.
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList.ToList())
            {
                if (body.IsTargetableBy(teamIndex) && Vector3.Distance(body.corePosition, position) <= radius)
                {
                    body.healthComponent.TakeDamage(new DamageInfo
                    {
                        attacker = attacker,
                        inflictor = attacker,
                        damage = baseDamage,
                        procCoefficient = procCoefficient,
                        damageType = damageType,
                        position = body.corePosition,
                        crit = crit,
                        moddedDamageTypes = moddedDamageTypes.ToList()
                    });
                }
            }
        }
    }

    public class BuffDef : ScriptableObject
    {
        public Sprite iconSprite;
        public Color buffColor;
        public bool canStack;
        public bool isDebuff;
        public EliteDef eliteDef;
        public bool isHidden;
    }

    public class EliteDef : ScriptableObject
    {
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class CharacterCameraParams : ScriptableObject
    {
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public UnlockableDef unlockableDef;
        public string descriptionToken;
        public Color primaryColor;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
    }

    public class ViewablesCatalog
    {
        public class Node
        {
            public Node(string name, bool isFolder, Node parent = null)
            {
            }
        }
    }

    public static class Language
    {
        internal static Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token)
        {
            string text;
            return strings.TryGetValue(token, out text) ? text : token;
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags
        {
            None = 0,
            ImmuneToExecutes = 2,
            Void = 1024
        }

        public static List<CharacterBody> readOnlyInstancesList = new List<CharacterBody>();

        public string baseNameToken;
        public BodyFlags bodyFlags;
        public float mainRootSpeed;
        public float baseMaxHealth;
        public float levelMaxHealth;
        public float baseRegen;
        public float levelRegen;
        public float baseMaxShield;
        public float levelMaxShield;
        public float baseMoveSpeed;
        public float levelMoveSpeed;
        public float baseAcceleration;
        public float baseJumpPower;
        public float levelJumpPower;
        public float baseDamage;
        public float levelDamage;
        public float baseAttackSpeed;
        public float levelAttackSpeed;
        public float baseCrit;
        public float levelCrit;
        public float baseArmor;
        public float levelArmor;
        public int baseJumpCount;
        public bool hideCrosshair;
        public Color bodyColor;
        public Transform aimOriginTransform;
        public bool isSprinting;
        public CharacterMaster master;
        public float level = 1f;
        public float maxHealth;
        public float regen;
        public float maxShield;
        public float moveSpeed;
        public float acceleration;
        public float jumpPower;
        public float damage;
        public float attackSpeed;
        public float crit;
        public float armor;
        public int maxJumpCount;
        private List<BuffDef> buffs = new List<BuffDef>();

        public HealthComponent healthComponent
        {
            get { return GetComponent<HealthComponent>(); }
        }

        public Vector3 corePosition
        {
            // The body's origin here; the game reads the position of the body's core transform
            // when one is set.
            get { return transform.position; }
        }

        /// <summary>
        /// Stats come only from base and level values, once, at Awake; the game recomputes them in
        /// RecalculateStats with items and buffs, so a buff added later changes no stat here.
        /// </summary>
        private void Awake()
        {
            float levelsGained = level - 1f;
            maxHealth = baseMaxHealth + levelMaxHealth * levelsGained;
            regen = baseRegen + levelRegen * levelsGained;
            maxShield = baseMaxShield + levelMaxShield * levelsGained;
            moveSpeed = baseMoveSpeed + levelMoveSpeed * levelsGained;
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * levelsGained;
            damage = baseDamage + levelDamage * levelsGained;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * levelsGained;
            crit = baseCrit + levelCrit * levelsGained;
            armor = baseArmor + levelArmor * levelsGained;
            maxJumpCount = baseJumpCount;
        }

        private void OnEnable()
        {
            readOnlyInstancesList.Add(this);
        }

        private void OnDisable()
        {
            readOnlyInstancesList.Remove(this);
        }

        internal bool IsTargetableBy(TeamIndex attackerTeam)
        {
            HurtBoxGroup hurtBoxGroup = GetComponent<ModelLocator>()?.modelTransform.GetComponent<HurtBoxGroup>();
            return this && healthComponent.alive && TeamComponent.GetObjectTeam(gameObject) != attackerTeam && !(hurtBoxGroup && hurtBoxGroup.hurtBoxesDeactivatorCounter > 0);
        }

        /// <summary>
        /// Does nothing here; in the game it keeps the body facing its aim for that long.
        /// </summary>
        public void SetAimTimer(float duration)
        {
        }

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef.canStack || !HasBuff(buffDef))
            {
                buffs.Add(buffDef);
            }
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            buffs.Remove(buffDef);
        }

        public bool HasBuff(BuffDef buffDef)
        {
            return buffs.Contains(buffDef);
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public CharacterBody body;
        public float health;
        public float shield;
        public float barrier;
        public float magnetiCharge;
        public bool dontShowHealthbar;
        public float globalDeathEventChanceCoefficient;
        public List<DamageInfo> damageTaken = new List<DamageInfo>();

        public bool alive
        {
            get { return health > 0f; }
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        /// <summary>Runs the On.RoR2.HealthComponent.TakeDamage hooks around the game's own step.</summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            On.RoR2.HealthComponent.RunTakeDamage(this, damageInfo);
        }

        /// <summary>
        /// Takes off the full damage with no armor, shield, barrier or crit: in the game armor
        /// scales damage by 100 / (100 + armor) and a crit doubles it, so a 100 hit on armor 20
        /// takes about 83 there, while here it takes 100.
        /// </summary>
        internal void TakeDamageStep(DamageInfo damageInfo)
        {
            if (!damageInfo.rejected)
            {
                health -= damageInfo.damage;
                damageTaken.Add(damageInfo);
            }
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent teamComponent = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return teamComponent ? teamComponent.teamIndex : TeamIndex.None;
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            CharacterBody body = UnityEngine.Object.Instantiate(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            body.GetComponent<TeamComponent>().teamIndex = teamIndex;
            return body;
        }
    }

    public class NetworkUser : MonoBehaviour
    {
        public static List<NetworkUser> readOnlyInstancesList = new List<NetworkUser>();
        public CharacterMaster master;

        private void OnEnable()
        {
            readOnlyInstancesList.Add(this);
        }

        private void OnDisable()
        {
            readOnlyInstancesList.Remove(this);
        }
    }

    public class Run : MonoBehaviour
    {
        public static event Action<Run> onRunStartGlobal;

        private void Start()
        {
            onRunStartGlobal?.Invoke(this);
        }
    }

    public class Interactor : MonoBehaviour
    {
        public float maxInteractionDistance;
    }

    public class InteractionDriver : MonoBehaviour
    {
        public bool highlightInteractor;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public enum AimType
        {
            Standard,
            Aura
        }

        public class AimRequest : IDisposable
        {
            public void Dispose()
            {
            }
        }

        public CharacterCameraParams cameraParams;

        /// <summary>
        /// Returns a request that changes nothing; in the game the camera takes that aim type until
        /// the request is disposed.
        /// </summary>
        public AimRequest RequestAimType(AimType aimType)
        {
            return new AimRequest();
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward = Vector3.forward;
    }

    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public Vector3 rootMotion;

        /// <summary>
        /// Moves by velocity and root motion with no gravity, ground or collision; the game's motor
        /// runs through the kinematic character controller.
        /// </summary>
        private void FixedUpdate()
        {
            transform.position += velocity * Time.fixedDeltaTime + rootMotion;
            rootMotion = Vector3.zero;
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelBaseTransform;
        public Transform modelTransform;
    }

    public class HurtBox : MonoBehaviour
    {
        public Collider collider;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox mainHurtBox;
        public int hurtBoxesDeactivatorCounter;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Material defaultMaterial;
        }

        public RendererInfo[] baseRendererInfos;
    }

    public class ChildLocator : MonoBehaviour
    {
        public Transform[] transformPairs;

        public Transform FindChild(string childName)
        {
            return transformPairs.FirstOrDefault(t => t.name == childName);
        }
    }

    public class PrintController : MonoBehaviour
    {
        public float printTime;
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines;
    }

    public class NetworkedBodyAttachment : MonoBehaviour
    {
        /// <summary>
        /// Only parents the attachment; the game also spawns it on the network.
        /// </summary>
        public void AttachToGameObjectAndSpawn(GameObject newAttachedBodyObject)
        {
            transform.SetParent(newAttachedBodyObject.transform);
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public string soundName;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public EntityState state;
        private EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            return gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);
        }

        public void SetNextState(EntityState newNextState)
        {
            nextState = newNextState;
        }

        public void SetNextStateToMain()
        {
            nextState = mainStateType.Instantiate();
        }

        private void Start()
        {
            SetState((initialStateType.stateType != null ? initialStateType : mainStateType).Instantiate());
        }

        private void FixedUpdate()
        {
            if (nextState != null)
            {
                EntityState newState = nextState;
                nextState = null;
                SetState(newState);
            }
            state?.FixedUpdate();
        }

        private void Update()
        {
            state?.Update();
        }

        private void SetState(EntityState newState)
        {
            state?.OnExit();
            state = newState;
            state.outer = this;
            state.OnEnter();
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;
    }

    public class GenericSkill : MonoBehaviour
    {
        private SkillFamily _skillFamily = null;
        private SkillDef baseSkill;

        public SkillFamily skillFamily
        {
            get { return _skillFamily; }
        }

        public SkillDef skillDef
        {
            get { return baseSkill ?? _skillFamily.variants[0].skillDef; }
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            baseSkill = newSkillDef;
        }

        /// <summary>
        /// Always starts the skill and returns true: no stock, cooldown or interrupt priority is
        /// checked, and the skill's state replaces whatever the machine was about to enter; the
        /// game's skill does nothing and returns false when not ready.
        /// </summary>
        public bool ExecuteIfReady()
        {
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            machine.SetNextState(skillDef.activationState.Instantiate());
            return true;
        }
    }

    public static class Util
    {
        public static List<string> playedSounds = new List<string>();

        /// <summary>
        /// Only records the name and returns 0; the game posts the event to the sound engine and
        /// returns its playing id.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            playedSounds.Add(soundString);
            return 0;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards = default(Vector3))
        {
            return forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);
        }

        /// <summary>Turns the aim by a random angle between the two spreads, scaled per axis, plus the bonus angles.</summary>
        public static Vector3 ApplySpread(Vector3 aimDirection, float minSpread, float maxSpread, float spreadYawScale, float spreadPitchScale, float bonusYaw, float bonusPitch)
        {
            float angle = UnityEngine.Random.Range(minSpread, maxSpread);
            float turn = UnityEngine.Random.Range(0f, (float)Math.PI * 2f);
            float yaw = angle * (float)Math.Cos(turn) * spreadYawScale + bonusYaw;
            float pitch = angle * (float)Math.Sin(turn) * spreadPitchScale + bonusPitch;
            return Quaternion.LookRotation(aimDirection) * (Quaternion.Euler(-pitch, yaw, 0f) * Vector3.forward);
        }

        /// <summary>
        /// The master's luck is ignored here; in the game positive luck rerolls and keeps the best
        /// result.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster master = null)
        {
            return UnityEngine.Random.Range(0f, 100f) < percentChance;
        }

        public static float OnHitProcDamage(float damageThatProccedIt, float damageStat, float procCoefficient)
        {
            return damageThatProccedIt * procCoefficient;
        }
    }

    public static class EffectManager
    {
        public static List<string> playedEffects = new List<string>();

        /// <summary>Records the effect and plays its sound; nothing is shown.</summary>
        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit)
        {
            playedEffects.Add(effectPrefab.name);
            EffectComponent effectComponent = effectPrefab.GetComponent<EffectComponent>();
            if (effectComponent && effectComponent.soundName != null)
            {
                Util.PlaySound(effectComponent.soundName, null);
            }
        }

        /// <summary>
        /// muzzleName is ignored, and the effect goes at the body's root; the game places it at
        /// that named child of the model.
        /// </summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            SimpleEffect(effectPrefab, obj.transform.position, Quaternion.identity, transmit);
        }
    }

    public class DotController : MonoBehaviour
    {
        public enum DotIndex
        {
            Fracture = 8
        }

        public class DotDef
        {
            public float interval;
        }

        public List<DotIndex> dotStackList = new List<DotIndex>();

        /// <summary>
        /// Gives a new def with a 3 s interval for any dot; the game returns the registered def of
        /// that dot.
        /// </summary>
        public static DotDef GetDotDef(DotIndex dotIndex)
        {
            return new DotDef { interval = 3f };
        }

        /// <summary>Adds one stack of the dot to the victim; the stacks are only counted.</summary>
        public static void InflictDot(GameObject victimObject, GameObject attackerObject, DotIndex dotIndex, float duration, float damageMultiplier)
        {
            // duration is ignored, so a stack stays on the list for good; in the game each stack
            // lasts its duration.
            DotController controller = victimObject.GetComponent<DotController>() ?? victimObject.AddComponent<DotController>();
            controller.dotStackList.Add(dotIndex);
        }
    }

    /// <summary>Builds the game's assets that src/ loads, under their addresses.</summary>
    internal static class GameAssets
    {
        private static GameObject Prefab(string name, params Type[] components)
        {
            GameObject prefab = new GameObject(name) { isPrefab = true };
            Array.ForEach(components, t => prefab.AddComponent(t));
            return prefab;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition, params Type[] components)
        {
            GameObject child = Prefab(name, components);
            child.transform.SetParent(parent.transform);
            child.transform.localPosition = localPosition;
            return child;
        }

        private static GameObject Projectile(string name, float speed, float lifetime, float blastRadius)
        {
            GameObject projectile = Prefab(name, typeof(UnityEngine.Networking.NetworkIdentity), typeof(ProjectileController), typeof(ProjectileDamage), typeof(ProjectileSimple));
            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = speed;
            simple.lifetime = lifetime;
            if (blastRadius > 0f)
            {
                ProjectileImpactExplosion explosion = projectile.AddComponent<ProjectileImpactExplosion>();
                explosion.blastRadius = blastRadius;
                explosion.lifetime = lifetime;
                explosion.blastDamageCoefficient = 1f;
            }
            return projectile;
        }

        private static SkillFamily Family(string machineName, Type stateType)
        {
            SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skillDef.activationStateMachineName = machineName;
            skillDef.activationState = new SerializableEntityStateType(stateType);
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = new[] { new SkillFamily.Variant { skillDef = skillDef } };
            return family;
        }

        private static GenericSkill Skill(GameObject body, SkillFamily family)
        {
            GenericSkill skill = body.AddComponent<GenericSkill>();
            R2API.Utils.Reflection.SetFieldValue(skill, "_skillFamily", family);
            return skill;
        }

        internal static Dictionary<string, UnityEngine.Object> Build()
        {
            const string Crab = "RoR2/DLC1/VoidMegaCrab/";
            Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();
            foreach (string effect in new[] { "RoR2/DLC1/VoidBarnacle/VoidBarnacleImpactExplosion.prefab", Crab + "VoidMegacrabWhiteSphereChargeFX.prefab", Crab + "MegaCrabWhiteMuzzleFlash.prefab", Crab + "VoidMegacrabBlackSphereChargeFX.prefab", "RoR2/Base/Brother/BrotherDashEffect.prefab" })
            {
                assets[effect] = Prefab(effect.Split('/').Last().Replace(".prefab", ""), typeof(EffectComponent));
            }
            foreach (string material in new[] { "RoR2/DLC1/ChainLightningVoid/matLightningVoid.mat", "RoR2/DLC1/VoidRaidCrab/matVoidRaidCrabTripleBeamSphere2.mat", "RoR2/DLC1/RandomEquipmentTrigger/matBottledChaosTrail.mat" })
            {
                assets[material] = new Material { name = material.Split('/').Last().Replace(".mat", "") };
            }
            assets["RoR2/Base/Common/ccpStandard.asset"] = new CharacterCameraParams { name = "ccpStandard" };

            GameObject bubble = Prefab("MegaConstructBubbleShield", typeof(UnityEngine.Networking.NetworkIdentity), typeof(NetworkedBodyAttachment));
            Child(bubble, "Fairies", Vector3.zero, typeof(ParticleSystemRenderer));
            Child(Child(bubble, "Collision", Vector3.zero, typeof(MeshCollider)), "ActiveVisual", Vector3.zero, typeof(MeshRenderer));
            assets["RoR2/DLC1/MajorAndMinorConstruct/MegaConstructBubbleShield.prefab"] = bubble;

            GameObject ghost = Prefab("MissileVoidBigGhost");
            Child(ghost, "Trail", Vector3.zero, typeof(TrailRenderer));
            assets[Crab + "MissileVoidBigGhost.prefab"] = ghost;
            GameObject missile = Projectile("MissileVoidBigProjectile", 40f, 5f, 0f);
            missile.GetComponent<ProjectileController>().ghostPrefab = ghost;
            assets[Crab + "MissileVoidBigProjectile.prefab"] = missile;
            assets[Crab + "MegaCrabWhiteCannonProjectile.prefab"] = Projectile("MegaCrabWhiteCannonProjectile", 80f, 5f, 0f);
            assets[Crab + "MegaCrabBlackCannonProjectile.prefab"] = Projectile("MegaCrabBlackCannonProjectile", 60f, 5f, 8f);
            assets[Crab + "MegaCrabWhiteCannonStuckProjectile.prefab"] = Projectile("MegaCrabWhiteCannonStuckProjectile", 30f, 10f, 3f);

            SkillFamily white = Family("WhiteCannon", typeof(EntityStates.VoidMegaCrab.Weapon.ChargeCrabWhiteCannon));
            SkillFamily black = Family("BlackCannon", typeof(EntityStates.VoidMegaCrab.Weapon.ChargeCrabBlackCannon));
            assets[Crab + "FireCrabWhiteCannon.asset"] = white.variants[0].skillDef;
            assets[Crab + "FireCrabBlackCannon.asset"] = black.variants[0].skillDef;

            GameObject body = Prefab("VoidMegaCrabBody", typeof(UnityEngine.Networking.NetworkIdentity), typeof(CapsuleCollider), typeof(KinematicCharacterController.KinematicCharacterMotor), typeof(CharacterBody), typeof(HealthComponent), typeof(TeamComponent), typeof(Interactor), typeof(InteractionDriver), typeof(CameraTargetParams), typeof(InputBankTest), typeof(CharacterMotor), typeof(CharacterDirection), typeof(ModelLocator));
            CharacterBody characterBody = body.GetComponent<CharacterBody>();
            characterBody.aimOriginTransform = Child(body, "AimOrigin", new Vector3(0f, 8f, 0f)).transform;
            characterBody.baseDamage = 16f;
            body.GetComponent<HealthComponent>().health = 2800f;
            GameObject modelBase = Child(body, "ModelBase", Vector3.zero);
            GameObject model = Child(modelBase, "mdlVoidMegaCrab", Vector3.zero, typeof(HurtBoxGroup), typeof(CharacterModel), typeof(Animator), typeof(ChildLocator));
            model.GetComponent<HurtBoxGroup>().mainHurtBox = Child(model, "MainHurtBox", Vector3.zero, typeof(HurtBox)).GetComponent<HurtBox>();
            Material crabMaterial = new Material { name = "matVoidMegaCrab" };
            crabMaterial.shaderKeywords.Add("DITHER");
            model.GetComponent<CharacterModel>().baseRendererInfos = new[] { new CharacterModel.RendererInfo { defaultMaterial = crabMaterial } };
            model.GetComponent<ChildLocator>().transformPairs = new[] { Child(characterBody.aimOriginTransform.gameObject, "MuzzleWhiteCannon", new Vector3(-0.5f, 0f, 0.5f)).transform, Child(characterBody.aimOriginTransform.gameObject, "MuzzleBlackCannon", new Vector3(0.5f, 0f, 0.5f)).transform };
            body.GetComponent<ModelLocator>().modelBaseTransform = modelBase.transform;
            body.GetComponent<ModelLocator>().modelTransform = model.transform;
            foreach (string machineName in new[] { "Body", "WhiteCannon", "BlackCannon", "BackWeapon" })
            {
                EntityStateMachine machine = body.AddComponent<EntityStateMachine>();
                machine.customName = machineName;
                machine.mainStateType = new SerializableEntityStateType(machineName == "Body" ? typeof(GenericCharacterMain) : typeof(Idle));
            }
            body.AddComponent<NetworkStateMachine>();
            SkillLocator skillLocator = body.AddComponent<SkillLocator>();
            skillLocator.primary = Skill(body, white);
            skillLocator.secondary = Skill(body, black);
            skillLocator.special = Skill(body, Family("BackWeapon", typeof(EntityStates.VoidMegaCrab.BackWeapon.FireVoidMissiles)));
            assets[Crab + "VoidMegaCrabBody.prefab"] = body;

            GameObject master = Prefab("VoidMegaCrabMaster", typeof(UnityEngine.Networking.NetworkIdentity), typeof(CharacterMaster));
            master.GetComponent<CharacterMaster>().bodyPrefab = body;
            assets[Crab + "VoidMegaCrabMaster.prefab"] = master;
            return assets;
        }
    }
}

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill
    }

    public struct SerializableEntityStateType
    {
        public SerializableEntityStateType(Type stateType)
        {
            this.stateType = stateType;
        }

        public Type stateType { get; private set; }

        internal EntityState Instantiate()
        {
            return (EntityState)Activator.CreateInstance(stateType);
        }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float age;
        public float fixedAge;

        public GameObject gameObject { get { return outer.gameObject; } }
        public Transform transform { get { return outer.transform; } }
        /// <summary>
        /// Always true here; in the game only the side with authority over the object gets true.
        /// </summary>
        public bool isAuthority { get { return true; } }
        public CharacterBody characterBody { get { return outer.GetComponent<CharacterBody>(); } }
        public CharacterMotor characterMotor { get { return outer.GetComponent<CharacterMotor>(); } }
        public CharacterDirection characterDirection { get { return outer.GetComponent<CharacterDirection>(); } }
        public InputBankTest inputBank { get { return outer.GetComponent<InputBankTest>(); } }
        public CameraTargetParams cameraTargetParams { get { return outer.GetComponent<CameraTargetParams>(); } }
        public Animator modelAnimator { get { return GetModelTransform().GetComponent<Animator>(); } }

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
            age += Time.deltaTime;
        }

        /// <summary>
        /// Skill here; the game's EntityState returns Any, so there a state that doesn't override
        /// this can be interrupted by any skill.
        /// </summary>
        public virtual InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        public static void Destroy(UnityEngine.Object obj)
        {
            UnityEngine.Object.Destroy(obj);
        }

        public Transform GetModelTransform()
        {
            return outer.GetComponent<ModelLocator>().modelTransform;
        }

        public Transform FindModelChild(string childName)
        {
            return GetModelTransform().GetComponent<ChildLocator>().FindChild(childName);
        }

        public Ray GetAimRay()
        {
            return new Ray(characterBody.aimOriginTransform.position, inputBank.aimDirection);
        }
    }

    public class BaseState : EntityState
    {
        public float damageStat;
        public float critStat;
        public float moveSpeedStat;
        public float attackSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
            {
                damageStat = characterBody.damage;
                critStat = characterBody.crit;
                moveSpeedStat = characterBody.moveSpeed;
                attackSpeedStat = characterBody.attackSpeed;
            }
        }
    }

    public class BaseSkillState : BaseState
    {
    }

    public class Idle : EntityState
    {
    }

    /// <summary>The body's main state: the animator follows the body's sprinting.</summary>
    public class GenericCharacterMain : BaseState
    {
        public override void Update()
        {
            base.Update();
            // Only the animator's sprint flag is set here; the game's main state also moves, turns
            // and jumps the body from its input bank.
            modelAnimator.SetBool("isSprinting", characterBody && characterBody.isSprinting);
        }
    }
}

namespace EntityStates.GravekeeperBoss
{
    public class FireHook
    {
        public static float spread = 4f;
    }
}

namespace EntityStates.VoidMegaCrab.Weapon
{
    /// <summary>Waits baseDuration over attack speed, then enters GetNextState().</summary>
    public class ChargeCrabCannonBase : BaseState
    {
        public float baseDuration;
        public GameObject chargeEffectPrefab;
        public string chargeMuzzleName;
        public string soundName;
        public string animationLayerName;
        public string animationStateName;
        public string animationPlaybackRateParam;
        public float animationCrossfadeDuration;
        public float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            Util.PlaySound(soundName, gameObject);
            EffectManager.SimpleMuzzleFlash(chargeEffectPrefab, gameObject, chargeMuzzleName, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextState(GetNextState());
            }
        }

        public virtual FireCrabCannonBase GetNextState()
        {
            return null;
        }
    }

    public class ChargeCrabWhiteCannon : ChargeCrabCannonBase
    {
        public override FireCrabCannonBase GetNextState()
        {
            return new FireCrabWhiteCannon();
        }
    }

    public class ChargeCrabBlackCannon : ChargeCrabCannonBase
    {
        public override FireCrabCannonBase GetNextState()
        {
            return new FireCrabBlackCannon();
        }
    }

    /// <summary>Finds the muzzle and returns to main after baseDuration; the cannons fire in their subclasses.</summary>
    public class FireCrabCannonBase : BaseState
    {
        public int projectileCount = 1;
        public GameObject muzzleflashEffectPrefab;
        public GameObject projectilePrefab;
        public float totalYawSpread;
        public float spread;
        public string muzzleName;
        public string attackSound;
        public float damageCoefficient;
        public float force;
        public float baseDuration = 0.5f;
        public float duration;
        public float fireDuration;
        public int projectilesFired;
        public Transform muzzleTransform;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            fireDuration = duration / 2f;
            muzzleTransform = FindModelChild(muzzleName);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }
    }

    public class FireCrabWhiteCannon : FireCrabCannonBase
    {
        public FireCrabWhiteCannon()
        {
            damageCoefficient = 0.85f;
        }
    }

    public class FireCrabBlackCannon : FireCrabCannonBase
    {
        public override void OnEnter()
        {
            projectilePrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidMegaCrab/MegaCrabBlackCannonProjectile.prefab").WaitForCompletion();
            muzzleName = "MuzzleBlackCannon";
            damageCoefficient = 6f;
            base.OnEnter();
            Ray aimRay = GetAimRay();
            ProjectileManager.instance.FireProjectile(projectilePrefab, muzzleTransform.position, Util.QuaternionSafeLookRotation(aimRay.direction), gameObject, damageStat * damageCoefficient, force, Util.CheckRoll(critStat, characterBody.master));
            projectilesFired++;
        }
    }
}

namespace EntityStates.VoidMegaCrab.BackWeapon
{
    /// <summary>Fires missileCount missiles of projectilePrefab along the aim, baseDurationBetweenMissiles apart.</summary>
    public class FireVoidMissiles : BaseState
    {
        public static GameObject projectilePrefab;
        public static float baseDurationBetweenMissiles = 0.2f;
        public static float damageCoefficient = 0.34f;
        public static int missileCount = 4;
        private int missilesFired;
        private float stopwatch;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (missilesFired < missileCount && stopwatch < Time.fixedDeltaTime / 2f)
            {
                stopwatch += baseDurationBetweenMissiles / attackSpeedStat;
                Ray aimRay = GetAimRay();
                ProjectileManager.instance.FireProjectile(projectilePrefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), gameObject, damageStat * damageCoefficient, 0f, Util.CheckRoll(critStat, characterBody.master));
                missilesFired++;
            }
            else if (missilesFired >= missileCount && isAuthority)
            {
                outer.SetNextStateToMain();
            }
            stopwatch -= Time.fixedDeltaTime;
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
        public int baseMaxStock = 1;
        public float baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd;
        public bool canceledFromSprinting;
        public bool fullRestockOnAssign;
        public InterruptPriority interruptPriority;
        public bool isCombatSkill;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants;
    }
}

namespace RoR2.Projectile
{
    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime;
    }

    public class ProjectileStickOnImpact : MonoBehaviour
    {
        public bool ignoreWorld;
        public bool ignoreCharacters;
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius;
        public float blastDamageCoefficient;
        public float lifetime;
        public float lifetimeAfterImpact;
        public bool timerAfterImpact;
        public bool destroyOnEnemy = true;
        public bool destroyOnWorld = true;
        public GameObject explosionEffect;
        public GameObject impactEffect;
    }

    /// <summary>Flies the projectile straight and resolves its hit, stick and blast.</summary>
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public GameObject ghostPrefab;
        public bool allowPrediction = true;
        public float procCoefficient = 1f;
        internal float speed;
        internal TeamIndex teamIndex;
        private float age;
        private float impactAge = -1f;
        private Transform stuckTo;
        private Vector3 stuckOffset;

        /// <summary>
        /// Here the controller moves the projectile and hits bodies by their distance to its path;
        /// in the game ProjectileSimple moves it and physics colliders decide the hits.
        /// </summary>
        private void FixedUpdate()
        {
            ProjectileImpactExplosion explosion = GetComponent<ProjectileImpactExplosion>();
            age += Time.fixedDeltaTime;
            if (impactAge >= 0f)
            {
                impactAge += Time.fixedDeltaTime;
                if (stuckTo)
                {
                    transform.position = stuckTo.position + stuckOffset;
                }
            }
            if (explosion && (age >= explosion.lifetime || (explosion.timerAfterImpact && impactAge >= explosion.lifetimeAfterImpact)))
            {
                Explode(explosion);
                return;
            }
            if (!explosion && age >= GetComponent<ProjectileSimple>().lifetime)
            {
                Destroy(gameObject);
                return;
            }
            if (impactAge < 0f)
            {
                Fly(explosion);
            }
        }

        private void Fly(ProjectileImpactExplosion explosion)
        {
            Vector3 start = transform.position;
            Vector3 step = transform.forward * (speed * Time.fixedDeltaTime);
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList.ToList())
            {
                float along = Math.Max(0f, Math.Min(1f, Vector3.Dot(body.corePosition - start, step) / Vector3.Dot(step, step)));
                Vector3 closest = start + step * along;
                CapsuleCollider capsule = body.GetComponent<CapsuleCollider>();
                if (body.gameObject != owner && body.IsTargetableBy(teamIndex) && Vector3.Distance(closest, body.corePosition) <= (capsule ? capsule.radius : 1f))
                {
                    transform.position = closest;
                    Impact(body, explosion);
                    return;
                }
            }
            transform.position = start + step;
        }

        private void Impact(CharacterBody victim, ProjectileImpactExplosion explosion)
        {
            ProjectileDamage projectileDamage = GetComponent<ProjectileDamage>();
            if (!explosion)
            {
                DamageInfo damageInfo = new DamageInfo
                {
                    attacker = owner,
                    inflictor = gameObject,
                    damage = projectileDamage.damage,
                    procCoefficient = procCoefficient,
                    damageType = projectileDamage.damageType,
                    damageColorIndex = projectileDamage.damageColorIndex,
                    position = transform.position,
                    crit = projectileDamage.crit
                };
                GetComponent<DamageAPI.ModdedDamageTypeHolderComponent>()?.CopyTo(damageInfo.moddedDamageTypes);
                victim.healthComponent.TakeDamage(damageInfo);
                Destroy(gameObject);
                return;
            }
            if (explosion.impactEffect)
            {
                EffectManager.SimpleEffect(explosion.impactEffect, transform.position, Quaternion.identity, true);
            }
            if (!explosion.timerAfterImpact)
            {
                Explode(explosion);
                return;
            }
            impactAge = 0f;
            if (GetComponent<ProjectileStickOnImpact>())
            {
                stuckTo = victim.transform;
                stuckOffset = transform.position - victim.transform.position;
            }
        }

        private void Explode(ProjectileImpactExplosion explosion)
        {
            ProjectileDamage projectileDamage = GetComponent<ProjectileDamage>();
            BlastAttack blastAttack = new BlastAttack
            {
                radius = explosion.blastRadius,
                procCoefficient = procCoefficient,
                position = transform.position,
                attacker = owner,
                crit = projectileDamage.crit,
                baseDamage = projectileDamage.damage * explosion.blastDamageCoefficient,
                damageType = projectileDamage.damageType,
                teamIndex = teamIndex
            };
            GetComponent<DamageAPI.ModdedDamageTypeHolderComponent>()?.CopyTo(blastAttack.moddedDamageTypes);
            blastAttack.Fire();
            if (explosion.explosionEffect)
            {
                EffectManager.SimpleEffect(explosion.explosionEffect, transform.position, Quaternion.identity, true);
            }
            Destroy(gameObject);
        }
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance = new ProjectileManager();
        public List<GameObject> firedProjectiles = new List<GameObject>();

        /// <summary>
        /// force and target are ignored here; the game stores the force in ProjectileDamage and
        /// hands the target to the projectile's target component.
        /// </summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit, DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
        {
            GameObject projectile = UnityEngine.Object.Instantiate(prefab, position, rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            controller.owner = owner;
            controller.teamIndex = TeamComponent.GetObjectTeam(owner);
            controller.speed = speedOverride >= 0f ? speedOverride : projectile.GetComponent<ProjectileSimple>().desiredForwardSpeed;
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            projectileDamage.damage = damage;
            projectileDamage.crit = crit;
            projectileDamage.damageColorIndex = damageColorIndex;
            firedProjectiles.Add(projectile);
        }
    }
}
