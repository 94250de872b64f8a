// Stand-in for GuiLabs.Undo, which NuGet does not serve here. Only the members MMUndoManager calls:
// RecordAction runs an action and records it; actions recorded between CreateTransaction and the
// matching CommitTransaction (transactions nest) become one undo step; a commit with nothing open
// does nothing. An action recorded while another one runs (or is undone or redone) only runs: it is
// part of the outer step.
using System;
using System.Collections.Generic;

namespace GuiLabs.Undo
{
    public class CallMethodAction
    {
        private readonly Action execute;
        private readonly Action unexecute;

        public CallMethodAction(Action execute, Action unexecute)
        {
            this.execute = execute;
            this.unexecute = unexecute;
        }

        internal void Execute()
        {
            execute?.Invoke();
        }

        internal void UnExecute()
        {
            unexecute?.Invoke();
        }
    }

    public class ActionManager
    {
        private readonly List<List<CallMethodAction>> undoSteps = new List<List<CallMethodAction>>();
        private readonly List<List<CallMethodAction>> redoSteps = new List<List<CallMethodAction>>();
        private List<CallMethodAction> openTransaction;
        private int transactionDepth;
        private bool executing;

        public bool CanUndo
        {
            get { return undoSteps.Count > 0; }
        }

        public bool CanRedo
        {
            get { return redoSteps.Count > 0; }
        }

        public void RecordAction(CallMethodAction action)
        {
            if (executing)
            {
                action.Execute();
                return;
            }
            Run(action.Execute);
            redoSteps.Clear();
            if (transactionDepth > 0)
            {
                openTransaction.Add(action);
            }
            else
            {
                undoSteps.Add(new List<CallMethodAction> { action });
            }
        }

        public void CreateTransaction()
        {
            if (transactionDepth == 0)
            {
                openTransaction = new List<CallMethodAction>();
            }
            transactionDepth++;
        }

        public void CommitTransaction()
        {
            if (transactionDepth == 0)
            {
                return;
            }
            transactionDepth--;
            if (transactionDepth == 0 && openTransaction.Count > 0)
            {
                undoSteps.Add(openTransaction);
            }
        }

        public void Undo()
        {
            if (!CanUndo)
            {
                return;
            }
            List<CallMethodAction> step = undoSteps[undoSteps.Count - 1];
            undoSteps.RemoveAt(undoSteps.Count - 1);
            Run(() =>
            {
                for (int i = step.Count - 1; i >= 0; i--)
                {
                    step[i].UnExecute();
                }
            });
            redoSteps.Add(step);
        }

        public void Redo()
        {
            if (!CanRedo)
            {
                return;
            }
            List<CallMethodAction> step = redoSteps[redoSteps.Count - 1];
            redoSteps.RemoveAt(redoSteps.Count - 1);
            Run(() => step.ForEach(action => action.Execute()));
            undoSteps.Add(step);
        }

        private void Run(Action action)
        {
            executing = true;
            try
            {
                action();
            }
            finally
            {
                executing = false;
            }
        }
    }
}
