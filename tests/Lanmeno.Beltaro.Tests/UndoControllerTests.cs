/*
 * Tests an UndoController that listens to a Subject of IUndoRedo commands. Change applies each
 * step at once and then publishes it, so the controller only records steps that are already done.
 * The tests check three things: steps inside one Do call undo as a unit, and a new Do clears redo;
 * transactions group changes and can roll back; and a throwing action leaves the controller
 * usable.
 */
using System.Reactive.Subjects;
using Lanmeno.Beltaro.Undo;
using Xunit;

namespace Lanmeno.Beltaro.Tests
{
    public class UndoControllerTests
    {
        /// <summary>
        /// Redo appends and Undo removes the last item, so steps are only correct when undone in
        /// reverse order.
        /// </summary>
        private sealed class SetValue : IUndoRedo
        {
            private readonly List<string> target;
            private readonly string value;
            public SetValue(List<string> target, string value) { this.target = target; this.value = value; }
            public void Redo() => target.Add(value);
            public void Undo() => target.RemoveAt(target.Count - 1);
        }

        private readonly Subject<IUndoRedo> commands = new();
        private readonly List<string> values = new();

        /// <summary>
        /// Redo runs before OnNext, so values has already changed when the controller sees the
        /// command.
        /// </summary>
        private void Change(string value)
        {
            var command = new SetValue(values, value);
            command.Redo();
            commands.OnNext(command);
        }

        [Fact]
        public void UndoAndRedoReplayRecordedSteps()
        {
            var controller = new UndoController(commands);
            // "a" and "b" form one step, so the first Undo removes only "c" and the second removes
            // both.
            controller.Do(() => { Change("a"); Change("b"); });
            controller.Do(() => Change("c"));

            controller.Undo();
            Assert.Equal(new[] { "a", "b" }, values);
            controller.Undo();
            Assert.Empty(values);
            Assert.False(controller.CanUndo);

            controller.Redo();
            Assert.Equal(new[] { "a", "b" }, values);
            // A new Do after the Redo is expected to discard the pending redo of "c".
            controller.Do(() => Change("d"));
            Assert.False(controller.CanRedo);
        }

        [Fact]
        public void TransactionsGroupChangesAndRollBack()
        {
            var controller = new UndoController(commands);
            controller.StartTransaction("edit");
            controller.Do(() => Change("a"));
            // This change is outside Do but inside the open transaction. The single Undo at the
            // end clears both "a" and "b", showing they were grouped.
            Change("b");
            Assert.False(controller.CanUndo);
            // Nested transactions are rejected while one is open.
            Assert.Throws<NotSupportedException>(() => controller.StartTransaction("again"));
            controller.StopTransaction();

            controller.StartTransaction("discarded");
            Change("c");
            // Rolling back reverses "c" and leaves "a" and "b" in place.
            controller.RollbackTransaction();
            Assert.Equal(new[] { "a", "b" }, values);

            controller.Undo();
            Assert.Empty(values);
        }

        [Fact]
        public void ThrowingActionLeavesControllerUsable()
        {
            var controller = new UndoController(commands);
            // The exception propagates out of Do, and the next Do still records a step.
            Assert.Throws<InvalidOperationException>(() => controller.Do(() => throw new InvalidOperationException()));
            controller.Do(() => Change("a"));
            Assert.True(controller.CanUndo);
        }
    }
}
