/*
 * Keeps an undo stack and a redo stack of Undoable operations. DoOp runs an operation and, only if
 * it succeeds, pushes it onto undo and clears redo. DoUndo and DoRedo pop an operation, call the
 * same Do again, and push it onto the other stack. Every change raises UndoChanged and invalidates
 * the survey.
 */
using System;

namespace PocketTopo {
	internal class Undo {
		internal event EventHandler UndoChanged;
		private Survey survey;
		private Undoable undo;
		private Undoable redo;

		internal Undo(Survey survey) {
			this.survey = survey;
		}

		internal bool CanUndo() { return undo != null; }
		internal bool CanRedo() { return redo != null; }

		internal void Reset() {
			undo = redo = null;
			UndoChanged(null, EventArgs.Empty);
		}

		internal void DoOp(Undoable op) {
			if (op.Do()) {
				redo = null;
				Undoable.Push(ref undo, op);
				UndoChanged(op.obj, EventArgs.Empty);
				survey.Invalidate();
			}
		}

		internal void DoUndo() {
			if (undo != null) {
				Undoable op = Undoable.Pop(ref undo);
				op.Do();
				Undoable.Push(ref redo, op);
				UndoChanged(op.obj, EventArgs.Empty);
				survey.Invalidate();
			}
		}

		internal void DoRedo() {
			if (redo != null) {
				Undoable op = Undoable.Pop(ref redo);
				op.Do();
				Undoable.Push(ref undo, op);
				UndoChanged(op.obj, EventArgs.Empty);
				survey.Invalidate();
			}
		}

		internal Undoable LastOp() { return undo; }
	}
}
