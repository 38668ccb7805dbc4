namespace LandeTor
{
	/// <summary>
	/// The button of the Cylevo popups. It labels and reports presses exactly as the Kami popup
	/// button does, so it is that button under the name the Cylevo prefabs carry.
	/// </summary>
	public class CylevoPopupGenericButton : KamiPopupGenericButton
	{
	}
}
