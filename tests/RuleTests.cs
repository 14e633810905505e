/*
 * The rules the jobs rest on: who is covered, the dehydration curve, when auto-drink holds back
 * and which item it skips, the water-grade steps, and how terrain around a table is classified.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace WhereIsDrinks.Tests
{
    /// <summary>
    /// Pins down the individual rules the jobs depend on, mostly as theories whose rows vary one
    /// condition at a time. Each row spawns a pawn on a fresh map, adjusts flags or terrain, and
    /// then runs one step. That step is a single thirst interval through Host.Interval, one or two
    /// direct outcome-doer calls, a terrain lookup, or a direct Notify_IterationCompleted on the
    /// gather recipe worker. The assertions cover need levels, hediff severities, the current job,
    /// logged errors and recorded messages. The gather test temporarily removes a def from the
    /// global database and restores it in a finally block, so later tests see the database intact.
    /// </summary>
    public class RuleTests
    {
        [Theory]
        [InlineData("colonist", true)]
        [InlineData("prisoner", true)]
        [InlineData("slave", true)]
        [InlineData("colony animal", true)]
        [InlineData("baby", false)]
        [InlineData("guest", false)]
        [InlineData("wild animal", false)]
        [InlineData("colony mechanoid", false)]
        [InlineData("dead colonist", false)]
        public void OnlyCoveredPawnsGetThirsty(string who, bool covered)
        {
            // "colon" matches colonist, the colony animal, the colony mechanoid and the dead
            // colonist; the baby is added explicitly so it is of the player faction and is
            // excluded only by its developmental stage.
            bool ofColony = who.Contains("colon") || who == "baby";
            // Only the two rows ending in "animal" are non-humanlike at spawn, and the guest and
            // wild animal get a fresh non-player faction.
            Pawn pawn = Host.Spawn(Host.NewMap(), !who.EndsWith("animal"), ofColony ? Faction.OfPlayer : new Faction(), 0.2f);
            // The mechanoid row spawns humanlike and is switched to non-humanlike here.
            pawn.RaceProps.Humanlike &= !who.EndsWith("mechanoid");
            pawn.IsPrisonerOfColony = who == "prisoner";
            pawn.IsSlaveOfColony = who == "slave";
            pawn.Dead = who.StartsWith("dead");
            pawn.DevelopmentalStage = who == "baby" ? DevelopmentalStage.Baby : DevelopmentalStage.Adult;
            // Dehydration is added to every pawn, so uncovered pawns must lose it during the
            // interval while covered pawns keep it.
            pawn.health.AddHediff(Host.Dehydration);

            Host.Interval(pawn);

            // A covered pawn drains one interval, 0.2 to 0.197875, while an uncovered pawn is
            // expected to read a full 1.
            Assert.Equal(covered ? 0.197875f : 1f, Host.Thirst(pawn).CurLevel, 4);
            Assert.Equal(covered, Host.DehydrationOf(pawn) != null);
        }

        /// <summary>The pawn is frozen so its level holds; -1 stands for no dehydration.</summary>
        [Theory]
        [InlineData(0.01f, -1f, 0.5059f)]
        [InlineData(0.05f, 0.5f, 0.5f)]
        [InlineData(0.2f, 0.3f, 0.2975f)]
        [InlineData(0.2f, 0.012f, -1f)]
        [InlineData(0.3f, 0.3f, -1f)]
        public void DehydrationRisesOnlyFadesAndGoes(float level, float severity, float expected)
        {
            Pawn pawn = Host.Spawn(Host.NewMap(), true, Faction.OfPlayer, level);
            // Suspension keeps the level fixed, so only the dehydration rule acts during the
            // interval.
            pawn.Suspended = true;
            if (severity >= 0f)
            {
                pawn.health.AddHediff(Host.Dehydration).Severity = severity;
            }

            Host.Interval(pawn);

            // Rows: at 0.01 with no hediff one is created at 0.5059. At 0.05 an existing 0.5 is
            // kept rather than lowered, so severity only rises. At 0.2 a 0.3 fades to 0.2975, and
            // a 0.012 is removed. At 0.3 a 0.3 is removed outright.
            Assert.Equal(expected, Host.DehydrationOf(pawn)?.Severity ?? -1f, 4);
        }

        [Theory]
        [InlineData("above 40%")]
        [InlineData("off the check")]
        [InlineData("drafted")]
        [InlineData("downed")]
        [InlineData("player-forced job")]
        [InlineData("already drinking")]
        [InlineData("forbidden")]
        [InlineData("reserved")]
        [InlineData("asleep")]
        [InlineData("in a mental state")]
        public void AutoDrinkHoldsBack(string state)
        {
            Map map = Host.NewMap();
            // Every row except "above 40%" sits at 0.3, below the auto-drink threshold, so only
            // the named condition can stop the drink.
            Pawn pawn = Host.Spawn(map, true, Faction.OfPlayer, state == "above 40%" ? 0.45f : 0.3f);
            Thing water = Host.SpawnItem(map, "WID_WaterClean", 6, 5);
            water.forbidden = state == "forbidden";
            if (state == "reserved")
            {
                // The reserving pawn is a second colonist at (1,1), so the water is held by
                // someone else.
                map.reservationManager.Reserve(Host.Spawn(map, true, Faction.OfPlayer, 1f, 1, 1), water);
            }
            pawn.drafter.Drafted = state == "drafted";
            pawn.Downed = state == "downed";
            pawn.InMentalState = state == "in a mental state";
            if (state.EndsWith("job") || state.StartsWith("already"))
            {
                // Both rows set the job directly: a player-forced bill job, or an ingest job
                // already in progress.
                pawn.jobs.curJob = new Job { def = state.EndsWith("job") ? JobDefOf.DoBill : JobDefOf.Ingest, playerForced = state.EndsWith("job") };
            }
            if (state == "asleep")
            {
                pawn.jobs.curJob = new Job { def = JobDefOf.LayDown };
            }
            Job before = pawn.CurJob;

            // The second argument is false only for the "off the check" row, which runs the
            // interval without the drink check.
            Host.Interval(pawn, state != "off the check");

            // Assert.Same proves no new job replaced the one in place before the interval.
            Assert.Same(before, pawn.CurJob);
        }

        /// <summary>Two drinks from 0.5; -1 stands for no toxic buildup.</summary>
        [Theory]
        [InlineData(-0.3f, 1f, 0.02f, 0f, 0.04f)]
        [InlineData(1f, 0f, 0f, 1f, -1f)]
        public void WaterGradeStepsClampAndDoNotRepeatPoisoning(float offset, float chance, float toxic, float level, float buildup)
        {
            Pawn pawn = Host.Spawn(Host.NewMap(), true, Faction.OfPlayer, 0.5f);
            // The doer is built without a drank thought, which is why no memory is expected.
            IngestionOutcomeDoer_WaterGrade doer = new IngestionOutcomeDoer_WaterGrade { thirstOffset = offset, foodPoisoningChance = chance, toxicBuildupSeverity = toxic };

            // A null food thing is passed, so the outcome must not depend on the ingested thing.
            doer.DoIngestionOutcome(pawn, null, 1);
            doer.DoIngestionOutcome(pawn, null, 1);

            List<Hediff> hediffs = pawn.health.hediffSet.hediffs;
            // Two offsets of -0.3 from 0.5 clamp at 0, and two of +1 clamp at 1.
            Assert.Equal(level, Host.Thirst(pawn).CurLevel, 5);
            // With a chance of 1, two drinks still leave exactly one food poisoning hediff.
            Assert.Equal(chance > 0f ? 1 : 0, hediffs.Count(h => h.def.defName == "FoodPoisoning"));
            // Toxic buildup, unlike poisoning, accumulates: 0.02 twice gives 0.04.
            Assert.Equal(buildup, hediffs.Find(h => h.def.defName == "ToxicBuildup")?.Severity ?? -1f, 5);
            Assert.Empty(pawn.needs.mood.thoughts.memories.Memories);
        }

        [Theory]
        [InlineData("WaterMovingShallow", "", "WID_WaterRiver")]
        [InlineData("WaterOceanDeep", "", "WID_WaterSea")]
        [InlineData("Marsh", "", "WID_WaterMurky")]
        [InlineData("PollutedWater", "", "WID_WaterPolluted")]
        [InlineData("Pond", "polluted pond", "WID_WaterPolluted")]
        [InlineData("ToxicFloor", "", null)]
        [InlineData("HotSpring", "", "WID_WaterHotSpring")]
        [InlineData("WaterShallow", "", "WID_WaterRaw")]
        public void TerrainIsClassifiedInOrder(string defName, string label, string product)
        {
            Map map = Host.NewMap();
            // The terrain is placed on the cell next to the search origin (5,0,5).
            map.SetTerrain(new IntVec3(6, 0, 5), new TerrainDef { defName = defName, label = label });

            // The "Pond" row is classified as polluted through its label, not its defName;
            // ToxicFloor yields no result, hence the null-conditional.
            Assert.Equal(product, TerrainWaterUtility.FindWaterResultNear(new IntVec3(5, 0, 5), map)?.ProductDefName);
        }

        [Theory]
        [InlineData("no water")]
        [InlineData("product not loaded")]
        [InlineData("no job target")]
        public void GatherAroundTheWorkerOrNotAtAll(string state)
        {
            Map map = Host.NewMap();
            Pawn worker = Host.Spawn(map, true, Faction.OfPlayer, 1f, 10, 10);
            if (state != "no water")
            {
                // The sea cell at (9,10) is next to the worker at (10,10).
                map.SetTerrain(new IntVec3(9, 0, 10), DefDatabase<TerrainDef>.GetNamed("WaterOceanShallow"));
            }
            ThingDef sea = DefDatabase<ThingDef>.GetNamed("WID_WaterSea");
            // The error count is captured first so that only errors raised by this call are
            // counted.
            int errors = Log.Errors.Count;
            if (state == "product not loaded")
            {
                // Removing the product def makes the lookup fail even though water is present.
                DefDatabase<ThingDef>.AllDefsListForReading.Remove(sea);
            }

            try
            {
                DefDatabase<RecipeDef>.GetNamed("WID_GatherWater").Worker.Notify_IterationCompleted(worker, new List<Thing>());
            }
            finally
            {
                if (state == "product not loaded")
                {
                    // The def is restored in finally so later tests find it even if the call
                    // throws.
                    DefDatabase<ThingDef>.Add(sea);
                }
            }

            // The worker has no job and so no table target; only then does one sea water appear,
            // gathered around the worker.
            Assert.Equal(state == "no job target", map.listerThings.ThingsOfDef(sea).Count == 1);
            // Exactly one error is logged when the product def is missing, and none in the other
            // rows.
            Assert.Equal(state == "product not loaded" ? errors + 1 : errors, Log.Errors.Count);
            MessageTypeDef shown = state == "no water" ? MessageTypeDefOf.RejectInput : state == "no job target" ? MessageTypeDefOf.TaskCompletion : null;
            // Missing water posts a reject-input message, a successful gather posts task
            // completion, and a missing product posts nothing.
            Assert.Same(shown, Messages.Said.SingleOrDefault()?.def);
        }
    }
}
