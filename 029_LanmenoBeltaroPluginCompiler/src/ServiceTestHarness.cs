using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Represents a test harness with a service in it
    /// </summary>
    public class ServiceTestHarness : TestHarness
    {
        /// <summary>
        /// The generator builds the service body from data.
        /// </summary>
        private ServiceCodeGenerator codeGenerator;
        /// <summary>
        /// Both fields are checked when the harness is constructed and passed as-is to
        /// CodeDomService.
        /// </summary>
        private IServiceData data;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceTestHarness"/> class
        /// </summary>
        /// <param name="serviceCodeGenerator">The code generator for the service under test</param>
        /// <param name="serviceData">The service data for the service under test</param>
        /// <param name="namespaceName">The namespace of the test type</param>
        /// <param name="typeName">The name of the test type</param>
        /// <param name="methodName">The name of the method containing the service</param>
        public ServiceTestHarness(ServiceCodeGenerator serviceCodeGenerator, IServiceData serviceData, string namespaceName, string typeName, string methodName)
            : base(namespaceName, typeName, methodName)
        {
            // A failed Trace.Assert only reports the problem; construction carries on, and the
            // null causes a failure later in BuildMethod.
            Trace.Assert(serviceCodeGenerator != null, "ServiceCodeGenerator is null");
            Trace.Assert(serviceData != null, "ServiceData is null");
            codeGenerator = serviceCodeGenerator;
            data = serviceData;
        }

        #region Overrides of TestHarness

        /// <summary>
        /// Builds the method that contains the service to be tested
        /// </summary>
        protected override CodeMemberMethod BuildMethod()
        {
            // Assemblies the service needs are added to the harness's references after the GAC and
            // path deduplication checks.
            IEnumerable<Assembly> referencedAssemblies;
            // The shared resolver means the types met in the service end up as helper classes in
            // the same namespace.
            var method = new CodeDomService(codeGenerator, data, typeResolver).Build(out referencedAssemblies);
            method.Name = methodName;
            // Made static and public so the compiled method can be called directly from the
            // generated type.
            method.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            // If the builder returns null, only the standard assemblies are referenced.
            if (referencedAssemblies != null)
                this.referencedAssemblies.AddAssemblies(referencedAssemblies.ToArray());
            // The caller has to have set the method name before this point.
            return method;
        }

        #endregion
    }
}
