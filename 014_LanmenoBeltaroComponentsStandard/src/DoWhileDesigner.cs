/*
 * Designer for the do-while component: it declares the Test mode, the boolean Condition and a
 * single Loop execution path. New functions default to testing before the loop, with Condition
 * false. Loaded functions keep their stored properties and paths; only descriptions and the
 * iteration hint are reapplied.
 */
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
    internal class DoWhileDesigner : FunctionDesigner
    {
        public DoWhileDesigner(IDesignerContext context)
            : base(context)
        {
            // Test is StaticOnly because the code generator reads its value when it writes the
            // call and emits it as an enum literal. Condition is Dynamic, so its value is re-read
            // on each iteration through the reference.
            this.Properties.Add(new Property("Test", typeof(DoWhileShared.DoWhileConditionType), ValueUseOption.StaticOnly, DoWhileShared.DoWhileConditionType.Before));
            this.Properties.Add(new Property("Condition", typeof(bool), ValueUseOption.Dynamic, false));
            SetPropertyAttributes();

            this.ExecutionPaths.Add("Loop", "Loop", null);
            SetExecutionPathAttributes();
        }

        public DoWhileDesigner(IFunctionData data, IDesignerContext context)
            : base(data, context)
        {
            SetPropertyAttributes();
            SetExecutionPathAttributes();
        }

        private void SetPropertyAttributes()
        {
            this.Properties["Test"].Description = "Testing before loop will evaluate " +
                                                                "the input values against the condition before executing the components in the loop." +
                                                                " Testing after loop will execute components in the loop before evaluating the condition.";
            this.Properties["Condition"].Description = "The loop will execute while this expression evaluates to true.";
        }

        private void SetExecutionPathAttributes()
        {
            // Both constructors call this, so a loaded function also gets the HighlyIterative hint
            // on its Loop path.
            this.ExecutionPaths["Loop"].IterationHint = IterationHint.HighlyIterative;
        }
    }
}
