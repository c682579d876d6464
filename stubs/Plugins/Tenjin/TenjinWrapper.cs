// Stand-in for the Tenjin attribution SDK wrapper: Connect is logged, nothing is sent.
using UnityEngine;

public static class TenjinWrapper
{
	public static void Connect() { Debug.Log("Tenjin: connect (not sent)"); }
}
