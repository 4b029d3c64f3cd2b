using System.Collections.Generic;
using System.CodeDom;
using System.Xml.Serialization;

using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Creates one serializable class for each complex type the resolver collected while the method
    /// was being generated.
    /// </summary>
    internal class CodeDomReferences
    {
        private TypeResolver typeResolver;

        public CodeDomReferences(TypeResolver typeResolver)
        {
            this.typeResolver = typeResolver;
        }

        /// <summary>
        /// This has to run after the method has been built, because the resolver only collects
        /// types as it resolves names; running it earlier returns an empty or incomplete set.
        /// </summary>
        public CodeTypeDeclaration[] Build()
        {
            // An array to return containing the classes to be generated for this service/function
            List<CodeTypeDeclaration> retClasses = new List<CodeTypeDeclaration>();

            // Loop through each type collected
            foreach (var entry in typeResolver.TypeReferencesCollected)
            {
                // Create the class using the type and add to output array
                retClasses.Add(CreateClass(entry.Key, entry.Value));
            }

            return retClasses.ToArray();
        }

        /// <summary>
        /// Create a class declaration for a complex type
        /// </summary>
        /// <param name="className">The name of the class to create</param>
        /// <param name="typeReference">Type on which to base the class</param>
        /// <returns>The created class</returns>
        private CodeTypeDeclaration CreateClass(string className, ITypeReference typeReference)
        {
            // Create a class
            CodeTypeDeclaration retClass = new CodeTypeDeclaration
            {
                Name = className,
                IsClass = true
            };

            // Add XML attributes so that the class can be serialized to/from XML automatically
            retClass.CustomAttributes.Add(
                new CodeAttributeDeclaration(new CodeTypeReference(typeof(XmlTypeAttribute)),
                new CodeAttributeArgument(new CodePrimitiveExpression(typeReference.Name))));
            // XmlType and XmlRoot both take the type's Name, while the C# class is named after the
            // dictionary key, so the two names can differ.
            retClass.CustomAttributes.Add(
                new CodeAttributeDeclaration(new CodeTypeReference(typeof(XmlRootAttribute)),
                new CodeAttributeArgument("ElementName", new CodePrimitiveExpression(typeReference.Name))));

            // Add properties for each property of the type
            foreach (var prop in typeReference.GetProperties())
            {
                // Create the field that the property is based on
                string fieldName = "_" + prop.Name;
                // Resolving a property type may itself collect further types.
                string propTypeName = typeResolver.GetTypeName(prop.TypeReference);

                // Create the field
                //	Example: XYZ _xyz
                retClass.Members.Add(CreateField(fieldName, new CodeTypeReference(propTypeName)));

                // Create the property
                retClass.Members.Add(CreateProperty(prop.Name, propTypeName, fieldName, prop.TypeReference.IsList));
            }

            return retClass;
        }

        /// <summary>
        /// Creates a property declaration
        /// </summary>
        /// <param name="name">The name of the property to create</param>
        /// <param name="typeName">Property type</param>
        /// <param name="fieldName">Name of the field on which to base the property</param>
        /// <param name="isList">Flags if the property is a list type</param>
        /// <returns>The property declaration</returns>
        private CodeMemberProperty CreateProperty(string name, string typeName, string fieldName, bool isList)
        {
            // Final makes the property non-virtual, so the generated code is a plain property.
            CodeMemberProperty ret =
                new CodeMemberProperty
                {
                    Attributes = MemberAttributes.Public | MemberAttributes.Final,
                    Type = new CodeTypeReference(typeName),
                    Name = name,
                    HasGet = true,
                    HasSet = true
                };

            // Get field
            ret.GetStatements.Add(
                new CodeMethodReturnStatement(
                    new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), fieldName)));

            // Set field
            ret.SetStatements.Add(
                new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), fieldName),
                    new CodePropertySetValueReferenceExpression()));

            // This won't actually be used in the interpreter as 
            // the properties won't be XML serialized, but it needs
            // to be done as a better alternative to modifying the
            // XML after serialization
            if (isList)
            {
                // Serialize each element in an array
                ret.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(XmlArrayAttribute))));

                // Each element should be in an element called "Item"
                ret.CustomAttributes.Add(
                    new CodeAttributeDeclaration(new CodeTypeReference(typeof(XmlArrayItemAttribute)), 
                                                          new CodeAttributeArgument("ElementName", new CodePrimitiveExpression("Item"))));
            }

            return ret;
        }

        /// <summary>
        /// Create a field declaration
        /// </summary>
        /// <param name="name">The name of the field to create</param>
        /// <param name="type">The field type</param>
        /// <returns>The field declaration</returns>
        private CodeMemberField CreateField(string name, CodeTypeReference type)
        {
            // Apart from strings, fields get no initializer, so reference-type fields begin as
            // null.
            CodeMemberField ret =
                new CodeMemberField
                {
                    Name = name,
                    Type = type,
                };

            // Only an exact System.String base type matches, so a string list or array gets no
            // initializer.
            if (type.BaseType == typeof(System.String).FullName)
            {
                // Initialise the string to "" so that it doesn't produce a compilation warning
                ret.InitExpression = new CodePrimitiveExpression("");
            }

            return ret;
        }
    }
}
