/*
 * Adds a ToType extension that casts any object to a chosen type with a plain cast.
 */
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace GalviRio
{
    /// <summary>
    /// Extension methods
    /// </summary>
    public static class Extensions
    {
        public static T ToType<T>(this object o)
        {
            return (T)o;
        }
    }

}
