/// <summary>
/// How the OverlayManager shows one overlay: its entry and exit animation, whether the dim
/// background fades in behind it and how dark, and whether it is a dismissable one (a small
/// prompt that does not block input and that CloseDismissable removes).
/// </summary>
public class PopupSettings
{
	public const float DEFAULT_BACKGROUND_ALPHA = 0.6f;

	public PopupAnim Anim { get; private set; }
	public bool FadeBackground { get; private set; }
	public bool Dismissable { get; private set; }
	public float BackgroundAlpha { get; private set; }

	public PopupSettings(PopupAnim anim = PopupAnim.Fade, bool fadeBackground = true, bool dismissable = false)
	{
		Anim = anim;
		FadeBackground = fadeBackground;
		Dismissable = dismissable;
		BackgroundAlpha = DEFAULT_BACKGROUND_ALPHA;
	}

	/// <summary>
	/// A background alpha of 1 hides everything behind the overlay.
	/// </summary>
	public PopupSettings(PopupAnim anim, float backgroundAlpha)
	{
		Anim = anim;
		FadeBackground = true;
		Dismissable = false;
		BackgroundAlpha = backgroundAlpha;
	}
}
