/*
 * Checks a changed-property name against the member named by a lambda such as () => Title, so
 * handlers need no string literals.
 */
using System;
using System.Linq.Expressions;
using System.ComponentModel;

namespace System.ComponentModel
{
    // allow to easyly check if a PropertyChangedEventArg is of class specified
    public static class PropertyChangedEventArgsExtentions
    {
        public static bool Is<T>(this PropertyChangedEventArgs e, Expression<Func<T>> exp)
        {
            // The lambda body must be a member access; any other expression makes this cast throw
            // InvalidCastException.
            return e.PropertyName == ((MemberExpression)exp.Body).Member.Name;
        }

        public static bool IsProperty<T>(this string propertyName, Expression<Func<T>> exp)
        {
            return propertyName == ((MemberExpression)exp.Body).Member.Name;
        }
    }
}
