/*
 * Shared static defaults for the daily card game that other code reads or replaces at run time.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyCardGameParams {

     internal static eBuildingType[] rewardBuildings = new eBuildingType[] { eBuildingType.PREMIUM_PARROT, eBuildingType.PREMIUM_UMBRELLA, eBuildingType.PREMIUM_KRAKEN, eBuildingType.PREMIUM_PLANT, eBuildingType.PREMIUM_FLAG };
     /// <summary>
     /// Starts empty; nothing here fills it.
     /// </summary>
     internal static List<DailyCardGame.CardDetails> cardValues = new List<DailyCardGame.CardDetails>();
     internal static float jackpotChance = 2f;
     internal static int jackpotPool = 100;
     internal static int jackpotReward = 1000;
     internal static int jackpotCost = 2;
     internal static int extraDrawCost = 8;
     internal static int minReward = 100;
}
