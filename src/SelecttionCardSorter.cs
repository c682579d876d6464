/*
 * Orders card names: cards with CardManager data come before those without, then higher Rarity
 * values first, then higher card levels first; equal rarity and level compare as equal.
 */
using System;
using System.Collections.Generic;

public class SelecttionCardSorter : IComparer<eCardName>
{	
    public int Compare(eCardName a, eCardName b)
    {
        CardData dataA = CardManager.GetCardData(a),
                 dataB = CardManager.GetCardData(b);

        if (dataA == null && dataB == null)
        {
            return 0;
        }
        else if (dataA == null && dataB != null)
        {
            return 1;
        }
        else if (dataB == null && dataA != null)
        {
            return -1;
        }
        else if (dataA.Rarity != dataB.Rarity)
        {
            // Rarities differ here, so CompareTo is never 0: rarity 3 against 1 gives 1 and
            // returns -1, putting a first.
            return ((int)dataA.Rarity).CompareTo((int)dataB.Rarity) >= 0 ? -1 : 1;
        }

        int levelCompare = CardManager.GetCardLevel(a).CompareTo(CardManager.GetCardLevel(b));
        if (levelCompare == 0)
        {
            return 0;
        }

        return levelCompare > 0 ? -1 : 1;
    }	
}
