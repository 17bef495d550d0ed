using System;
using System.Collections.Generic;

/// <summary>
/// Utility methods for the <see cref="System.Type"/> class.
/// </summary>
internal static class TypeSignatureHelper
{
    /// <summary>
    /// Cached <see cref="object"/> type.
    /// </summary>
    public static readonly System.Type ObjectType = typeof(object);

    /// <summary>
    /// Cached <see cref="System.ValueType"/> type.
    /// </summary>
    public static readonly System.Type ValueBaseType = typeof(System.ValueType);

    /// <summary>
    /// Cached <see cref="System.Enum"/> type.
    /// </summary>
    public static readonly System.Type EnumType = typeof(System.Enum);

    /// <summary>
    /// Cached <see cref="System.Nullable{T}"/> type.
    /// </summary>
    public static readonly System.Type NullableDefinition = typeof(System.Nullable<>);

    /// <summary>
    /// Cached <see cref="void"/> type.
    /// </summary>
    public static readonly System.Type VoidType = typeof(void);

    /// <summary>
    /// The <see cref="System.Reflection.Assembly"/> instance containing this helper.
    /// </summary>
    public static readonly System.Reflection.Assembly ThisAssembly = typeof(TypeSignatureHelper).Assembly;

    /// <summary>
    /// Returns true if the given type is a <see cref="System.Nullable{T}"/> type.
    /// </summary>
    /// <param name="type"><see cref="System.Type"/> to examine.</param>
    /// <returns></returns>
public static bool IsNullableType(System.Type type)
    {
        // Open Nullable<> itself is excluded; only closed forms such as int? count.
        return type.IsGenericType && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == NullableDefinition;
    }

    public static System.Type GetRootElementType(System.Type type)
    {
        // Strips all array, pointer and by-ref layers; int[][]* gives int.
        while (type.HasElementType)
        {
            type = type.GetElementType()!;
        }
        return type;
    }

    /// <summary>
    /// Returns the element type of a non-array type that has one, otherwise the type itself.
    /// </summary>
    /// <param name="type"><see cref="System.Type"/> to examine.</param>
    /// <returns></returns>
public static System.Type UnwrapElementType(System.Type type)
    {
        // Arrays are kept whole; only pointer and by-ref types lose one layer.
        if (type.HasElementType && !type.IsArray)
        {
            return type.GetElementType()!;
        }

        return type;
    }

    /// <summary>
    /// Decomposes the array, pointer and reference modifiers of the given <see cref="System.Type"/>.
    /// </summary>
    /// <param name="type"><see cref="System.Type"/> to examine.</param>
    /// <returns>The modifiers, innermost on top.</returns>
public static System.Collections.Generic.Stack<PortRange> DescribeTypeModifiers(System.Type type)
    {
        // Codes: Start 0 is array with rank in End, 1 is pointer, 2 is by-ref; ApplyTypeModifiers
        // reads the same codes.
        System.Collections.Generic.Stack<PortRange> modifiers = new System.Collections.Generic.Stack<PortRange>();

        System.Type current = type;
        // Walks outermost to innermost, so the innermost modifier ends on top of the stack.
        while (true)
        {
            if (current.IsArray)
            {
                // GetArrayRank gives 1 for both T[] and T[*]; both push End 1 and rebuild as T[].
                modifiers.Push(new PortRange() { Start = 0, End = current.GetArrayRank() });
            }
            else if (current.IsByRef)
            {
                modifiers.Push(new PortRange() { Start = 2 });
            }
            else if (current.IsPointer)
            {
                modifiers.Push(new PortRange() { Start = 1 });
            }
            else
            {
                break;
            }

            current = current.GetElementType()!;
        }

        return modifiers;
    }

