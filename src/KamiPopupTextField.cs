/// <summary>
/// The popups' tap-to-edit text field. It is the CylevoPopupTextField under the name the account,
/// gift and admin popups use.
/// </summary>
public class KamiPopupTextField : CylevoPopupTextField
{
}
