/*
 * Builds the design-time shape of a try block. An Options property chooses among TryCatch,
 * TryFinally and TryCatchFinally, and BuildDataOut reshapes the execution paths to match. A new
 * function creates Options and builds its paths at once, while a loaded function keeps its saved
 * paths and only reapplies iteration hints. Each later change of Options fires ValueChanged, which
 * reruns BuildDataOut and keeps the paths in the order Try, Catch, Finally.
 */
using System;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using static Lanmeno.Beltaro.Components.Standard.TryCatchShared;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class TryCatchDesigner : FunctionDesigner
    {
        public TryCatchDesigner(IDesignerContext context)
            : base(context)
        {
            // StaticOnly with a TryCatch default, so a new function starts with Try and Catch
            // paths.
            var optionsProperty = new Property("Options", TypeReference.Create(typeof(TryCatchOption)), ValueUseOption.StaticOnly, TryCatchOption.TryCatch);
            Properties.Add(optionsProperty);

            SetPropertyAttributes();
            BuildDataOut();
        }

        public TryCatchDesigner(IFunctionData data, IDesignerContext context)
            : base(data, context)
        {
            SetPropertyAttributes();
            SetExecutionPathAttributes();
        }

        private void SetPropertyAttributes()
        {
            var optionsProperty = Properties["Options"];
            optionsProperty.Description = "Try will execute first. Catch will execute if an error occurs under Try. Finally will always execute after Try and Catch have finished.";

            // This subscription runs in both constructors, so a loaded function also rebuilds its
            // paths when Options is edited.
            optionsProperty.ValueChanged += optionsProperty_ValueChanged;
        }

        private void optionsProperty_ValueChanged(object sender, EventArgs e)
        {
            BuildDataOut();
        }

        private void BuildDataOut()
        {
            var optionsValue = Properties["Options"].GetValue<TryCatchOption>();

            // Try is never removed below, so it is created once and stays first.
            if (!ExecutionPaths.Any())
            {
                ExecutionPaths.Add("Try", "Try", null);
            }

            // Paths the option does not use are removed before any are added. For example,
            // switching TryCatchFinally to TryFinally drops Catch and leaves Try, Finally.
            RemoveExecutionPaths(optionsValue);

            if (optionsValue == TryCatchOption.TryCatch || optionsValue == TryCatchOption.TryCatchFinally)
            {
                if (!ExecutionPaths.Contains("Catch"))
                {
                    // The Catch path's output exposes a read-only ErrorMessage string.
                    var catchType = TypeReference.CreateGeneratedType(
                        new TypeProperty("ErrorMessage", typeof(string), AccessType.Read)
                    );

                    var childPath = new ExecutionPath
                    {
                        Key = "Catch",
                        Name = "Catch",
                        Output = catchType
                    };

                    // Index 1 puts Catch right after Try and ahead of any existing Finally. For
                    // example, going from TryFinally to TryCatchFinally gives Try, Catch, Finally.
                    ExecutionPaths.Insert(1, childPath);
                }
            }

            if (optionsValue == TryCatchOption.TryCatchFinally || optionsValue == TryCatchOption.TryFinally)
            {
                if (!ExecutionPaths.Contains("Finally"))
                {
                    // Finally is appended at the end, so it follows Try and any Catch.
                    ExecutionPaths.Add("Finally", "Finally", null);
                }
            }

            SetExecutionPathAttributes();
        }

        private void SetExecutionPathAttributes()
        {
            // Catch is marked Multi, while Try and Finally are marked Single.
            ExecutionPaths["Try"].IterationHint = IterationHint.Single;
            if (ExecutionPaths.Contains("Catch"))
            {
                ExecutionPaths["Catch"].IterationHint = IterationHint.Multi;
            }
            if (ExecutionPaths.Contains("Finally"))
            {
                ExecutionPaths["Finally"].IterationHint = IterationHint.Single;
            }
        }

        private void RemoveExecutionPaths(TryCatchOption optionsValue)
        {
            switch (optionsValue)
            {
                case TryCatchOption.TryCatch:
                    RemoveExecutionPath("Finally");
                    break;

                case TryCatchOption.TryFinally:
                    RemoveExecutionPath("Catch");
                    break;

                case TryCatchOption.TryCatchFinally:
                    break;

                // Any option outside the three handled values throws, which stops the rebuild
                // before any path is added.
                default:
                    throw new Exception(string.Format("Unknown options value [{0}] specified.", optionsValue));
            }
        }

        /// <summary>
        /// Removal is skipped when the path is absent, so rebuilding with the same option changes
        /// nothing here.
        /// </summary>
        private void RemoveExecutionPath(string pathName)
        {
            if (ExecutionPaths.Contains(pathName))
            {
                ExecutionPaths.Remove(pathName);
            }
        }
    }
}
