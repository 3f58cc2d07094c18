/*
 * Defines byte codes for parameter value types, from Unparameterised at 0 through Long at 7.
 */
using System;

namespace RedCorona.Net
{
	public struct ParameterType
	{
		public const byte Unparameterised = 0;
		public const byte Int = 1;
		public const byte Uint = 2;
		public const byte String = 3;
		public const byte Byte = 4;
		public const byte StringArray = 5;
		public const byte Double = 6;
		public const byte Long = 7;
	}
}
