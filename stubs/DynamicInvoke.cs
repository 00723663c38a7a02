// Replacement for the outside support-framework library (IXVEVO.SupportFramework), which is not
// in this repository: only the members that SydaRo calls, written from its callers.
using System;
using System.Reflection;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    public static class DynamicInvoke
    {
        /// <summary>
        /// Loads assemblyName, finds typeFullName in it and calls its method memberName with args,
        /// or reads its property or field of that name. isInstanceMember selects an instance
        /// member of instance; otherwise a static member is used and instance is ignored.
        /// </summary>
        public static object Invoke(string assemblyName, string typeFullName, string memberName, object[] args, object instance, bool isInstanceMember)
        {
            Type type = Assembly.Load(assemblyName).GetType(typeFullName, true);
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | (isInstanceMember ? BindingFlags.Instance : BindingFlags.Static);
            object target = isInstanceMember ? instance : null;

            MethodInfo method = type.GetMethod(memberName, flags);
            if (method != null)
            {
                return method.Invoke(target, args);
            }
            PropertyInfo property = type.GetProperty(memberName, flags);
            if (property != null)
            {
                return property.GetValue(target, args);
            }
            FieldInfo field = type.GetField(memberName, flags);
            if (field != null)
            {
                return field.GetValue(target);
            }
            throw new MissingMemberException(typeFullName, memberName);
        }
    }
}
