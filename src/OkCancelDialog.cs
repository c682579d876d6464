/// <summary>
/// Question dialog with OK and Cancel; the pressed button's callback runs, then the dialog closes
/// and clears GUIManager's open-dialog flag.
/// </summary>
public class OkCancelDialog : TwoButtonDialog<OkCancelDialog>
{
}
