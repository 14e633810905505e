/*
 * When a water-gathering bill completes an iteration, scans the terrain 1 to 3 cells around the
 * work table, or around the worker when the job has no thing target, and places a stack of the
 * matching water item there. TerrainWaterUtility classifies each cell's terrain by def name and
 * label into a result, and keeps the result with the smallest priority number over all cells.
 * TerrainWaterResult carries the product def name, the success message and that priority. With no
 * water terrain in range, a rejection message is shown and nothing is made.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace WhereIsDrinks
{
    /// <summary>
    /// 川・海・沼・汚染水域といった水地形から採水する。
    /// 間欠泉は温泉水であり、このWorkerからは採水しない。
    /// </summary>
    public class RecipeWorker_GatherTerrainWater : RecipeWorker
    {
        private const int ProductCount = 10;

        public override void Notify_IterationCompleted(Pawn billDoer, List<Thing> ingredients)
        {
            base.Notify_IterationCompleted(billDoer, ingredients);

            if (billDoer == null || billDoer.Map == null)
            {
                return;
            }

            Thing barrel = null;
            if (billDoer.CurJob != null)
            {
                // Target A of the bill job is the work table, and its cell serves as both the
                // search center and the drop spot.
                barrel = billDoer.CurJob.GetTarget(TargetIndex.A).Thing;
            }

            IntVec3 center = barrel != null ? barrel.Position : billDoer.Position;
            Map map = billDoer.Map;

            TerrainWaterResult result = TerrainWaterUtility.FindWaterResultNear(center, map);

            // On failure only a message is shown, and the completed iteration yields no water.
            if (result == null)
            {
                Messages.Message(
                    "採水できる水地形が周囲1〜3マスにありません。現在のテスト版では川・海・沼・汚染水・生水・温泉水（試作）に対応しています。",
                    barrel != null ? barrel : billDoer,
                    MessageTypeDefOf.RejectInput,
                    false);
                return;
            }

            ThingDef productDef = DefDatabase<ThingDef>.GetNamedSilentFail(result.ProductDefName);
            if (productDef == null)
            {
                // A result that names a def which isn't loaded is logged as an error and skipped,
                // so the bill gives no water instead of throwing.
                Log.Error("[WhereIsDrinks] 採水結果のThingDefが見つかりません: " + result.ProductDefName);
                return;
            }

            // 採水結果を樽の位置付近に10個生成する。
            Thing product = ThingMaker.MakeThing(productDef);
            product.stackCount = ProductCount;

            GenPlace.TryPlaceThing(product, center, map, ThingPlaceMode.Near);

            Messages.Message(
                result.SuccessMessage,
                product,
                MessageTypeDefOf.TaskCompletion,
                false);
        }
    }

    public static class TerrainWaterUtility
    {
        // 小さい値ほど優先度が高い。河川 > 海 > 沼 > 汚染水域 > 温泉水 > 生水。
        private const int PriorityRiver = 10;
        private const int PrioritySea = 20;
        private const int PriorityMarsh = 30;
        private const int PriorityPolluted = 40;
        private const int PriorityHotSpring = 50;
        private const int PriorityRaw = 60;

        /// <summary>
        /// Returns null for a null map or when no cell holds water. On equal priorities the first
        /// cell scanned is kept, which changes nothing because equal priorities come from the same
        /// classification rule.
        /// </summary>
        public static TerrainWaterResult FindWaterResultNear(IntVec3 center, Map map)
        {
            if (map == null)
            {
                return null;
            }

            TerrainWaterResult best = null;

            // 川・海・沼・汚染水など、地形として定義されている水だけを対象にする。
            foreach (IntVec3 cell in GenRadial.RadialCellsAround(center, 3f, false))
            {
                if (!cell.InBounds(map))
                {
                    continue;
                }

                // 水を作る置き水作業台自身の位置は除外する。
                float dist = center.DistanceTo(cell);
                // A distance under 1 drops only the center cell itself. Orthogonal neighbors at 1,
                // diagonals at about 1.41 and a cell two across and two up at about 2.83 all pass.
                if (dist < 1f || dist > 3.05f)
                {
                    continue;
                }

                TerrainDef terrain = cell.GetTerrain(map);
                TerrainWaterResult candidate = ClassifyTerrain(terrain);
                if (candidate == null)
                {
                    continue;
                }

                // Example: a marsh cell at 30 followed by a river cell at 10 leaves the river, and
                // a later sea cell at 20 does not replace it.
                if (best == null || candidate.Priority < best.Priority)
                {
                    best = candidate;
                }
            }

            return best;
        }

        private static TerrainWaterResult ClassifyTerrain(TerrainDef terrain)
        {
            if (terrain == null)
            {
                return null;
            }

            // Null names become empty, so the tests below simply fail instead of throwing. Tests
            // run in a fixed order and the first match decides the cell, so WaterMovingShallow is
            // river water and never reaches the generic Water rule at the end.
            string def = terrain.defName ?? string.Empty;
            string label = terrain.label ?? string.Empty;

            // 川は WaterMoving / WaterMovingShallow / WaterMovingChestDeep など。
            if (def.StartsWith("WaterMoving", StringComparison.OrdinalIgnoreCase))
            {
                return new TerrainWaterResult(
                    "WID_WaterRiver",
                    "周囲の川から川の水を採水しました。",
                    PriorityRiver);
            }

            // 海は WaterOcean* および WaterOceanDeep / WaterOceanShallow。
            if (def.StartsWith("WaterOcean", StringComparison.OrdinalIgnoreCase))
            {
                return new TerrainWaterResult(
                    "WID_WaterSea",
                    "周囲の海から海水を採水しました。",
                    PrioritySea);
            }

            // 沼は Marsh / ShallowSwamp / MarshyBog など。
            if (def.Equals("Marsh", StringComparison.OrdinalIgnoreCase) ||
                def.IndexOf("Bog", StringComparison.OrdinalIgnoreCase) >= 0 ||
                def.IndexOf("Swamp", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return new TerrainWaterResult(
                    "WID_WaterMurky",
                    "周囲の沼地から濁った水を採水しました。",
                    PriorityMarsh);
            }

            // Toxic / Polluted / Waste を含む独自地形は、汚染水域として扱う。
            if ((ContainsAny(def, "Polluted", "Toxic", "Waste") && ContainsAny(def, "Water", "Liquid")) ||
                ContainsAny(label, "汚染", "毒", "waste", "polluted"))
            {
                // Reached when the def name holds both a contamination word and a water word, so a
                // plain Toxic floor doesn't count, or when the label alone contains one of the
                // listed words.
                return new TerrainWaterResult(
                    "WID_WaterPolluted",
                    "周囲の汚染水域から汚染水を採水しました。",
                    PriorityPolluted);
            }

            // 温泉水は間欠泉を除外し、温泉や地熱水としてそれっぽい地形名だけを採水対象にする。
            if (ContainsAny(def, "HotSpring", "Hotspring", "GeoSpring", "ThermalSpring") ||
                ContainsAny(label, "温泉", "hot spring"))
            {
                return new TerrainWaterResult(
                    "WID_WaterHotSpring",
                    "周囲の温泉地形から温泉水を採水しました。",
                    PriorityHotSpring);
            }

            // 浅い池や水たまりも、川・海・沼・汚染水・温泉地形がなければ生水として扱う。
            if (def.StartsWith("Water", StringComparison.OrdinalIgnoreCase))
            {
                // Reached only by defs starting with Water that matched no rule above, such as
                // still ponds, which become raw water at the lowest priority.
                return new TerrainWaterResult(
                    "WID_WaterRaw",
                    "周囲の池や水たまりから生水を採水しました。",
                    PriorityRaw);
            }

            return null;
        }

        private static bool ContainsAny(string value, params string[] needles)
        {
            // Null or empty input never matches, empty needles are skipped, and each needle is a
            // case-insensitive substring test.
            if (string.IsNullOrEmpty(value) || needles == null)
            {
                return false;
            }

            for (int i = 0; i < needles.Length; i++)
            {
                if (string.IsNullOrEmpty(needles[i]))
                {
                    continue;
                }

                if (value.IndexOf(needles[i], StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public class TerrainWaterResult
    {
        /// <summary>
        /// Read-only after construction; Priority is compared only in FindWaterResultNear, where
        /// the lower number is preferred.
        /// </summary>
        public readonly string ProductDefName;
        public readonly string SuccessMessage;
        public readonly int Priority;

        public TerrainWaterResult(string productDefName, string successMessage, int priority)
        {
            ProductDefName = productDefName;
            SuccessMessage = successMessage;
            Priority = priority;
        }
    }
}
