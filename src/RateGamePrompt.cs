/*
 * Switches the window between three views (the initial prompt, a positive-feedback view and a
 * negative-feedback view). Each switch activates one child object, hides the other two and loads
 * the matching localized header and body text. Start shows the initial view, and the two internal
 * Show methods switch to either feedback view.
 */
using UnityEngine;

/** Paints the Rate Game Prompt window */
public class RateGamePrompt : MonoBehaviour
{
    public GameObject _initialPrompt;
    public GameObject _positiveFeedback;
    public GameObject _negativeFeedback;

    public UILabel _title;
    public UILabel _dialogText;

    /// <summary>
    /// Every reference is null-checked, so an unassigned inspector slot is skipped rather than
    /// throwing; both Show methods follow the same pattern.
    /// </summary>
    private void Start()
    {
        if (_initialPrompt)
            NGUITools.SetActive(_initialPrompt, true);

        if (_positiveFeedback)
            NGUITools.SetActive(_positiveFeedback, false);

        if (_negativeFeedback)
            NGUITools.SetActive(_negativeFeedback, false);

        if (_title)
            _title.text = Language.Get("RATE_ME_FIRST_WINDOW_HEADER");

        if (_dialogText)
            _dialogText.text = Language.Get("RATE_ME_FIRST_WINDOW_TEXT");
    }

    /// <summary>
    /// If either Show method is called before Unity runs Start, Start's reset to the initial view
    /// overwrites it.
    /// </summary>
    internal void ShowPositiveFeedback()
    {
        if (_initialPrompt)
            NGUITools.SetActive(_initialPrompt, false);

        if (_positiveFeedback)
            NGUITools.SetActive(_positiveFeedback, true);

        if (_negativeFeedback)
            NGUITools.SetActive(_negativeFeedback, false);

        if (_title)
            _title.text = Language.Get("RATE_ME_ENJOY_WINDOW_HEADER");

        if (_dialogText)
            _dialogText.text = Language.Get("RATE_ME_ENJOY_WINDOW_TEXT");
    }

    internal void ShowNegativeFeedback()
    {
        if (_initialPrompt)
            NGUITools.SetActive(_initialPrompt, false);

        if (_positiveFeedback)
            NGUITools.SetActive(_positiveFeedback, false);

        if (_negativeFeedback)
            NGUITools.SetActive(_negativeFeedback, true);

        if (_title)
            _title.text = Language.Get("RATE_ME_NOENJOY_WINDOW_HEADER");

        if (_dialogText)
            _dialogText.text = Language.Get("RATE_ME_NOENJOY_WINDOW_TEXT");
    }
}
