using System;

internal static class TypeMatcher
{
    /// <summary>
    /// Specificity counts matched structure levels: 1 for a plain type. A generic adds its matched
    /// arguments plus one, so List&lt;int&gt; against List&lt;int&gt; gives 2.
    /// </summary>
    public static bool Matches(Type t1, Type t2, out int specificity)
    {
        specificity = 0;

        //  Trivial case first!! Generic and wrapped types go on below, so that they count their
        //  structure levels the same way as a match of two different instances.
        if ((t1 == t2) && ((t1 == null) || !(t1.IsGenericType || t1.HasElementType)))
        {
            specificity = 1;
            return true;
        }

        //  Reject them if one is a null
        if ((t1 == null) || (t2 == null))
        {
            return false;
        }

        // By-ref, pointer and array wrappers must pair up on both sides before the element types
        // are compared. A one-sided wrapper rejects the match.
        if (t1.IsByRef)
        {
            if (!t2.IsByRef)
            {
                return false;
            }
            return Matches(t1.GetElementType(), t2.GetElementType(), out specificity);
        }
        if (t2.IsByRef)
        {
            //  One is a reference and the other is not
            return false;
        }

        if (t1.IsPointer)
        {
            if (!t2.IsPointer)
            {
                return false;
            }
            //  Check the element types
            return Matches(t1.GetElementType(), t2.GetElementType(), out specificity);
        }
        if (t2.IsPointer)
        {
            //  One is pointer and the other is not
            return false;
        }

        if (t1.IsArray)
        {
            //  Check that the second is an array
            if (!t2.IsArray)
            {
                return false;
            }

            //  Check that they have the same rank
            if (t1.GetArrayRank() != t2.GetArrayRank())
            {
                return false;
            }

            //  Check the element types
            return Matches(t1.GetElementType(), t2.GetElementType(), out specificity);
        }
        if (t2.IsArray)
        {
            //  One is an array and the other is not
            return false;
        }

        //  Check generic parameters
        if (t1.IsGenericType != t2.IsGenericType)
        {
            return false;
        }
        else if (t1.IsGenericType)
        {
            // A generic definition matches any of its constructed types, since both sides are
            // reduced to their definitions first.
            Type gd1 = (t1.IsGenericTypeDefinition) ? t1 : t1.GetGenericTypeDefinition();
            Type gd2 = (t2.IsGenericTypeDefinition) ? t2 : t2.GetGenericTypeDefinition();
            if (gd1 != gd2)
            {
                return false;
            }
            Type[] gas1 = t1.GetGenericArguments();
            Type[] gas2 = t2.GetGenericArguments();
            if (gas1.Length != gas2.Length)
            {
                return false;
            }
            // Arguments that fail to match add nothing but do not reject the match. The result
            // then differs only by a lower specificity.
            for (int i = 0; i < gas1.Length; i++)
            {
                int sLocal;
                var match = Matches(gas1[i], gas2[i], out sLocal);
                if (match)
                {
                    specificity += sLocal;
                }
            }
        }
        else if (t1 != t2)
        {
            return false;
        }

        //  If we have got this far then we must be OK!
        //  Increment the specificity as exact matches are preferred
        //  to inexact ones
        specificity++;
        return true;
    }
}
