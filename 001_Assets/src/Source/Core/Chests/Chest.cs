/*
 * Abstract chest with an id, a per-frame Step and JSON state. Shared helpers add XP rewards scaled
 * by the player's level, write results into a log object, and apply a list of results.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
    public abstract class Chest
    {
        protected const int XPPerLevel = 20;

        public abstract string id { get; }

        public abstract string GetAdjective();

        public abstract void Step(float dt);

        public abstract void WriteJson(JObject data);

        public abstract void ReadJson(JObject data);

        public static void FillLog(JObject log, List<ChestResult> results)
        {
            // Stores the results' JSON under "results", replacing any earlier entry in the log.
            var array = new JArray(results.Count);
            for (int i = 0; i < results.Count; i++)
                array.Add(results[i].ToJson());
            log["results"] = array;
        }

        protected void AddXPResult(List<ChestResult> results, float factor)
        {
            AddXP(results, factor, false);
        }

        protected void AddPremiumXPResult(List<ChestResult> results, float factor)
        {
            AddXP(results, factor, true);
        }

        private static void AddXP(List<ChestResult> results, float factor, bool premium)
        {
            // XP grows with level; e.g. factor 0.5 at level 7 gives round(0.5*20*7)=70. A result
            // that rounds to 0 or below is dropped.
            int xp = Mathf.RoundToInt(factor * XPPerLevel * Player.current.level);
            if (xp > 0)
                results.Add(new ChestResultXP(xp, premium));
        }

        protected void ApplyChestResult(List<ChestResult> results)
        {
            for (int i = 0; i < results.Count; i++)
                results[i].Apply();
        }
    }
}
