/// <summary>
/// Which back-button event of the GUIManager an AndroidBack object listens to.
/// </summary>
public enum AndroidBackType
{
	POP_UP,
	DIALOG,
	TAB,
	WINDOW,
	SCREEN
}
