/*
 * Pairs a StaticBuff with its end time; Init resets both.
 */
using UnityEngine;
using System;

public struct ActiveBuff
{
	internal StaticBuff staticBuff;
	internal DateTime endTime;
	
	
	public void Init()
	{
		staticBuff.Init();
		endTime = DateTime.MinValue;
	}
}
