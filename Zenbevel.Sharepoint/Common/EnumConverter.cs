/*
 * Maps a value of one enum type to the member with the same name in another enum type, by
 * formatting it as text and parsing that text back.
 */
using System;

namespace Zenbevel.Sharepoint.Common
{
	public static class EnumConverter
	{
		public static Target Convert<Source, Target>(Source sourceEnumValue)
		{
			string value = sourceEnumValue.ToString();
			Target result;
			try
			{
				result = (Target)Enum.Parse(typeof(Target), value);
			}
			catch (Exception innerException)
			{
				// A name missing from the target enum is reported as a format error that names
				// both enum types.
				throw new FormatException(string.Format("Cannot convert one enum '{0}' to another '{1}'. Incompatible enums values.", typeof(Source).ToString(), typeof(Target).ToString()), innerException);
			}
			return result;
		}
	}
}
