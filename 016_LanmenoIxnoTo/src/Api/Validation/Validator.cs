/*
 * Validates a solution tree and returns nested ValidationRecords. Each level (solution, item
 * container, process, folder, custom type, service, event, function, designer property) collects
 * its own records, keyed by property id or by a collection type identifier, and wraps a child's
 * records in a ComplexValidationRecord only when the child reported something. Function and
 * service checks create a designer on the UI thread and validate its properties one by one. They
 * then merge in the designer's own Validate results, where a designer record can replace an
 * existing record under the same key. Control-flow rules, recursive type-reference checks and
 * checks of JSON values against target types feed into the same records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.StandardComponent;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Domain.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;
using Lanmeno.IxnoTo.Api.Extensions;
using IExpression = Lanmeno.Beltaro.Domain.IExpression;

namespace Lanmeno.IxnoTo.Api.Validation
{
    /// <summary>
    /// Static and stateless apart from one read-only list in the nested validator, so the public
    /// entry points can be called for any solution, function or service independently.
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Key used at every level (settings, folders, services, custom types, processes,
        /// functions) for the single error that lists clashing names among sibling items.
        /// </summary>
        public const string DuplicateNamesPropertyName = "Names";

        /// <summary>
        /// An empty solution gets only a warning and its container is not walked, but settings are
        /// validated in both cases and stored under the Settings collection identifier.
        /// </summary>
        public static ValidationRecords ValidateSolution(Solution solution)
        {
            ArgumentNullException.ThrowIfNull(solution, nameof(solution));
            var solutionValidations = new ValidationRecords();

            if (!solution.Items.Any())
            {
                // The warning and the container record share the Solution identifier key, but they
                // come from exclusive branches, so only one of them is ever added.
                solutionValidations.Add(NamedItemUtilities.GetValidationCollectionTypeIdentifier(typeof(Solution)),
                    new SimpleValidationRecord(ValidationType.Warning, "No items have been configured.")
                );
            }
            else
            {
                // Only the root container is checked with validateContainsItems set, so the "no
                // functions or services" warning appears once for the whole solution and never for
                // empty folders.
                var containerValidations = ValidateItemContainer(solution, true);
                if (containerValidations.Any())
                {
                    solutionValidations.Add(NamedItemUtilities.GetValidationCollectionTypeIdentifier(typeof(Solution)),
                        new ComplexValidationRecord(solution, containerValidations)
                    );
                }
            }

            var settingsValidation = ValidateSettings(solution.Settings);
            if (settingsValidation.Any())
            {
                solutionValidations.Add(NamedItemUtilities.GetValidationCollectionTypeIdentifier(typeof(Settings)),
                    new ComplexValidationRecord(solution, settingsValidation)
                );
            }

            return solutionValidations;
        }
        /// <summary>
        /// Also called for each function found inside processes and events, so a function's records
        /// come from its designer properties, an obsolete-type check and the designer's own
        /// validation, in that order.
        /// </summary>
        public static ValidationRecords ValidateFunction(Function function)
        {
            ArgumentNullException.ThrowIfNull(function, nameof(function));
            
            var validations = new ValidationRecords();
            var designerContext = new FunctionDesignerContext(function.GetSolution(), function);
            IFunctionDesigner designer = null;
            // The designer is read straight after this call, so the code relies on
            // ExecuteOnUIThread having run the delegate before it returns.
            UIHelpers.ExecuteOnUIThread(() => {
                designer = function.CreateDesigner(designerContext);
            });

            foreach (var property in designer.Properties.Values)
            {
                if (!TryValidateProperty(function, property, designerContext, out var validation))
                    validations.Add(property.Id, validation);
            }

            // Inherited ObsoleteAttribute counts too (inherit is true); the warning is stored
            // under an empty key because it concerns the whole function, not one property.
            if (function.GetComponentType().GetCustomAttributes<ObsoleteAttribute>(true).Any())
            {
                validations.Add(string.Empty, new SimpleValidationRecord(ValidationType.Warning, "Obsolete function called"));
            }

            // Designer results go into a separate collection first so that
            // MergeDesignerValidations can resolve keys that per-property validation already used,
            // rather than adding both records under the same key.
            var designerValidations = new ValidationRecords();
            RunFunctionDesignerValidation(designer, designerValidations);
            MergeDesignerValidations(designerValidations, validations);

            return validations;
        }
        /// <summary>
        /// Events are validated first and added without a key, each wrapped with its event;
        /// designer property checks and designer validation follow the same pattern as in
        /// ValidateFunction.
        /// </summary>
        public static ValidationRecords ValidateService(Service service)
        {
            ArgumentNullException.ThrowIfNull(service, nameof(service));

            var validations = new ValidationRecords();
            // The events are copied into an array before the loop, so the loop works on that fixed
            // snapshot.
            var events = service.Events.ToArray();

            foreach (var @event in events)
            {
                var eventValidations = ValidateEvent(@event);
                if (eventValidations.Any())
                {
                    validations.Add(new ComplexValidationRecord(@event, eventValidations));
                }
            }

            var designerContext = new ServiceDesignerContext(service);
            IServiceDesigner designer = null;
            UIHelpers.ExecuteOnUIThread(() => {
                 designer = service.CreateDesigner(designerContext);
              }
            );
            foreach (var property in designer.Properties.Values)
            {
                if (!TryValidateProperty(service, property, designerContext, out var validation))
                    validations.Add(property.Id, validation);
            }

            var designerValidations = new ValidationRecords();
            RunServiceDesignerValidation(designer, designerValidations);
            MergeDesignerValidations(designerValidations, validations);

            return validations;
        }

        /// <summary>
        /// Reports duplicate setting names once under the shared Names key, then adds one complex
        /// record for each setting that has its own problems.
        /// </summary>
        private static ValidationRecords ValidateSettings(Settings settings)
        {
            var records = new ValidationRecords();
            var duplicateSettingNames = ValidateNames(settings);
            if (duplicateSettingNames.Any())
            {
                records.Add(DuplicateNamesPropertyName, new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateSettingNames)));
            }

            foreach (var setting in settings)
            {
                var settingValidations = ValidateSetting(setting);
                if (settingValidations.Any())
                {
                    records.Add(new ComplexValidationRecord(setting, settingValidations));
                }
            }

            return records;
        }
        /// <summary>
        /// Collects at most one TypeReference error and at most one Value error, because the
        /// conversion check runs only when resolving the value raised no error.
        /// </summary>
        private static ValidationRecords ValidateSetting(Setting setting)
        {
            var validations = new ValidationRecords();

            if (setting.TypeReference == null)
            {
                validations.Add(nameof(setting.TypeReference), new SimpleValidationRecord(ValidationType.Error, "Setting must have a valid type."));
            }

            // GetResolvedValue is called only for its exception; any exception's message becomes
            // the Value error.
            if (!validations.ContainsKey(nameof(setting.Value)))
            {
                try
                {
                    setting.GetResolvedValue();
                }
                catch (Exception ex)
                {
                    validations.Add(nameof(setting.Value), new SimpleValidationRecord(ValidationType.Error, ex.Message));
                }
            }

            // Conversion needs a known type, so a setting with no type reference gets only the
            // TypeReference error and no conversion check.
            if (!validations.ContainsKey(nameof(setting.Value)) && setting.TypeReference != null)
            {
                try
                {
                    // Convert.ChangeType throws when the value cannot become the underlying type;
                    // for instance a string value abc against Int32 gives "Cannot convert setting
                    // value [abc] to type [Int32]."
                    Convert.ChangeType(setting.Value, setting.TypeReference.GetUnderlyingType());
                }
                catch
                {
                    validations.Add(nameof(setting.Value), new SimpleValidationRecord(ValidationType.Error, $"Cannot convert setting value [{setting.Value}] to type [{setting.TypeReference.GetUnderlyingType().Name}]."));
                }
            }

            return validations;
        }

        /// <summary>
        /// Recurses into ValidateItemContainer with validateContainsItems false, so nested folders
        /// are validated to any depth without each one warning about missing items.
        /// </summary>
        private static ValidationRecords ValidateFolders(IEnumerable<Folder> folders)
        {        
            var records = new ValidationRecords();
            var duplicateFolderNames = ValidateNames(folders);
            if (duplicateFolderNames.Any())
            {
                records.Add(DuplicateNamesPropertyName, new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateFolderNames)));
            }

            // The sequence is materialised once here because it is already enumerated by
            // ValidateNames; the loop then runs over the list.
            var clonedFolders = folders.ToList();
            foreach (var folder in clonedFolders)
            {
                var containerValidations = ValidateItemContainer(folder, false);
                if (containerValidations.Any())
                {
                    records.Add(new ComplexValidationRecord(folder, containerValidations));
                }
            }

            return records;
        }
        /// <summary>
        /// Validates the four kinds of direct children in a fixed order (processes, folders, custom
        /// types, services), each filtered with OfType and stored under its own collection
        /// identifier.
        /// </summary>
        private static ValidationRecords ValidateItemContainer(ItemContainer container, bool validateContainsItems)
        {
            var records = new ValidationRecords();

            // Descendants are searched, not just direct items, so a root whose only process sits
            // inside a folder gets no warning.
            if (validateContainsItems && !container.GetDescendantsOfType<Process>().Any() && !container.GetDescendantsOfType<Service>().Any())
            {
                records.Add(nameof(container.Items), new SimpleValidationRecord(ValidationType.Warning, "No functions or services have been configured."));
            }

            var processValidations = ValidateProcesses(container.Items.OfType<Process>());
            if (processValidations.Any())
            {
                records.Add(NamedItemUtilities.GetValidationCollectionTypeIdentifier(typeof(Process)),
                    new ComplexValidationRecord(container, processValidations)
                );
            }

            var folderValidations = ValidateFolders(container.Items.OfType<Folder>());
            if (folderValidations.Any())
            {
                records.Add(NamedItemUtilities.GetValidationCollectionTypeIdentifier(typeof(Folder)),
                    new ComplexValidationRecord(container, folderValidations)
                );
            }

            var customTypeValidations = ValidateCustomTypes(container.Items.OfType<CustomType>());
            if (customTypeValidations.Any())
            {
                records.Add(NamedItemUtilities.GetValidationCollectionTypeIdentifier(typeof(CustomType)),
                    new ComplexValidationRecord(container, customTypeValidations)
                );
            }

            var serviceValidations = ValidateServices(container.Items.OfType<Service>());
            if (serviceValidations.Any())
            {
                records.Add(NamedItemUtilities.GetValidationCollectionTypeIdentifier(typeof(Service)),
                    new ComplexValidationRecord(container, serviceValidations)
                );
            }

            return records;
        }

        /// <summary>
        /// Each service goes through the public ValidateService, so its events, their functions and
        /// its designer properties are all covered from here.
        /// </summary>
        private static ValidationRecords ValidateServices(IEnumerable<Service> services)
        {
            var records = new ValidationRecords();

            var duplicateNames = ValidateNames(services);
            if (duplicateNames.Any())
            {
                records.Add(DuplicateNamesPropertyName, new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateNames)));
            }

            var clonedServices = services.ToList();
            foreach (var service in clonedServices)
            {
                var validations = ValidateService(service);
                if (validations.Any())
                {
                    records.Add(new ComplexValidationRecord(service, validations));
                }
            }

            return records;
        }
        /// <summary>
        /// The designer gets a results sink and a callback it can use to check dynamic values; the
        /// callback returns the same (valid, message) pair as the nested validator.
        /// </summary>
        private static void RunFunctionDesignerValidation(IFunctionDesigner designer, ValidationRecords validations)
        {
            var designerResults = new ValidationResults();
            designer.Validate(designerResults,
                v => DynamicValueValidator.ValidateDynamicValue(v)
            );

            AddDesignerValidationResults(validations, designerResults);
        }
        /// <summary>
        /// Same flow as RunFunctionDesignerValidation, differing only in the designer interface it
        /// accepts.
        /// </summary>
        private static void RunServiceDesignerValidation(IServiceDesigner designer, ValidationRecords validations)
        {
            var designerResults = new ValidationResults();
            designer.Validate(designerResults,
                v => DynamicValueValidator.ValidateDynamicValue(v)
            );

            AddDesignerValidationResults(validations, designerResults);
        }
        /// <summary>
        /// Each designer result becomes a simple record keyed by the property id and carrying the
        /// property's display name, so it can line up with a per-property record under the same
        /// key.
        /// </summary>
        private static void AddDesignerValidationResults(ValidationRecords validations, ValidationResults designerValidations)
        {
            foreach (var designerValidation in designerValidations.GetValidationResults())
            {
                validations.Add
                (
                    designerValidation.Property.Id,
                    new SimpleValidationRecord
                    (
                        designerValidation.ValidationType,
                        designerValidation.Property.DisplayName,
                        designerValidation.Message
                    )
                );
            }
        }

        /// <summary>
        /// An event is checked like a process body: all descendant functions plus the control-flow
        /// rules, combined under the Function collection identifier.
        /// </summary>
        private static ValidationRecords ValidateEvent(ServiceEvent @event)
        {
            var validations = new ValidationRecords();

            // Descendants include functions nested inside execution paths, so duplicate-name
            // checks cover the event's whole function tree.
            var functionValidation     = ValidateFunctions(@event.GetDescendantsOfType<Function>());
            var processControlFlowError = ValidateProcessControlFlow(@event);

            if (functionValidation.Any() || processControlFlowError.Any())
            {
                var combined = functionValidation.Combine(processControlFlowError);
                validations.Add(NamedItemUtilities.GetValidationCollectionTypeIdentifier(typeof(Function)), new ComplexValidationRecord(@event, combined));
            }

            return validations;
        }
        
        /// <summary>
        /// Reports duplicate type names under the shared Names key, then adds a complex record for
        /// each custom type with problems.
        /// </summary>
        private static ValidationRecords ValidateCustomTypes(IEnumerable<CustomType> customTypes)
        {
            var records = new ValidationRecords();
            var duplicateNames = ValidateNames(customTypes);
            if (duplicateNames.Any())
            {
                records.Add(DuplicateNamesPropertyName, new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateNames)));
            }

            var clonedCustomTypes = customTypes.ToList();
            foreach (var customType in clonedCustomTypes)
            {
                var validations = ValidateCustomType(customType);
                if (validations.Any())
                {
                    records.Add(new ComplexValidationRecord(customType, validations));
                }
            }

            return records;
        }
        
        /// <summary>
        /// A type without properties only gets a warning; otherwise each property's type reference
        /// is checked and the failures are gathered into one complex record under Properties.
        /// </summary>
        private static ValidationRecords ValidateCustomType(CustomType customType)
        {
            var records = new ValidationRecords();

            if (!customType.Properties.Any())
            {
                records.Add(nameof(customType.Properties), new SimpleValidationRecord(ValidationType.Warning, "No properties have been configured."));
            }
            else
            {
                var propertyValidations = new ValidationRecords();
                foreach (var property in customType.Properties)
                {
                    // Errors are keyed by property id but show the property name, and nested paths
                    // inside the type appear in the joined message, e.g. "Street: Cannot locate
                    // type [Foo]."
                    if (!TryValidateITypeReference(property.TypeReference, out var propertyValidationErrors))
                    {
                        propertyValidations.Add(property.Id, new SimpleValidationRecord(ValidationType.Error, property.Name, CombineValidationErrors(propertyValidationErrors)));
                    }
                }

                if (propertyValidations.Any())
                {
                    records.Add(nameof(customType.Properties), new ComplexValidationRecord(customType, nameof(customType.Properties), propertyValidations));
                }
            }

            return records;
        }
        
        private static ValidationRecords ValidateProcesses(IEnumerable<Process> processes)
        {
            var records = new ValidationRecords();

            var duplicateNames = ValidateNames(processes);
            if (duplicateNames.Any())
            {
                records.Add(DuplicateNamesPropertyName, new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateNames)));
            }

            var clonedProcesses = processes.ToList();
            foreach (var process in clonedProcesses)
            {
                var validations = ValidateProcess(process);
                if (validations.Any())
                {
                    records.Add(new ComplexValidationRecord(process, validations));
                }
            }
                 
            return records;
        }
        /// <summary>
        /// Besides the function tree and control flow, the Parameters and Result type references
        /// are checked; a null reference passes, because neither branch in ValidateITypeReference
        /// matches null.
        /// </summary>
        private static ValidationRecords ValidateProcess(Process process)
        {
            var validations = new ValidationRecords();

            var functionValidation     = ValidateFunctions(process.GetDescendantsOfType<Function>());
            var processControlFlowError = ValidateProcessControlFlow(process);

            if (functionValidation.Any() || processControlFlowError.Any())
            {
                var combined = functionValidation.Combine(processControlFlowError);
                validations.Add(NamedItemUtilities.GetValidationCollectionTypeIdentifier(typeof(Function)), new ComplexValidationRecord(process, combined));
            }
            
            // Parameters and Result are reported separately so each error stays under its own key.
            if (!TryValidateITypeReference(process.Parameters, out var propertyValidationErrors))
            {
                validations.Add(nameof(process.Parameters), new SimpleValidationRecord(ValidationType.Error, CombineValidationErrors(propertyValidationErrors)));
            }

            if (!TryValidateITypeReference(process.Result, out var resultValidationErrors))
            {
                validations.Add(nameof(process.Result), new SimpleValidationRecord(ValidationType.Error, CombineValidationErrors(resultValidationErrors)));
            }
            
            return validations;
        }
        
        /// <summary>
        /// Without a Result the process only warns when it has no functions at all; with a Result
        /// it needs a terminating top-level function, and the unreachable-code checks run in every
        /// case.
        /// </summary>
        private static ValidationRecords ValidateProcessControlFlow(ProcessBase process)
        {
            ValidationRecords processFunctionsValidations = new ValidationRecords();
            if (process.Result == null)
            {
                if (!process.Functions.Any())
                    processFunctionsValidations.Add(NamedItemUtilities.GetValidationCollectionTypeIdentifier(typeof(Function)), new SimpleValidationRecord(ValidationType.Warning, "Function is empty."));
            }
            else if (!AllCodePathsReturnResults(process))
            {
                // Both outcomes use the Function collection identifier key, but they come from
                // exclusive branches, so that key is added at most once before ValidateControlFlow
                // adds its keyless records.
                processFunctionsValidations.Add(NamedItemUtilities.GetValidationCollectionTypeIdentifier(typeof(Function)), new SimpleValidationRecord(ValidationType.Error, "Not all code paths return a result."));
            }

            // Adds keyless complex records, one for each offending function.
            ValidateControlFlow(process.Functions, processFunctionsValidations);

            return processFunctionsValidations;
        }

        /// <summary>
        /// Recursively checks if any function or execution path code path contains unreachable statements
        /// </summary>
        private static void ValidateControlFlow(IList<Function> functions, ValidationRecords validations, bool constitutesProcessControlFlow = true)
        {
            // Wraps one error in a complex record tied to the function so the message is reported
            // against that function rather than the enclosing list.
            void AddFunctionValidation(Function function, string validationMessage)
            {
                var complexValidation = new ValidationRecords { { NamedItemUtilities.GetValidationCollectionTypeIdentifier(typeof(Function)), new SimpleValidationRecord(ValidationType.Error, validationMessage) } };
                validations.Add(new ComplexValidationRecord(function, complexValidation));
            }
            
            // Indexing is used so each function can look at its predecessor; for a list [A,
            // Return, B], B is flagged when Return is terminating.
            for (var i = 0; i < functions.Count; i++)
            {
                var function = functions[i];
                
                foreach (var executionPath in function.ExecutionPaths)
                {
                    // Nested paths are checked before the reachability test, and the flag stays
                    // false once any enclosing path does not constitute control flow.
                    ValidateControlFlow(executionPath.Functions, validations, constitutesProcessControlFlow && executionPath.ConstitutesControlFlow);
                }
                
                // If the preceding function is terminating, the current one can never be reached
                if (i > 0 && IsTerminating(functions[i - 1]))
                {
                    // Reported after the nested paths of this function were already checked, so
                    // problems inside an unreachable function are still listed.
                    AddFunctionValidation(function, "Unreachable function detected.");
                    // Only the first unreachable function in a list is reported; the functions
                    // after it, and their nested paths, are not examined.
                    break;
                }
                
                // A returning function is not allowed outside the function's own control flow
                if (!constitutesProcessControlFlow && function.GetComponentType().GetCustomAttributes(typeof(ReturnAttribute), false).Any())
                {
                    AddFunctionValidation(function, "Control cannot leave the body of a finally block.");
                }
            }
        }
        
        /// <summary>
        /// Used for the process body and, through IsTerminating, for each control-flow path, so the
        /// two methods recurse into each other down the function tree.
        /// </summary>
        private static bool AllCodePathsReturnResults(FunctionContainer functionContainer)
		{
             return functionContainer.Functions.Any(IsTerminating);
        }
        
        /// <summary>
        /// Decides whether control never passes beyond this function.
        /// </summary>
        private static bool IsTerminating(Function function)
        {
            // Only paths that constitute control flow count; other execution paths never make a
            // function terminating.
            var controlFlowExecutionPaths = function.ExecutionPaths.Where(e => e.ConstitutesControlFlow);
            
            // A function with no control-flow paths is terminating exactly when its runtime
            // characteristics say so.
            if (!controlFlowExecutionPaths.Any())
            {
                return function.Data.RuntimeCharacteristics.IsTerminating;
            }
            
            // A function with two control-flow paths, each holding a terminating function, counts
            // as terminating; if either path lacks one, it does not.
            if (function.Data.RuntimeCharacteristics.ExecutionPathExecution == ExecutionPathExecution.OnlyIfFunctionIsTerminating)
            {
                return controlFlowExecutionPaths.All(AllCodePathsReturnResults);
            }
            
            // For any other execution mode a function with control-flow paths is not terminating,
            // whatever its IsTerminating flag says.
            return false;
        }

        /// <summary>
        /// Runs the public ValidateFunction for every function, so a process with n functions
        /// creates n designers on the UI thread.
        /// </summary>
        private static ValidationRecords ValidateFunctions(IEnumerable<Function> functions)
        {
            var records = new ValidationRecords();

            // Names clash only within the same concrete function type, because ValidateNames
            // groups by runtime type.
            var duplicateNames = ValidateNames(functions);
            if (duplicateNames.Any())
            {
                records.Add(DuplicateNamesPropertyName, new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateNames)));
            }
            
            var clonedFunctions = functions.ToList();
            foreach (var function in clonedFunctions)
            {
                var validations = ValidateFunction(function);
                if (validations.Any())
                {
                    records.Add(new ComplexValidationRecord(function, validations));
                }
            }

            return records;
        }

        /// <summary>
        /// Returns true with a null record when the property is valid; otherwise the record carries
        /// every collected message joined by ", " and is an Error if any message is an error, else
        /// a Warning.
        /// </summary>
        private static bool TryValidateProperty(Component component, IDesignerProperty property, IDesignerContext designerContext, out ValidationRecord validation)
        {
            validation = null;
            // Errors gathered by the steps below are combined only at the end, unless a conversion
            // failure returns early.
            var validationErrors = new List<(ValidationType validationType, string validationError)>();

            switch (property.Value)
            {
                // The static case must stay first, because the next case matches every expression.
                case IExpression _ when property.ValueUsage == ValueUseOption.Static:
                    validationErrors.Add((ValidationType.Error, "An expression cannot be assigned to a static property."));
                    break;
                // The property's type reference is passed so that JSON expressions can also be
                // checked structurally against it.
                case IExpression _:
                    var (isValid, errorMessage) = DynamicValueValidator.ValidateDynamicValue(property.Value, property.TypeReference);
                    if (!isValid)
                        validationErrors.Add((ValidationType.Error, errorMessage));
                    break;
                // A property whose value is itself a type reference has that type checked
                // recursively, with nested failures joined into one message.
                case ITypeReference typeReference 
                    when !TryValidateITypeReference(typeReference, out var validationErrorList):
                    validationErrors.Add((ValidationType.Error, CombineValidationErrors(validationErrorList)));
                    break;
            }
            
            // Conversion, JSON checks and the property's own validators run only when the value
            // resolver can parse the value.
            if(designerContext.ValueResolver.TryParsePropertyValue(property.Value, out var parsedValue))
            {
                var displayName = property.GetDisplayName();
                    
                try
                {
                    // A conversion exception ends validation at once and returns only that
                    // message, dropping any errors collected above.
                    if (property.TypeReference != null)
                        parsedValue = property.TypeReference.ConvertValueToType(displayName, parsedValue);
                }
                catch(Exception ex)
                {
                    validation = new SimpleValidationRecord(ValidationType.Error, 
                        displayName,
                        ex.Message
                    );

                    return false;
                }

                // Only string values that parse as JSON are checked against the type, so a plain
                // scalar string skips this step.
                if (property.TypeReference != null && property.Value is string valueString && JsonHelpers.IsValidJson(valueString, out var jsonElement))
                {
                    if (!ValidateJson(jsonElement, property.TypeReference, out var jsonValidationErrors))
                    {
                        validationErrors.Add((ValidationType.Error, CombineValidationErrors(jsonValidationErrors)));
                    }
                }

                // The validators run in order and stop at the first one that returns a validation
                // type, so at most one of their messages is added.
                foreach (var validator in property.Validations)
                {
                    var result = validator.Validate(parsedValue, displayName);
                    if (result.ValidationType != null)
                    {
                        validationErrors.Add((result.ValidationType.Value, result.ErrorMessage));
                        break;
                    }
                }
            }
            
            // The property's own type reference is checked as well; a null reference passes.
            if(!TryValidateITypeReference(property.TypeReference, out var typeReferenceValidationErrors))
            {
                validationErrors.Add((ValidationType.Error, CombineValidationErrors(typeReferenceValidationErrors)));
            }
            
            // Applies only to the property a ReturnAttribute names as the return value, and casts
            // the component to Function, so it relies on such components being functions.
            if (ReturnAttributeIsPresent(component, out var returnAttribute) && (property.Id == returnAttribute.ReturnValuePropertyId))
            {
                var process = GetProcess((Function)component);
                // A null Result gives null on the left, so it counts as a mismatch unless the type
                // reference id is also null.
                if (process.Result?.Id != property.TypeReference.Id)
                    validationErrors.Add((ValidationType.Error, "The return value type does not correspond to the result type of the containing function. Try opening the editor of the function's Result property and click on \"SAVE\"."));
            }
            
            if (validationErrors.Any())
            {
                // Mixed severities collapse to the highest: one error and two warnings give an
                // Error record holding all three messages.
                validation = new SimpleValidationRecord(
                    validationErrors.Any(error => error.validationType == ValidationType.Error) ? ValidationType.Error : ValidationType.Warning,
                    property.DisplayName,
                    string.Join(", ", validationErrors.Select(error => error.validationError).ToArray())
                );
                return false;
            }
                
            // Walks up from the function until it reaches the enclosing process or event.
            Domain.ProcessBase GetProcess(Function function)
            {
                var parent = function.Parent;
                
                // The loop relies on the function always having a ProcessBase ancestor.
                while (parent is not Domain.ProcessBase)
                    parent = parent.Parent;

                return (Domain.ProcessBase)parent;
            }
            
            return true;
        }

        /// <summary>
        /// Starts each top-level check with a fresh error list and an empty set of generated types
        /// being visited.
        /// </summary>
        private static bool TryValidateITypeReference(ITypeReference reference, out List<(string PropertyName, string ValidationError)> validationErrors)
        {
            validationErrors = new List<(string PropertyName, string ValidationError)>();
            return ValidateITypeReference(reference, null, new HashSet<string>(), validationErrors);
        }
        
        /// <summary>
        /// Errors go into the shared list, and the return value reflects the whole list, so the
        /// results of nested calls are not needed.
        /// </summary>
        private static bool ValidateITypeReference(ITypeReference reference, string propertyName, HashSet<string> processedGeneratedTypes, List<(string PropertyName, string ValidationError)> validationErrors)
        {
            // Custom references are checked only through IsValid; their properties are not walked
            // here.
            if (reference is ICustomTypeReference customType)
            {
                if (!customType.IsValid)
                {
                    validationErrors.Add((propertyName, "Cannot locate type [" + customType.Name + "]."));
                }
            }
            else if (reference is { IsCompiled: false })
            {
                // Compiled references pass without checks; an enumerable uses its content type and
                // keeps the same path, so a list of an unknown type reports at the list's own
                // name.
                if (reference.IsEnumerable)
                {
                    ValidateITypeReference(reference.GetEnumerableContentType(), propertyName, processedGeneratedTypes, validationErrors);
                }
                else if (reference.IsGenerated && !processedGeneratedTypes.Contains(reference.Id))
                {
                    //Don't process a reference again while it is being processed (self-referencing types)
                    processedGeneratedTypes.Add(reference.Id);

                    // Each property extends the dotted path, e.g. Address then Address.Street, so
                    // errors name the exact nested member.
                    foreach (var p in reference.GetProperties())
                    {
                        var referencePath = string.IsNullOrEmpty(propertyName) ? p.Name : propertyName + "." + p.Name; //Create a reference path to the property (for error reporting)

                        ValidateITypeReference(p.TypeReference, referencePath, processedGeneratedTypes, validationErrors);
                    }

                    // Removing the id afterwards guards only the current path against cycles, so a
                    // type reached through two sibling properties is checked, and can be reported,
                    // twice.
                    processedGeneratedTypes.Remove(reference.Id);
                }
            }

            return !validationErrors.Any();
        }

        /// <summary>
        /// Entries without a path show just the message; e.g. ("Address", "Cannot locate type
        /// [Foo].") and (null, "Bad") give "Address: Cannot locate type [Foo]., Bad".
        /// </summary>
        private static string CombineValidationErrors(List<(string PropertyName, string ValidationError)> validationErrors)
        {
            return string.Join(", ", validationErrors.Select(ve => string.IsNullOrEmpty(ve.PropertyName) ? ve.ValidationError : ve.PropertyName + ": " + ve.ValidationError));
        }

        /// <summary>
        /// Each designer record is re-parented to the target collection; when the key already
        /// exists, the designer record wins whenever the ValidationRecord &gt;= operator holds, so
        /// ties go to the designer.
        /// </summary>
        private static void MergeDesignerValidations(ValidationRecords designerValidations, ValidationRecords allValidations)
        {
            foreach (var (key, validationRecord) in designerValidations)
            {
                validationRecord.Parent = allValidations;

                if (allValidations.ContainsKey(key))
                {
                    var warningLevel = allValidations[key];
                    if (validationRecord >= warningLevel)
                        allValidations[key] = validationRecord;
                }
                else
                {
                    allValidations.Add(key, validationRecord);
                }
            }
        }

        /// <summary>
        /// One entry per concrete item type, listing each repeated name once.
        /// </summary>
        private class DuplicateNames
        {
            public Type DomainItemType { get; set; }

            public string[] Names { get; set; }
        }
        
        /// <summary>
        /// Validates that the names of the given equatable domain items are unique
        /// </summary>
        /// <typeparam name="T">The type of the 'NamedItem'</typeparam>
        /// <param name="items">The equatable items</param>
        private static DuplicateNames[] ValidateNames<T>(IEnumerable<T> items) where T : DomainItem
        {
            // Null or empty input yields an empty array, so callers can test with Any without a
            // null check.
            var emptyResult = Array.Empty<DuplicateNames>();
            if (items == null || !items.Any())
            {
                return emptyResult;
            }

            var duplicateItemsList = new List<DuplicateNames>();
            // Grouping by runtime type means a Process and a Folder both named Main do not clash,
            // while two processes named Main do.
            var duplicateTypes = items.GroupBy(i => i.GetType());// Names only need to be unique among items of the same type

            foreach (var group in duplicateTypes)
            {
                var itemsWithSameType = group.ToList();
                // Names are grouped with the default string comparer, so Main and main are not
                // duplicates; three items named Main still list Main only once.
                var duplicates = itemsWithSameType
                                .Select(i => i.Name)
                                .GroupBy(n => n)
                                .Where(c => c.Count() > 1)
                                .Select(c => c.First());
                if (duplicates.Any())
                {
                    duplicateItemsList.Add(new DuplicateNames() { DomainItemType = group.Key, Names = duplicates.ToArray() });    
                }
            }

            return duplicateItemsList.ToArray();
        }

        /// <summary>
        /// Produces one sentence for each type group joined by spaces, e.g. "Duplicate function
        /// names: Main, Init. Duplicate folder names: Data."
        /// </summary>
        private static string FormatDuplicateNames(DuplicateNames[] duplicateNames)
        {
            return string.Join(" ", duplicateNames.Select(d => $"Duplicate {GetFriendlyNameForItemType(d.DomainItemType)} names: {string.Join(", ", d.Names)}."));
        }
        
        /// <summary>
        /// CustomType is shown as "type" and Process as "function"; every other type uses its
        /// lower-cased class name.
        /// </summary>
        private static string GetFriendlyNameForItemType(Type domainItemType)
        {
            if (domainItemType == typeof(CustomType))
                return "type";

            if (domainItemType == typeof(Process))
                return "function";

            return domainItemType.Name.ToLower();
        }

        /// <summary>
        /// Parses the text and validates its root element; the document is disposed when the method
        /// returns, after validation has finished. JsonDocument.Parse throws on malformed text.
        /// </summary>
        private static bool ValidateJson(string jsonString, ITypeReference typeReference, out List<(string PropertyName, string ValidationError)> validationErrors)
        {
            using var jsonDocument = JsonDocument.Parse(jsonString);
            return ValidateJson(jsonDocument.RootElement, typeReference, out validationErrors);
        }

        /// <summary>
        /// Starts a fresh error list with no path prefix for the recursive overload.
        /// </summary>
        private static bool ValidateJson(JsonElement jsonElement, ITypeReference typeReference, out List<(string PropertyName, string ValidationError)> validationErrors)
        {
            validationErrors = new List<(string PropertyName, string ValidationError)>();
            return ValidateJson(jsonElement, typeReference, null, validationErrors);
        }

        /// <summary>
        /// Scalar kinds are not compared with the target type here, so a JSON string for an int
        /// property passes this step; only shape (object, array or scalar) and property names are
        /// checked.
        /// </summary>
        private static bool ValidateJson(JsonElement jsonElement, ITypeReference typeReference, string propertyName, List<(string PropertyName, string ValidationError)> validationErrors)
        {
            // Allows value to be a C# expression that resolves to anything
            if (IsBeltaroExpression(jsonElement) || jsonElement.ValueKind == JsonValueKind.Null || jsonElement.ValueKind == JsonValueKind.Undefined)
            {
                return true;
            }

            // For compiled simple types only the shape matters: objects and arrays are rejected
            // unless the target is string and an expression is nested somewhere inside.
            if (typeReference.IsCompiled && IsSimpleType(typeReference.GetUnderlyingType()))
            {
                // Prevents object or array being assigned to a simple type
                if (jsonElement.ValueKind == JsonValueKind.Object || jsonElement.ValueKind == JsonValueKind.Array)
                {
                    // An object or array is allowed for a string property only if a BeltaroExpression
                    // is nested somewhere inside it.
                    if (typeReference.GetUnderlyingType() != typeof(string) || !IsRawString(jsonElement))
                    {
                        validationErrors.Add((propertyName, "A complex value cannot be assigned to a simple type property."));
                        return false;
                    }
                }
                return true;
            }

            // Every element is checked against the content type under the parent's path, so errors
            // for element 0 and element 3 share the same name.
            if (typeReference.IsList)
            {
                if (jsonElement.ValueKind != JsonValueKind.Array)
                {
                    validationErrors.Add((propertyName, "Expected a list."));
                    return false;
                }
                
                // Element errors accumulate; the return then reflects every error in the shared
                // list, including those added before this call.
                foreach (var arrayElement in jsonElement.EnumerateArray())
                {
                    ValidateJson(arrayElement, typeReference.GetEnumerableContentType(), propertyName, validationErrors);
                }

                return validationErrors.Count == 0;
            }

            // Types with properties require an object; types without properties that are neither
            // lists nor compiled simple types accept any shape.
            if (typeReference.GetProperties().Any())
            {
                if (jsonElement.ValueKind != JsonValueKind.Object)
                {
                    validationErrors.Add((propertyName, "Expected an object value."));
                    return false;
                }

                // Unknown members and read-only members are reported under the parent path and
                // skipped, so the remaining members are still checked.
                foreach (var property in jsonElement.EnumerateObject())
                {
                    var propertyType = typeReference.GetProperty(property.Name);
                    if (propertyType == null)
                    {
                        validationErrors.Add((propertyName, $"Property [{property.Name}] does not exist in type [{typeReference.Name}]."));
                        continue;
                    }

                    // A read-only member fails, e.g. {"Id": 1} where Id has only read access gives
                    // "Property [Id] is not settable in type [T]."
                    if (propertyType.Access == AccessType.Read)
                    {
                        validationErrors.Add((propertyName, $"Property [{property.Name}] is not settable in type [{typeReference.Name}]."));
                        continue;
                    }

                    // The path uses the type's property name, building nested paths such as
                    // Customer.Address.
                    var path = propertyName == null ? propertyType.Name : propertyName + "." + propertyType.Name;
                    ValidateJson(property.Value, propertyType.TypeReference, path, validationErrors);
                }
            }

            // Reflects the whole shared list, so a parent call reports failure when any nested
            // member failed.
            return validationErrors.Count == 0;
        }

        /// <summary>
        /// Checks expression values: invalid references, C# expressions and JSON expressions; it is
        /// also passed to designers as their dynamic-value callback.
        /// </summary>
        private class DynamicValueValidator
        {
            // Namespaces that are used by the Beltaro Editor itself. These namespaces are stored as resources in a package and registered with the workspace in the _BeltaroResources folder, which also has a mapping to what namespace it is. A resource is then imported by users to import the namespace. E.g. @Settings, which is [-15147_24099-].Settings
            // This is necessary because a user might have a package in the project named Settings, and we don't want to break these users
            private static readonly IReadOnlyList<string> beltaroResourcesNotAllowedOnTheirOwnInExpressions = new List<string>()
            {
                ResourceIds.Settings
            };

            /// <summary>
            /// Non-expression values always pass; the type reference is used only when the
            /// expression is a JSON expression.
            /// </summary>
            public static (bool, string ErrorMessage) ValidateDynamicValue(object value, ITypeReference typeReference = null)
            {
                // Values that are not expressions have nothing to check here.
                if (value is not IExpression expression)
                    return (true, null);

                // Check invalid references
                if (expression.References.Any(r => !r.IsValid))
                {
                    // Returns at once, so an expression with a broken reference is not checked
                    // further.
                    var errorMessage = InvalidReferenceErrorMessageHelper.GetErrorMessage(expression.References, true);
                    return (false, errorMessage);
                }

                // Check expressions
                if (expression is CSharpExpression csharpExpression)
                {
                    // Any other expression type that is neither C# nor JSON passes once its
                    // references are valid.
                    return ValidateCSharpExpression(csharpExpression);
                }
                if (expression is JsonExpression jsonExpression)
                {
                    return ValidateJsonExpression(jsonExpression, typeReference);
                }
                return (true, null);
            }

            /// <summary>
            /// A recorded failure result comes first; then the literal text is compared whole
            /// against the reserved resource ids, so only an expression consisting of nothing but
            /// such an id is rejected.
            /// </summary>
            private static (bool, string ErrorMessage) ValidateCSharpExpression(CSharpExpression csharpExpression)
            {
                if (csharpExpression.HasFailureResult(out var message))
                    return (false, message);

                // List.Contains compares whole strings with default equality, so any text around
                // the id means no match.
                var expr = csharpExpression.GetExpression().ToLiteral();

                if (beltaroResourcesNotAllowedOnTheirOwnInExpressions.Contains(expr))
                {
                    return (false, $"{expr} is a namespace but is used like a variable.");
                }

                return (true, null);
            }

            /// <summary>
            /// Collects messages for every embedded C# expression and for the JSON structure, and
            /// returns them all joined by ", " rather than stopping at the first.
            /// </summary>
            private static (bool, string ErrorMessage) ValidateJsonExpression(JsonExpression jsonExpression, ITypeReference typeReference = null)
            {
                var validationMessages = new List<string>();

                // The counter starts at 1 and grows for valid expressions too, so "Expression2"
                // always names the second embedded expression.
                var i = 1;
                foreach (var expression in jsonExpression.Expressions)
                {
                    var (valid, errorMessage) = ValidateCSharpExpression(expression);
                    if (!valid)
                    {
                        validationMessages.Add($"Expression{i}: {errorMessage}");
                    }
                    i++;
                }

                // The structural check is skipped when no type reference is given, e.g. for
                // designer callbacks that pass only the value.
                if (typeReference != null && !ValidateJson(jsonExpression.GetExpression(), typeReference, out var validationErrors))
                {
                    validationMessages.Add(CombineValidationErrors(validationErrors));
                }

                if (!validationMessages.Any())
                {
                    return (true, null);
                }

                return (false, string.Join(", ", validationMessages));
            }
        }

        /// <summary>
        /// Looks only at attributes declared on the component type itself (inherit is false) and
        /// takes the first ReturnAttribute found.
        /// </summary>
        internal static bool ReturnAttributeIsPresent(Component component, out ReturnAttribute returnAttribute)
        {
            returnAttribute = component.GetComponentType().GetCustomAttributes(typeof(ReturnAttribute), false).OfType<ReturnAttribute>().FirstOrDefault();
            return returnAttribute != null;
        }
        /// <summary>
        /// Primitive covers types like int, bool, char and double; string, decimal and DateTime are
        /// not primitive, so they are listed explicitly, and enums are included too.
        /// </summary>
        internal static bool IsSimpleType(Type type)
        {
            return type.IsPrimitive
                || type.IsEnum
                || type == typeof(string)
                || type == typeof(decimal)
                || type == typeof(DateTime);
        }
        /// <summary>
        /// {"BeltaroExpression": "x"} matches; the same object with any second member, or a member
        /// spelled with different casing, does not.
        /// </summary>
        internal static bool IsBeltaroExpression(JsonElement jsonElement)
        {
            if (jsonElement.ValueKind != JsonValueKind.Object)
                return false;

            // The name sequence is lazy and enumerated twice below, by Count and by First.
            var names = jsonElement.EnumerateObject().Select(p => p.Name);
            // A BeltaroExpression object has exactly one member, and its name must be exactly
            // "BeltaroExpression" (case-sensitive).
            return names.Count() == 1 && names.First() == "BeltaroExpression";
        }
        /// <summary>
        /// Returns true if a BeltaroExpression appears anywhere in the value, at any depth.
        /// </summary>
        internal static bool IsRawString(JsonElement jsonElement)
        {
            // Searches depth-first: {"a": [1, {"BeltaroExpression": "x"}]} returns true because
            // the expression sits inside an array inside an object.
            if (IsBeltaroExpression(jsonElement))
                return true;
            
            // Scalars hold no members, so they never contain an expression.
            return jsonElement.ValueKind switch
            {
                JsonValueKind.Object => jsonElement.EnumerateObject()
                    .Any(p => IsRawString(p.Value)),
                JsonValueKind.Array => jsonElement.EnumerateArray().Any(IsRawString),
                _ => false
            };
        }
    }
}
