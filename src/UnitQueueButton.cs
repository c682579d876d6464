/*
 * Holds the widgets of one training-queue entry for a unit type: count, labels, time, slider,
 * image and cancel button.
 */
using UnityEngine;

public class UnitQueueButton : MonoBehaviour
{
	public UnitTypes type;
    public UILabel Amount;
    public UILabel Label;
    public UILabel TimeLeft;
    public UISlider Slider;
	public UISprite Image;
    public ButtonCancel Cancel;
}
