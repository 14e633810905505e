/*
 * Turns the pawn's WID_Thirst level into a mood stage: none above 70%, stage 0 at or below 70%,
 * stage 1 at or below 10%, and stage 2 at or below 3%. Pawns without the need get no thought.
 */
using RimWorld;
using Verse;

namespace WhereIsDrinks
{
    public class ThoughtWorker_Thirst : ThoughtWorker
    {
        protected override ThoughtState CurrentStateInternal(Pawn p)
        {
            if (p == null || p.Dead || p.needs == null)
            {
                return ThoughtState.Inactive;
            }

            NeedDef thirstNeedDef = DefDatabase<NeedDef>.GetNamedSilentFail("WID_Thirst");
            if (thirstNeedDef == null)
            {
                return ThoughtState.Inactive;
            }

            Need need = p.needs.TryGetNeed(thirstNeedDef);
            if (need == null)
            {
                return ThoughtState.Inactive;
            }

            float percent = need.CurLevelPercentage;

            // The lowest cutoff is tested first, so each level lands in its most severe stage. The
            // cutoffs match the bar marks set by Need_Thirst.
            if (percent <= 0.03f)
            {
                return ThoughtState.ActiveAtStage(2);
            }

            if (percent <= 0.10f)
            {
                return ThoughtState.ActiveAtStage(1);
            }

            if (percent <= 0.70f)
            {
                return ThoughtState.ActiveAtStage(0);
            }

            return ThoughtState.Inactive;
        }
    }
}
