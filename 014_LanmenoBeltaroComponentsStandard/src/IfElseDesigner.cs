using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Validation.Custom;
using Lanmeno.Beltaro.Components.Standard.IfElseShared;

namespace Lanmeno.Beltaro.Components.Standard
{
    /// <summary>
    /// A designer class for the IfElse function.
    /// </summary>
    public class IfElseDesigner : FunctionDesigner, ICustomValidation
    {
        #region Constructors

        /// <summary>
        /// Creates a new designer using the provided context.
        /// </summary>
        /// <param name="context">An object supplying context for the designer.</param>
        public IfElseDesigner(IDesignerContext context)
            : base(context)
        {
            // Add properties
            Properties.Add(new Property("Conditions", typeof(List<Condition>), ValueUseOption.Design, default(Condition)));
            Properties.Add(new Property("Show else", typeof(bool), ValueUseOption.DesignOnly, false));
            Properties.Add(new Property("Stop when true", typeof(bool), ValueUseOption.DesignOnly, true));

            SetPropertyAttributes();
        }

        /// <summary>
        /// Creates a new designer for the provided function.
        /// </summary>
        /// <param name="data">The data for the function to design.</param>
        /// <param name="context">An object supplying context for the designer.</param>
        public IfElseDesigner(IFunctionData data, IDesignerContext context)
            : base(data, context)
        {
        }

        #endregion

        #region Protected Implementation

        /// <summary>
        /// Initialises the properties of the designer using the provided properties.
        /// </summary>
        /// <param name="properties">The properties from a <see cref="IFunctionData"/> object.</param>
        protected override void InitializeProperties(IReadOnlyDictionary<string, IPropertyData> properties)
        {
            int count = 0;
            var newConditions = new List<Condition>();
            // Conditions are stored as numbered pairs Name_0/Expression_0, Name_1/Expression_1 and
            // so on. Loading stops at the first missing Name index, so a gap drops every later
            // condition.
            while (properties.ContainsKey(string.Format("Name_{0}", count)))
            {
                // Initializers run in order, so both Name reads use the current index and count++
                // runs last. OriginalName starts equal to Name so a later rename can still find
                // this condition's execution path.
                newConditions.Add(new Condition()
                {
                    OriginalName = (properties[string.Format("Name_{0}", count)].Value ?? string.Empty).ToString(),
                    Name = (properties[string.Format("Name_{0}", count)].Value ?? string.Empty).ToString(),
                    Expression = properties[string.Format("Expression_{0}", count++)].Value ?? string.Empty,
                });
            }

            // The list read from the stored pairs replaces the constructor's default, and the
            // custom editor is attached only here.
            var conditionsProperty = new Property("Conditions", typeof(List<Condition>), ValueUseOption.Design, newConditions)
            {
#if WINDOWS
                Editor = typeof(Editors.ConditionsEditor.ConditionsEditor),
#endif
            };

            // Properties must exist before SetPropertyAttributes, because it indexes them by name
            // and subscribes to their changes.
            Properties.Add(conditionsProperty);
            Properties.Add(new Property(properties["Show else"]));
            Properties.Add(new Property(properties["Stop when true"]));

            SetPropertyAttributes();
        }

        /// <summary>
        /// Gets a <see cref="IFunctionData"/> object representing the current state of the designer.
        /// </summary>
        /// <returns>A <see cref="IFunctionData"/> object representing the current state of the designer.</returns>
        public override IFunctionData GetFunctionData()
        {
            var conditions = Properties["Conditions"];
            var functionData = new FunctionData();

            // Saving flattens the list back into numbered pairs. For two conditions this gives
            // Name_0, Expression_0, Name_1 and Expression_1, matching what InitializeProperties
            // reads.
            int count = 0;
            var conditionList = conditions.Value as List<Condition>;
            if (conditionList != null)
            {
                foreach (var condition in conditionList)
                {
                    functionData.Properties.Add(new Property(string.Format("Name_{0}", count), typeof(string), ValueUseOption.DesignOnly, condition.Name));
                    // Only the expression is typed bool and used outside design time. The name is
                    // design-only.
                    functionData.Properties.Add(new Property(string.Format("Expression_{0}", count), typeof(bool), ValueUseOption.Design, condition.Expression));
                    count++;
                }
            }

            functionData.Properties.Add(Properties["Show else"]);
            functionData.Properties.Add(Properties["Stop when true"]);

            // The current paths are copied as they are, so a renamed condition keeps its original
            // path key.
            foreach (var execPath in ExecutionPaths)
            {
                functionData.ExecutionPaths.Add(execPath);
            }

            return functionData;
        }

