using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Runtime.Compiler.Helpers;
using Lanmeno.Beltaro.Plugin.Compiler;
using Lanmeno.Beltaro.Runtime.SDK;
using System.Runtime.CompilerServices;
using Microsoft.CSharp;
using Lanmeno.Beltaro.Domain.Extensions;
using System.Xml.Serialization;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class CodeDomProcess
    {
        // Context variable name
        public const string contextName = "context_";

        public CodeDomProcess(string nameSpace, Process process, CodeDomProject parent)
            : this(nameSpace, process, process.SingleInstance, process.ExposeAsWebService, parent)
        {

        }

        public CodeDomProcess(string nameSpace, ServiceEvent eventData, CodeDomProject parent)
            : this(nameSpace, eventData, false, false, parent)
        {

        }

        private CodeDomProcess(string nameSpace, ProcessBase process, bool singleInstance, bool exposeAsWebService, CodeDomProject parent)
        {
            SingleInstance = singleInstance;
            ExposeAsWebService = exposeAsWebService;
            Parent = parent;

            // Get the CodeDom names
            string processClassName;
            string processTypeName;
            GetNames(nameSpace, process, out processClassName, out processTypeName);

            // Setup base fields
            BeltaroProcess = process;
            ProcessClass = new CodeTypeDeclaration(processClassName);
            ProcessTypeName = processTypeName;
            // A random suffix keeps the static lock field name from clashing with any member
            // generated from user names.
            LockObjectName = "lockObject_" + Guid.NewGuid().ToString("N");

            // Add fields
            AddFields();

            // Add constructors
            AddConstructors();

            // Set input\output types
            InputTypeReference = process.Input.ToTypeReference();
            InputTypeName = NameResolver.GetTypeName(InputTypeReference);
            OutputTypeReference = process.Output.ToTypeReference();
            OutputTypeName = NameResolver.GetTypeName(OutputTypeReference);
        }

        /// <summary>
        /// The Beltaro process that this object is based on
        /// </summary>
        public ProcessBase BeltaroProcess { get; private set; }

        /// <summary>
        /// Flags whether to allow only one instance of this process to run at at time
        /// </summary>
        public bool SingleInstance { get; private set; }
        public bool ExposeAsWebService { get; private set; }

        /// <summary>
        /// CodeDOM class for the process
        /// </summary>
        public CodeTypeDeclaration ProcessClass { get; private set; }

        public CustomTypeReference InputTypeReference { get; private set; }
        public  CodeTypeDeclaration InputClass
        {
            get
            {
                // Single throws when no custom type, or more than one, matches the input type
                // name, so read this only when HasInput is true.
                return Parent.CustomTypeDeclarations.OfType<CodeTypeDeclaration>().Single(t => $"{Parent.CustomTypesNamespace}.{t.Name}" == NameResolver.GetTypeName(InputTypeReference));
            }
        }

        public bool HasInput
        {
            get { return InputTypeReference != null; }
        }
        public bool HasOutput
        {
            get { return OutputTypeReference != null; }
        }
        public CustomTypeReference OutputTypeReference { get; private set; }
        public CodeTypeDeclaration OutputClass
        {
            get
            {
                // Same rule as InputClass: exactly one custom type must match, and the output type
                // must exist.
                return Parent.CustomTypeDeclarations.OfType<CodeTypeDeclaration>().Single(t => $"{Parent.CustomTypesNamespace}.{t.Name}" == NameResolver.GetTypeName(OutputTypeReference));
            }
        }


        public string ProcessTypeName { get; private set; }
        public string InputTypeName { get; private set; }
        public string OutputTypeName { get; private set; }
        public string LockObjectName { get; private set; }
        public CodeDomProject Parent { get; private set; }
        public TypeResolver NameResolver
        {
            get
            {
                return Parent.TypeResolver;
            }
        }

        /// <summary>
        /// Creates fields for the process
        /// </summary>
        private void AddFields()
        {
            // Add the context field
            ProcessClass.Members.Add(new CodeMemberField(new CodeTypeReference(typeof(IProcessContext)), contextName));

            // If the project has settings, add the setting values field
            if (Parent.Settings.Any())
                ProcessClass.Members.Add(new CodeMemberField(GetSettingsClassName(), CodeDomClassHelpers.SettingValuesName));

            // If the process is single instance then create a static locking object
            if (SingleInstance)
            {
                // The field is static, so the lock is shared by every instance of the process
                // class, which keeps runs one at a time across instances.
                var lockField = new CodeMemberField(new CodeTypeReference(typeof(object)), LockObjectName);
                lockField.Attributes |= MemberAttributes.Static;
                ProcessClass.Members.Add(lockField);
            }
        }

        /// <summary>
        /// Creates constructors for process
        /// </summary>
        private void AddConstructors()
        {
            // Set the constructor to set the context
            var constructor = new CodeConstructor();
            constructor.Attributes = MemberAttributes.Public;
            constructor.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof(IProcessContext)), contextName));

            // Store the context
            constructor.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), contextName), new CodeVariableReferenceExpression(contextName)));

            // Store the setting values if there are any
            if (Parent.Settings.Any())
                constructor.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), CodeDomClassHelpers.SettingValuesName), new CodeObjectCreateExpression(GetSettingsClassName(), new CodeFieldReferenceExpression(new CodeVariableReferenceExpression(contextName), "SettingValues"))));

            // Add constructor to our class
            ProcessClass.Members.Add(constructor);

            // If the process is single instance then we need to declare the locking object
            if (SingleInstance)
            {
                // Static constructor so it is hit first
                var staticConstructor = new CodeTypeConstructor();
                // The lock object is assigned once in the static constructor, before any instance
                // can use it.
                staticConstructor.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(LockObjectName), new CodeObjectCreateExpression(typeof(object))));
                ProcessClass.Members.Add(staticConstructor);
            }
        }

        private string GetSettingsClassName()
        {
            return Parent.SettingsNamespace + "." + CodeDomClassHelpers.SettingsClassName;
        }

        /// <summary>
        /// Generates names for the given process
        /// </summary>
        /// <param name="process">Process to generate names for</param>
        /// <param name="processClassName">Generated process class name</param>
        /// <param name="processTypeName">Generated process type name</param>
        private static void GetNames(string namespaceName, ProcessBase process, out string processClassName, out string processTypeName)
        {
            // The hash code suffix separates processes that share a name. It is not stable from
            // run to run, so generated class names change between generations.
            processClassName = CodeDomHelpers.Instance.CreateValidIdentifier(process.Name + "_" + process.GetHashCode());
            processTypeName = namespaceName + "." + processClassName;
        }
    }
}
