/*
 * Builds a new class at runtime, in its own run-only dynamic assembly, with one public read/write
 * property of the given type backed by a private field. JsonPlaintextSerializer builds one per
 * target type with the property named Value and caches it, so plain text can be read as the
 * property of a one-field JSON object.
 */
using System.Reflection.Emit;
using System.Reflection;

namespace Lanmeno.Json.Helpers
{
    internal static class EmitHelpers
    {
        public static Type CreateWrapperType(string propertyName, Type typeToWrap)
        {
            var assemblyName = new AssemblyName("DynamicAssembly_" + typeToWrap.Name);
            var typeBuilder =
                AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run)
                .DefineDynamicModule(assemblyName.Name!)
                .DefineType("DynamicType_" + typeToWrap.Name, TypeAttributes.Public);

            var fieldBuilder = typeBuilder.DefineField(propertyName + "_Field", typeToWrap, FieldAttributes.Private);
            var propertyBuilder = typeBuilder.DefineProperty(propertyName, PropertyAttributes.HasDefault, typeToWrap, null);

            // SpecialName together with the get_ and set_ prefixes marks these methods as the
            // property's accessors.
            const MethodAttributes getSetAttributes =
              MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName;
            var getMethodBuilder =
              typeBuilder.DefineMethod("get_" + propertyName, getSetAttributes, typeToWrap, Type.EmptyTypes);
            var getIL = getMethodBuilder.GetILGenerator();
            // The getter loads this and returns the field. The setter below loads this and its
            // argument, then stores the argument in the field.
            getIL.Emit(OpCodes.Ldarg_0);
            getIL.Emit(OpCodes.Ldfld, fieldBuilder);
            getIL.Emit(OpCodes.Ret);

            var setMethodBuilder =
              typeBuilder.DefineMethod("set_" + propertyName, getSetAttributes, null, new[] { typeToWrap });
            var setIL = setMethodBuilder.GetILGenerator();
            setIL.Emit(OpCodes.Ldarg_0);
            setIL.Emit(OpCodes.Ldarg_1);
            setIL.Emit(OpCodes.Stfld, fieldBuilder);
            setIL.Emit(OpCodes.Ret);

            propertyBuilder.SetGetMethod(getMethodBuilder);
            propertyBuilder.SetSetMethod(setMethodBuilder);

            return typeBuilder.CreateType();
        }
    }
}
