/*
 * Defines a service plugin and runs it end to end through the real solution compiler and a
 * compiled solution. GreeterServiceProvider's designer holds one static "Name" property, set to
 * "Ann" for a new service, and one event "Greeted" that takes a string Name and returns a string.
 * Its code generator emits code that builds a GreeterService from that Name. When the service
 * starts, it raises Greeted and stores the handler's result or error in the static Replies list.
 * The test attaches a Return function to the event, compiles the solution into a bin folder, loads
 * it, then starts and stops the service through the compiled solution.
 */
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Contexts;
using CompilerParams = Lanmeno.Beltaro.Interfaces.Compilation.Compiler.CompilerParams;
using ICompiler = Lanmeno.Beltaro.Interfaces.Compilation.Compiler.ICompiler;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Runtime.Api;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.Runtime.Sdk;
using Lanmeno.Beltaro.SolutionDependencies.Tests;
using Xunit;
using IPluginServiceContext = Lanmeno.Beltaro.Plugin.Common.IServiceContext;
using IServiceBuilder = Lanmeno.Beltaro.Plugin.Common.CodeGeneration.IServiceBuilder;
using ServiceCodeGenerator = Lanmeno.Beltaro.Plugin.Common.ServiceCodeGenerator;
using ServiceEventArgs = Lanmeno.Beltaro.Plugin.Common.ServiceEventArgs;
using Service = Lanmeno.Beltaro.Domain.Service;
using Solution = Lanmeno.Beltaro.Domain.Solution;

namespace Lanmeno.Beltaro.SolutionHost.Tests
{
    /// <summary>
    /// A service plugin as its author writes one: its provider and designer on the current plugin
    /// contract, its code generator and running object on the plugin compiler's, whose service
    /// harness runs them. The service has a "Name" and, when it starts, raises its event
    /// "Greeted" with that name, keeping each reply.
    /// </summary>
    public sealed class GreeterServiceProvider : Sdk.Core.BeltaroServiceProvider.ServiceProvider
    {
        /// <summary>
        /// A new service starts with the name "Ann". The test expects the reply "Hello Ann" because
        /// of this value.
        /// </summary>
        public override IServiceDesigner CreateDesigner(IServiceDesignerContext context) => new Designer(context.TypeReferenceFactory, "Ann");

        /// <summary>
        /// A reopened service takes its value from the saved "Name" property data.
        /// </summary>
        public override IServiceDesigner CreateDesigner(IServiceData data, IServiceDesignerContext context) =>
            new Designer(context.TypeReferenceFactory, data.Properties["Name"].Value);

        public override IServiceCodeGenerator CreateCodeGenerator() => new CodeGenerator();

        private sealed class CodeGenerator : ServiceCodeGenerator, IServiceCodeGenerator
        {
            public override void GenerateCode(IServiceBuilder serviceBuilder)
            {
                // The generated service code must reference the assembly that holds
                // GreeterService.
                serviceBuilder.AddAssemblyReference(typeof(GreeterService));
                // Only the type's full name is interpolated. "Name" stays as literal text in the
                // emitted code.
                serviceBuilder.AddCode($"return new {typeof(GreeterService).FullName}(Name);");
            }
        }

        /// <summary>
        /// One object serves as both designer and service data, and GetServiceData returns this.
        /// The designer properties and the data properties therefore share the same Property
        /// instance, so a value set in the designer shows up in the data.
        /// </summary>
        private sealed class Designer(ITypeReferenceFactory types, object name) : IServiceDesigner, IServiceData
        {
            private readonly Property property = new(types.CreateCompiled(typeof(string))) { Value = name };
            /// <summary>
            /// Each read builds a new dictionary, but every one holds the same property object.
            /// </summary>
            public IReadOnlyDictionary<string, IDesignerProperty> Properties => new Dictionary<string, IDesignerProperty> { ["Name"] = property };
            IReadOnlyDictionary<string, IPropertyData> IServiceData.Properties => new Dictionary<string, IPropertyData> { ["Name"] = property };
            /// <summary>
            /// The event's parameter key and its Name are both "Name". The reply expression in the
            /// test reads it as $.Parameters.Name.
            /// </summary>
            public IReadOnlyDictionary<string, IEventData> Events => new Dictionary<string, IEventData>
            {
                ["Greeted"] = new Event(new Dictionary<string, IEventParameterData> { ["Name"] = new Parameter("Name", types.CreateCompiled(typeof(string))) },
                    types.CreateCompiled(typeof(string)))
            };
            public IReadOnlyDictionary<string, IServiceFunctionData> ServiceFunctions => new Dictionary<string, IServiceFunctionData>();
            public string Version => "1";
            public IServiceData GetServiceData() => this;
            /// <summary>
            /// Validate adds nothing to validations, so this service never reports validation
            /// errors.
            /// </summary>
            public void Validate(IValidationResults validations, Func<object, (bool IsValid, string ValidationMessage)> validationMethod) { }
            public IReadOnlyDictionary<string, object> GetServiceFunctionParameterInitialValues(string serviceFunctionId) => null;
            public IEnumerable<IDesignerProperty> GetServiceFunctionParameterAttributes(string serviceFunctionId, IReadOnlyDictionary<string, IDesignerProperty> properties) => [];
            public event EventHandler DataChanged;
        }

