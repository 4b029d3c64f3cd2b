/*
 * Checks a whole solution tree and collects the problems it finds as nested validation records.
 * ValidateSolution checks projects and settings. Each project is checked as an item container: its
 * processes, folders, custom types and services. Folders are checked as containers again, so the
 * checks recurse as deep as folders are nested. Services go down to events and then functions, and
 * processes go down to functions and their input and output types. Every level returns true only
 * when its own records are empty. Failures from a child are wrapped in a ComplexValidationRecord
 * owned by the parent item, and sibling name clashes are reported through ValidateNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Validation;
using Lanmeno.Beltaro.Plugin.Common.Validation.Custom;

namespace Lanmeno.Beltaro.Domain.Validation
{
    /// <summary>
    /// Validates solution, functions and services
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Holds, for one concrete item type, the names used more than once among sibling items.
        /// ValidateNames fills it and FormatDuplicateNames turns it into message text.
        /// </summary>
        private class DuplicateNames
        {
            public Type DomainItemType { get; set; }
            /// <summary>
            /// Each repeated name appears here once, however many times it occurs.
            /// </summary>
            public string[] Names { get; set; }
        }

        /// <summary>
        /// Property name which is used on settings, projects and items validation records when duplicate names are detected
        /// </summary>
        public const string DuplicateNamesPropertyName = "Names";

        /// <summary>
        /// Validates solution
        /// </summary>
        /// <param name="solution">Solution that will be validated</param>
        /// <param name="validations">
        /// Solution validation records.
        /// If validation fails, validations will contain details about what failed.
        /// Otherwise it will be empty collection.
        /// </param>
        /// <returns>True if validation is successful otherwise false.</returns>
        public static bool ValidateSolution(Solution solution, out ValidationRecords validations)
        {
            // Only the root argument is checked for null; the nested validators dereference their
            // inputs directly.
            if (solution == null)
                throw new ArgumentNullException("solution");

            validations = new ValidationRecords();

            // An empty project list gives only a warning, but any record makes the final result
            // false.
            if (!solution.Projects.Any())
            {
                validations.Add(typeof(Project).GetValidationCollectionTypeIdentifier(),
                                new SimpleValidationRecord(
                                    ValidationType.Warning,
                                    "No projects have been configured."));
            }
            else
            {
                ValidationRecords projectsValidations;
                // Project failures are wrapped with the solution as owner, under the Project
                // collection identifier.
                if (!ValidateProjects(solution.Projects, out projectsValidations))
                {
                    validations.Add(typeof(Project).GetValidationCollectionTypeIdentifier(),
                        new ComplexValidationRecord(solution, projectsValidations));
                }
            }

            ValidationRecords settingsValidations;
            // Settings are validated whatever the outcome of the project checks, so one call
            // reports both.
            if (!ValidateSettings(solution.Settings, out settingsValidations))
            {
                validations.Add(typeof(Settings).GetValidationCollectionTypeIdentifier(),
                                new ComplexValidationRecord(solution, settingsValidations));
            }

            // The result depends on whether any record exists, not on severity, so warnings alone
            // also give false.
            return !validations.Any();
        }

        /// <summary>
        /// Reports duplicate setting names as one Error under DuplicateNamesPropertyName, then adds
        /// one nested record for each setting that fails, using the single-argument Add.
        /// </summary>
        private static bool ValidateSettings(Settings settings, out ValidationRecords validations)
        {
            validations = new ValidationRecords();

            DuplicateNames[] duplicateNames;
            if (!ValidateNames(settings, out duplicateNames))
            {
                validations.Add(DuplicateNamesPropertyName,
                                new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateNames)));
            }
            foreach (var setting in settings)
            {
                ValidationRecords settingValidations;
                if (!ValidateSetting(setting, out settingValidations))
                {
                    validations.Add(new ComplexValidationRecord(setting, settingValidations));
                }
            }
            return !validations.Any();
        }

        /// <summary>
        /// Checks three things in order: that the setting has a type, that its default value
        /// resolves, and that the raw default converts to the type's underlying type.
        /// </summary>
        private static bool ValidateSetting(Setting setting, out ValidationRecords validations)
        {
            validations = new ValidationRecords();

            if (setting.TypeReference == null)
            {
                validations.Add("Type", new SimpleValidationRecord(ValidationType.Error, "Setting must have a valid type."));
            }

            if (!validations.ContainsKey("Value"))
            {
                // The call is made only to see whether it throws; the exception message becomes
                // the Value error.
                try { setting.GetResolvedDefaultValue(); }
                catch (Exception e)
                {
                    validations.Add("Value", new SimpleValidationRecord(ValidationType.Error, e.Message));
                }
            }

            // Conversion is only tried when resolution succeeded and a type exists, so each
            // setting gets at most one Value record.
            if (!validations.ContainsKey("Value") && setting.TypeReference != null)
            {
                // The raw DefaultValue is converted, not the resolved one. For example, "abc"
                // against an Int32 underlying type throws and is reported with both the value and
                // the type name.
                try { Convert.ChangeType(setting.DefaultValue, setting.TypeReference.GetUnderlyingType()); }
                catch
                {
                    validations.Add("Value", new SimpleValidationRecord(ValidationType.Error,
                        "Cannot convert setting value [" + setting.DefaultValue + "] to type [" + setting.TypeReference.GetUnderlyingType().Name + "]."));
                }
            }
            return !validations.Any();
        }

        /// <summary>
        /// Projects are the only containers validated with validateContainsItems set to true, so
        /// only they warn when they hold no functions or services.
        /// </summary>
        private static bool ValidateProjects(IEnumerable<Project> projects, out ValidationRecords validations)
        {
            validations = new ValidationRecords();

            DuplicateNames[] duplicateNames;
            if (!ValidateNames(projects, out duplicateNames))
            {
                validations.Add(DuplicateNamesPropertyName,
                                new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateNames)));
            }
            // Each project is validated from a list snapshot taken here.
            foreach (var project in projects.ToList())
            {
                ValidationRecords projectValidations;
                if (!ValidateItemContainer(project, true, out projectValidations))
                {
                    validations.Add(new ComplexValidationRecord(project, projectValidations));
                }
            }
            return !validations.Any();
        }

        /// <summary>
        /// Folders pass false for validateContainsItems, so an empty folder is not flagged. Each
        /// folder goes back through ValidateItemContainer, which calls this method again for nested
        /// folders.
        /// </summary>
        private static bool ValidateFolders(IEnumerable<Folder> folders, out ValidationRecords validations)
        {
            validations = new ValidationRecords();

            DuplicateNames[] duplicateNames;
            if (!ValidateNames(folders, out duplicateNames))
            {
                validations.Add(DuplicateNamesPropertyName,
                                new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateNames)));
            }
            foreach (var folder in folders.ToList())
            {
                ValidationRecords folderValidations;
                if (!ValidateItemContainer(folder, false, out folderValidations))
                {
                    validations.Add(new ComplexValidationRecord(folder, folderValidations));
                }
            }
            return !validations.Any();
        }

        /// <summary>
        /// Validates only the direct Items of each kind: processes, folders, custom types and
        /// services. Deeper items are reached through the folder recursion. Each failing category
        /// is stored under its type's collection identifier, wrapped with the container as owner.
        /// </summary>
        private static bool ValidateItemContainer(ItemContainer container, bool validateContainsItems, out ValidationRecords validations)
        {
            validations = new ValidationRecords();
            // The presence check uses descendant queries rather than direct Items. It passes when
            // either a Process or a Service is found.
            if (validateContainsItems && !container.GetDescendantsOfType<Process>().Any() && !container.GetDescendantsOfType<Service>().Any())
            {
                validations.Add("Items",
                                new SimpleValidationRecord(
                                    ValidationType.Warning,
                                    "No functions or services have been configured."));
            }

            ValidationRecords functionsValidations;
            if (!ValidateProcesses(container.Items.OfType<Process>(), out functionsValidations))
            {
                validations.Add(typeof(Process).GetValidationCollectionTypeIdentifier(),
                    new ComplexValidationRecord(container, functionsValidations));
            }

            ValidationRecords foldersValidations;
            // This call leads back into ValidateItemContainer for each folder, so deep folder
            // trees give deeply nested records.
            if (!ValidateFolders(container.Items.OfType<Folder>(), out foldersValidations))
            {
                validations.Add(typeof(Folder).GetValidationCollectionTypeIdentifier(),
                    new ComplexValidationRecord(container, foldersValidations));
            }

            ValidationRecords customTypesValidations;
            if (!ValidateCustomTypes(container.Items.OfType<CustomType>(), out customTypesValidations))
            {
                validations.Add(typeof(CustomType).GetValidationCollectionTypeIdentifier(),
                    new ComplexValidationRecord(container, customTypesValidations));
            }

            ValidationRecords servicesValidations;
            if (!ValidateServices(container.Items.OfType<Service>(), out servicesValidations))
            {
                validations.Add(typeof(Service).GetValidationCollectionTypeIdentifier(),
                    new ComplexValidationRecord(container, servicesValidations));
            }

            return !validations.Any();
        }

        /// <summary>
        /// Reports duplicate service names first, then adds one nested record for each service that
        /// ValidateService rejects.
        /// </summary>
        private static bool ValidateServices(IEnumerable<Service> services, out ValidationRecords validations)
        {
            validations = new ValidationRecords();

            DuplicateNames[] duplicateNames;
            if (!ValidateNames(services, out duplicateNames))
            {
                validations.Add(DuplicateNamesPropertyName,
                                new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateNames)));
            }
            foreach (var service in services.ToList())
            {
                ValidationRecords serviceValidations;
                if (!ValidateService(service, out serviceValidations))
                {
                    validations.Add(new ComplexValidationRecord(service, serviceValidations));
                }
            }
            return !validations.Any();
        }

        /// <summary>
        /// Validates function
        /// </summary>
        /// <param name="function">Function that will be validated</param>
        /// <param name="validations">
        /// Function validation records.
        /// If validation fails, validations will contain details about what failed.
        /// Otherwise it will be empty collection.
        /// </param>
        /// <returns>True if validation is successful otherwise false.</returns>
        public static bool ValidateFunction(Function function, out ValidationRecords validations)
        {
            // Public entry point, so it checks for null itself. ValidateFunctions also calls it
            // for each function, so a null function in that collection throws here.
            if (function == null)
                throw new ArgumentNullException("function");

            validations = new ValidationRecords();

            // The same context is passed to ValidateProperty, which uses it to parse each
            // property's value.
            var designerContext = new DesignerContext(function);
            var designer = function.CreateDesigner(designerContext);
            foreach (var p in designer.Properties)
            {
                ValidationRecord pv;
                // A failing property's single record is stored under the property's name.
                if (!ValidateProperty(p, out pv, designerContext))
                {
                    validations.Add(p.Name, pv);
                }
            }

            // Plugin results are collected apart and then merged, so a custom record for a
            // property name that already has a record replaces it or is dropped instead of being
            // added twice.
            var customValidations = new ValidationRecords();
            RunCustomValidation(designer as ICustomValidation, customValidations);
            MergeCustomValidations(customValidations, validations);

            return !validations.Any();
        }

        /// <summary>
        /// Does nothing for designers that do not implement ICustomValidation. Otherwise it passes
        /// a DynamicValueValidator method as a callback, so the plugin can check expression values
        /// the same way ValidateProperty does.
        /// </summary>
        private static void RunCustomValidation(ICustomValidation customDesigner, ValidationRecords validations)
        {
            if (customDesigner == null)
                return;

            var validateDynamicValue = new DynamicValueValidator();
            var results = new CustomValidationResults();
            customDesigner.Validate(results, validateDynamicValue.ValidateDynamicValue);

            var validationResults = results.GetValidationResults();
            if (validationResults.Any())
            {
                foreach (var validationResult in validationResults)
                {
                    // Each plugin result is stored under its own PropertyName, with its severity
                    // mapped to the domain's ValidationType.
                    validations.Add(validationResult.PropertyName, 
                        new SimpleValidationRecord(TranslateValidationType(validationResult.ValidationType), validationResult.Message));
                }
            }
        }

        private static ValidationType TranslateValidationType(CustomValidationType pluginType)
        {
            switch (pluginType)
            {
                case CustomValidationType.Error: return ValidationType.Error;
                case CustomValidationType.Warning: return ValidationType.Warning;
                case CustomValidationType.Information: return ValidationType.Information;
                // Any plugin severity not listed here is treated as an Error.
                default: return ValidationType.Error;
            }
        }
        
        /// <summary>
        /// Checks values that are expressions and accepts everything else.
        /// </summary>
        private class DynamicValueValidator
        {
            public bool ValidateDynamicValue(object value, out string validationMessage)
            {
                validationMessage = null;
                if (!(value is IExpression expression))
                    return true;

                // Unresolved references are reported before any syntax check and stop validation.
                // Full names are de-duplicated and sorted, so invalid references named b, a and b
                // give "Cannot locate reference(s) [a, b]."
                if (expression.References.Any(r => !r.IsValid))
                {
                    validationMessage = string.Format("Cannot locate reference(s) [{0}].",
                                                      string.Join(", ",
                                                                  expression.References
                                                                            .Where(r => !r.IsValid)
                                                                            .Select(r => r.GetFullName())
                                                                            .Distinct()
                                                                            .OrderBy(s => s)));
                    return false;
                }

                // After the reference check, C# and complex expressions get more checks; any other
                // expression kind is accepted.
                if (expression is CSharpExpression csharpExpression)
                    return ValidateCSharpExpression(csharpExpression, out validationMessage);

                if (expression is ComplexExpression complexExpression)
                    return ValidateComplexExpresion(complexExpression, out validationMessage);

                return true;
            }

            /// <summary>
            /// The counter starts at 1 and advances for every sub-expression, not only C# ones, so
            /// each label gives the sub-expression's position. For example, with three
            /// sub-expressions where only the third has bad syntax, the message is "Expression3:
            /// Expression contains invalid syntax.".
            /// </summary>
            private bool ValidateComplexExpresion(ComplexExpression complexExpression, out string validationMessage)
            {
                int expressionsCount = 1;
                var validationMessages = new List<string>();
                foreach (var expression in complexExpression.Expressions)
                {
                    // Only C# sub-expressions are checked; sub-expressions of other kinds add
                    // nothing.
                    if (expression is CSharpExpression csharpExpression && !ValidateCSharpExpression(csharpExpression, out string expressionValidationMessage))
                    {
                        validationMessages.Add($"Expression{expressionsCount}: {expressionValidationMessage}");
                    }
                    expressionsCount++;
                }

                if (validationMessages.Any())
                {
                    validationMessage = string.Join(", ", validationMessages);
                    return false;
                }

                validationMessage = null;
                return true;
            }

            private bool ValidateCSharpExpression(CSharpExpression csharpExpression, out string validationMessage)
            {
                // Syntax is checked first; the failure-result check runs only for expressions
                // whose syntax is valid.
                if (!csharpExpression.IsSyntaxValid)
                {
                    validationMessage = "Expression contains invalid syntax.";
                    return false;
                }
                if (csharpExpression.HasFailureResult(out string failureMessage))
                {
                    validationMessage = failureMessage;
                    return false;
                }
                validationMessage = null;
                return true;
            }
        }

        /// <summary>
        /// Copies plugin records into the main set. A record is replaced only when the custom
        /// record compares &gt;= to the existing one under ValidationRecord's operator, so on a tie
        /// the custom record wins.
        /// </summary>
        private static void MergeCustomValidations(ValidationRecords customValidations, ValidationRecords allValidations)
        {
            foreach (var customValidation in customValidations)
            {
                // The parent is set to the target collection before the key check, so it is set
                // even on records that then lose the comparison and are not stored.
                customValidation.Value.Parent = allValidations;
                if (allValidations.ContainsKey(customValidation.Key))
                {
                    var validationRecord = allValidations[customValidation.Key];
                    if (customValidation.Value >= validationRecord)
                    {
                        allValidations[customValidation.Key] = customValidation.Value;
                    }
                }
                else
                {
                    allValidations.Add(customValidation.Key, customValidation.Value);
                }
            }
        }

        /// <summary>
        /// Validates service
        /// </summary>
        /// <param name="service">Service that will be validated</param>
        /// <param name="validations">
        /// Service validation records.
        /// If validation fails, validations will contain details about what failed.
        /// Otherwise it will be empty collection.
        /// </param>
        /// <returns>True if validation is successful otherwise false.</returns>
        public static bool ValidateService(Service service, out ValidationRecords validations)
        {
            // Validates events before designer properties. The property and custom-validation
            // steps are the same as in ValidateFunction.
            if (service == null)
                throw new ArgumentNullException("service");

            validations = new ValidationRecords();

            foreach (var e in service.Events)
            {
                ValidationRecords eventValidations;
                if (!ValidateEvent(e, out eventValidations))
                {
                    // Each failing event gets one nested record with the event as owner.
                    validations.Add(new ComplexValidationRecord(e, eventValidations));
                }
            }

            var designerContext = new DesignerContext(service);
            var designer = service.CreateDesigner(designerContext);
            foreach (var p in designer.Properties)
            {
                ValidationRecord pv;
                if (!ValidateProperty(p, out pv, designerContext))
                {
                    validations.Add(p.Name, pv);
                }
            }

            var customValidations = new ValidationRecords();
            RunCustomValidation(designer as ICustomValidation, customValidations);
            MergeCustomValidations(customValidations, validations);

            return !validations.Any();
        }

        /// <summary>
        /// Warns when the event has no Functions. Otherwise it validates the event's Function
        /// descendants as one group, so duplicate names are checked across that whole group.
        /// </summary>
        private static bool ValidateEvent(ServiceEvent serviceEvent, out ValidationRecords validations)
        {
            validations = new ValidationRecords();
            if (!serviceEvent.Functions.Any())
            {
                validations.Add(typeof(Function).GetValidationCollectionTypeIdentifier(),
                    new SimpleValidationRecord(ValidationType.Warning, "No functions have been configured."));
            }
            else
            {
                ValidationRecords functionValidations;
                if (!ValidateFunctions(serviceEvent.GetDescendantsOfType<Function>(), out functionValidations))
                {
                    validations.Add(typeof(Function).GetValidationCollectionTypeIdentifier(),
                        new ComplexValidationRecord(serviceEvent, functionValidations));
                }
            }
            return !validations.Any();
        }

        /// <summary>
        /// Custom types that are container items pass allowEmpty as false, so a type with no
        /// properties is given a warning.
        /// </summary>
        private static bool ValidateCustomTypes(IEnumerable<CustomType> customTypes, out ValidationRecords validations)
        {
            validations = new ValidationRecords();

            DuplicateNames[] duplicateNames;
            if (!ValidateNames(customTypes, out duplicateNames))
            {
                validations.Add(DuplicateNamesPropertyName,
                                new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateNames)));
            }
            foreach (var customType in customTypes.ToList())
            {
                ValidationRecords customTypeValidations;
                if (!ValidateCustomType(customType, false, out customTypeValidations))
                {
                    validations.Add(new ComplexValidationRecord(customType, customTypeValidations));
                }
            }
            return !validations.Any();
        }

        /// <summary>
        /// Checks each property's type reference and turns all of that property's reference errors
        /// into one Error record keyed by the property name.
        /// </summary>
        private static bool ValidateCustomType(CustomType customType, bool allowEmpty, out ValidationRecords validations)
        {
            validations = new ValidationRecords();
            if (!customType.Properties.Any() && !allowEmpty)
            {
                validations.Add("Properties",
                    new SimpleValidationRecord(ValidationType.Warning, "No properties have been configured."));
            }
            foreach (var property in customType.Properties)
            {
                if (!ValidateITypeReference(property.TypeReference, out List<(string, string)> referenceValidationErrors))
                {
                    // All errors for one property, including nested paths inside generated types,
                    // are joined into one message by CombineValidationErrors.
                    validations.Add(property.Name, new SimpleValidationRecord(ValidationType.Error, CombineValidationErrors(referenceValidationErrors)));
                }
            }
            return !validations.Any();
        }

        /// <summary>
        /// Reports duplicate process names, shown as "function" by GetFriendlyTypeName, then adds
        /// one nested record for each failing process.
        /// </summary>
        private static bool ValidateProcesses(IEnumerable<Process> processes, out ValidationRecords validations)
        {
            validations = new ValidationRecords();

            DuplicateNames[] duplicateNames;
            if (!ValidateNames(processes, out duplicateNames))
            {
                validations.Add(DuplicateNamesPropertyName,
                                new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateNames)));
            }
            foreach (var process in processes.ToList())
            {
                ValidationRecords processValidations;
                if (!ValidateProcess(process, out processValidations))
                {
                    validations.Add(new ComplexValidationRecord(process, processValidations));
                }
            }
            return !validations.Any();
        }

        /// <summary>
        /// Besides its functions, a process's Input and Output types are validated with allowEmpty
        /// set to true, so a process with no parameters or no result is not flagged.
        /// </summary>
        private static bool ValidateProcess(Process process, out ValidationRecords validations)
        {
            validations = new ValidationRecords();
            if (!process.Functions.Any())
            {
                validations.Add(typeof(Function).GetValidationCollectionTypeIdentifier(),
                    new SimpleValidationRecord(ValidationType.Warning, "No functions have been configured."));
            }
            else
            {
                ValidationRecords functionValidations;
                if (!ValidateFunctions(process.GetDescendantsOfType<Function>(), out functionValidations))
                {
                    validations.Add(typeof(Function).GetValidationCollectionTypeIdentifier(),
                        new ComplexValidationRecord(process, functionValidations));
                }
            }

            ValidationRecords paramsValidations;
            if (!ValidateCustomType(process.Input, true, out paramsValidations))
            {
                // Input problems are stored under "Parameters" and output problems under "Result",
                // each wrapped with the process as owner.
                validations.Add("Parameters", new ComplexValidationRecord(process, paramsValidations));
            }

            ValidationRecords resultValidations;
            if (!ValidateCustomType(process.Output, true, out resultValidations))
            {
                validations.Add("Result", new ComplexValidationRecord(process, resultValidations));
            }
            return !validations.Any();
        }

        /// <summary>
        /// Checks that sibling function names are unique, then runs the public ValidateFunction on
        /// each one.
        /// </summary>
        private static bool ValidateFunctions(IEnumerable<Function> functions, out ValidationRecords validations)
        {
            validations = new ValidationRecords();

            DuplicateNames[] duplicateNames;
            if (!ValidateNames(functions, out duplicateNames))
            {
                validations.Add(DuplicateNamesPropertyName,
                                new SimpleValidationRecord(ValidationType.Error, FormatDuplicateNames(duplicateNames)));
            }
            foreach (var function in functions.ToList())
            {
                ValidationRecords pv;
                if (!ValidateFunction(function, out pv))
                {
                    validations.Add(new ComplexValidationRecord(function, pv));
                }
            }
            return !validations.Any();
        }

        /// <summary>
        /// Gathers every message for one property into a single Error record joined with ", ".
        /// Properties that are not visible are skipped entirely and always pass.
        /// </summary>
        private static bool ValidateProperty(Property property, out ValidationRecord validation, DesignerContext designerContext)
        {
            validation = null;
            if (!property.IsVisible)
                return true;

            var validationMessages = new List<string>();
            string error;
            if (property.Value is IExpression expression)
            {
                // For design-time properties only a C# expression is rejected, and no dynamic
                // validation runs. For other properties the full expression check runs.
                if (property.ValueUsage == ValueUseOption.DesignTime)
                {
                    if (property.Value is CSharpExpression)
                    {
                        validationMessages.Add("An expression cannot be assigned to a static property.");
                    }
                }
                else
                if (!new DynamicValueValidator().ValidateDynamicValue(property.Value, out error))
                {
                    validationMessages.Add(error);
                }
            }
            else if (property.Value is ITypeReference typeReference)
            {
                // A value that is itself a type reference is checked like a custom type property's
                // type.
                if (!ValidateITypeReference(typeReference, out List<(string, string)> referenceValidationErrors))
                {
                    validationMessages.Add(CombineValidationErrors(referenceValidationErrors));
                }
            }

            // If the value cannot be parsed, the conversion and rule checks are skipped and only
            // the expression and type-reference messages can remain.
            if (designerContext.TryParsePropertyValue(property, out object value))
            {
                // Trailing zero-width spaces and ordinary spaces are removed, so messages use the
                // visible property name.
                var propertyName = property.Name.TrimEnd('\u200B', ' ');
                try
                {
                    if (property.TypeReference != null)
                    {
                        value = property.TypeReference.ConvertValueToType(propertyName, value, true);
                    }
                }
                catch (Exception e)
                {
                    // A conversion failure returns at once with only its own message; messages
                    // gathered above are not included.
                    validation = new SimpleValidationRecord(ValidationType.Error, e.Message);
                    return false;
                }

                // Rules run in order and only the first failing rule is reported, because the loop
                // stops there.
                foreach (var v in property.Validations)
                {
                    var validationResult = v.Validate(value, propertyName);
                    if (!validationResult.IsValid)
                    {
                        validationMessages.Add(validationResult.ErrorMessage);
                        break;
                    }
                }
            }

            // The property's declared type is checked as well; a null TypeReference passes, since
            // neither branch of the recursive check applies to null.
            if (!ValidateITypeReference(property.TypeReference, out List<(string, string)> validationErrors))
            {
                validationMessages.Add(CombineValidationErrors(validationErrors));
            }

            if (validationMessages.Any())
            {
                validation = new SimpleValidationRecord(ValidationType.Error, string.Join(", ", validationMessages));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts the recursive check with no property path and an empty set of generated types in
        /// progress.
        /// </summary>
        private static bool ValidateITypeReference(ITypeReference reference, out List<(string propertyName, string error)> validationErrors)
        {
            validationErrors = new List<(string, string)>();
            return ValidateITypeReference(reference, null, new HashSet<string>(), validationErrors);
        }

        /// <summary>
        /// Missing custom types are reported with the current property path. Compiled references
        /// are accepted. Enumerable types are checked through their content type under the same
        /// path, and generated types are checked property by property.
        /// </summary>
        private static bool ValidateITypeReference(ITypeReference reference, string propertyName, HashSet<string> processedGeneratedTypes, List<(string propertyName, string error)> validationErrors)
        {
            if (reference is CustomTypeReference customType)
            {
                if (!customType.IsValid)
                {
                    validationErrors.Add((propertyName, $"Cannot locate type [{customType.Name}] ({NamedItemUtilities.GetDisplayQualifiedPath(customType.QualifiedPath, ".")})."));
                }
            }
            else if (reference != null && !reference.IsCompiled)
            {
                if (reference.IsEnumerable)
                {
                    ValidateITypeReference(reference.GetEnumerableContentType(), propertyName, processedGeneratedTypes, validationErrors);
                }
                else if (reference.IsGenerated && !processedGeneratedTypes.Contains(reference.Id))
                {
                    // The id is added before the recursion and removed after it, so the set holds
                    // only the generated types on the current path. A type that contains itself
                    // stops recursing, while the same type reached through another branch is still
                    // checked.
                    processedGeneratedTypes.Add(reference.Id);
                    foreach (var property in reference.GetProperties())
                    {
                        // Property paths are joined with dots. For example, a generated type whose
                        // property Address has a property City pointing to a missing custom type
                        // gives the path "Address.City".
                        var name = string.IsNullOrEmpty(propertyName) ? property.Name : propertyName + "." + property.Name;
                        ValidateITypeReference(property.TypeReference, name, processedGeneratedTypes, validationErrors);
                    }
                    processedGeneratedTypes.Remove(reference.Id);
                }
            }
            // The result is read from the shared error list, so it covers every error added during
            // the whole recursion; the recursive calls' own return values are ignored.
            return !validationErrors.Any();
        }

        private static string CombineValidationErrors(List<(string propertyName, string error)> validationErrors)
        {
            // Each error is written as "path: error", or as the error alone when it has no path,
            // and the entries are joined with ", ".
            return string.Join(", ", validationErrors.Select(ve => string.IsNullOrEmpty(ve.propertyName) ? ve.error : ve.propertyName + ": " + ve.error));
        }

        /// <summary>
        /// A null or empty collection passes with an empty array. Items are grouped by runtime type
        /// first, so two items of different concrete types may share a name without being flagged.
        /// </summary>
        private static bool ValidateNames<T>(IEnumerable<T> items, out DuplicateNames[] duplicateNames) where T : DomainItem
        {
            duplicateNames = new DuplicateNames[0];
            if (items == null || !items.Any())
            {
                return true;
            }

            var duplicates = new List<DuplicateNames>();
            foreach (var itemGroup in items.GroupBy(i => i.GetType()))
            {
                // Names are compared with the default string equality, so the check is
                // case-sensitive. For example, names a, b, a, a give the single duplicate a.
                var duplicateItemNames = from n in itemGroup.ToList().Select(i => i.Name)
                                         group n by n into c
                                         where c.Count() > 1
                                         select c.First();
                if (duplicateItemNames.Any())
                {
                    duplicates.Add(new DuplicateNames
                    {
                        DomainItemType = itemGroup.Key,
                        Names = duplicateItemNames.ToArray()
                    });
                }
            }
            duplicateNames = duplicates.ToArray();
            return !duplicateNames.Any();
        }

        private static string FormatDuplicateNames(DuplicateNames[] duplicateNames)
        {
            // Each type gets its own sentence, for example "Duplicate function names: a, b.", and
            // the sentences are joined with a space.
            return string.Join(" ",
                               duplicateNames.Select(
                                    d => string.Format("Duplicate {0} names: {1}.",
                                                       GetFriendlyTypeName(d.DomainItemType),
                                                       string.Join(", ", d.Names))));
        }

        /// <summary>
        /// Matches exact types only: CustomType becomes "type" and Process becomes "function". Any
        /// other type, including a subclass of these two, gives its own class name in lower case,
        /// such as "folder" for Folder.
        /// </summary>
        internal static string GetFriendlyTypeName(Type domainItemType)
        {
            if (domainItemType == typeof(CustomType))
                return "type";
            if (domainItemType == typeof(Process))
                return "function";
            return domainItemType.Name.ToLower();
        }
    }
}
