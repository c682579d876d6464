/*
 * Declares a class with no fields and only an empty constructor.
 */
using UnityEngine;

public class JBuildInfo{

	public JBuildInfo()
    {
	}
}
