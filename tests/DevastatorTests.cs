using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AncientScepter;
using EntityStates.VoidMegaCrab.BackWeapon;
using Example;
using PlayableDevastator;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// One world a process: the plug-ins load once, with AncientScepter, over a config file written here; each test starts
// a new run with the player and the doppelganger 20 units ahead.
public class DevastatorTests
{
    static DevastatorTests()
    {
        // A GUID-named folder keeps files from earlier processes out, and the config has to be in
        // place before Host.Load, because the stats test sees the values from this file.
        string folder = Path.Combine(Path.GetTempPath(), "devastator-" + Guid.NewGuid());
        Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
        // Base Damage parses as 20, while "lots" cannot parse as armor, which the config test
        // expects to come back as the default 90, both on the body and rewritten in the file.
        File.WriteAllText(Path.Combine(folder, "BepInEx", "config", "com.Garterio.PlayableDevastator.cfg"), "[Base Damage]\nValue = 20\n\n[Base Armor]\nValue = lots\n");
        // Making the temp folder the working directory lets the relative BepInEx/config path, read
        // again in the config test, resolve to the file written above.
        Directory.SetCurrentDirectory(folder);
        Host.Load(true);
    }

    public DevastatorTests()
    {
        Host.StartRun();
    }

    /// <summary>
    /// Both properties are read again on each use, so after StartRun they point at the current
    /// run's player and projectile list.
    /// </summary>
    private static SkillLocator Skills => Host.player.GetComponent<SkillLocator>();

    private static List<GameObject> Fired => ProjectileManager.instance.firedProjectiles;

