/*
 * Enums for a yes/no confirmation result and a selectable text's state.
 */
namespace Together.Menu {
	internal enum ConfirmYesNoLayerResult {
		Yes,
		No
	}

	public enum SelectableTextState {
		Free,
		Hover,
		Click
	}
}
