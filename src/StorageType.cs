/*
 * Bit flags, so Gold and Rum combine to 3, and None is zero.
 */
using System;

[Flags]
public enum StorageType
{
	None = 0,
	Gold = 1,
	Rum = 2
}
