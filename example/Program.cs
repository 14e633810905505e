/*
 * Does the game's part: loads the mod through the stand-in, builds a small map with river, sea,
 * marsh and a pond, spawns a colonist, a colony animal, a visitor and some water, ticks the game
 * and prints thirst, dehydration and thought per pawn, each drink taken, and two gathering bills.
 */
using System;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using WhereIsDrinks;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Main sets this right after loading the mod; Spawn and Describe both read it.
        /// </summary>
        private static NeedDef thirst;

        public static void Main()
        {
            // Has to come first: it fills the def database, including the Soil terrain that the
            // Map constructor reads, and it searches upward from the build folder for
            // About/About.xml.
            ModMetaData mod = LoadedModManager.LoadMod(AppContext.BaseDirectory, typeof(Need_Thirst).Assembly);
            Console.WriteLine("Loaded " + mod.name + " (" + mod.packageId + ")");
            thirst = DefDatabase<NeedDef>.GetNamed("WID_Thirst");

            Map map = new Map(20);
            // Walks the 20 by 20 grid row by row, so index 45 gives x 5, z 2.
            foreach (IntVec3 cell in Enumerable.Range(0, 400).Select(i => new IntVec3(i % 20, 0, i / 20)))
            {
                // The x tests are checked before the z tests, so the river and sea columns stay
                // water through the marsh and pond rows: (0, 19) is river, (5, 19) is marsh and
                // (5, 2) is pond.
                string terrain = cell.x <= 1 ? "WaterMovingShallow" : cell.x >= 18 ? "WaterOceanShallow"
                    : cell.z >= 17 ? "Marsh" : cell.z <= 2 ? "WaterShallow" : "Soil";
                map.SetTerrain(cell, DefDatabase<TerrainDef>.GetNamed(terrain));
            }

            (string name, Pawn pawn)[] pawns =
            {
                ("colonist", Spawn(map, true, Faction.OfPlayer, 5, 0.42f)),
                ("dog", Spawn(map, false, Faction.OfPlayer, 6, 0.08f)),
                ("visitor", Spawn(map, true, new Faction(), 12, 0.3f))
            };
            // Items go on row 12, two rows above the pawns on row 10.
            foreach ((string defName, int count, int x) in new[] { ("WID_WaterClean", 1, 15), ("WID_WaterMurky", 1, 6), ("WID_IceChunk", 3, 7) })
            {
                Thing thing = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName));
                thing.stackCount = count;
                GenSpawn.Spawn(thing, new IntVec3(x, 0, 12), map);
            }

            // Holds each pawn's job as seen after the previous tick, so an Ingest job that is no
            // longer current gets reported as a finished drink.
            Job[] lastJobs = new Job[pawns.Length];
            for (int tick = 1; tick <= 48000; tick++)
            {
                Find.TickManager.DoSingleTick();
                for (int i = 0; i < pawns.Length; i++)
                {
                    Job last = lastJobs[i];
                    if (last != null && last.def == JobDefOf.Ingest && pawns[i].pawn.CurJob != last)
                    {
                        // An item whose whole stack was eaten is off the map, but its def still
                        // gives the label.
                        Console.WriteLine("tick " + tick + ": " + pawns[i].name + " drank " + last.targetA.Thing.def.label + ", " + Describe(pawns[i].pawn));
                    }
                    lastJobs[i] = pawns[i].pawn.CurJob;
                }

                // Four snapshots, at ticks 150, 12150, 24150 and 36150.
                if (tick % 12000 == 150)
                {
                    Console.WriteLine("tick " + tick + ":");
                    foreach ((string name, Pawn pawn) in pawns)
                    {
                        Console.WriteLine("  " + name + ": " + Describe(pawn));
                    }
                }
            }

            // One bill iteration at a spot beside the river and one with no water in range.
            RecipeDef recipe = DefDatabase<RecipeDef>.GetNamed("WID_GatherWater");
            foreach (IntVec3 cell in new[] { new IntVec3(3, 0, 10), new IntVec3(10, 0, 10) })
            {
                Console.WriteLine("Gathering water at a " + recipe.recipeUsers[0].label + " at x " + cell.x + ":");
                Thing table = GenSpawn.Spawn(ThingMaker.MakeThing(recipe.recipeUsers[0]), cell, map);
                Job job = JobMaker.MakeJob(JobDefOf.DoBill, table);
                job.bill = new Bill(recipe);
                // Starting the job ends the colonist's current one and frees its reservations, and
                // the single tick below completes one bill iteration.
                pawns[0].pawn.jobs.StartJob(job);
                Find.TickManager.DoSingleTick();
                // Generated pawns carry no def, so the def check skips them. The nearest starting
                // item is 3.6 cells from either spot, outside the 3-cell search, and the first
                // table is 7 cells from the second spot.
                Thing made = map.listerThings.Find(t => t != table && t.def != null && t.Position.DistanceTo(cell) <= 3);
                Console.WriteLine(made == null ? "  made nothing" : "  made " + made.stackCount + " " + made.def.label + " at x " + made.Position.x);
            }
        }

        private static Pawn Spawn(Map map, bool humanlike, Faction faction, int x, float thirstLevel)
        {
            Pawn pawn = PawnGenerator.GeneratePawn(new RaceProperties { Humanlike = humanlike, Animal = !humanlike }, faction);
            GenSpawn.Spawn(pawn, new IntVec3(x, 0, 10), map);
            // The CurLevel setter clamps the given level to the range 0 to 1.
            pawn.needs.TryGetNeed(thirst).CurLevel = thirstLevel;
            return pawn;
        }

        private static string Describe(Pawn pawn)
        {
            Hediff hediff = pawn.health.hediffSet.GetFirstHediffOfDef(DefDatabase<HediffDef>.GetNamed("WID_Dehydration"));
            ThoughtDef thirsty = DefDatabase<ThoughtDef>.GetNamed("WID_Thirsty");
            // An inactive state is the default, with StageIndex 0, so the stage index below is
            // read only when Active is true.
            ThoughtState thought = thirsty.Worker.CurrentState(pawn);
            // P1 turns 0.42 into 42.0 percent. An animal has no mood tracker, so the
            // null-conditional gives a null count, null > 0 is false, and nothing is appended.
            return "thirst " + pawn.needs.TryGetNeed(thirst).CurLevel.ToString("P1")
                + ", dehydration " + (hediff == null ? "none" : hediff.Severity.ToString("0.000"))
                + ", thought " + (thought.Active ? thirsty.stages[thought.StageIndex].label : "none")
                + (pawn.needs.mood?.thoughts.memories.Memories.Count > 0 ? ", remembers " + pawn.needs.mood.thoughts.memories.Memories.Last().label : "");
        }
    }
}
