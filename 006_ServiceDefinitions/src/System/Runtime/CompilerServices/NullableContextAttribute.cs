/*
 * In-assembly definition of the nullable context attribute, holding one byte Flag as the default
 * nullability for its target. AttributeUsage limits it to classes, delegates, interfaces, methods
 * and structs, allows one per target, and stops inheritance.
 */
#pragma warning disable

using System;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [CompilerGenerated]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public NullableContextAttribute(byte b)
        {
            this.Flag = b;
        }
        public readonly byte Flag;
    }

}
