/// <summary>
/// How a hint arrives: full, mini, prompt, ad prompt or settings.
/// </summary>
public enum HintArrivalType
{
    Full,
    Mini, 
    Prompt,
    AdPrompt,
    Settings
}
