/*
 * Runs a thirst need that drains on each need interval, turns low levels into a dehydration
 * hediff, and sends the pawn to drink on its own. Each NeedInterval first checks whether the pawn
 * is covered, and uncovered pawns are held full with dehydration cleared. For covered pawns, the
 * level falls, dehydration severity follows the new level, and then an ingest job may start on an
 * item of the first def in a fixed preference list that has a usable, reachable item.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace WhereIsDrinks
{
    public class Need_Thirst : Need
    {
        /// <summary>
        /// Drain per game day: one interval takes 0.85 × 150 / 60000 = 0.002125, so a need of 1
        /// empties in about 1.18 days.
        /// </summary>
        private const float FallPerDay = 0.85f;
        private const int NeedIntervalTicks = 150;
        private const float DehydrationStartLevel = 0.1f;
        private const float RecoveryRemoveLevel = 0.3f;
        private const float AutoDrinkStartLevel = 0.4f;
        private const float AutoDrinkEmergencyLevel = 0.1f;
        private const int AutoDrinkCheckTicks = 600;

        /// <summary>
        /// The order here is the preference order; FindBestReachableDrink settles on the first def
        /// that has any usable item.
        /// </summary>
        private static readonly string[] AutoDrinkPriorityDefNames =
        {
            "WID_WaterClean",
            "WID_WaterNormal",
            "WID_WaterHotSpring",
            "WID_WaterGround",
            "WID_WaterRiver",
            "WID_WaterRaw",
            "WID_WaterRain",
            "WID_WaterMurky",
            "WID_WaterSea",
            "WID_WaterPolluted",
            "WID_WaterSnow",
            "WID_IceChunk"
        };

        public Need_Thirst(Pawn pawn) : base(pawn)
        {
            // Bar marks at 70%, 10% and 3% match the three stage cutoffs used by
            // ThoughtWorker_Thirst.
            threshPercents = new List<float>
            {
                0.70f,
                0.10f,
                0.03f
            };
        }

        public override int GUIChangeArrow
        {
            get
            {
                return -1;
            }
        }

        public override void SetInitialLevel()
        {
            CurLevel = MaxLevel;
        }

        public override void NeedInterval()
        {
            // Pawns outside the system, dead ones included, stay at full thirst, so a pawn that
            // later becomes covered starts full.
            if (!ShouldUseThirstSystem())
            {
                CurLevel = MaxLevel;
                RemoveDehydrationIfAny();
                return;
            }

            // A frozen need skips the drain but still runs the dehydration and auto-drink steps
            // below, which then read the unchanged level.
            if (!IsFrozen)
            {
                CurLevel -= FallPerDay * (NeedIntervalTicks / (float)GenDate.TicksPerDay);
            }

            UpdateDehydration();
            TryStartAutoDrinkJob();
        }

        public override void OnNeedRemoved()
        {
            RemoveDehydrationIfAny();
        }

        private bool ShouldUseThirstSystem()
        {
            if (pawn == null || pawn.Dead || pawn.RaceProps == null)
            {
                return false;
            }

            // Humanlike pawns count when they are not babies and are either in the player faction
            // or held as prisoners or slaves of the colony. Non-humanlike pawns count only when
            // they are animals in the player faction, so every other race is excluded.
            if (pawn.RaceProps.Humanlike)
            {
                // 赤ちゃん/クローン幼体/母乳育ちなどは今回の渇き制御では除外。
                if (pawn.DevelopmentalStage == DevelopmentalStage.Baby)
                {
                    return false;
                }

                return pawn.Faction == Faction.OfPlayer
                    || pawn.IsPrisonerOfColony
                    || pawn.IsSlaveOfColony;
            }

            return pawn.RaceProps.Animal && pawn.Faction == Faction.OfPlayer;
        }

        private void TryStartAutoDrinkJob()
        {
            if (CurLevelPercentage > AutoDrinkStartLevel)
            {
                return;
            }

            // IsHashIntervalTick shifts the period by a per-pawn hash, so pawns don't all search
            // on the same tick.
            if (pawn == null || !pawn.IsHashIntervalTick(AutoDrinkCheckTicks))
            {
                return;
            }

            if (!CanPawnAutoDrink())
            {
                return;
            }

            Thing drink = FindBestReachableDrink();
            if (drink == null)
            {
                return;
            }

            Job job = JobMaker.MakeJob(JobDefOf.Ingest, drink);
            job.count = 1;
            job.playerForced = false;
            // InterruptForced ends whatever job was running. CanPawnAutoDrink has already ruled
            // out player-forced and ingest jobs, and count 1 takes a single unit.
            pawn.jobs.StartJob(job, JobCondition.InterruptForced);
        }

        private bool CanPawnAutoDrink()
        {
            if (pawn == null || pawn.Dead || pawn.Downed || pawn.Map == null || pawn.jobs == null || pawn.InMentalState || !pawn.Awake())
            {
                return false;
            }

            if (!ShouldUseThirstSystem())
            {
                return false;
            }

            if (pawn.drafter != null && pawn.drafter.Drafted)
            {
                return false;
            }

            Job currentJob = pawn.CurJob;
            if (currentJob == null)
            {
                return true;
            }

            // プレイヤーの明示命令中は割り込まない。
            if (currentJob.playerForced)
            {
                return false;
            }

            // すでに飲水中なら新規ジョブを積まない。
            if (currentJob.def == JobDefOf.Ingest)
            {
                return false;
            }

            return true;
        }

        private Thing FindBestReachableDrink()
        {
            if (pawn == null || pawn.Map == null)
            {
                return null;
            }

            Map map = pawn.Map;

            // Grades are tried from best to worst, and distance only ranks items of the same
            // grade: clean water across the map wins over river water at the pawn's feet.
            for (int i = 0; i < AutoDrinkPriorityDefNames.Length; i++)
            {
                ThingDef drinkDef = DefDatabase<ThingDef>.GetNamedSilentFail(AutoDrinkPriorityDefNames[i]);
                if (drinkDef == null)
                {
                    continue;
                }

                List<Thing> things = map.listerThings.ThingsOfDef(drinkDef);
                Thing best = null;
                float bestDistSq = float.MaxValue;

                for (int j = 0; j < things.Count; j++)
                {
                    Thing thing = things[j];
                    if (thing == null || thing.Destroyed || !thing.Spawned || thing.stackCount <= 0)
                    {
                        continue;
                    }

                    if (thing.IsForbidden(pawn))
                    {
                        continue;
                    }

                    // Needs one reservation slot for one unit at Danger.Some, so items that other
                    // pawns hold are skipped.
                    if (!pawn.CanReserveAndReach(thing, PathEndMode.ClosestTouch, Danger.Some, 1, 1))
                    {
                        continue;
                    }

                    float distSq = pawn.Position.DistanceToSquared(thing.Position);
                    if (distSq < bestDistSq)
                    {
                        bestDistSq = distSq;
                        best = thing;
                    }
                }

                if (best != null)
                {
                    return best;
                }
            }

            return null;
        }

        private void UpdateDehydration()
        {
            if (pawn == null || pawn.health == null || pawn.Dead)
            {
                return;
            }

            HediffDef dehydrationDef = DefDatabase<HediffDef>.GetNamedSilentFail("WID_Dehydration");
            if (dehydrationDef == null)
            {
                return;
            }

            Hediff dehydration = pawn.health.hediffSet.GetFirstHediffOfDef(dehydrationDef);

            // Severity follows the level linearly, from 0.1 at 10% to 0.55 at 0%: at 5% it is 0.1
            // + (0.05 / 0.1) × 0.45 = 0.325.
            if (CurLevelPercentage <= DehydrationStartLevel)
            {
                if (dehydration == null)
                {
                    dehydration = pawn.health.AddHediff(dehydrationDef);
                    dehydration.Severity = DehydrationStartLevel;
                }

                float desiredSeverity = DehydrationStartLevel + ((DehydrationStartLevel - CurLevelPercentage) / DehydrationStartLevel) * (0.55f - DehydrationStartLevel);
                // Severity is only raised here, so it never drops while the level stays at or
                // below 10%.
                if (dehydration.Severity < desiredSeverity)
                {
                    dehydration.Severity = desiredSeverity;
                }

                // At 1% or less, severity keeps rising by 0.0009 per call on top of the linear
                // target, so it can go past 0.55.
                if (CurLevelPercentage <= 0.01f)
                {
                    dehydration.Severity += 0.0009f;
                }
            }
            else if (dehydration != null)
            {
                if (CurLevelPercentage >= RecoveryRemoveLevel)
                {
                    pawn.health.RemoveHediff(dehydration);
                }
                else
                {
                    // Between 10% and 30%, the hediff fades by 0.0025 per call: starting from
                    // 0.55, it takes 216 calls to reach 0.01 and be removed.
                    dehydration.Severity -= 0.0025f;
                    if (dehydration.Severity <= 0.01f)
                    {
                        pawn.health.RemoveHediff(dehydration);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the hediff whatever the level. It is used when the pawn is outside the system
        /// and when the need itself is removed.
        /// </summary>
        private void RemoveDehydrationIfAny()
        {
            if (pawn == null || pawn.health == null)
            {
                return;
            }

            HediffDef dehydrationDef = DefDatabase<HediffDef>.GetNamedSilentFail("WID_Dehydration");
            if (dehydrationDef == null)
            {
                return;
            }

            Hediff dehydration = pawn.health.hediffSet.GetFirstHediffOfDef(dehydrationDef);
            if (dehydration != null)
            {
                pawn.health.RemoveHediff(dehydration);
            }
        }
    }
}
