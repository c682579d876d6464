/*
 * Hides its GameObject once GameDataManager reports an invalid age, checking in Start and then
 * every frame.
 */
using UnityEngine;

public class HideOnUnderAge : MonoBehaviour
{
    private void Start()
    {
        this.Update();
    }

    private void Update()
    {
        if (null == GameDataManager.Instance)
        {
            return;
        }
        if (!GameDataManager.Instance.IsValidAge())
        {
            base.gameObject.SetActive(false);
        }
    }
}
