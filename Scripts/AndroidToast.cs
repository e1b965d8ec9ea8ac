/// <summary>
/// Shows an Android toast by passing the text and a duration flag to AndroidNative; the
/// one-argument overload defaults to LENGTH_SHORT.
/// </summary>
public class AndroidToast  {

	public const int LENGTH_SHORT = 0;
	public const int LENGTH_LONG  = 1;

	public static void ShowToastNotification(string text) {
		// The one-argument overload always uses LENGTH_SHORT.
		ShowToastNotification(text, LENGTH_SHORT);
	}


	/// <summary>
	/// The duration is passed through unchecked.
	/// </summary>
	public static void ShowToastNotification(string text, int duration) {
		AndroidNative.ShowToastNotification(text, duration);
	}


}
