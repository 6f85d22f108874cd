/*
 * The host's part, as the game and BepInEx would do it: loads the plug-ins, shows character select, starts a run with
 * one player on the Devastator and the doppelganger 20 units ahead, presses the skills named on the command line and
 * prints what came of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AncientScepter;
using BepInEx.Bootstrap;
using PlayableDevastator;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Runs the session in Main's order: Load, ShowCharacterSelect, then StartRun, which sets
    /// player and enemy; Press, Report and PrintBody all read those two, so calling them before
    /// StartRun finds both null.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Both are set by StartRun and replaced on each new run; Who matches attackers against
        /// their game objects.
        /// </summary>
        public static CharacterBody player;
        public static CharacterBody enemy;

        public static void Load(bool scepter)
        {
            // LoadPlugins adds the types in the order given, so with the scepter its plug-in is
            // listed and set up before MainPlugin, and ItemBase<AncientScepterItem>.instance is
            // already set when MainPlugin starts.
            Chainloader.LoadPlugins(scepter ? new[] { typeof(AncientScepterMain), typeof(MainPlugin) } : new[] { typeof(MainPlugin) });
        }

        public static void ShowCharacterSelect()
        {
            // Takes the last survivor def in the content list; StartRun takes the same one for the
            // player's body.
            SurvivorDef survivor = ContentManager.survivorDefs.Last();
            Console.WriteLine("Character select: " + Language.GetString(survivor.bodyPrefab.GetComponent<CharacterBody>().baseNameToken));
            Console.WriteLine(Language.GetString(survivor.descriptionToken));
            SkillLocator skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
            Console.WriteLine("  passive: " + Language.GetString(skills.passiveSkill.skillNameToken));
            // The four slots in a fixed order, each printed with every variant its family holds,
            // so a slot with two variants shows as "first | second".
            foreach (var (slot, skill) in new[] { ("primary", skills.primary), ("secondary", skills.secondary), ("utility", skills.utility), ("special", skills.special) })
            {
                Console.WriteLine($"  {slot}: " + string.Join(" | ", skill.skillFamily.variants.Select(v => Language.GetString(v.skillDef.skillNameToken))));
            }
            // A copy of the display prefab is made only to read where it stands and whether its
            // first renderer's material has the DITHER keyword, then destroyed.
            GameObject display = Object.Instantiate(survivor.displayPrefab);
            Material material = display.GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial;
            Console.WriteLine($"  display {display.name} at {display.transform.position}, rotation {display.transform.rotation}, DITHER {material.IsKeywordEnabled("DITHER")}");
            Object.Destroy(display);
        }

        /// <summary>Clears what an earlier run left, starts a run with one player on the Devastator and spawns both bodies.</summary>
        public static void StartRun()
        {
            // Bodies and network users of an earlier run are destroyed through copies of their
            // lists, since destroying one can take it out of the very list being walked.
            CharacterBody.readOnlyInstancesList.ToList().ForEach(b => Object.Destroy(b.gameObject));
            NetworkUser.readOnlyInstancesList.ToList().ForEach(u => Object.Destroy(u.gameObject));
            // Projectiles are destroyed and the list emptied together because Report indexes into
            // it by count; the counters are reset to zero at the end of StartRun for the same
            // reason.
            ProjectileManager.instance.firedProjectiles.ForEach(Object.Destroy);
            ProjectileManager.instance.firedProjectiles.Clear();
            // The player's master spawns the survivor's body on the Player team, and the
            // NetworkUser is tied to that master.
            CharacterMaster master = new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
            master.bodyPrefab = ContentManager.survivorDefs.Last().bodyPrefab;
            master.teamIndex = TeamIndex.Player;
            new GameObject("NetworkUser").AddComponent<NetworkUser>().master = master;
            // A new Run object; its Start raises Run.onRunStartGlobal for whatever is listening.
            new GameObject("Run").AddComponent<Run>();
            player = master.SpawnBody(Vector3.zero, Quaternion.identity);
            // The doppelganger is the last master prefab; its team is set before SpawnBody because
            // SpawnBody copies the master's team onto the new body.
            CharacterMaster doppelganger = Object.Instantiate(ContentManager.masterPrefabs.Last()).GetComponent<CharacterMaster>();
            doppelganger.teamIndex = TeamIndex.Monster;
            // Spawned 20 units along +z and turned 180 degrees, so the two bodies face each other.
            enemy = doppelganger.SpawnBody(new Vector3(0f, 0f, 20f), Quaternion.Euler(0f, 180f, 0f));
            // The aim runs from the player's aim origin to the enemy's core, so skills fired
            // through GetAimRay head at the enemy; it is set once and not updated if either body
            // moves.
            player.GetComponent<InputBankTest>().aimDirection = enemy.corePosition - player.aimOriginTransform.position;
            // One tick before anything is pressed, then the report counters restart at zero so the
            // first Report prints only what the words cause.
            Time.Tick();
            (seenProjectiles, seenPlayerHits, seenEnemyHits) = (0, 0, 0);
        }

        public static void Press(string word)
        {
            SkillLocator skills = player.GetComponent<SkillLocator>();
            switch (word)
            {
                case "primary": skills.primary.ExecuteIfReady(); break;
                case "secondary": skills.secondary.ExecuteIfReady(); break;
                case "utility": skills.utility.ExecuteIfReady(); break;
                case "altutility":
                    // Switches the utility slot to its family's second variant for the rest of the
                    // run, then fires it; a later "utility" word fires that variant too.
                    skills.utility.SetBaseSkill(skills.utility.skillFamily.variants[1].skillDef);
                    skills.utility.ExecuteIfReady();
                    break;
                case "special": skills.special.ExecuteIfReady(); break;
                case "hit":
                    // One hit worth the enemy's damage stat, credited to the enemy, goes through
                    // TakeDamage so any damage hooks see it like any other hit.
                    player.healthComponent.TakeDamage(new DamageInfo { attacker = enemy.gameObject, inflictor = enemy.gameObject, damage = enemy.damage, position = player.corePosition });
                    break;
                // An unknown word ends the program here, before it or any later word is ticked.
                default: throw new ArgumentException("unknown word: " + word);
            }
        }

        /// <summary>
        /// Counts the Fracture entries in the body's dot list; a body with no DotController gives
        /// 0, and two inflictions give 2.
        /// </summary>
        public static int FractureStacks(CharacterBody body)
        {
            DotController dots = body.GetComponent<DotController>();
            return dots ? dots.dotStackList.Count(d => d == DotController.DotIndex.Fracture) : 0;
        }

        private static string Who(GameObject gameObject)
        {
            // A missing or destroyed object reads "no attacker"; any object other than the two
            // bodies is named by its game object name.
            return !gameObject ? "no attacker" : gameObject == player.gameObject ? "player" : gameObject == enemy.gameObject ? "enemy" : gameObject.name;
        }

        /// <summary>
        /// How many projectiles and damage entries Report has already printed; each Report skips
        /// that many and then moves them up to the current counts.
        /// </summary>
        private static int seenProjectiles, seenPlayerHits, seenEnemyHits;

        /// <summary>Ticks the world for that long; with log, prints each projectile fired and each damage taken as it comes.</summary>
        public static void Tick(float seconds, bool log = false)
        {
            // Runs one tick per fixedDeltaTime; the 0.001 margin stops float error from adding a
            // tick: if the step were 0.02 s, t after 75 steps could land just below 1.5 and a 76th
            // tick would run.
            for (float t = 0f; t < seconds - 0.001f; t += Time.fixedDeltaTime)
            {
                Time.Tick();
                if (log)
                {
                    Report();
                }
            }
        }

        private static void Report()
        {
            List<GameObject> fired = ProjectileManager.instance.firedProjectiles;
            // Only entries past the last count are new; this holds while the list only grows
            // between reports, which StartRun's clearing and reset keep true.
            foreach (GameObject projectile in fired.Skip(seenProjectiles))
            {
                ProjectileController controller = projectile.GetComponent<ProjectileController>();
                Console.WriteLine($"  t={Time.fixedTime:0.00} fired {projectile.name} by {Who(controller.owner)} at {projectile.transform.position}, ghost {(controller.ghostPrefab ? controller.ghostPrefab.name : "none")}");
            }
            // Each body is paired with its own printed count, so the player's and the enemy's hits
            // are read separately.
            foreach (var (who, body, from) in new[] { ("player", player, seenPlayerHits), ("enemy", enemy, seenEnemyHits) })
            {
                foreach (DamageInfo damage in body.healthComponent.damageTaken.Skip(from))
                {
                    Console.WriteLine($"  t={Time.fixedTime:0.00} {who} took {damage.damage:0.##} ({damage.damageType}) from {Who(damage.attacker)}, Fracture stacks on {who}: {FractureStacks(body)}");
                }
            }
            (seenProjectiles, seenPlayerHits, seenEnemyHits) = (fired.Count, player.healthComponent.damageTaken.Count, enemy.healthComponent.damageTaken.Count);
        }

        public static void PrintBody(string who, CharacterBody body)
        {
            Console.WriteLine($"  {who}: {body.name}, team {body.GetComponent<TeamComponent>().teamIndex}, at {body.transform.position}, health {body.healthComponent.health:0.##}/{body.maxHealth:0.##}, damage {body.damage}, armor {body.armor}, regen {body.regen}, move speed {body.moveSpeed}, attack speed {body.attackSpeed}, crit {body.crit}, shield {body.maxShield}, jump power {body.jumpPower}, jumps {body.maxJumpCount}, acceleration {body.acceleration}, root speed {body.mainRootSpeed}");
            NetworkedBodyAttachment bubble = body.GetComponentInChildren<NetworkedBodyAttachment>();
            // Buffs are found by asking the body about every registered buff def, giving "none"
            // when it has none; the bubble is the first NetworkedBodyAttachment under the body,
            // and damage taken sums every recorded hit.
            Console.WriteLine($"    buffs: {string.Join(", ", ContentManager.buffDefs.Where(body.HasBuff).Select(b => b.name).DefaultIfEmpty("none"))}, bubble: {(bubble ? bubble.name : "none")}, Fracture stacks: {FractureStacks(body)}, damage taken: {body.healthComponent.damageTaken.Sum(d => d.damage):0.##}");
        }

        public static void Main(string[] args)
        {
            // --scepter may stand anywhere among the arguments; it is dropped from the words
            // pressed below.
            bool scepter = args.Contains("--scepter");
            Load(scepter);
            ShowCharacterSelect();
            Console.WriteLine("Run starts");
            StartRun();
            if (scepter)
            {
                // The scepter is given only after StartRun, since it acts on the spawned player
                // body and swaps only the slots registered for it.
                ItemBase<AncientScepterItem>.instance.GiveTo(player);
            }
            // Printed after the scepter step, so it shows whether the special was replaced.
            Console.WriteLine("  player's special: " + Language.GetString(player.GetComponent<SkillLocator>().special.skillDef.skillNameToken));
            PrintBody("player", player);
            PrintBody("enemy", enemy);
            string[] words = args.Where(a => a != "--scepter").ToArray();
            foreach (string word in words)
            {
                Console.WriteLine($"> {word} at t={Time.fixedTime:0.00}");
                Press(word);
                // Each word gets 1.5 s of logged ticks, so the projectiles and hits it causes are
                // printed under it.
                Tick(1.5f, true);
                PrintBody("player", player);
                PrintBody("enemy", enemy);
            }
            if (words.Length > 0)
            {
                // Three more logged seconds after the last word let projectiles still in flight
                // land and timed blasts go off.
                Console.WriteLine("> 3 s later");
                Tick(3f, true);
                PrintBody("player", player);
                PrintBody("enemy", enemy);
            }
        }
    }
}