        /// <summary>
        /// Runs custom validation logic for the component.
        /// </summary>
        /// <param name="validations">A collection object with which to add validation results.</param>
        /// <param name="validationMethod">A method that provides custom validation logic against dynamic values.</param>
        public void Validate(CustomValidationResults validations, ValidateDynamicValue validationMethod)
        {
            var conditions = Properties["Conditions"].Value as List<Condition>;
            // A null or empty list gives one warning and skips the per-condition checks.
            if (conditions == null || !conditions.Any())
            {
                validations.AddValidationResult("Conditions", "No conditions have been configured", CustomValidationType.Warning);
                return;
            }

            var errors = new List<string>();
            var conditionCount = 0;
            foreach (var condition in conditions)
            {
                conditionCount++;
                // Unnamed conditions are reported by their 1-based position, for example
                // "Condition [2]".
                var conditionIdentifier = !string.IsNullOrEmpty(condition.Name) ? condition.Name : conditionCount.ToString();

                string errorMessage;
                if (!validationMethod(condition.Expression, out errorMessage))
                {
                    errors.Add("Condition [" + conditionIdentifier + "]: " + errorMessage);
                    // A condition whose expression fails validation gets only that message. The
                    // type check is skipped for it.
                    continue;
                }

                // Validate output type of condition
                var typeRefer = Context.GetTypeReference(condition.Expression);
                // The expression must resolve to a compiled type that is exactly bool. A missing
                // or uncompiled type reference counts as a failure.
                if (typeRefer == null || !typeRefer.IsCompiled || (typeRefer.IsCompiled && typeRefer.GetUnderlyingType() != typeof(bool)))
                {
                    errors.Add("Condition [" + conditionIdentifier + "]: Condition must evaluate to a boolean value");
                }
            }

            if (errors.Any())
            {
                // All problems are joined into a single warning on Conditions, one per line.
                validations.AddValidationResult("Conditions", string.Join(Environment.NewLine, errors), CustomValidationType.Warning);
            }
        }

        #endregion

        #region Private Functions

        private void SetPropertyAttributes()
        {
            var conditions = Properties["Conditions"];
            conditions.Description = "The conditions to evaluate.";
            conditions.ValueChanged += new EventHandler(ConditionsProperty_ValueChanged);

            var showEls = Properties["Show else"];
            showEls.Description = @"If true, a default ""Else"" statement will form part of the output.";
            showEls.ValueChanged += new EventHandler(ShowElseProperty_ValueChanged);

            var stopWhenTrue = Properties["Stop when true"];
            stopWhenTrue.Description =
                "If true, the execution of the component will stop when the first true condition is met, " +
                "otherwise each condition will be evaluated.";
        }

        /// <summary>
        /// The paths are rebuilt so their order follows the condition list, with Else kept last.
        /// </summary>
        private void ConditionsProperty_ValueChanged(object sender, EventArgs e)
        {
            if (!Properties.ContainsName("Conditions"))
                return;

            var conditions = Properties["Conditions"];
            var removedExPaths = new List<ExecutionPath>();
            // All paths are removed in reverse so the indexes stay valid. They are kept in
            // removedExPaths for reuse.
            for (int i = ExecutionPaths.Count - 1; i >= 0; i--)
            {
                removedExPaths.Add(ExecutionPaths[i]);
                ExecutionPaths.RemoveAt(i);
            }

            foreach (var condition in conditions.Value as List<Condition>)
            {
                // When renaming a condition, retain the associated execution path
                var execPath = removedExPaths.FirstOrDefault(ex => ex.Name.Equals(condition.OriginalName, StringComparison.InvariantCultureIgnoreCase));
                // A path is matched by the condition's OriginalName, ignoring case. Only a
                // condition with no match gets a new path, whose key equals its current name.
                if (execPath == null)
                {
                    execPath = new ExecutionPath
                    {
                        Key = condition.Name,
                        Name = condition.Name,
                        Output = null
                    };
                }
                else
                {
                    // A reused path keeps its key and takes only the new name.
                    execPath.Name = condition.Name;
                }
                
                ExecutionPaths.Add(execPath);
            }

            // Else is matched case-sensitively and only re-added if it existed before, so this
            // handler never creates it.
            var elseExPath = removedExPaths.SingleOrDefault(ex => ex.Name.Equals("Else"));
            if (elseExPath != null)
            {
                ExecutionPaths.Add(elseExPath);
            }
        }

        private void ShowElseProperty_ValueChanged(object sender, EventArgs e)
        {
            if (!Properties.ContainsName("Show else"))
                return;

            // Contains checks avoid adding Else twice or removing it when absent.
            // IterationHint.Last marks it as the final path.
            if ((bool)Properties["Show else"].Value)
            {
                if (!ExecutionPaths.Contains("Else"))
                {
                    ExecutionPaths.Add("Else", "Else", null, IterationHint.Last);
                }
            }
            else
            {
                if (ExecutionPaths.Contains("Else"))
                {
                    ExecutionPaths.Remove("Else");
                }
            }
        }

        #endregion
    }
}
