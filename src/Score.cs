/// <summary>
/// Level result: none, fail, ok or perfect.
/// </summary>
public enum Score
{
    None,
    Fail,
    Ok,
    Perfect
}
