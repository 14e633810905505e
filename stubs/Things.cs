/*
 * Stand-in for RimWorld's API: cells, things, a map with a terrain grid and a lister of spawned
 * things, spawning and placing, radial cell search, and the game clock that ticks every map's
 * things. Nothing is drawn and nothing paths: a thing on the same map counts as reachable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace Verse
{
    public record struct IntVec3(int x, int y, int z)
    {
        public int DistanceToSquared(IntVec3 other)
        {
            return (x - other.x) * (x - other.x) + (z - other.z) * (z - other.z);
        }

        public float DistanceTo(IntVec3 other)
        {
            return (float)Math.Sqrt(DistanceToSquared(other));
        }

        public bool InBounds(Map map)
        {
            return x >= 0 && z >= 0 && x < map.Size && z < map.Size;
        }

        public TerrainDef GetTerrain(Map map)
        {
            return map.terrainGrid[z * map.Size + x];
        }
    }

    public static class GenRadial
    {
        public static IEnumerable<IntVec3> RadialCellsAround(IntVec3 center, float radius, bool useCenter)
        {
            int r = (int)radius;
            IEnumerable<IntVec3> square = Enumerable.Range(-r, 2 * r + 1)
                .SelectMany(dx => Enumerable.Range(-r, 2 * r + 1).Select(dz => new IntVec3(center.x + dx, 0, center.z + dz)));
            return square.Where(c => (useCenter || c != center) && center.DistanceTo(c) <= radius)
                .OrderBy(c => center.DistanceToSquared(c));
        }
    }

    public class Thing
    {
        private static int nextId;

        public ThingDef def;
        public int thingIDNumber = nextId++;
        public int stackCount = 1;
        public bool forbidden;
        public IntVec3 Position;
        public Map Map;
        public bool Destroyed;

        public bool Spawned => Map != null;

        public void Destroy()
        {
            Map?.listerThings.Remove(this);
            Map = null;
            Destroyed = true;
        }

        /// <summary>True once every interval ticks, shifted by a hash of the thing's id.</summary>
        public bool IsHashIntervalTick(int interval)
        {
            int hashOffset = (int)((uint)(thingIDNumber * 2654435761u) >> 8);
            return (Find.TickManager.TicksGame + hashOffset) % interval == 0;
        }

        public virtual void Tick()
        {
        }

        /// <summary>The def's outcome doers run, then the stack shrinks by count, all of it if unset.</summary>
        public void Ingested(Pawn ingester, int count)
        {
            count = count > 0 ? Math.Min(count, stackCount) : stackCount;
            foreach (IngestionOutcomeDoer doer in def.ingestible.outcomeDoers)
            {
                doer.DoIngestionOutcome(ingester, this, count);
            }

            stackCount -= count;
            if (stackCount <= 0)
            {
                Destroy();
            }
        }
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def)
        {
            return new Thing { def = def };
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 cell, Map map)
        {
            thing.Position = cell;
            thing.Map = map;
            map.listerThings.Add(thing);
            return thing;
        }
    }

    public enum ThingPlaceMode
    {
        Near
    }

    public static class GenPlace
    {
        /// <summary>Puts the thing on the closest in-bounds cell that holds no other item.</summary>
        public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode)
        {
            // The mode argument is ignored, and no stack merging or terrain check happens here.
            // RimWorld's Near placement can add to a matching stack and skips cells that cannot
            // hold an item, but here any in-bounds cell within radius 6 that holds no other item
            // takes it.
            foreach (IntVec3 cell in GenRadial.RadialCellsAround(center, 6f, true))
            {
                if (cell.InBounds(map) && !map.listerThings.Any(t => t.Position == cell && !(t is Pawn)))
                {
                    GenSpawn.Spawn(thing, cell, map);
                    return true;
                }
            }
            return false;
        }
    }

    public class ListerThings : List<Thing>
    {
        public List<Thing> ThingsOfDef(ThingDef def)
        {
            return FindAll(t => t.def == def);
        }
    }

    public class Map
    {
        public readonly int Size;
        public readonly TerrainDef[] terrainGrid;
        public readonly ListerThings listerThings = new ListerThings();
        public readonly ReservationManager reservationManager = new ReservationManager();

        public Map(int size)
        {
            Size = size;
            terrainGrid = Enumerable.Repeat(DefDatabase<TerrainDef>.GetNamed("Soil"), size * size).ToArray();
            Find.Maps.Add(this);
        }

        public void SetTerrain(IntVec3 cell, TerrainDef terrain)
        {
            terrainGrid[cell.z * Size + cell.x] = terrain;
        }
    }

    public class TickManager
    {
        public int TicksGame;

        public void DoSingleTick()
        {
            TicksGame++;
            foreach (Thing thing in Find.Maps.SelectMany(m => m.listerThings).ToList())
            {
                thing.Tick();
            }
        }
    }

    public static class Find
    {
        public static readonly TickManager TickManager = new TickManager();
        public static readonly List<Map> Maps = new List<Map>();
    }
}

namespace RimWorld
{
    public static class ForbidUtility
    {
        public static bool IsForbidden(this Thing thing, Pawn pawn)
        {
            // The pawn argument is ignored, so a forbidden item is off-limits to every pawn,
            // whereas in RimWorld forbiddance binds only pawns of the player's faction.
            return thing.forbidden;
        }
    }
}
