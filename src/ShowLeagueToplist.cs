/*
 * A division button: clicking an object named e.g. "Tier3Button" strips "Tier" and "Button",
 * parses 3, and asks the parent panel for league 2. Activate toggles its highlight.
 */
using UnityEngine;

public class ShowLeagueToplist : MonoBehaviour
{
    public GameObject _activeButton;

    void OnClick()
    {
        string number = this.name.Replace("Tier", string.Empty).Replace("Button",string.Empty);
        this.transform.parent.GetComponent<ShowLeagueTopListPanel>().ShowTopFromLeague(int.Parse(number) - 1);
    }

    public void Activate(bool active)
    {
        _activeButton.SetActive(active);
    }
}
