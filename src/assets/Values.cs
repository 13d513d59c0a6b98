using System;
using UnityEngine;
using meldenex.assets.values;

namespace meldenex.assets
{
    /// <summary>
    /// Game data and cost rules. Costs grow geometrically: a level, or one more building of a
    /// kind, multiplies the price by a fixed factor.
    /// </summary>
    public class Values : MonoBehaviour
    {
        public MapValues earthValues = MapValues.Earth();
        public MapValues marsValues = MapValues.Mars();

        public ResourceIcons resourceIcons = new ResourceIcons();
        public GraphicAssets commonGraphicAssets = new GraphicAssets("Common");

        /// <summary>
        /// Tech points for one gold purchase (paid out as MapValues.TechGoldValue cash).
        /// </summary>
        public double TechGoldCost = 10;
        /// <summary>
        /// Tech points for one colonist purchase, which gives TechColonistsAmount colonists.
        /// </summary>
        public double TechColonistsCost = 10;
        public double TechColonistsAmount = 100;

        public void SetValues(MapValues mapValues, bool graphics)
        {
        }

        /// <summary>
        /// The price of buyAmount levels starting at level: the sum of baseCost x multiplier^(level + i)
        /// for i below buyAmount. Base 100, multiplier 2, 2 levels from level 1 cost 200 + 400 = 600.
        /// </summary>
        public static double CalculateValueBulk(double baseCost, double multiplier, int buyAmount, int level)
        {
            if (buyAmount <= 0) { return 0; }
            double first = baseCost * Math.Pow(multiplier, level);
            if (multiplier == 1) { return first * buyAmount; }
            return first * (Math.Pow(multiplier, buyAmount) - 1) / (multiplier - 1);
        }

        static long ToLong(double value)
        {
            return value >= long.MaxValue ? long.MaxValue : (long)Math.Round(value);
        }

        /// <summary>
        /// 200 at level 1, 1.5 times more per level: 300 at level 2, 450 at level 3.
        /// </summary>
        public long GetStorageLimit(int level)
        {
            return ToLong(200 * Math.Pow(1.5, level - 1));
        }

        public double GetStorageUpdateCost(int buyAmount, int level)
        {
            return CalculateValueBulk(1000, 1.5, buyAmount, level);
        }

        /// <summary>
        /// A train carries 100 at level 1, 1.5 times more per level.
        /// </summary>
        public long GetTrainLimit(int level)
        {
            return ToLong(100 * Math.Pow(1.5, level - 1));
        }

        /// <summary>
        /// Tech points for amount map boost levels above boostLevels.
        /// </summary>
        public double GetTechGoldExchange(int amount, int boostLevels)
        {
            return CalculateValueBulk(10, 1.02, amount, boostLevels);
        }

        /// <summary>
        /// Tech points for a key; doubles with each key bought this session: 100, 200, 400.
        /// </summary>
        public double GetKeyBaseCost(int keysSession)
        {
            return 100 * Math.Pow(2, keysSession);
        }

        /// <summary>
        /// Tech points for buyAmount city tech boost levels above techBoost.
        /// </summary>
        public double GetTechCost(int buyAmount, int techBoost)
        {
            return CalculateValueBulk(50, 1.25, buyAmount, techBoost);
        }

        /// <summary>
        /// count is the number of extractors of this resource including the new one; the first
        /// costs baseCost, each further one 1.5 times the one before.
        /// </summary>
        public double GetExtractorBaseCost(double baseCost, int count)
        {
            return baseCost * Math.Pow(1.5, Math.Max(0, count - 1));
        }

        public double GetStationBaseCost(int count)
        {
            return 5000 * Math.Pow(1.2, count);
        }

        public double GetTracksBaseCost(int count)
        {
            return 200 * Math.Pow(1.02, count);
        }

        public double GetTrainBaseCost(int count)
        {
            return 20000 * Math.Pow(1.5, count);
        }

        public double GetFabricatorBaseCost(int count)
        {
            return 250000 * Math.Pow(2, count);
        }

        public double GetLaunchPadBaseCost(int count)
        {
            return 1000000 * Math.Pow(3, count);
        }
    }
}
