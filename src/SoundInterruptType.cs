/// <summary>
/// Four interrupt policies for sounds; DontCare is the default zero value.
/// </summary>
public enum SoundInterruptType
{
	DontCare,
	Interrupt,
	DontInterrupt,
	DontInterruptButInterruptOthers
}
