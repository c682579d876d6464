/*
 * Lists value, count and bonus rows under a title, one row every 50 units downward. The first
 * AddValue after a Reset fills the template labels at index 0. Each later call clones those three
 * labels, shifts the clones down by the running offset and records them so that Reset can destroy
 * them.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class DetailsInfo : MonoBehaviour
{
    public UILabel _infoName;
    public List<UILabel> _infoValue;
    public List<UILabel> _infoCount;
    public List<UILabel> _infoBonus;
    public UISprite bg;
    /// <summary>
    /// Height of the background sprite as captured in Awake.
    /// </summary>
    public int bgHight;
    /// <summary>
    /// Total downward offset used by the rows added so far; zero means the next row writes into the
    /// template labels.
    /// </summary>
    private float _currentValuePadding;
    private float _infoPadding = 50f;
    private List<GameObject> _clonedRows = new List<GameObject>();

    private void Awake()
    {
        if (this.bg != null)
        {
            this.bgHight = this.bg.height;
        }
    }

    public void AddValue(float value, float bonus)
    {
        // A zero bonus shows nothing; any other value gets a plus sign, so 2.5 shows as +2.5. The
        // count is left empty.
        this.AddValue(value.ToString(), (bonus == 0f) ? string.Empty : ("+" + bonus.ToString()), string.Empty);
    }

    /// <summary>
    /// Room used beyond the first row: after three rows the offset is 150, so this returns 100.
    /// Before any row has been added it returns -50.
    /// </summary>
    public float GetExtraPagging()
    {
        return (this._currentValuePadding - this._infoPadding);
    }

    /// <summary>
    /// Resets the row offset and destroys the clones made earlier; the next AddValue
    /// writes over the template row.
    /// </summary>
    public void Reset()
    {
        foreach (GameObject clone in this._clonedRows)
        {
            if (clone != null)
            {
                UnityEngine.Object.Destroy(clone);
            }
        }
        this._clonedRows.Clear();
        this._currentValuePadding = 0f;
    }

    public void AddValue(string value, string bonus = "", string count = "")
    {
        UILabel label = null;
        UILabel label2 = null;
        UILabel label3 = null;
        if (Mathf.Approximately(this._currentValuePadding, 0f))
        {
            label = this._infoValue[0];
            label2 = this._infoCount[0];
            label3 = this._infoBonus[0];
        }
        else
        {
            GameObject obj2 = UnityEngine.Object.Instantiate<GameObject>(this._infoValue[0].gameObject);
            obj2.transform.SetParent(this._infoValue[0].gameObject.transform.parent, false);
            // The clone keeps the template's parent and local position and then moves down; on the
            // third row the offset is 100.
            obj2.transform.localPosition += Vector3.down * this._currentValuePadding;
            label = obj2.GetComponent<UILabel>();
            GameObject obj3 = UnityEngine.Object.Instantiate<GameObject>(this._infoCount[0].gameObject);
            obj3.transform.SetParent(this._infoCount[0].gameObject.transform.parent, false);
            obj3.transform.localPosition += Vector3.down * this._currentValuePadding;
            label2 = obj3.GetComponent<UILabel>();
            GameObject obj4 = UnityEngine.Object.Instantiate<GameObject>(this._infoBonus[0].gameObject);
            obj4.transform.SetParent(this._infoBonus[0].gameObject.transform.parent, false);
            obj4.transform.localPosition += Vector3.down * this._currentValuePadding;
            label3 = obj4.GetComponent<UILabel>();
            this._clonedRows.Add(obj2);
            this._clonedRows.Add(obj3);
            this._clonedRows.Add(obj4);
        }
        label.text = value;
        label2.text = count;
        label3.text = bonus;
        this._currentValuePadding += this._infoPadding;
    }
}
