using System;

namespace TrackIt.Utility.Common
{
    /// <summary>
    /// Checks on values.
    /// </summary>
    public static class ValueUtility
    {
        /// <summary>Throws ArgumentNullException naming <paramref name="name"/> when <paramref name="value"/> is null.</summary>
        public static void AssertNotNullObject(string name, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>True when <paramref name="value"/> is neither null nor empty.</summary>
        public static bool IsNotEmptyOrNullString(string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }
}
