/*
 * One test for each job the mod offers, driven through the host's calls: loading, ticking,
 * ingesting, thought evaluation and bill completion.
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
    /// Exercises the mod's behaviours end to end. It covers def loading, thirst draining over
    /// ticks, dehydration and the thirsty thought, picking and drinking water, eating ice, and
    /// finishing the gather-water bill. Each test builds its own map with Host.NewMap and spawns
    /// pawns and items at fixed cells. It then either advances time with Host.Ticks or calls the
    /// game method directly. Finally it asserts on need levels, hediffs, memories, spawned things
    /// and the messages recorded in Messages.Said.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void ModLoadsDefsWithTheirClasses()
        {
            Assert.Empty(Host.LoadErrors);
            // Checks that each def resolves to the mod's own class, not just that it loaded.
            Assert.Equal(typeof(Need_Thirst), Host.ThirstDef.needClass);
            Assert.IsType<ThoughtWorker_Thirst>(DefDatabase<ThoughtDef>.GetNamed("WID_Thirsty").Worker);
            Assert.IsType<RecipeWorker_GatherTerrainWater>(DefDatabase<RecipeDef>.GetNamed("WID_GatherWater").Worker);
            // Every ingestible def in the database is counted here, so adding or removing any
            // ingestible item changes the expected 12.
            List<ThingDef> water = DefDatabase<ThingDef>.AllDefsListForReading.FindAll(d => d.ingestible != null);
            Assert.Equal(12, water.Count);
            // Single() also requires exactly one outcome doer per item: the ice chunk quenches by
            // a flat offset, and every other item applies a water grade.
            Assert.All(water, d => Assert.IsType(d.defName == "WID_IceChunk" ? typeof(IngestionOutcomeDoer_QuenchThirst) : typeof(IngestionOutcomeDoer_WaterGrade), d.ingestible.outcomeDoers.Single()));
            IngestionOutcomeDoer_WaterGrade murky = (IngestionOutcomeDoer_WaterGrade)DefDatabase<ThingDef>.GetNamed("WID_WaterMurky").ingestible.outcomeDoers[0];
            // Assert.Same proves the doer's thought reference was resolved to the loaded def
            // instance, not to a copy.
            Assert.Same(DefDatabase<ThoughtDef>.GetNamed("WID_DrankBadWater"), murky.drankThought);
        }

        [Fact]
        public void ThirstStartsFullAndDrainsUnlessFrozen()
        {
            Map map = Host.NewMap();
            // A generated colonist is used so the full starting level comes from normal pawn
            // creation.
            Pawn colonist = PawnGenerator.GeneratePawn(new RaceProperties { Humanlike = true }, Faction.OfPlayer);
            GenSpawn.Spawn(colonist, new IntVec3(5, 0, 5), map);
            Pawn frozen = Host.Spawn(map, true, Faction.OfPlayer, 0.5f, 6, 6);
            // The suspended pawn starts at 0.5 so that an unchanged level proves suspension stops
            // draining.
            frozen.Suspended = true;
            Assert.Equal(1f, Host.Thirst(colonist).CurLevel);

            // 150 ticks make one thirst interval, which drains 0.002125 from an active pawn.
            Host.Ticks(150);

            Assert.Equal(1f - 0.002125f, Host.Thirst(colonist).CurLevel, 5);
            Assert.Equal(0.5f, Host.Thirst(frozen).CurLevel);
        }

        [Fact]
        public void DehydrationFollowsLowThirstAndGoesWithTheNeed()
        {
            Pawn colonist = Host.Spawn(Host.NewMap(), true, Faction.OfPlayer, 0.05f);

            Host.Ticks(150);
            // 0.05 drains to 0.047875: 0.1 + 0.52125 × 0.45.
            Assert.Equal(0.3345625f, Host.DehydrationOf(colonist).Severity, 4);

            colonist.needs.RemoveNeed(Host.ThirstDef);
            // Removing the need must also clear the dehydration hediff.
            Assert.Null(Host.DehydrationOf(colonist));
            // Without the need, the thirsty thought must report inactive.
            Assert.False(DefDatabase<ThoughtDef>.GetNamed("WID_Thirsty").Worker.CurrentState(colonist).Active);
        }

        [Fact]
        public void ThirstyPawnDrinksBestGradeFirst()
        {
            Map map = Host.NewMap();
            // 0.35 is below the 40% auto-drink threshold, so the pawn drinks unprompted.
            Pawn colonist = Host.Spawn(map, true, Faction.OfPlayer, 0.35f);
            // River water sits next to the pawn, so skipping it shows that grade outranks
            // distance.
            Thing river = Host.SpawnItem(map, "WID_WaterRiver", 6, 5);
            // A stack of 2 lets the test see exactly one unit consumed while the thing survives.
            Thing clean = Host.SpawnItem(map, "WID_WaterClean", 10, 10, 2);
            // A second clean stack farther off checks that, between equal grades, the nearer one
            // is taken.
            Thing farClean = Host.SpawnItem(map, "WID_WaterClean", 14, 14);

            Host.Ticks(601);

            Assert.Equal(1, clean.stackCount);
            Assert.False(river.Destroyed || farClean.Destroyed);
            // Drinking one clean unit from 0.35 must leave the level above 0.9.
            Assert.True(Host.Thirst(colonist).CurLevel > 0.9f);
        }

        [Theory]
        [InlineData(0.71f, -1)]
        [InlineData(0.70f, 0)]
        [InlineData(0.10f, 1)]
        [InlineData(0.03f, 2)]
        public void ThoughtStageFollowsThirstCutoffs(float level, int stage)
        {
            Pawn colonist = Host.Spawn(Host.NewMap(), true, Faction.OfPlayer, level);

            ThoughtState state = DefDatabase<ThoughtDef>.GetNamed("WID_Thirsty").Worker.CurrentState(colonist);

            // Worked cutoffs: 0.71 gives no thought, 0.70 is already stage 0, 0.10 is stage 1 and
            // 0.03 is stage 2, so each boundary is inclusive at its upper value.
            Assert.Equal(stage >= 0, state.Active);
            // An inactive state is expected to report stage index 0, hence the Max against -1.
            Assert.Equal(System.Math.Max(stage, 0), state.StageIndex);
        }

        [Fact]
        public void DrinkingPollutedWaterAppliesItsGrade()
        {
            Map map = Host.NewMap();
            Pawn colonist = Host.Spawn(map, true, Faction.OfPlayer, 0.1f);
            Thing water = Host.SpawnItem(map, "WID_WaterPolluted", 6, 5, 2);
            Job job = JobMaker.MakeJob(JobDefOf.Ingest, water);
            // count is set to 1 so that only one of the two units is eaten.
            job.count = 1;
            colonist.jobs.StartJob(job);

            // A single tick is enough to complete the forced ingest job.
            Host.Ticks(1);

            Assert.Equal(1, water.stackCount);
            // Polluted water raises the level from 0.1 to 0.9, a +0.8 offset.
            Assert.Equal(0.9f, Host.Thirst(colonist).CurLevel, 5);
            // The bad-water thought must be the pawn's only memory after one drink.
            Assert.Equal("WID_DrankBadWater", colonist.needs.mood.thoughts.memories.Memories.Single().defName);
            // One drink of polluted water adds 0.05 toxic buildup.
            Assert.Equal(0.05f, colonist.health.hediffSet.GetFirstHediffOfDef(DefDatabase<HediffDef>.GetNamed("ToxicBuildup")).Severity, 5);
        }

        [Fact]
        public void IceChunkQuenchesByItsOffset()
        {
            Map map = Host.NewMap();
            Pawn colonist = Host.Spawn(map, true, Faction.OfPlayer, 0.3f);
            Thing ice = Host.SpawnItem(map, "WID_IceChunk", 6, 5);

            // Ingested is called directly, bypassing any job.
            ice.Ingested(colonist, 1);

            // Ice raises the level from 0.3 to 0.7, a flat +0.4 offset, and eating the single-item
            // stack destroys it.
            Assert.Equal(0.7f, Host.Thirst(colonist).CurLevel, 5);
            Assert.True(ice.Destroyed);
        }

        /// <summary>The river lies farthest, 3 cells off, and wins over marsh and sea.</summary>
        [Fact]
        public void GatherBillMakesRiverWaterBesideTheTable()
        {
            Map map = Host.NewMap();
            // The marsh is 1 cell from the table at (3,7), the shallow ocean 2 cells away and the
            // moving water 3 cells away.
            map.SetTerrain(new IntVec3(4, 0, 7), DefDatabase<TerrainDef>.GetNamed("Marsh"));
            map.SetTerrain(new IntVec3(3, 0, 9), DefDatabase<TerrainDef>.GetNamed("WaterOceanShallow"));
            map.SetTerrain(new IntVec3(0, 0, 7), DefDatabase<TerrainDef>.GetNamed("WaterMovingShallow"));
            // The worker stands at (8,8), well away from the water, so the product's position
            // shows it is placed by the table rather than by the worker.
            Pawn worker = Host.Spawn(map, true, Faction.OfPlayer, 1f, 8, 8);
            RecipeDef recipe = DefDatabase<RecipeDef>.GetNamed("WID_GatherWater");
            // The table's def is taken from the recipe's first user, so the bill runs at a station
            // that accepts it.
            Thing table = GenSpawn.Spawn(ThingMaker.MakeThing(recipe.recipeUsers[0]), new IntVec3(3, 0, 7), map);
            Job job = JobMaker.MakeJob(JobDefOf.DoBill, table);
            job.bill = new Bill(recipe);
            worker.jobs.StartJob(job);

            Host.Ticks(1);

            Thing made = map.listerThings.ThingsOfDef(DefDatabase<ThingDef>.GetNamed("WID_WaterRiver")).Single();
            // One bill iteration yields a stack of 10 river water.
            Assert.Equal(10, made.stackCount);
            Assert.True(made.Position.DistanceTo(table.Position) < 2f);
            // Completion must post exactly one message, of the task-completion type.
            Assert.Same(MessageTypeDefOf.TaskCompletion, Messages.Said.Single().def);
        }
    }
}
