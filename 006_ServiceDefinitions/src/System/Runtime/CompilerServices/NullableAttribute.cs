/*
 * In-assembly definition of the nullable annotation attribute, which records nullability as bytes.
 * The single-byte constructor wraps its value in a one-element array, so both constructors expose
 * the flags through NullableFlags.
 */
#pragma warning disable

using System;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [CompilerGenerated]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public NullableAttribute(byte b)
        {
            this.NullableFlags = new byte[]
            {
                b
            };
        }

        /// <summary>
        /// The given array is stored as is, not copied.
        /// </summary>
        public NullableAttribute(byte[] b)
        {
            this.NullableFlags = b;
        }

        public readonly byte[] NullableFlags;
    }

}
