/*
 * Binary value type tags; Invalid is 0, so a default tag reads Invalid.
 */
using System;

namespace JALVIVIK.Vehicle
{
	public enum BinaryTypes
	{
		Invalid,
		String,
		LongString,
		Int,
		Float,
		Bool,
		ByteArray,
		Color
	}
}
