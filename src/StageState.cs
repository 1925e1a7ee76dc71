/*
 * A stage's progress state: locked, available or cleared.
 */
using System.CodeDom;

namespace Together {
	internal enum StageState {
		Locked,
		Available,
		Cleared
	}
}
