/*
 * Three version values, with Full first at the implicit value 0.
 */
using System;

public enum Version
{
	Full,
	FreeNormal,
	FreeDesura
}
