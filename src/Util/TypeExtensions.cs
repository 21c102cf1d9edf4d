/*
 * Tests implicit convertibility by reflection. Plain assignability is checked first. Then a public
 * static op_Implicit from the source type to the target type is sought on both types, since either
 * may declare it.
 */
using System;
using System.Linq;
using System.Reflection;

namespace APIUpdater.Framework.Util
{
    public static class TypeExtensions
    {
        /// <summary>
        /// True when a value of type from converts implicitly to type to.
        /// </summary>
        public static bool IsCastableTo(this Type from, Type to)
        {
            if (to == null)
                return false;

            return to.IsAssignableFrom(from) || HasImplicitOperator(from, from, to) || HasImplicitOperator(to, from, to);
        }

        private static bool HasImplicitOperator(Type declaringType, Type from, Type to)
        {
            return declaringType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Any(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType == from);
        }
    }
}
