/*
 * Stand-in for RimWorld's API: pawns with the state the mod reads, set by the caller, and their
 * health, needs, job and reservation trackers. A generated pawn gets one need per NeedDef. Each
 * tick the pawn's job runs, then on its hashed 150-tick period each need gets NeedInterval. A
 * started job reserves its target and finishes on the next tick: Ingest eats its count of the
 * target, DoBill completes one iteration of its bill while the job is still current.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace Verse
{
    public class RaceProperties
    {
        public bool Humanlike;
        public bool Animal;
    }

    public enum DevelopmentalStage
    {
        Adult,
        Child,
        Baby
    }

    public class Pawn : Thing
    {
        public RaceProperties RaceProps;
        public Faction Faction;
        public DevelopmentalStage DevelopmentalStage;
        public bool Dead;
        public bool Downed;
        public bool InMentalState;
        public bool Suspended;
        public bool IsPrisonerOfColony;
        public bool IsSlaveOfColony;
        public Pawn_JobTracker jobs;
        public Pawn_DraftController drafter;
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
        public Pawn_NeedsTracker needs;

        public Job CurJob => jobs.curJob;

        public override void Tick()
        {
            jobs.JobTrackerTick();
            if (this.IsHashIntervalTick(150))
            {
                needs.AllNeeds.ForEach(need => need.NeedInterval());
            }
        }
    }

    public static class PawnGenerator
    {
        /// <summary>Humanlike pawns get a drafter and a mood; animals get neither.</summary>
        public static Pawn GeneratePawn(RaceProperties race, Faction faction)
        {
            Pawn pawn = new Pawn { RaceProps = race, Faction = faction };
            pawn.jobs = new Pawn_JobTracker(pawn);
            pawn.needs = new Pawn_NeedsTracker(pawn);
            if (race.Humanlike)
            {
                pawn.drafter = new Pawn_DraftController();
                pawn.needs.mood = new Need_Mood();
            }
            return pawn;
        }
    }

    public class Pawn_DraftController
    {
        public bool Drafted;
    }

    public class Hediff
    {
        public HediffDef def;
        public float Severity;
    }

    public class HediffSet
    {
        public readonly List<Hediff> hediffs = new List<Hediff>();

        public Hediff GetFirstHediffOfDef(HediffDef def)
        {
            return hediffs.Find(h => h.def == def);
        }
    }

    public class Pawn_HealthTracker
    {
        public readonly HediffSet hediffSet = new HediffSet();

        public Hediff AddHediff(HediffDef def)
        {
            Hediff hediff = new Hediff { def = def, Severity = def.initialSeverity };
            hediffSet.hediffs.Add(hediff);
            return hediff;
        }

        public void RemoveHediff(Hediff hediff)
        {
            hediffSet.hediffs.Remove(hediff);
        }
    }

    public static class Rand
    {
        public static float Value => Random.Shared.NextSingle();
    }

    public enum TargetIndex
    {
        None,
        A
    }

    public struct LocalTargetInfo
    {
        public Thing Thing;

        public static implicit operator LocalTargetInfo(Thing thing)
        {
            return new LocalTargetInfo { Thing = thing };
        }
    }

    public enum PathEndMode
    {
        ClosestTouch
    }

    public enum Danger
    {
        Some
    }
}

namespace RimWorld
{
    public class Faction
    {
        public static readonly Faction OfPlayer = new Faction();
    }

    public static class GenDate
    {
        public const int TicksPerDay = 60000;
    }

    public abstract class Need
    {
        public NeedDef def;
        protected Pawn pawn;
        protected List<float> threshPercents;
        private float curLevel;

        public Need(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public float MaxLevel => 1f;

        public float CurLevel
        {
            get
            {
                return curLevel;
            }
            set
            {
                curLevel = Math.Clamp(value, 0f, MaxLevel);
            }
        }

        public float CurLevelPercentage => CurLevel / MaxLevel;

        /// <summary>A suspended pawn's needs are frozen.</summary>
        protected bool IsFrozen => pawn.Suspended;

        public virtual int GUIChangeArrow => 0;

        public abstract void NeedInterval();

        public virtual void SetInitialLevel()
        {
            CurLevel = MaxLevel / 2f;
        }

        public virtual void OnNeedRemoved()
        {
        }
    }

    public class Pawn_NeedsTracker
    {
        public readonly List<Need> AllNeeds = new List<Need>();
        public Need_Mood mood;

        public Pawn_NeedsTracker(Pawn pawn)
        {
            // Every NeedDef goes to every pawn, animals included, whereas RimWorld first checks
            // whether a need's def applies to the pawn.
            foreach (NeedDef def in DefDatabase<NeedDef>.AllDefsListForReading)
            {
                Need need = (Need)Activator.CreateInstance(def.needClass, pawn);
                need.def = def;
                need.SetInitialLevel();
                AllNeeds.Add(need);
            }
        }

        public Need TryGetNeed(NeedDef def)
        {
            return AllNeeds.Find(n => n.def == def);
        }

        public void RemoveNeed(NeedDef def)
        {
            Need need = TryGetNeed(def);
            AllNeeds.Remove(need);
            need.OnNeedRemoved();
        }
    }

    /// <summary>Only the memories of the mood need: no mood level is kept.</summary>
    public class Need_Mood
    {
        public readonly ThoughtHandler thoughts = new ThoughtHandler();
    }

    public class ThoughtHandler
    {
        public readonly MemoryThoughtHandler memories = new MemoryThoughtHandler();
    }

    public class MemoryThoughtHandler
    {
        public readonly List<ThoughtDef> Memories = new List<ThoughtDef>();

        /// <summary>
        /// Each call adds the def again, with no merging or stack limit, and memories never expire
        /// here, unlike RimWorld, which makes a memory instance that runs out with time.
        /// </summary>
        public void TryGainMemory(ThoughtDef def)
        {
            Memories.Add(def);
        }
    }

    public record Bill(RecipeDef recipe);

    public static class RestUtility
    {
        /// <summary>A pawn sleeps while its job is LayDown.</summary>
        public static bool Awake(this Pawn p)
        {
            // RimWorld reads the job driver's asleep flag instead, so a pawn lying down but awake
            // counts as awake there and as asleep here.
            return p.CurJob?.def != JobDefOf.LayDown;
        }
    }
}

namespace Verse.AI
{
    public enum JobCondition
    {
        None,
        InterruptForced
    }

    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA;
        public int count = -1;
        public bool playerForced;
        public Bill bill;

        public LocalTargetInfo GetTarget(TargetIndex index)
        {
            return index == TargetIndex.A ? targetA : default(LocalTargetInfo);
        }
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA)
        {
            return new Job { def = def, targetA = targetA };
        }
    }

    public class Pawn_JobTracker
    {
        public Job curJob;
        private readonly Pawn pawn;

        public Pawn_JobTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public void StartJob(Job newJob, JobCondition lastJobEndCondition = JobCondition.None)
        {
            EndCurrentJob();
            curJob = newJob;
            if (newJob.targetA.Thing != null && pawn.Map != null)
            {
                pawn.Map.reservationManager.Reserve(pawn, newJob.targetA);
            }
        }

        public void JobTrackerTick()
        {
            if (curJob == null)
            {
                return;
            }

            Thing target = curJob.targetA.Thing;
            // Every job ends on the first tick it runs: Ingest eats from wherever the pawn stands,
            // and DoBill reports one iteration with no ingredients. A RimWorld job driver walks
            // and works through its toils over many ticks.
            if (curJob.def == JobDefOf.Ingest && target != null && target.Spawned)
            {
                target.Ingested(pawn, curJob.count);
            }
            else if (curJob.def == JobDefOf.DoBill)
            {
                curJob.bill.recipe.Worker.Notify_IterationCompleted(pawn, new List<Thing>());
            }
            EndCurrentJob();
        }

        private void EndCurrentJob()
        {
            pawn.Map?.reservationManager.ReleaseAllClaimedBy(pawn);
            curJob = null;
        }
    }

    public class ReservationManager
    {
        private readonly List<(Pawn claimant, Thing thing)> reservations = new List<(Pawn, Thing)>();

        public void Reserve(Pawn claimant, LocalTargetInfo target)
        {
            reservations.Add((claimant, target.Thing));
        }

        public void ReleaseAllClaimedBy(Pawn claimant)
        {
            reservations.RemoveAll(r => r.claimant == claimant);
        }

        /// <summary>True while fewer than maxPawns other pawns hold the target.</summary>
        public bool CanReserve(Pawn claimant, LocalTargetInfo target, int maxPawns)
        {
            return reservations.FindAll(r => r.thing == target.Thing && r.claimant != claimant).Count < maxPawns;
        }
    }

    public static class ReservationUtility
    {
        public static bool CanReserveAndReach(this Pawn pawn, LocalTargetInfo target, PathEndMode peMode, Danger maxDanger, int maxPawns = 1, int stackCount = -1)
        {
            Thing thing = target.Thing;
            // The peMode, maxDanger and stackCount arguments are ignored here, whereas RimWorld
            // uses them to check the path and how much of the stack may be reserved.
            return pawn.Spawned && thing.Spawned && thing.Map == pawn.Map
                && pawn.Map.reservationManager.CanReserve(pawn, target, maxPawns);
        }
    }
}
