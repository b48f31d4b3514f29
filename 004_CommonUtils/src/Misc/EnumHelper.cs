/*
 * Parses text into any enum type and returns the value already cast to TEnumType; text that names
 * no member throws as Enum.Parse does.
 */
using System;

namespace Common.Utils.Misc
{
    public static class EnumHelper
    {
        public static TEnumType Parse<TEnumType>(string value, bool ignoreCase)
            where TEnumType : Enum
        {
            return (TEnumType)Enum.Parse(typeof(TEnumType), value, ignoreCase);
        }
    }
}
