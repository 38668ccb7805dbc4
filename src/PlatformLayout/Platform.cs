namespace PlatformLayout
{
	/// <summary>
	/// The device a platform layout component applies to. Default leaves the component idle.
	/// </summary>
	public enum Platform
	{
		Default,
		iPhoneX
	}
}
