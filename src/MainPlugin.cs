/*
 * Turns the game's void mega crab body into a playable survivor when the plugin's Awake runs.
 * Awake binds one config entry per stat, loads the asset bundle, and builds the body prefab; it
 * then registers entity states, the survivor with its lobby display, and a master clone. The body
 * prefab has its stats overwritten from config and its inherited skills pruned, so that only the
 * two cannon families remain. It then gets new primary, secondary, utility and special families,
 * plus a scepter skill def that goes in no family. Every later step reads the static
 * characterPrefab, so CreatePrefab must run first.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace PlayableDevastator
{
	/// <summary>
	/// R2API submodules are hard dependencies because their APIs are called below. AncientScepter
	/// is a soft dependency, so the plugin still loads without it, and Awake only touches it behind
	/// the ModCompat check.
	/// </summary>
	[BepInDependency("com.bepis.r2api.content_management")]
	[BepInDependency("com.bepis.r2api.language")]
	[BepInDependency("com.DestroyedClone.AncientScepter", BepInDependency.DependencyFlags.SoftDependency)]
	[BepInDependency("com.bepis.r2api.loadout")]
	[BepInDependency("com.bepis.r2api.networking")]
	[BepInDependency("com.bepis.r2api.prefab")]
	[BepInDependency("com.bepis.r2api.sound")]
	[BepInPlugin(MODUID, MODNAME, VERSION)]
	[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
	public class MainPlugin : BaseUnityPlugin
	{
		/// <summary>
		/// These are protected internal static, so any class in this assembly can reach the shared
		/// lists without a plugin instance.
		/// </summary>
		protected internal static List<string> itemBlacklist = new List<string>();
		protected internal static List<PickupIndex> tier1 = new List<PickupIndex>();
		protected internal static List<PickupIndex> tier2 = new List<PickupIndex>();
		protected internal static List<PickupIndex> tier3 = new List<PickupIndex>();

		// Version
		public const string MODUID = "com.Garterio.PlayableDevastator";
		public const string MODNAME = "PlayableDevastator";
		/// <summary>
		/// VERSION feeds the BepInPlugin attribute, and NetworkCompatibility demands the same mod
		/// version on every client. Changing it makes peers on the old value incompatible.
		/// </summary>
		public const string VERSION = "1.1.0";

		// Main character stuff
		public const string SURVIVORNAME = "「Vօid Devastator』";
		public const string SURVIVORNAMEKEY = "DRAGONDEVASTATOR"; // Used for lang tokens
		/// <summary>
		/// Set only by CreatePrefab and null before it runs. The skill setup methods,
		/// RegisterCharacter and CreateDoppelganger all dereference it.
		/// </summary>
		public static GameObject characterPrefab;
		/// <summary>
		/// Lobby display clone built in RegisterCharacter from the configured body prefab.
		/// </summary>
		public GameObject characterDisplay;
		/// <summary>
		/// Master prefab cloned from the crab's master, with its bodyPrefab redirected to
		/// characterPrefab.
		/// </summary>
		public GameObject doppelganger;
		/// <summary>
		/// Copied from the cloned crab body's bodyColor rather than chosen here, and reused as the
		/// survivor's primaryColor.
		/// </summary>
		public static Color characterColor;

		/// <summary>
		/// Each entry is read once, when CreatePrefab copies the values onto the prefab's
		/// CharacterBody and HealthComponent. The shown code does not reapply edits made after
		/// that.
		/// </summary>
		protected internal static ConfigEntry<int> baseJumpCount;
		protected internal static ConfigEntry<float> mainRootSpeed;
		protected internal static ConfigEntry<float> baseMaxHealth;
		protected internal static ConfigEntry<float> levelMaxHealth;
		protected internal static ConfigEntry<float> baseRegen;
		protected internal static ConfigEntry<float> levelRegen;
		protected internal static ConfigEntry<float> baseMaxShield;
		protected internal static ConfigEntry<float> levelMaxShield;
		protected internal static ConfigEntry<float> baseMoveSpeed;
		protected internal static ConfigEntry<float> levelMoveSpeed;
		protected internal static ConfigEntry<float> baseAcceleration;
		protected internal static ConfigEntry<float> baseJumpPower;
		protected internal static ConfigEntry<float> levelJumpPower;
		protected internal static ConfigEntry<float> baseDamage;
		protected internal static ConfigEntry<float> levelDamage;
		protected internal static ConfigEntry<float> baseAttackSpeed;
		protected internal static ConfigEntry<float> levelAttackSpeed;
		protected internal static ConfigEntry<float> baseCrit;
		protected internal static ConfigEntry<float> levelCrit;
		protected internal static ConfigEntry<float> baseArmor;
		protected internal static ConfigEntry<float> levelArmor;

		// Fun little thing if anyone wanted to enable it
		protected internal static ConfigEntry<bool> openCrabRave;

		/// <summary>
		/// Assigned in SpecialSetup during CreatePrefab, which Awake runs before the AncientScepter
		/// branch, so the def exists by the time scepter support is added.
		/// </summary>
		protected internal static SkillDef scepterOverrideDef;

		/// <summary>
		/// Order matters here. Config must be bound before CreatePrefab reads the values, and the
		/// asset bundle must be populated before any setup method loads icons from it.
		/// </summary>
		private void Awake()
		{
			// Initialize configs
			{
				// Each stat gets its own section named after the stat, with a single key "Value".
				// BepInEx returns the value already in the config file if present and otherwise
				// writes and uses the default given here.
				baseJumpCount = this.Config.Bind<int>(
					new ConfigDefinition(
						"Base Jump Count",
						"Value"
					),
					1,
					new ConfigDescription(
						""
					)
				);
				mainRootSpeed = this.Config.Bind<float>(
					new ConfigDefinition(
						"Main Root Speed",
						"Value"
					),
					33f,
					new ConfigDescription(
						""
					)
				);
				baseMaxHealth = this.Config.Bind<float>(
					new ConfigDefinition(
						"Base Max Health",
						"Value"
					),
					160f,
					new ConfigDescription(
						""
					)
				);
				// The integer literal 45 converts implicitly to float, so this binds a float entry
				// like the rest.
				levelMaxHealth =
					this.Config.Bind<float>(
						new ConfigDefinition(
							"Level Max Health",
							"Value"
						),
						45,
						new ConfigDescription(
							""
						)
					);
				baseRegen = this.Config.Bind<float>(
					new ConfigDefinition(
						"Base Regen",
						"Value"
					),
					1,
					new ConfigDescription(
						""
					)
				);
				levelRegen = this.Config.Bind<float>(
					new ConfigDefinition(
						"Level Regen",
						"Value"
					),
					0.4f,
					new ConfigDescription(
						""
					)
				);
				baseMaxShield = this.Config.Bind<float>(
					new ConfigDefinition(
						"Base Max Shield",
						"Value"
					),
					0,
					new ConfigDescription(
						""
					)
				);
				levelMaxShield = this.Config.Bind<float>(
					new ConfigDefinition(
						"Level Max Shield",
						"Value"
					),
					0,
					new ConfigDescription(
						""
					)
				);
				baseMoveSpeed = this.Config.Bind<float>(
					new ConfigDefinition(
						"Base Move Speed",
						"Value"
					),
					6.5f,
					new ConfigDescription(
						""
					)
				);
				levelMoveSpeed = this.Config.Bind<float>(
					new ConfigDefinition(
						"Level Move Speed",
						"Value"
					),
					0f,
					new ConfigDescription(
						""
					)
				);
				baseAcceleration = this.Config.Bind<float>(
					new ConfigDefinition(
						"Base Acceleration",
						"Value"
					),
					110f,
					new ConfigDescription(
						""
					)
				);
				baseJumpPower = this.Config.Bind<float>(
					new ConfigDefinition(
						"Base Jump Power",
						"Value"
					),
					15f,
					new ConfigDescription(
						""
					)
				);
				levelJumpPower = this.Config.Bind<float>(
					new ConfigDefinition(
						"Level Jump Power",
						"Value"
					),
					0,
					new ConfigDescription(
						""
					)
				);
				baseDamage = this.Config.Bind<float>(
					new ConfigDefinition(
						"Base Damage",
						"Value"
					),
					12f,
					new ConfigDescription(
						""
					)
				);
				levelDamage =
					this.Config.Bind<float>(
						new ConfigDefinition(
							"Level Damage",
							"Value"
						),
						2.4f,
						new ConfigDescription(
							""
						)
					);
				baseAttackSpeed =
					this.Config.Bind<float>(
						new ConfigDefinition(
							"Base Attack Speed",
							"Value"
						),
						1f,
						new ConfigDescription(
							""
						)
					);
				levelAttackSpeed =
					this.Config.Bind<float>(
						new ConfigDefinition(
							"Level Attack Speed",
							"Value"
						),
						0f,
						new ConfigDescription(
							""
						)
					);
				baseCrit =
					this.Config.Bind<float>(
						new ConfigDefinition(
							"Base Crit",
							"Value"
						),
						0f,
						new ConfigDescription(
							""
						)
					);
				levelCrit =
					this.Config.Bind<float>(
						new ConfigDefinition(
							"Level Crit",
							"Value"
						),
						0f,
						new ConfigDescription(
							""
						)
					);
				baseArmor =
					this.Config.Bind<float>(
						new ConfigDefinition(
							"Base Armor",
							"Value"
						),
						90f,
						new ConfigDescription(
							""
						)
					);
				levelArmor =
					this.Config.Bind<float>(
						new ConfigDefinition(
							"Level Armor",
							"Value"
						),
						1f,
						new ConfigDescription(
							""
						)
					);
				openCrabRave =
					this.Config.Bind<bool>(
						new ConfigDefinition(
							"Cursed Crab Rave",
							"Enable"
						),
						false,
						new ConfigDescription(
							"Opens Crab Rave in the background"
						)
					);
			}

			// Prep the assets and prefab
			Assets.PopulateAssets();

			// CreatePrefab also performs all skill setup and adds the body, so RegisterCharacter
			// and CreateDoppelganger below find a finished characterPrefab.
			CreatePrefab();
			Prefabs.CreatePrefabs();
			// The skill defs built in CreatePrefab point at these state types, and registration
			// happens before the survivor is added.
			RegisterStates();
			// Needs characterColor, which CreatePrefab sets, as well as the prefab itself.
			RegisterCharacter();
			CreateDoppelganger();
			Hook.Hooks();

			// AncientScepter integration
			if (ModCompat.AncientScepterEnabled)
			{
				// Runs only when ModCompat reports AncientScepter present, so the plugin works
				// without that mod installed.
				ModCompat.AddScepterSupport();
			}
		}

		/// <summary>
		/// Every custom EntityState this plugin uses is passed to ContentAddition here. That covers
		/// CharacterMain as the main state and each skill's activationState, including
		/// SpecialScepter. A new state class used by a skill needs its own line here.
		/// </summary>
		private void RegisterStates()
		{
			bool addStateToStateCatalog = false;
			ContentAddition.AddEntityState<CharacterMain>(out addStateToStateCatalog);

			ContentAddition.AddEntityState<Primary>(out addStateToStateCatalog);
			ContentAddition.AddEntityState<FirePrimary>(out addStateToStateCatalog);
			ContentAddition.AddEntityState<Secondary>(out addStateToStateCatalog);
			ContentAddition.AddEntityState<Utility>(out addStateToStateCatalog);
			ContentAddition.AddEntityState<AltUtility>(out addStateToStateCatalog);
			ContentAddition.AddEntityState<Special>(out addStateToStateCatalog);
			ContentAddition.AddEntityState<SpecialScepter>(out addStateToStateCatalog);
		}

		/// <summary>
		/// The crab body comes from Addressables and is cloned through PrefabAPI with network
		/// registration enabled. The clone is modified, so the crab body itself is not changed.
		/// </summary>
		internal void CreatePrefab()
		{
			// Must be loaded via addressable asset as the primary body prefab is not registered
			characterPrefab = PrefabAPI.InstantiateClone(
				Addressables.LoadAssetAsync<GameObject>(
					"RoR2/DLC1/VoidMegaCrab/VoidMegaCrabBody.prefab"
				).WaitForCompletion(),
				"「Vօid Devastator』Body",
				true
			);

			// Yoinked from NotWretchedWeapons - enables hosting
			characterPrefab.GetComponent<NetworkIdentity>().localPlayerAuthority = true;

			// Because of the override bug, we have to bring the mega crab's capsule to us
			CapsuleCollider capsule = characterPrefab.GetComponent<CapsuleCollider>();
			// The crab's capsule is shrunk to radius 2 and height 5. The same collider object then
			// becomes the motor's capsule and, further down, the main hurtbox collider.
			capsule.radius = 2f;
			capsule.height = 5f;
			// Without this assignment the KinematicCharacterMotor keeps using its own capsule
			// reference instead of the resized one.
			characterPrefab.GetComponent<KinematicCharacterController.KinematicCharacterMotor>().Capsule = capsule;

			// fix weird shit
			characterPrefab.AddComponent<FixStupidCollider>();

			// Stats on this component are overwritten from the config entries. Whatever the crab
			// body had is discarded except bodyColor, which is read at 389.
			CharacterBody body = characterPrefab.GetComponent<CharacterBody>();
			body.name = "「Vօid Devastator』Body";
			body.baseNameToken = SURVIVORNAME;
			// Assignment replaces all flags with exactly these two, so any other flags the crab
			// body carried are dropped.
			body.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes | CharacterBody.BodyFlags.Void;
			body.mainRootSpeed = mainRootSpeed.Value;

			// One-to-one copy from config. With the defaults, the body starts with 160 max health,
			// 12 damage and 90 armor.
			body.baseMaxHealth = baseMaxHealth.Value;
			body.levelMaxHealth = levelMaxHealth.Value;
			body.baseRegen = baseRegen.Value;
			body.levelRegen = levelRegen.Value;
			body.baseMaxShield = baseMaxShield.Value;
			body.levelMaxShield = levelMaxShield.Value;
			body.baseMoveSpeed = baseMoveSpeed.Value;
			body.levelMoveSpeed = levelMoveSpeed.Value;
			body.baseAcceleration = baseAcceleration.Value;
			body.baseJumpPower = baseJumpPower.Value;
			body.levelJumpPower = levelJumpPower.Value;
			body.baseDamage = baseDamage.Value;
			body.levelDamage = levelDamage.Value;
			body.baseAttackSpeed = baseAttackSpeed.Value;
			body.levelAttackSpeed = levelAttackSpeed.Value;
			body.baseCrit = baseCrit.Value;
			body.levelCrit = levelCrit.Value;
			body.baseArmor = baseArmor.Value;
			body.levelArmor = levelArmor.Value;
			body.baseJumpCount = baseJumpCount.Value;
			body.hideCrosshair = false;
			// Read after the stat overrides, but bodyColor is never changed here, so this is the
			// crab's own color.
			characterColor = body.bodyColor;

			// Raises the aim origin to 6 units above the body's root, so projectiles spawn from
			// the upper body.
			body.aimOriginTransform.localPosition = new Vector3(0f, 6f, 0f);

			// Starting pools match the configured maxima, for example 160 health and 0 shield with
			// defaults.
			HealthComponent health = characterPrefab.GetComponent<HealthComponent>();
			health.health = baseMaxHealth.Value;
			health.shield = baseMaxShield.Value;
			health.barrier = 0f;
			health.magnetiCharge = 0f;
			health.body = null;
			health.dontShowHealthbar = false;
			health.globalDeathEventChanceCoefficient = 1f;

			// Sets how far away, 14 units, the survivor can interact with objects.
			characterPrefab.GetComponent<Interactor>().maxInteractionDistance = 14f;
			characterPrefab.GetComponent<InteractionDriver>().highlightInteractor = true;

			// Swaps the crab's camera parameters for the standard survivor camera asset from
			// Addressables.
			characterPrefab.GetComponent<CameraTargetParams>().cameraParams = Addressables.LoadAssetAsync<CharacterCameraParams>("RoR2/Base/Common/ccpStandard.asset").WaitForCompletion();

			ModelLocator modelLoc = characterPrefab.GetComponent<ModelLocator>();

			// Lowers the model base by 2.6 units, which offsets the visual mesh against the
			// resized capsule.
			modelLoc.modelBaseTransform.localPosition = new Vector3(0f, -2.6f, 0f);

			GameObject model = modelLoc.modelTransform.gameObject;
			// Shrinks the visual model to 30 percent; the hurtbox is taken from the capsule, not
			// from the model mesh.
			model.transform.localScale = Vector3.one * 0.3f;

			HurtBoxGroup hurtBoxGroup = model.GetComponent<HurtBoxGroup>();
			// The main hurtbox uses the resized capsule, so the area that takes hits matches the
			// movement collider.
			hurtBoxGroup.mainHurtBox.collider = capsule;

			EntityStateMachine mainSSM = body.GetComponent<EntityStateMachine>();
			// GetComponent returns the first EntityStateMachine on the body. That machine is the
			// one that idles in CharacterMain.
			mainSSM.mainStateType = new SerializableEntityStateType(typeof(CharacterMain));

			// stupid empty state machines none of them work
			Utils.NewStateMachine<Idle>(characterPrefab, "Shield");
			// Adds state machines named "Shield" and "Weapon". The alternate utility's skill def
			// activates on "Shield", so removing it would leave Abjure with no machine to run in.
			Utils.NewStateMachine<Idle>(characterPrefab, "Weapon");

			// NetworkState stuff
			NetworkStateMachine networkStateMachine = body.GetComponent<NetworkStateMachine>();
			// Reassigned after the two new machines exist, so networked state sync covers them
			// too. Moving this above the NewStateMachine calls would leave them out.
			networkStateMachine.stateMachines = characterPrefab.GetComponents<EntityStateMachine>();

			// Skills must be final before AddBody registers the prefab.
			SkillSetup();

			ContentAddition.AddBody(characterPrefab);
		}

		/// <summary>
		/// Keeps each GenericSkill whose family's first variant activates on "WhiteCannon" or
		/// "BlackCannon" and destroys every other one. For example, a skill whose first variant
		/// uses "BackWeapon" is removed.
		/// </summary>
		private void SkillSetup()
		{
			GenericSkill[] skills = characterPrefab.GetComponentsInChildren<GenericSkill>();
			foreach (GenericSkill skill in skills)
			{
				// intended functionality is to erase all skills that are NOT just white cannon and black cannon
				// just more lenient against mods with this functionality
				if (skill.skillFamily.variants[0].skillDef.activationStateMachineName != "WhiteCannon" && skill.skillFamily.variants[0].skillDef.activationStateMachineName != "BlackCannon")
					DestroyImmediate(skill);
			}

			// The primary and secondary setups reuse the surviving cannon components through the
			// SkillLocator, while the utility and special setups add fresh GenericSkill
			// components.
			PassiveSetup();
			PrimarySetup();
			SecondarySetup();
			UtilitySetup();
			SpecialSetup();
		}

		private void PassiveSetup()
		{
			SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

			LanguageAPI.Add("DRAGONDEVASTATOR_PASSIVE_NAME", "Collapsing Star");
			LanguageAPI.Add("DRAGONDEVASTATOR_PASSIVE_DESCRIPTION", "As a creature of the <style=cIsVoid>Void</style>, the Devastator dies spectacularly, creating a <style=cIsVoid>void rift</style> on death that <style=cDeath>executes</style> everything inside the bubble. Additionally, every time the Devastator would inflict one stack of <style=cIsDamage>collapse</style>, inflict another.");

			// Set the passive skill
			skillLocator.passiveSkill.enabled = true;
			skillLocator.passiveSkill.skillNameToken = "DRAGONDEVASTATOR_PASSIVE_NAME";
			skillLocator.passiveSkill.skillDescriptionToken = "DRAGONDEVASTATOR_PASSIVE_DESCRIPTION";
			// Loads an icon by asset name from the bundle that Assets.PopulateAssets loaded in
			// Awake; every skill icon below depends on that same bundle.
			skillLocator.passiveSkill.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("passive");
		}

		private void PrimarySetup()
		{
			SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

			LanguageAPI.Add("DRAGONDEVASTATOR_M1", "Scour");
			LanguageAPI.Add("DRAGONDEVASTATOR_M1_DESCRIPTION", "Fire a spray of explosive minelets for <style=cIsDamage>85% damage</style>. They stick to terrain and can be detonated with Banish Charge, dealing it's full <style=cIsDamage>damage</style> in a small area.");

			// The crab's white cannon SkillDef is instantiated rather than edited, so its stock
			// and cooldown settings carry over without changing the asset the enemy uses. Only the
			// state and the texts are replaced.
			SkillDef primarySkillDef = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<SkillDef>("RoR2/DLC1/VoidMegaCrab/FireCrabWhiteCannon.asset").WaitForCompletion());
			primarySkillDef.activationState = new SerializableEntityStateType(typeof(Primary));
			primarySkillDef.skillDescriptionToken = "DRAGONDEVASTATOR_M1_DESCRIPTION";
			primarySkillDef.skillName = "DRAGONDEVASTATOR_M1";
			primarySkillDef.skillNameToken = "DRAGONDEVASTATOR_M1";
			primarySkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("m1");
			ContentAddition.AddSkillDef(primarySkillDef);

			// Precondition: skillLocator.primary must still point at a component that survived
			// SkillSetup. The family is copied, slot 0 is replaced, and any later variants are
			// left in place.
			SkillFamily primaryFamily = Instantiate(skillLocator.primary.skillFamily);
			primaryFamily.variants[0] = new SkillFamily.Variant
			{
				skillDef = primarySkillDef,
				viewableNode = new ViewablesCatalog.Node(primarySkillDef.skillNameToken, false, null)
			};
			ContentAddition.AddSkillFamily(primaryFamily);
			// The copied family is written into the component through reflection on its
			// "_skillFamily" field.
			Reflection.SetFieldValue(skillLocator.primary, "_skillFamily", primaryFamily);
		}

		private void SecondarySetup()
		{
			SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

			LanguageAPI.Add("DRAGONDEVASTATOR_M2", "Banish Charge");
			LanguageAPI.Add("DRAGONDEVASTATOR_M2_DESCRIPTION", "Hurl an unstable void explosive for <style=cIsDamage>600% damage</style>.");

			// Same approach as the primary, using the crab's black cannon SkillDef with the
			// Secondary state.
			SkillDef secondarySkillDef = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<SkillDef>("RoR2/DLC1/VoidMegaCrab/FireCrabBlackCannon.asset").WaitForCompletion());
			secondarySkillDef.activationState = new SerializableEntityStateType(typeof(Secondary));
			secondarySkillDef.skillDescriptionToken = "DRAGONDEVASTATOR_M2_DESCRIPTION";
			secondarySkillDef.skillName = "DRAGONDEVASTATOR_M2";
			secondarySkillDef.skillNameToken = "DRAGONDEVASTATOR_M2";
			secondarySkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("m2");
			ContentAddition.AddSkillDef(secondarySkillDef);

			SkillFamily secondaryFamily = Instantiate(skillLocator.secondary.skillFamily);
			secondaryFamily.variants[0] = new SkillFamily.Variant
			{
				skillDef = secondarySkillDef,
				viewableNode = new ViewablesCatalog.Node(secondarySkillDef.skillNameToken, false, null)
			};
			ContentAddition.AddSkillFamily(secondaryFamily);
			// Without this the secondary slot would keep the crab's family instead of the copy
			// holding Banish Charge.
			Reflection.SetFieldValue(skillLocator.secondary, "_skillFamily", secondaryFamily);
		}

		/// <summary>
		/// Builds the utility from scratch, because SkillSetup removed the crab's utility. It
		/// creates Submerge as variant 0 and appends Abjure as variant 1 of the same family.
		/// </summary>
		private void UtilitySetup()
		{
			SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

			LanguageAPI.Add("DRAGONDEVASTATOR_UTIL", "Submerge");
			LanguageAPI.Add("DRAGONDEVASTATOR_UTIL_DESCRIPTION", "Retreat into the void briefly, re-emerging a short distance away, influenced by directional input. An explosion is created on arrival around Devastator, <style=cIsDamage>stunning</style> and dealing <style=cIsDamage>280% damage</style>.");

			SkillDef utilitySkillDef = ScriptableObject.CreateInstance<SkillDef>();
			utilitySkillDef.activationState = new SerializableEntityStateType(typeof(Utility));
			// Runs on the "Body" machine, so activating it replaces whatever state that machine is
			// in.
			utilitySkillDef.activationStateMachineName = "Body";
			// Two charges, restoring one every 4 seconds. After spending both, one returns at 4
			// seconds and the second at 8.
			utilitySkillDef.baseMaxStock = 2;
			utilitySkillDef.baseRechargeInterval = 4f;
			utilitySkillDef.beginSkillCooldownOnSkillEnd = false;
			utilitySkillDef.canceledFromSprinting = false;
			utilitySkillDef.fullRestockOnAssign = false;
			utilitySkillDef.interruptPriority = InterruptPriority.Any;
			utilitySkillDef.isCombatSkill = false;
			utilitySkillDef.mustKeyPress = true;
			utilitySkillDef.cancelSprintingOnActivation = false;
			utilitySkillDef.rechargeStock = 1;
			utilitySkillDef.requiredStock = 1;
			utilitySkillDef.stockToConsume = 1;
			utilitySkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("utility");
			utilitySkillDef.skillDescriptionToken = "DRAGONDEVASTATOR_UTIL_DESCRIPTION";
			utilitySkillDef.skillName = "DRAGONDEVASTATOR_UTIL";
			utilitySkillDef.skillNameToken = "DRAGONDEVASTATOR_UTIL";
			ContentAddition.AddSkillDef(utilitySkillDef);

			// A new GenericSkill is added and becomes the utility slot. Its family is created with
			// one empty slot and stored through reflection, then read back via the property.
			skillLocator.utility = characterPrefab.AddComponent<GenericSkill>();
			SkillFamily utilityFamily = ScriptableObject.CreateInstance<SkillFamily>();
			utilityFamily.variants = new SkillFamily.Variant[1];
			Reflection.SetFieldValue(skillLocator.utility, "_skillFamily", utilityFamily);
			SkillFamily newFamily = skillLocator.utility.skillFamily;

			newFamily.variants[0] = new SkillFamily.Variant
			{
				skillDef = utilitySkillDef,
				viewableNode = new ViewablesCatalog.Node(utilitySkillDef.skillNameToken, false, null)
			};
			// The family is registered before Abjure is appended, and the append at 581 targets
			// this same family object.
			ContentAddition.AddSkillFamily(newFamily);

			#region AltUtility
			LanguageAPI.Add("DRAGONDEVASTATORALT_UTIL", "Abjure");
			LanguageAPI.Add("DRAGONDEVASTATORALT_UTIL_DESCRIPTION", "Create a bubble of <style=cIsVoid>void energy</style>, negating <style=cIsDamage>projectiles</style> around the Devastator briefly. Any damage taken while the bubble is active is returned to the attacker and its <style=cIsDamage>damage</style> is doubled.");

			utilitySkillDef = ScriptableObject.CreateInstance<SkillDef>();
			utilitySkillDef.activationState = new SerializableEntityStateType(typeof(AltUtility));
			// Depends on the "Shield" state machine that CreatePrefab adds before SkillSetup runs.
			utilitySkillDef.activationStateMachineName = "Shield";
			utilitySkillDef.baseMaxStock = 1;
			// A single charge with an 8 second recharge.
			utilitySkillDef.baseRechargeInterval = 8f;
			utilitySkillDef.beginSkillCooldownOnSkillEnd = false;
			utilitySkillDef.canceledFromSprinting = false;
			utilitySkillDef.fullRestockOnAssign = false;
			utilitySkillDef.interruptPriority = InterruptPriority.Any;
			utilitySkillDef.isCombatSkill = false;
			utilitySkillDef.mustKeyPress = true;
			utilitySkillDef.cancelSprintingOnActivation = false;
			utilitySkillDef.rechargeStock = 1;
			utilitySkillDef.requiredStock = 1;
			utilitySkillDef.stockToConsume = 1;
			utilitySkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("altutility");
			utilitySkillDef.skillDescriptionToken = "DRAGONDEVASTATORALT_UTIL_DESCRIPTION";
			utilitySkillDef.skillName = "DRAGONDEVASTATORALT_UTIL";
			utilitySkillDef.skillNameToken = "DRAGONDEVASTATORALT_UTIL";
			ContentAddition.AddSkillDef(utilitySkillDef);

			// Array.Resize allocates a longer array and copies the existing entries, growing the
			// family from 1 to 2 so index 1 holds Abjure.
			Array.Resize<SkillFamily.Variant>(ref newFamily.variants, newFamily.variants.Length + 1);
			newFamily.variants[newFamily.variants.Length - 1] = new SkillFamily.Variant
			{
				skillDef = utilitySkillDef,
				unlockableDef = null,
				viewableNode = new ViewablesCatalog.Node(utilitySkillDef.skillNameToken, false, null)
			};
			#endregion
		}

		/// <summary>
		/// Creates the special skill and its family, plus the scepter variant that only the
		/// AncientScepter integration uses.
		/// </summary>
		private void SpecialSetup()
		{
			SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

			LanguageAPI.Add("DRAGONDEVASTATOR_SPEC", "Annihilate");
			LanguageAPI.Add("DRAGONDEVASTATOR_SPEC_DESCRIPTION", "Fire a burst of homing void spikes that deal <style=cIsDamage>34% damage</style> each and stick to hit surfaces, <style=cIsDamage>detonating</style> after a short duration for <style=cIsDamage>17% damage</style> and applies <style=cIsDamage>Collapse</style>.");

			SkillDef specialSkillDef = ScriptableObject.CreateInstance<SkillDef>();
			specialSkillDef.activationState = new SerializableEntityStateType(typeof(Special));
			// Runs on a machine named "BackWeapon", which this file neither creates nor renames.
			specialSkillDef.activationStateMachineName = "BackWeapon";
			specialSkillDef.baseMaxStock = 1;
			specialSkillDef.baseRechargeInterval = 8f;
			specialSkillDef.beginSkillCooldownOnSkillEnd = false;
			specialSkillDef.canceledFromSprinting = false;
			specialSkillDef.fullRestockOnAssign = false;
			specialSkillDef.interruptPriority = InterruptPriority.Any;
			specialSkillDef.isCombatSkill = true;
			specialSkillDef.mustKeyPress = true;
			specialSkillDef.cancelSprintingOnActivation = false;
			specialSkillDef.rechargeStock = 1;
			specialSkillDef.requiredStock = 1;
			specialSkillDef.stockToConsume = 1;
			specialSkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("special");
			specialSkillDef.skillDescriptionToken = "DRAGONDEVASTATOR_SPEC_DESCRIPTION";
			specialSkillDef.skillName = "DRAGONDEVASTATOR_SPEC";
			specialSkillDef.skillNameToken = "DRAGONDEVASTATOR_SPEC";
			ContentAddition.AddSkillDef(specialSkillDef);

			skillLocator.special = characterPrefab.AddComponent<GenericSkill>();
			SkillFamily specialFamily = ScriptableObject.CreateInstance<SkillFamily>();
			specialFamily.variants = new SkillFamily.Variant[1];
			Reflection.SetFieldValue(skillLocator.special, "_skillFamily", specialFamily);
			SkillFamily newFamily = skillLocator.special.skillFamily;

			// Slot 0 is the only variant, so Annihilate is the single choice for the special slot.
			newFamily.variants[0] = new SkillFamily.Variant
			{
				skillDef = specialSkillDef,
				viewableNode = new ViewablesCatalog.Node(specialSkillDef.skillNameToken, false, null)
			};
			ContentAddition.AddSkillFamily(newFamily);

			#region SCEPTER SKILL
			LanguageAPI.Add("DRAGONDEVASTATOR_SPEC_SCEPTER", "Unmaker Barrage");
			LanguageAPI.Add("DRAGONDEVASTATOR_SPEC_DESCRIPTION_SCEPTER", "Fire a cluster of homing void spikes that burrow into enemies and terrain, that create a large explosion dealing <style=cIsDamage>17% damage</style> and applies <style=cIsDamage>Collapse</style>.");

			// Mirrors the special's settings but activates SpecialScepter with its own icon and
			// tokens. It is registered as a skill def yet placed in no family.
			scepterOverrideDef = ScriptableObject.CreateInstance<SkillDef>();
			scepterOverrideDef.activationState = new SerializableEntityStateType(typeof(SpecialScepter));
			scepterOverrideDef.activationStateMachineName = "BackWeapon";
			scepterOverrideDef.baseMaxStock = 1;
			scepterOverrideDef.baseRechargeInterval = 8f;
			scepterOverrideDef.beginSkillCooldownOnSkillEnd = false;
			scepterOverrideDef.canceledFromSprinting = false;
			scepterOverrideDef.fullRestockOnAssign = false;
			scepterOverrideDef.interruptPriority = InterruptPriority.Any;
			scepterOverrideDef.isCombatSkill = true;
			scepterOverrideDef.mustKeyPress = true;
			scepterOverrideDef.cancelSprintingOnActivation = false;
			scepterOverrideDef.rechargeStock = 1;
			scepterOverrideDef.requiredStock = 1;
			scepterOverrideDef.stockToConsume = 1;
			scepterOverrideDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("scepter");
			scepterOverrideDef.skillDescriptionToken = "DRAGONDEVASTATOR_SPEC_DESCRIPTION_SCEPTER";
			scepterOverrideDef.skillName = "DRAGONDEVASTATOR_SPEC_SCEPTER";
			scepterOverrideDef.skillNameToken = "DRAGONDEVASTATOR_SPEC_SCEPTER";
			ContentAddition.AddSkillDef(scepterOverrideDef);
			#endregion
		}

		/// <summary>
		/// Builds the lobby display prefab, then registers the description, outro and failure texts
		/// and the SurvivorDef that ties the body and display together.
		/// </summary>
		private void RegisterCharacter()
		{
			#region Display

			// Cloned from the configured body, so it inherits the resized model and materials.
			// Motor, body and direction components are then destroyed so the display does not
			// behave as a live character.
			characterDisplay = PrefabAPI.InstantiateClone(characterPrefab, "「Vօid Devastator』Display", true);
			Destroy(characterDisplay.GetComponent<KinematicCharacterController.KinematicCharacterMotor>());
			Destroy(characterDisplay.GetComponent<CharacterBody>());
			Destroy(characterDisplay.GetComponent<CharacterMotor>());
			Destroy(characterDisplay.GetComponent<CharacterDirection>());

			characterDisplay.transform.localRotation = Quaternion.Euler(0f, 344f, 0f);
			// Both the local and world rotation are set to a 344 degree yaw.
			characterDisplay.transform.rotation = Quaternion.Euler(0f, 344f, 0f);

			characterDisplay.transform.localScale = Vector3.one * 0.5f;
			characterDisplay.transform.position = new Vector3(0f, 1.5f, 0f);

			characterDisplay.AddComponent<DisplayController>();
			// Resets the model base scale to 1 after the root is scaled to 0.5.
			characterDisplay.GetComponent<ModelLocator>().modelBaseTransform.localScale = Vector3.one;

			// Material fix - from NotWretchedWeapons
			CharacterModel.RendererInfo[] rendererInfos = characterDisplay.GetComponentInChildren<CharacterModel>().baseRendererInfos;
			// Each default material is instantiated before the DITHER keyword is disabled, so the
			// shared crab material is left untouched.
			for (int i = 0; i < rendererInfos.Length; i++)
			{
				Material newMat = UnityEngine.Object.Instantiate(rendererInfos[i].defaultMaterial);
				newMat.DisableKeyword("DITHER");
				// RendererInfo is a struct, but indexing the array writes into the element in
				// place, so the component's array receives the new material.
				rendererInfos[i].defaultMaterial = newMat;
			}

			#endregion

			// Token for the survivor description
			string desc = "" +
				"Void Devastator is a bulky tank of a survivor, using ranged attacks to batter whole groups of foes while inflicting multiple stacks of collapse." +
				"<style=cSub>\r\n\r\n" +
				"< ! > Devastator is a little slower than the average survivor- especially when using the alternate utility." + Environment.NewLine +
				"<style=cSub>\r\n\r\n" +
				"< ! > Scour is a close-range combo setup tool. It leaves explosive charges embedded where it strikes, which can be detonated with either Banish Charge or the explosion from Submerge. " + Environment.NewLine +
				"<style=cSub>\r\n\r\n" +
				"< ! > Your utility choice massively influences your build- Submerge gives excellent evasion and offense, while Abjure makes you a tanky bulwark." + Environment.NewLine +
				"<style=cSub>\r\n\r\n" +
				"< ! > Annihilate's on-hit and on-explode damage are both fairly weak, but the flurries of Collapse inflicted can decimate the health of bosses." + Environment.NewLine +
				"<style=cSub>\r\n\r\n" +
				"< ! > It is time for crab.";

			// Token for the ending of VoidMegaCrab
			string outro = "..and so it left, off to hunt more prey among the stars.";

			// Token for the escape failure
			string outroFailure = "..and so it returned, having caught worthy quarry.";

			// The name token's value is the stylized SURVIVORNAME, the same string the body uses
			// as its baseNameToken.
			LanguageAPI.Add("DRAGONDEVASTATOR_NAME", SURVIVORNAME);
			LanguageAPI.Add("DRAGONDEVASTATOR_DESCRIPTION", desc);
			LanguageAPI.Add("DRAGONDEVASTATOR_SUBTITLE", "");
			LanguageAPI.Add("DRAGONDEVASTATOR_OUTRO", outro);
			LanguageAPI.Add("DRAGONDEVASTATOR_FAIL", outroFailure);

			// No unlockableDef is assigned. The survivor pairs the body prefab with the display
			// built above and takes the crab body's color.
			SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
			survivorDef.cachedName = "DRAGONDEVASTATOR_NAME";
			survivorDef.unlockableDef = null;
			survivorDef.descriptionToken = "DRAGONDEVASTATOR_DESCRIPTION";
			survivorDef.primaryColor = characterColor;
			survivorDef.bodyPrefab = characterPrefab;
			survivorDef.displayPrefab = characterDisplay;
			survivorDef.outroFlavorToken = "DRAGONDEVASTATOR_OUTRO";
			survivorDef.mainEndingEscapeFailureFlavorToken = "DRAGONDEVASTATOR_FAIL";
			// Registered last, after both prefabs and all tokens it refers to exist.
			ContentAddition.AddSurvivorDef(survivorDef);
		}

		// Cool for co-op, yet also lets us theoretically be enemies
		private void CreateDoppelganger()
		{
			// Clones the crab's master from Addressables under a new name with network
			// registration, leaving the game's own master asset unchanged.
			doppelganger = PrefabAPI.InstantiateClone(
				Addressables.LoadAssetAsync<GameObject>(
					"RoR2/DLC1/VoidMegaCrab/VoidMegaCrabMaster.prefab"
				).WaitForCompletion(),
				"「Vօid Devastator』Master",
				true
			);

			ContentAddition.AddMaster(doppelganger);

			CharacterMaster master = doppelganger.GetComponent<CharacterMaster>();
			// The master is registered first and edited afterward. The edit makes it spawn this
			// survivor's body instead of the crab's, which requires CreatePrefab to have run.
			master.bodyPrefab = characterPrefab;
		}
	}
}
