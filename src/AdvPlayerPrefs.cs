/*
 * Declares an empty public class that has no fields, members or behavior.
 */
using UnityEngine;

public class AdvPlayerPrefs
{
	
}