        /// <summary>
        /// Id and DisplayName are fixed to "Name", and the value is used as a static value. Only
        /// Value changes.
        /// </summary>
        private sealed class Property(ITypeReference typeReference) : IDesignerProperty, IPropertyData
        {
            public string Id => "Name";
            public string DisplayName => "Name";
            public ITypeReference TypeReference => typeReference;
            public ValueUseOption ValueUsage => ValueUseOption.Static;
            public object Value { get; set; }
            public IPropertyEditor Editor => null;
            public IReadOnlyList<IValidator> Validations => [];
            public event EventHandler ValueChanged;
        }

        /// <summary>
        /// The event's Id and Name are fixed to "Greeted". Only the parameters and the result type
        /// come from the constructor.
        /// </summary>
        private sealed record Event(IReadOnlyDictionary<string, IEventParameterData> Parameters, ITypeReference Result) : IEventData
        {
            public string Id => "Greeted";
            public string Name => "Greeted";
        }

        private sealed record Parameter(string Name, ITypeReference TypeReference) : IEventParameterData;
    }

    public sealed class GreeterService(string name) : Plugin.Common.IService
    {
        /// <summary>
        /// The list is static, so it is shared by every GreeterService in the process. The test's
        /// Single assertion needs exactly one Start to have happened in the run.
        /// </summary>
        public static List<object> Replies { get; } = new();

        public event EventHandler<ServiceEventArgs> EventRaised;

        public bool Started { get; private set; }

        public void Start(IPluginServiceContext context)
        {
            Started = true;
            // The event carries the service's name, for example "Ann", as its data.
            var greeted = new ServiceEventArgs("Greeted", name);
            EventRaised?.Invoke(this, greeted);
            // After the handlers run, a process error is stored in preference to the result, so a
            // failed reply is recorded as its error.
            Replies.Add(greeted.Outcome.ProcessError ?? greeted.Outcome.Result);
        }

        public void Stop() => Started = false;
    }

    public class ServiceTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("services").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void AServiceStartedByTheHostRunsItsEventsProcessWithTheEventsDataAndStops()
        {
            // The resolver must be set before domain objects such as Service and Function are
            // created.
            SolutionDependencyServices.Register();
            var solution = new Solution("Greetings");
            var service = Service.CreateNew(typeof(GreeterServiceProvider));
            solution.Items.Add(service);
            var reply = Function.CreateNew(typeof(ReturnFunctionProvider), solution);
            // Single asserts the service exposes exactly one event, which is Greeted, and attaches
            // the reply function to it.
            service.Events.Single().Functions.Add(reply);
            var context = new FunctionDesignerContext(solution, reply);
            var designer = reply.CreateDesigner(context);
            // The expression joins "Hello " with the event's Name parameter. With the default name
            // this gives "Hello Ann".
            designer.Properties["Value"].Value = context.ExpressionFactory.CreateExpression("=\"Hello \" + $.Parameters.Name");
            // The edited designer data is written back onto the function, so the compiler sees the
            // expression.
            reply.SetData(designer.GetFunctionData());
            var bin = Directory.CreateDirectory(Path.Combine(folder, "bin")).FullName;
            // The compiler is resolved from the registration and writes into bin. The solution
            // descriptor is passed under SolutionDescriptor.Key with the other compiler
            // parameters.
            Resolver.Get<ICompiler>().CompileSolution(new CompilerParams(new CompilerClient(solution), bin,
                new Dictionary<string, object> { [SolutionDescriptor.Key] = SolutionDescriptor.Create(solution) }, Resolver.Get<ITypeReferenceFactory>(), false));
            // The loading scope lists no package assemblies.
            using var loadingScope = new PackageAssembliesLoadingScope(() => []);
            var compiledSolution = Api.CompiledSolution.Create(Path.Combine(folder, "Greetings.lsoz"), Path.Combine(folder, "Greetings.json"), bin,
                loadingScope, new ContextManager(), [], [], []);

            // The service is started by the Id it has in the domain model.
            compiledSolution.StartService(service.Id);
            // The running state is refreshed after each start or stop, before IsRunning is read.
            compiledSolution.RefreshServicesRunning();

            Assert.True(compiledSolution.GetService(service.Id).IsRunning);
            // One reply proves the event ran its process with the event's data: "Hello " + "Ann".
            Assert.Equal("Hello Ann", Assert.Single(GreeterService.Replies));

            compiledSolution.StopService(service.Id);
            compiledSolution.RefreshServicesRunning();

            Assert.False(compiledSolution.GetService(service.Id).IsRunning);
        }
    }
}
