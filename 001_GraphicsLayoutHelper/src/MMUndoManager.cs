/*
 * Wraps a GuiLabs.Undo ActionManager so callers can run a delegate together with its inverse as
 * one undoable action, group several actions, and step or query the history. Recording an action,
 * or running a grouped action, publishes ReflushUndoState with this manager as its payload.
 * beginTransaction, endTransaction, Undo and Redo publish nothing. transactionDepth counts only
 * the beginTransaction/endTransaction pairs.
 */
using GuiLabs.Undo;
using Infrastucture;

namespace GraphicsLayoutHelper
{
    public class MMUndoManager
    {
        ActionManager actionManager;
        int transactionDepth;
        public MMUndoManager()
        {
            this.actionManager = new ActionManager();
        }
        /// <summary>
        /// 运行一个行为，并且将其注册，支持撤销
        /// </summary>
        public void RunAndRegisterUndoAction(System.Action action, System.Action undoAction)
        {
            // RecordAction executes the CallMethodAction, which runs action, and stores it so that
            // undoAction can reverse it later.
            var nAction = new CallMethodAction(action, undoAction);
            this.actionManager.RecordAction(nAction);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<Notify.ReflushUndoState>().Publish(this);
        }

        /// <summary>
        /// 成组运行行为 不可撤销
        /// </summary>
        /// <param name="action"></param>
        public void runActionInUndoTransaction(System.Action action)
        {
            // Actions recorded while action runs are committed as one transaction; if action
            // throws, the commit and the notification are skipped.
            this.actionManager.CreateTransaction();
            action();
            this.actionManager.CommitTransaction();
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<Notify.ReflushUndoState>().Publish(this);
        }
        /// <summary>
        /// 开始 结束一组撤销
        /// </summary>
        public void beginTransaction()
        {
            this.actionManager.CreateTransaction();
            this.transactionDepth++;
        }

        public void endTransaction()
        {
            this.actionManager.CommitTransaction();
            // The count is clamped at zero, so an extra endTransaction leaves isInTransection
            // false instead of counting below zero.
            this.transactionDepth = System.Math.Max(0, this.transactionDepth - 1);
        }

        /// <summary>
        /// 是否在一组撤销中
        /// </summary>
        public bool isInTransection
        {
            get { return this.transactionDepth > 0; }
        }

        /// <summary>
        /// 撤销
        /// </summary>
        public void Undo()
        {
            this.actionManager.Undo();
        }
        /// <summary>
        /// 重做
        /// </summary>
        public void Redo()
        {
            this.actionManager.Redo();
        }
        /// <summary>
        /// 是否可以撤销
        /// </summary>
        /// <returns></returns>
        public bool CanUndo()
        {
            return this.actionManager.CanUndo;
        }
        /// <summary>
        /// 是否可以重做
        /// </summary>
        /// <returns></returns>
        public bool CanRedo()
        {
            return this.actionManager.CanRedo;
        }
    }
}
