/*
 * Stand-in for RimWorld's API: the def types, their database, the vanilla defs the mod names
 * without shipping, and the worker base classes, each made from its def's class on first use.
 * Messages and the log print to the console and keep what was said for a caller to read.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public string description;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();

        public static List<T> AllDefsListForReading => defs;

        public static void Add(T def)
        {
            defs.Add(def);
        }

        public static T GetNamedSilentFail(string defName)
        {
            return defs.Find(d => d.defName == defName);
        }

        public static T GetNamed(string defName)
        {
            T def = GetNamedSilentFail(defName);
            if (def == null)
            {
                Log.Error("Could not find " + typeof(T).Name + " named " + defName);
            }
            return def;
        }
    }

    public class ThingDef : Def
    {
        public IngestibleProperties ingestible;
    }

    public class IngestibleProperties
    {
        public List<IngestionOutcomeDoer> outcomeDoers = new List<IngestionOutcomeDoer>();
    }

    public class TerrainDef : Def
    {
    }

    public class HediffDef : Def
    {
        public float initialSeverity = 0.5f;
    }

    public class JobDef : Def
    {
    }

    public class MessageTypeDef : Def
    {
    }

    public class RecipeDef : Def
    {
        public Type workerClass = typeof(RecipeWorker);
        public List<ThingDef> recipeUsers = new List<ThingDef>();
        private RecipeWorker worker;

        public RecipeWorker Worker => worker ??= (RecipeWorker)Activator.CreateInstance(workerClass);
    }

    public static class CoreDefs
    {
        public static void Load()
        {
            DefDatabase<HediffDef>.Add(new HediffDef { defName = "FoodPoisoning", label = "food poisoning" });
            DefDatabase<HediffDef>.Add(new HediffDef { defName = "ToxicBuildup", label = "toxic buildup" });
            DefDatabase<ThingDef>.Add(new ThingDef { defName = "CraftingSpot", label = "crafting spot" });
            foreach (string terrain in new[] { "Soil", "WaterShallow", "WaterMovingShallow", "WaterOceanShallow", "Marsh" })
            {
                DefDatabase<TerrainDef>.Add(new TerrainDef { defName = terrain });
            }
        }
    }

    public record LookTargets(Thing thing)
    {
        public static implicit operator LookTargets(Thing thing)
        {
            return new LookTargets(thing);
        }
    }

    public record Message(string text, LookTargets lookTargets, MessageTypeDef def);

    public static class Messages
    {
        public static readonly List<Message> Said = new List<Message>();

        /// <summary>
        /// The historical argument is ignored, so every message is printed and kept in Said. In
        /// RimWorld that argument decides whether the message also goes to the message history.
        /// </summary>
        public static void Message(string text, LookTargets lookTargets, MessageTypeDef def, bool historical = true)
        {
            Console.WriteLine("[" + def.defName + "] " + text);
            Said.Add(new Message(text, lookTargets, def));
        }
    }

    public static class Log
    {
        public static readonly List<string> Errors = new List<string>();

        public static void Error(string text)
        {
            Console.WriteLine("[Error] " + text);
            Errors.Add(text);
        }
    }
}

namespace Verse.AI
{
    public static class JobDefOf
    {
        public static JobDef Ingest = new JobDef { defName = "Ingest", label = "ingest" };
        public static JobDef DoBill = new JobDef { defName = "DoBill", label = "do bill" };
        public static JobDef LayDown = new JobDef { defName = "LayDown", label = "lay down" };
    }
}

namespace RimWorld
{
    public class NeedDef : Def
    {
        public Type needClass;
    }

    public class ThoughtStage
    {
        public string label;
        public string description;
        public float baseMoodEffect;
    }

    public class ThoughtDef : Def
    {
        public Type workerClass;
        public List<ThoughtStage> stages = new List<ThoughtStage>();
        private ThoughtWorker worker;

        /// <summary>Null for a memory thought, which has no workerClass.</summary>
        public ThoughtWorker Worker => worker ??= workerClass == null ? null : (ThoughtWorker)Activator.CreateInstance(workerClass);
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
        public static MessageTypeDef TaskCompletion = new MessageTypeDef { defName = "TaskCompletion" };
    }

    public struct ThoughtState
    {
        public bool Active;
        public int StageIndex;

        public static ThoughtState Inactive => default(ThoughtState);

        public static ThoughtState ActiveAtStage(int stageIndex)
        {
            return new ThoughtState { Active = true, StageIndex = stageIndex };
        }
    }

    public abstract class ThoughtWorker
    {
        public ThoughtState CurrentState(Pawn p)
        {
            return CurrentStateInternal(p);
        }

        protected abstract ThoughtState CurrentStateInternal(Pawn p);
    }

    public class RecipeWorker
    {
        public virtual void Notify_IterationCompleted(Pawn billDoer, List<Thing> ingredients)
        {
        }
    }

    public abstract class IngestionOutcomeDoer
    {
        public void DoIngestionOutcome(Pawn pawn, Thing ingested, int ingestedCount)
        {
            DoIngestionOutcomeSpecial(pawn, ingested, ingestedCount);
        }

        protected abstract void DoIngestionOutcomeSpecial(Pawn pawn, Thing ingested, int ingestedCount);
    }
}
