/*
 * A singly linked stack of operations. Push and Pop update a list head that the caller holds.
 */
namespace PocketTopo {
	abstract class Undoable {
		internal object			obj;

		Undoable				next;

		internal abstract bool Do();

		internal static void Push(ref Undoable list, Undoable op) {
			op.next = list;
			list = op;
		}

		internal static Undoable Pop(ref Undoable list) {
			Undoable	op;
			if ((op = list) != null)
				list = op.next;
			return op;
		}
	}
}
