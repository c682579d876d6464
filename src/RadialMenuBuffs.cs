/*
 * Fills a radial menu with the active stronghold shop buffs each time the object is enabled.
 * OnEnable checks each slot's buff from the fixed list and passes the active ones to AddBuff,
 * which writes them into consecutive slots through the shared _index cursor. Slots left unused are
 * then hidden. If the indicator is hidden or the two lists differ in length, the whole menu is
 * switched off.
 */
using UnityEngine;
using System.Collections.Generic;

public class RadialMenuBuffs : MonoBehaviour
{
    public UISprite _sprite1;
    public List<UISprite> _sprites;
    public List<UILabel> _labels;

    BuffID[] buffList = new BuffID[] { BuffID.BOLSTER_LOCKS, BuffID.FORTIFY_WALLS, BuffID.ADJUST_SIGHTS, BuffID.HIDDEN_STASH };

    private int _index = 0;

    void OnEnable()
    {
        if (BuffManager.Instance && BuffManager.Instance.IsIndicatorVisible(BuffCategory.BUFF_SHOP_STRONGHOLD) && _sprites != null && _labels != null && BuffManager.Instance && _sprites.Count == _labels.Count)
        {
            // The cursor restarts on every enable, so found buffs pack into the first slots.
            _index = 0;
            for (int i = 0; i < _sprites.Count; i++)
            {
                ActiveBuff currentbuff = BuffManager.Instance.GetActiveBuffByID(false, buffList[i]);
                if (currentbuff.staticBuff.ID != BuffID.NONE)
                {
                    AddBuff(currentbuff.staticBuff);
                }
            }

            while (_index < _sprites.Count)
            {
                if (_sprites[_index] != null && _sprites[_index].cachedTransform != null)
                {
                    NGUITools.SetActive(_sprites[_index].cachedTransform.parent.gameObject, false);
                }
                _index++;
            }
        }
        else
        {
            NGUITools.SetActive(this.gameObject, false);
        }
    }

    private void AddBuff(StaticBuff buffStats)
    {
        UISprite sprite = _sprites[_index];
        if (_sprites[_index] != null && _labels[_index] != null)
        {
            BuffManager.Instance.SetBuffShopIcon(buffStats.yieldType, sprite, true);

            // Mathf.Sign returns 1 for zero, so a yield of 0 gets "+"; 10 becomes "+10%" and -5
            // becomes "-5%", since the minus comes from ToString.
            string sign = (Mathf.Sign(buffStats.yield) != -1f) ? "+" : string.Empty;
            _labels[_index].text = Language.Get(buffStats.localization + "_DESC", "Text").Replace("{X}", sign + buffStats.yield.ToString() + "%");
            // The cursor moves only when both sprite and label exist.
            _index++;
        }
    }
}
