/*
 * Runs view-model steps queued by AdvanceTo, one at a time, when RunWizard is awaited. Each step
 * becomes active, which raises CurrentStepChanged with its view model. The result of the step's
 * action then decides whether to go on, go back or cancel. Finished steps are kept on a stack so
 * that Back can run them again. Steps must be queued before RunWizard is called, because it throws
 * when the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Agent.ControlPanel.ViewModels
{
    public class Wizard
    {
        private readonly Queue<IStep> _pendingSteps = new Queue<IStep>();
        /// <summary>
        /// Holds steps that ended with neither Back nor Cancel, newest on top, so Back pops the
        /// step just before the current one.
        /// </summary>
        private readonly Stack<IStep> _previousSteps = new Stack<IStep>();
        private IStep _activeStep;

        public event EventHandler<WizardStepChangedEventArgs> CurrentStepChanged;

        protected virtual void OnCurrentStepChanged(object e)
        {
            // Copying the delegate to a local keeps a handler removed after the null check from
            // causing a null call.
            var handler = CurrentStepChanged;
            if (handler != null)
                handler(this, new WizardStepChangedEventArgs(e));
        }

        public object ActiveStep => _activeStep?.ViewModel;

        private void ActivateStep(IStep step)
        {
            _activeStep = step;
            // A null step, used when the run ends or is cancelled, tells listeners that no step is
            // active.
            OnCurrentStepChanged(step?.ViewModel);
        }

        public void AdvanceTo<TViewModel>(TViewModel viewModel, Func<TViewModel, Task<WizardStepResult>> action)
        {
            // Wrapping the typed action lets steps of different view-model types share one queue.
            // The action runs only when RunWizard reaches the step.
            var step = new Step<TViewModel>(viewModel, vm => action(vm));

            _pendingSteps.Enqueue(step);
        }

        public async Task<WizardStepResult> RunWizard()
        {
            if (_pendingSteps.Count == 0)
                throw new NotSupportedException("Cannot run wizard when it does not have any steps configured");

            var result = WizardStepResult.Next;

            while (_pendingSteps.Count > 0)
            {
                var nextStep = _pendingSteps.Dequeue();
                ActivateStep(nextStep);

                result = await nextStep.WaitToContinue().PreserveStackTrace();

                switch (result)
                {
                    case WizardStepResult.Back:
                        // The previous step comes next, then this one again, then the rest.
                        var rest = _pendingSteps.ToArray();
                        _pendingSteps.Clear();
                        // For steps A, B, C with B answering Back, A is popped and the queue
                        // becomes A, B, C. On the first step the stack is empty, so that step runs
                        // again.
                        if (_previousSteps.Count > 0)
                            _pendingSteps.Enqueue(_previousSteps.Pop());
                        _pendingSteps.Enqueue(nextStep);
                        foreach (var step in rest)
                            _pendingSteps.Enqueue(step);
                        continue;
                    case WizardStepResult.Cancel:
                        ActivateStep(null);
                        return WizardStepResult.Cancel;
                    default:
                        // Any result other than Back or Cancel counts as moving forward.
                        _previousSteps.Push(nextStep);
                        break;
                }
            }

            ActivateStep(null);

            // Back always re-queues a step, so the last step's result here is Next.
            return result;
            
        }

        private interface IStep
        {
            object ViewModel { get; }

            Task<WizardStepResult> WaitToContinue();
        }

        private class Step<TViewModel> : IStep
        {
            private readonly TViewModel _viewModel;
            private readonly Func<Step<TViewModel>, Task<WizardStepResult>> _action;

            public Step(TViewModel viewModel, Func<TViewModel, Task<WizardStepResult>> action)
            {
                _viewModel = viewModel;
                _action = step => action(step._viewModel).PreserveStackTrace();
            }

            public async Task<WizardStepResult> WaitToContinue()
            {
                return await _action(this).PreserveStackTrace();
            }

            object IStep.ViewModel => _viewModel;
        }
    }
}
