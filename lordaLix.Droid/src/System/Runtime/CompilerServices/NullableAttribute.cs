/*
 * Declares an attribute holding a byte array of nullability flags, allowed once per class, event,
 * field, generic parameter, parameter, property or return value.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Event |
        AttributeTargets.Field |
        AttributeTargets.GenericParameter |
        AttributeTargets.Parameter |
        AttributeTargets.Property |
        AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// The single-byte constructor wraps its value in a one-element array; the array
        /// constructor stores the given array reference as is.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte b)
            => NullableFlags = new byte[] { b };

        public NullableAttribute(byte[] b)
            => NullableFlags = b;
    }
}
