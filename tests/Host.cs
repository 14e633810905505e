/*
 * Does the game's part for the tests: loads the repo's own About/ and Defs/ once through the
 * stand-in, makes a fresh map per test, spawns pawns and items, and runs need intervals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WhereIsDrinks.Tests
{
    /// <summary>
    /// Its static constructor runs once, on first use, so every test shares one load of the defs,
    /// one game clock and one def database.
    /// </summary>
    public static class Host
    {
        public static readonly List<string> LoadErrors;
        public static readonly NeedDef ThirstDef;
        public static readonly HediffDef Dehydration;

        static Host()
        {
            LoadedModManager.LoadMod(AppContext.BaseDirectory, typeof(Need_Thirst).Assembly);
            // A copy taken now, so errors that tests log later don't show up in LoadErrors.
            LoadErrors = Log.Errors.ToList();
            ThirstDef = DefDatabase<NeedDef>.GetNamed("WID_Thirst");
            Dehydration = DefDatabase<HediffDef>.GetNamed("WID_Dehydration");
        }

        public static Map NewMap()
        {
            // Dropping the old maps keeps DoSingleTick from ticking earlier tests' pawns.
            // TicksGame is not reset and keeps counting across tests.
            Find.Maps.Clear();
            Messages.Said.Clear();
            return new Map(15);
        }

        public static Pawn Spawn(Map map, bool humanlike, Faction faction, float level, int x = 5, int z = 5)
        {
            Pawn pawn = PawnGenerator.GeneratePawn(new RaceProperties { Humanlike = humanlike, Animal = !humanlike }, faction);
            GenSpawn.Spawn(pawn, new IntVec3(x, 0, z), map);
            Thirst(pawn).CurLevel = level;
            return pawn;
        }

        public static Thing SpawnItem(Map map, string defName, int x, int z, int count = 1)
        {
            Thing thing = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName));
            thing.stackCount = count;
            return GenSpawn.Spawn(thing, new IntVec3(x, 0, z), map);
        }

        public static Need Thirst(Pawn pawn)
        {
            return pawn.needs.TryGetNeed(ThirstDef);
        }

        public static Hediff DehydrationOf(Pawn pawn)
        {
            return pawn.health.hediffSet.GetFirstHediffOfDef(Dehydration);
        }

        public static void Ticks(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Find.TickManager.DoSingleTick();
            }
        }

        /// <summary>Runs the pawn's next need interval, on or off its drink check, leaving its job be.</summary>
        public static void Interval(Pawn pawn, bool onDrinkCheck = true)
        {
            // Advances the clock without ticking any thing, so no job runs. Since 600 is a
            // multiple of 150, one stop in four on the 150-tick period is also a drink check:
            // starting from a drink-check tick, true walks 600 ticks and false walks 150. The
            // do-while always moves at least one tick, so calls in a row run distinct intervals.
            do
            {
                Find.TickManager.TicksGame++;
            }
            while (!pawn.IsHashIntervalTick(150) || pawn.IsHashIntervalTick(600) != onDrinkCheck);
            Thirst(pawn).NeedInterval();
        }
    }
}
