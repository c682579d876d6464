/*
 * Maps a campaign name to a year string, using exact and case-sensitive matching on the four
 * listed names.
 */
using UnityEngine;

public class CampaignNameToYear {

    internal static string ChangeCampaignNameToYear(string campaignName) {
        switch (campaignName) {
            // Any other name, including null, falls through to here and gets an empty string.
            default:
                return "";
            case "CAMPAIGN 1":
                return "2016";
            case "CAMPAIGN 2":
                return "2016";
            case "CAMPAIGN 3":
                return "2016";
            case "CAMPAIGN 4":
                return "2016";

        }
    }
}
