/// <summary>
/// Playback settings for an audio clip: volume and whether it loops.
/// </summary>
public struct HSAudioClipVO
{
    public float Volume;
    public bool Loop;
}
