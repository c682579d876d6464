// Stand-in for the native jailbreak/crack-detection binding: the native part does not exist on this platform, so every check reports false.
public static class JailBrakeDetectBinding
{
	public static void InitJailBreakDetect() { }
	public static bool isDeviceCracked() { return false; }
	public static bool isHaveAdBlocker() { return false; }
	public static bool isHaveAppCake() { return false; }
	public static bool isHaveCydia() { return false; }
	public static bool isHaveEvasion() { return false; }
}