    /// <summary>
    /// Compiles the modifiers at the end of the given type name string.
    /// </summary>
    /// <param name="typeName"><see cref="System.Type"/> name</param>
    /// <returns>The modifiers of the type name.</returns>
public static System.Collections.Generic.Stack<PortRange> ParseTypeModifiers(string typeName)
    {
        string name = typeName;
        int index;
        System.Collections.Generic.Stack<PortRange> modifiers = new System.Collections.Generic.Stack<PortRange>();
        while (true)
        {
            // Suffixes are peeled from the right, so the outermost modifier is pushed first and
            // the innermost ends on top.
            if (name.EndsWith(StringTable.aun(-1748541391), StringComparison.Ordinal))
            {
                modifiers.Push(new PortRange { Start = 2 });
                name = name.Substring(0, name.Length - 1);
            }
            else if (name.EndsWith(StringTable.aun(-1748541383), StringComparison.Ordinal))
            {
                modifiers.Push(new PortRange { Start = 1 });
                name = name.Substring(0, name.Length - 1);
            }
            else if (name.EndsWith(StringTable.aun(-1748541439), StringComparison.Ordinal))
            {
                modifiers.Push(new PortRange { Start = 0, End = 1 });
                // Two characters are cut here, one for the single-character suffixes above.
                name = name.Substring(0, name.Length - 2);
            }
            else if (name.EndsWith(StringTable.aun(-1748541418), StringComparison.Ordinal))
            {
                int rank = 1;
                int openIndex = -1;
                // Scans left from before the closing bracket; each comma adds one rank, e.g. [,,]
                // gives rank 3.
                for (index = name.Length - 2; index >= 0; --index)
                {
                    switch (name[index])
                    {
                        case ',':
                            ++rank;
                            break;
                        case '[':
                            openIndex = (index);
                            index = -1;
                            break;
                        default:
                            // Any other character inside the brackets, such as a bound like [5],
                            // is rejected.
                            throw new System.InvalidOperationException(StringTable.aun(-1748541409));
                    }
                }
                if (openIndex < 0)
                {
                    throw new System.InvalidOperationException(StringTable.aun(-1748541343));
                }
                name = name.Substring(0, openIndex);
                modifiers.Push(new PortRange { Start = 0, End = rank });
            }
            else
            {
                break;
            }
        }

        return modifiers;
    }

    /// <summary>
    /// Builds a <see cref="System.Type"/> from the given type information.
    /// </summary>
    /// <param name="type"><see cref="System.Type"/>.</param>
    /// <param name="modifiers">Array of instructions from which to create <see cref="System.Type"/>.</param>
    /// <returns><see cref="System.Type"/> created from the given instructions.</returns>
public static System.Type ApplyTypeModifiers(System.Type type, System.Collections.Generic.Stack<PortRange> modifiers)
    {
        // The stack is emptied by this call, so the caller cannot reuse it.
        System.Type result = type;

        while (modifiers.Count > 0)
        {
            // Pops innermost first, rebuilding the type from the element outward.
            PortRange modifier = modifiers.Pop();
            switch (modifier.Start)
            {
                case 0: // array
                    if (modifier.End == 1)
                    {
                        // Rank 1 uses MakeArrayType() so the result is T[], not the T[*] that
                        // MakeArrayType(1) gives.
                        result = result.MakeArrayType();
                    }
                    else
                    {
                        result = result.MakeArrayType(modifier.End);
                    }
                    break;
                case 1: // pointer
                    result = result.MakePointerType();
                    break;
                case 2: // reference (i.e. is a parameter or argument)
                    result = result.MakeByRefType();
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Retrieves the integer type code of the given type.
    /// </summary>
    /// <param name="type"><see cref="System.Type"/> to examine.</param>
    /// <returns>The default typecode for <see cref="System.Type"/>.</returns>
public static int GetElementTypeCode(System.Type type)
    {
        // Exact primitive and string matches win before the structural checks below.
        if (ElementTypeCodes.CodeByType.TryGetValue(type, out int code))
        {
            return code;
        }
        else if (type.IsArray)
        {
            return 1;
        }
        else if (type.IsValueType)
        {
            if (type.IsSubclassOf(EnumType))
            {
                // Enum is tested before Nullable, and both before the plain value type code 4.
                return 15;
            }
            else if (IsNullableType(type))
            {
                return 9;
            }
            else
            {
                return 4;
            }
        }
        else
        {
            // Any reference type not in the table, including classes and interfaces, gets 2.
            return 2;
        }
    }

    /// <summary>
    /// Table of type to code; the numbers are not ordered by type.
    /// </summary>
    private static class ElementTypeCodes
    {
        /// <summary>
        /// A collection of default .NET core type codes.
        /// </summary>
        public static readonly Dictionary<Type, int> CodeByType = new Dictionary<Type, int>
        {
            { typeof(object), 8 },
            { typeof(byte),   21 },
            { typeof(sbyte),  19 },
            { typeof(short),  6 },
            { typeof(int),    16 },
            { typeof(long),   26 },
            { typeof(ushort), 25 },
            { typeof(uint),   10 },
            { typeof(ulong),  23 },
            { typeof(nint),   24 },
            { typeof(nuint),  7 },
            { typeof(float),  0 },
            { typeof(double), 14 },
            { typeof(bool),   20 },
            { typeof(char),   11 },
            { typeof(string), 22 },
        };
    }
}
