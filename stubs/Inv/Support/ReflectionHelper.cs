// Stands in for Inv.Support.ReflectionHelper of the Inv framework: reflection over types and assemblies.
using System.Reflection;

namespace Inv.Support
{
    public static class ReflectionHelper
    {
        public static TypeInfo GetReflectionInfo(Type Type) => Type.GetTypeInfo();
        // The fields, methods of the type and its base types (instance and static, public and not).
        public static IEnumerable<FieldInfo> GetReflectionFields(this TypeInfo TypeInfo) => TypeInfo.AsType().GetFields(AllBindingFlags);
        public static IEnumerable<MethodInfo> GetReflectionMethods(this TypeInfo TypeInfo) => TypeInfo.AsType().GetMethods(AllBindingFlags);
        public static IEnumerable<Type> GetReflectionTypes(Assembly Assembly) => Assembly.GetTypes();

        private const BindingFlags AllBindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    }
}
