/*
 * Applies the effects of drinking one water grade, in fixed order: a thirst refill, an optional
 * mood memory, a roll for food poisoning, and added toxic buildup. The thought, chance and
 * severity each turn their step off when unset or zero. An unset need or hediff def falls back to
 * a lookup by name.
 */
using RimWorld;
using Verse;

namespace WhereIsDrinks
{
    public class IngestionOutcomeDoer_WaterGrade : IngestionOutcomeDoer
    {
        /// <summary>
        /// Need.CurLevel clamps to its range, so the default 1 fills an empty need and drops any
        /// overshoot, while a negative value lowers the level.
        /// </summary>
        public float thirstOffset = 1f;
        public NeedDef need;
        public ThoughtDef drankThought;

        public float foodPoisoningChance;
        public float toxicBuildupSeverity;
        public HediffDef foodPoisoningDef;
        public HediffDef toxicBuildupDef;

        protected override void DoIngestionOutcomeSpecial(Pawn pawn, Thing ingested, int ingestedCount)
        {
            if (pawn == null)
            {
                return;
            }

            ApplyThirstOffset(pawn);
            GiveDrinkThought(pawn);
            TryApplyFoodPoisoning(pawn);
            ApplyToxicBuildup(pawn);
        }

        private void ApplyThirstOffset(Pawn pawn)
        {
            if (pawn.needs == null)
            {
                return;
            }

            NeedDef targetNeed = need ?? DefDatabase<NeedDef>.GetNamedSilentFail("WID_Thirst");
            if (targetNeed == null)
            {
                return;
            }

            Need pawnNeed = pawn.needs.TryGetNeed(targetNeed);
            if (pawnNeed == null)
            {
                return;
            }

            pawnNeed.CurLevel += thirstOffset;
        }

        private void GiveDrinkThought(Pawn pawn)
        {
            if (drankThought == null || pawn.needs == null || pawn.needs.mood == null)
            {
                return;
            }

            pawn.needs.mood.thoughts.memories.TryGainMemory(drankThought);
        }

        private void TryApplyFoodPoisoning(Pawn pawn)
        {
            if (foodPoisoningChance <= 0f || pawn.health == null)
            {
                return;
            }

            // Rand.Value lies between 0 and 1, so the field works as a probability: 0.25 poisons
            // about one drink in four, and 1 or more poisons every time.
            if (Rand.Value > foodPoisoningChance)
            {
                return;
            }

            HediffDef def = foodPoisoningDef ?? DefDatabase<HediffDef>.GetNamedSilentFail("FoodPoisoning");
            if (def == null)
            {
                return;
            }

            // A pawn that is already poisoned gets no second hediff, and its existing one is left
            // as it is.
            Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(def);
            if (existing == null)
            {
                pawn.health.AddHediff(def);
            }
        }

        private void ApplyToxicBuildup(Pawn pawn)
        {
            if (toxicBuildupSeverity <= 0f || pawn.health == null)
            {
                return;
            }

            HediffDef def = toxicBuildupDef ?? DefDatabase<HediffDef>.GetNamedSilentFail("ToxicBuildup");
            if (def == null)
            {
                return;
            }

            Hediff hediff = pawn.health.hediffSet.GetFirstHediffOfDef(def);
            // A new hediff is zeroed before the gain, so each drink adds exactly
            // toxicBuildupSeverity: at 0.02 per drink, five drinks starting from none give 0.1.
            if (hediff == null)
            {
                hediff = pawn.health.AddHediff(def);
                hediff.Severity = 0f;
            }

            hediff.Severity += toxicBuildupSeverity;
        }
    }
}