    /// <summary>
    /// The cap is 500 ticks, 10 seconds at the 0.02 fixed step; if done never turns true the loop
    /// just stops, so the assertion after it has to catch that.
    /// </summary>
    private static void TickUntil(Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++)
        {
            UnityEngine.Time.Tick();
        }
    }

    [Fact]
    public void LoadingRegistersTheSurvivorWithItsSkillsStatesTokensAndDisplay()
    {
        // Assert.Single also proves the survivor was added exactly once, even though loading runs
        // in a static constructor shared by every test.
        SurvivorDef survivor = Assert.Single(ContentManager.survivorDefs);
        Assert.Equal("「Vօid Devastator』Body", survivor.bodyPrefab.name);
        Assert.Contains(survivor.bodyPrefab, ContentManager.bodyPrefabs);
        SkillLocator skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
        // The four slots give five names because the variants of each family are flattened, and
        // utility holds two: Submerge and Abjure. Abjure is the variants[1] that the Abjure test
        // selects.
        Assert.Equal(new[] { "Scour", "Banish Charge", "Submerge", "Abjure", "Annihilate" }, new[] { skills.primary, skills.secondary, skills.utility, skills.special }.SelectMany(s => s.skillFamily.variants).Select(v => Language.GetString(v.skillDef.skillNameToken)));
        Assert.Equal("Collapsing Star", Language.GetString(skills.passiveSkill.skillNameToken));
        Assert.StartsWith("Void Devastator is a bulky tank", Language.GetString(survivor.descriptionToken));
        Assert.Contains(MainPlugin.scepterOverrideDef, ContentManager.skillDefs);
        // Assert.Subset passes when every one of these eight state types is among the registered
        // entity states; other registered types do not matter.
        Assert.Subset(ContentManager.entityStateTypes.ToHashSet(), new[] { typeof(CharacterMain), typeof(Primary), typeof(FirePrimary), typeof(Secondary), typeof(Utility), typeof(AltUtility), typeof(Special), typeof(SpecialScepter) }.ToHashSet());
        Assert.Contains(Prefabs.shieldBuff, ContentManager.buffDefs);
        Assert.Contains(Prefabs.dashEffect, ContentManager.effectPrefabs);

        GameObject display = Object.Instantiate(survivor.displayPrefab);
        // The display clone stands at (0, 1.5, 0), and its material has DITHER off while the
        // spawned player's keeps it on, so the two are set up differently.
        Assert.Equal(new Vector3(0f, 1.5f, 0f), display.transform.position);
        Assert.False(display.GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial.IsKeywordEnabled("DITHER"));
        Assert.True(Host.player.GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial.IsKeywordEnabled("DITHER"));
        Object.Destroy(display);
    }

    [Fact]
    public void ConfigFileSetsTheStatsAndAValueThatDoesNotParseGivesTheDefault()
    {
        // The armor falls back to 90 because "lots" does not parse, and health stays at 160
        // because the file has no section for it.
        Assert.Equal(20f, Host.player.damage);
        Assert.Equal(90f, Host.player.armor);
        Assert.Equal(160f, Host.player.maxHealth);
        string file = File.ReadAllText(Path.Combine("BepInEx", "config", "com.Garterio.PlayableDevastator.cfg"));
        Assert.Contains("[Base Armor]\nValue = 90\n", file);
        // This section was not in the written file, so its presence shows the plug-in adds missing
        // entries with their default, False, and a description line.
        Assert.Contains("[Cursed Crab Rave]\n## Opens Crab Rave in the background\nEnable = False\n", file);
    }

    [Fact]
    public void SpawnedBodyResetsItsCapsuleAndKeepsTheSprintAnimationOff()
    {
        Assert.Equal(3f, Host.player.GetComponent<CapsuleCollider>().height);
        // With sprinting forced on, one tick must leave the Body machine in CharacterMain and the
        // animator's isSprinting bool false.
        Host.player.isSprinting = true;
        UnityEngine.Time.Tick();
        Assert.IsType<CharacterMain>(EntityStateMachine.FindByCustomName(Host.player.gameObject, "Body").state);
        Assert.False(Host.player.GetComponentInChildren<Animator>().GetBool("isSprinting"));
    }

    [Fact]
    public void PrimaryChargesThenFiresTenProjectilesOneATick()
    {
        float pressed = UnityEngine.Time.fixedTime;
        Skills.primary.ExecuteIfReady();
        TickUntil(() => Fired.Count > 0);
        // A charge of 0.6 to 0.7 seconds is 30 to 35 ticks at 0.02 each.
        Assert.InRange(UnityEngine.Time.fixedTime - pressed, 0.6f, 0.7f);
        // After the first shot, each single tick adds exactly one projectile, up to ten.
        for (int count = 2; count <= 10; count++)
        {
            UnityEngine.Time.Tick();
            Assert.Equal(count, Fired.Count);
        }
        Host.Tick(1f);
        Assert.Equal(10, Fired.Count);
        // Ten hits at 0.85 of the body's damage each; with damage 20 that totals 170, compared to
        // three decimal places.
        Assert.Equal(10 * 0.85f * Host.player.damage, Host.enemy.healthComponent.damageTaken.Sum(d => d.damage), 3);
    }

    [Fact]
    public void SecondaryChargesThenTheBlackCannonShotHitsTheEnemy()
    {
        Skills.secondary.ExecuteIfReady();
        // Nothing has left after 0.95 seconds of charge, and by 1.95 seconds exactly one black
        // cannon shot has flown, dealing 6 times 20, that is 120.
        Host.Tick(0.95f);
        Assert.Empty(Fired);
        Host.Tick(1f);
        Assert.Equal("MegaCrabBlackCannonProjectile(Clone)", Assert.Single(Fired).name);
        Assert.Equal(6f * Host.player.damage, Assert.Single(Host.enemy.healthComponent.damageTaken).damage, 3);
    }

    [Fact]
    public void UtilityDashesAlongTheFacingWithHurtboxesOffThenStunsTheEnemyAndSparesTheUser()
    {
        HurtBoxGroup hurtBoxes = Host.player.GetComponentInChildren<HurtBoxGroup>();
        Skills.utility.ExecuteIfReady();
        Host.Tick(0.1f);
        // The deactivator counter is 1 while the dash runs at 0.1 seconds and back to 0 by 0.6, so
        // the hurtboxes are turned off only for the dash.
        Assert.Equal(1, hurtBoxes.hurtBoxesDeactivatorCounter);
        Host.Tick(0.5f);
        Assert.Equal(0, hurtBoxes.hurtBoxesDeactivatorCounter);
        Assert.Equal(0f, Host.player.transform.position.x);
        // With no move input, the dash follows the facing along z to between 7.5 and 8.8, about 12
        // units short of the enemy, close enough for the blast to land: 2.8 times 20, that is 56,
        // with a one-second stun.
        Assert.InRange(Host.player.transform.position.z, 7.5f, 8.8f);
        DamageInfo blast = Assert.Single(Host.enemy.healthComponent.damageTaken);
        Assert.Equal(2.8f * Host.player.damage, blast.damage, 3);
        Assert.Equal(DamageType.Stun1s, blast.damageType);
        Assert.Empty(Host.player.healthComponent.damageTaken);
    }

    [Fact]
    public void UtilityDashFollowsTheMoveInputAndItsBlastMissesAnEnemyBeyondFifteenUnits()
    {
        Host.player.GetComponent<InputBankTest>().moveVector = new Vector3(1f, 0f, 0f);
        Skills.utility.ExecuteIfReady();
        Host.Tick(0.5f);
        // The move input steers the dash along x to about 8, which leaves the enemy about 21.5
        // units away (the square root of 8 squared plus 20 squared), so it takes no damage.
        Assert.InRange(Host.player.transform.position.x, 7.5f, 8.8f);
        Assert.Equal(0f, Host.player.transform.position.z);
        Assert.Empty(Host.enemy.healthComponent.damageTaken);
    }

    [Fact]
    public void AbjureReturnsDamageFromAnAttackerDoubledUntilItsBuffAndBubbleGo()
    {
        // variants[1] of the utility family replaces Submerge with Abjure before the skill is
        // used.
        Skills.utility.SetBaseSkill(Skills.utility.skillFamily.variants[1].skillDef);
        Skills.utility.ExecuteIfReady();
        UnityEngine.Time.Tick();
        Assert.True(Host.player.HasBuff(Prefabs.shieldBuff));
        Assert.NotNull(Host.player.GetComponentInChildren<NetworkedBodyAttachment>());
        Host.Press("hit");
        // Host.Press("hit") has the enemy strike the player: the player takes the enemy's damage
        // and the enemy takes twice that back.
        Assert.Equal(Host.enemy.damage, Assert.Single(Host.player.healthComponent.damageTaken).damage);
        Assert.Equal(2f * Host.enemy.damage, Assert.Single(Host.enemy.healthComponent.damageTaken).damage);
        // A DamageInfo with no attacker is not returned, so the enemy's damage list keeps its
        // single entry.
        Host.player.healthComponent.TakeDamage(new DamageInfo { damage = 5f });
        Assert.Single(Host.enemy.healthComponent.damageTaken);
        // By 4.1 seconds the buff and the bubble attachment are both gone.
        Host.Tick(4.1f);
        Assert.False(Host.player.HasBuff(Prefabs.shieldBuff));
        Assert.Null(Host.player.GetComponentInChildren<NetworkedBodyAttachment>());
    }

    [Fact]
    public void AnnihilateMissileHitEndsTwoSecondsLaterInTwoFractureStacks()
    {
        Skills.special.ExecuteIfReady();
        // The test waits for the first hit on the enemy, whose latest projectile must be the stuck
        // missile.
        TickUntil(() => Host.enemy.healthComponent.damageTaken.Count > 0);
        Assert.Equal("VoidMissileStuckProjectile(Clone)", Fired.Last().name);
        Host.Tick(1.9f);
        // No stacks 1.9 seconds after the hit, and two by 2.1 seconds, so the missile ends two
        // seconds after it sticks.
        Assert.Equal(0, Host.FractureStacks(Host.enemy));
        Host.Tick(0.2f);
        Assert.Equal(2, Host.FractureStacks(Host.enemy));
    }

    [Fact]
    public void FractureOnHitFromTheDevastatorAddsOneStackAndFromAnotherAttackerNone()
    {
        // The mask sets the bit whose index is ProcType.FractureOnHit.
        ProcChainMask fractureOnHit = new ProcChainMask { mask = 1UL << (int)ProcType.FractureOnHit };
        Host.enemy.healthComponent.TakeDamage(new DamageInfo { attacker = Host.player.gameObject, damage = 1f, procChainMask = fractureOnHit });
        // Only the hit from the player's object that carries the FractureOnHit bit adds a stack.
        // The hit from another attacker and the player's hit without the bit leave the count at 1.
        Assert.Equal(1, Host.FractureStacks(Host.enemy));
        Host.enemy.healthComponent.TakeDamage(new DamageInfo { attacker = new GameObject("LemurianBody"), damage = 1f, procChainMask = fractureOnHit });
        Host.enemy.healthComponent.TakeDamage(new DamageInfo { attacker = Host.player.gameObject, damage = 1f });
        Assert.Equal(1, Host.FractureStacks(Host.enemy));
    }

    [Fact]
    public void ScepterTurnsTheSpecialIntoUnmakerBarrageWithSixUnitBlasts()
    {
        ItemBase<AncientScepterItem>.instance.GiveTo(Host.player);
        // Giving the scepter swaps the special slot to scepterOverrideDef, whose state runs on the
        // BackWeapon machine.
        Assert.Same(MainPlugin.scepterOverrideDef, Skills.special.skillDef);
        Skills.special.ExecuteIfReady();
        UnityEngine.Time.Tick();
        Assert.IsType<SpecialScepter>(EntityStateMachine.FindByCustomName(Host.player.gameObject, "BackWeapon").state);
        // The scepter projectile holds a single ProjectileController, and its ghost is the scepter
        // ghost.
        Assert.Same(Prefabs.missileScepterProjectileGhost, Assert.Single(Prefabs.missileScepterProjectile.GetComponents<ProjectileController>()).ghostPrefab);
        Host.Tick(1f);
        // Within one second the full FireVoidMissiles.missileCount of scepter missiles is out, and
        // every stuck missile blasts with a radius of 6.
        Assert.Equal(FireVoidMissiles.missileCount, Fired.Count(p => p.name == "VoidMissileScepterProjectile(Clone)"));
        Assert.All(Fired.Where(p => p.name.StartsWith("VoidMissileStuck")), p => Assert.Equal(6f, p.GetComponent<ProjectileImpactExplosion>().blastRadius));
        Assert.Contains(Fired, p => p.name.StartsWith("VoidMissileStuck"));
        // The static spacing between missiles reads 0.2 after the barrage.
        Assert.Equal(0.2f, FireVoidMissiles.baseDurationBetweenMissiles);
    }

    [Fact]
    public void CrabRaveOpensOnlyWhenEnabledAndAPlayerIsOnTheDevastator()
    {
        // The URL list is static and shared by every test, so it is cleared first. Each new Run
        // object followed by one tick opens Crab Rave at most once.
        Application.openedURLs.Clear();
        new GameObject("Run").AddComponent<Run>();
        UnityEngine.Time.Tick();
        Assert.Empty(Application.openedURLs);
        MainPlugin.openCrabRave.Value = true;
        try
        {
            new GameObject("Run").AddComponent<Run>();
            UnityEngine.Time.Tick();
            Assert.Single(Application.openedURLs);
            // Giving the only network user's master a CommandoBody body prefab means no player is
            // on the Devastator, so the third run adds no URL.
            NetworkUser.readOnlyInstancesList.Single().master.bodyPrefab = new GameObject("CommandoBody");
            new GameObject("Run").AddComponent<Run>();
            UnityEngine.Time.Tick();
            Assert.Single(Application.openedURLs);
        }
        finally
        {
            // openCrabRave is a config entry shared by all later tests in the process, so it is
            // reset even when an assertion fails.
            MainPlugin.openCrabRave.Value = false;
        }
    }

    [Fact]
    public void DoppelgangerMasterSpawnsADevastatorOnItsTeam()
    {
        // The single master spawned the enemy as a clone of the Devastator body, on the Monster
        // team, with the same 3-unit capsule as the player.
        Assert.Equal("「Vօid Devastator』Master", Assert.Single(ContentManager.masterPrefabs).name);
        Assert.Equal("「Vօid Devastator』Body(Clone)", Host.enemy.name);
        Assert.Equal(TeamIndex.Monster, TeamComponent.GetObjectTeam(Host.enemy.gameObject));
        Assert.Equal(3f, Host.enemy.GetComponent<CapsuleCollider>().height);
    }
}
