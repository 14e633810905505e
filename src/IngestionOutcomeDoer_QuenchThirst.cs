/*
 * When an ingested item is consumed, adds offset to the eating pawn's WID_Thirst need level. A
 * missing pawn, needs tracker, need def or thirst need on that pawn ends the call with no change.
 */
using RimWorld;
using Verse;

namespace WhereIsDrinks
{
    public class IngestionOutcomeDoer_QuenchThirst : IngestionOutcomeDoer
    {
        public float offset = 1f;

        protected override void DoIngestionOutcomeSpecial(Pawn pawn, Thing ingested, int ingestedCount)
        {
            if (pawn == null || pawn.needs == null)
            {
                return;
            }

            NeedDef thirstNeed = DefDatabase<NeedDef>.GetNamedSilentFail("WID_Thirst");
            if (thirstNeed == null)
            {
                return;
            }

            Need need = pawn.needs.TryGetNeed(thirstNeed);
            if (need == null)
            {
                return;
            }

            need.CurLevel += offset;
        }
    }
}
