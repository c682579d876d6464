/// <summary>
/// Highlight behaviours, with DEFAULT as zero and TWEEN_PUMP as three.
/// </summary>
public enum eHighlightBehaviour
{
	DEFAULT,
	ONLY_IF_NO_WINDOW_VISIBLE,
	ONLY_IF_NOT_SELECTED,
	TWEEN_PUMP
}
