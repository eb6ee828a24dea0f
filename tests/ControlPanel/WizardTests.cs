using System.Collections.Generic;
using System.Threading.Tasks;
using Agent.ControlPanel.ViewModels;
using Xunit;

namespace Agent.Tests.ControlPanel
{
    public class WizardTests
    {
        /// <summary>
        /// Runs a wizard of the steps a, b, c whose answers come in the given order; returns the
        /// steps in the order they were shown.
        /// </summary>
        private static async Task<List<string>> Shown(params WizardStepResult[] answers)
        {
            var wizard = new Wizard();
            var shown = new List<string>();
            var pending = new Queue<WizardStepResult>(answers);
            wizard.CurrentStepChanged += (sender, e) =>
            {
                if (e.ViewModel != null)
                    shown.Add((string)e.ViewModel);
            };
            foreach (var step in new[] { "a", "b", "c" })
                wizard.AdvanceTo(step, viewModel => Task.FromResult(pending.Dequeue()));

            Assert.Equal(WizardStepResult.Next, await wizard.RunWizard());
            return shown;
        }

        [Fact]
        public async Task Back_shows_the_previous_step_then_the_current_one_again_before_the_rest()
        {
            var next = WizardStepResult.Next;
            var back = WizardStepResult.Back;

            Assert.Equal(new[] { "a", "b", "a", "b", "c" }, await Shown(next, back, next, next, next));
            Assert.Equal(new[] { "a", "b", "c", "b", "c" }, await Shown(next, next, back, next, next));
            // With no previous step, Back shows the same step again.
            Assert.Equal(new[] { "a", "a", "b", "c" }, await Shown(back, next, next, next));
        }
    }
}
