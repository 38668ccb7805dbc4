using UnityEngine;
using LandeTor;

/// <summary>
/// A sticker showing how well a level was solved
/// </summary>
public class PerfectSticker : MonoBehaviour
{
    public Animator MyAnimatior;
    public Renderer MyRenderer;
    private Texture _PerfectTexture;
    private Texture _OkayTexture;
    private Texture _FailTexture;

    void Awake()
    {
        // load textures
        _PerfectTexture = Resources.Load<Texture>("UI/Textures/StickerGold");
        _OkayTexture = Resources.Load<Texture>("UI/Textures/StickerSilver");
        _FailTexture = Resources.Load<Texture>("UI/Textures/StickerFail");
    }

    /// <summary>
    /// Hides the sticker
    /// </summary>
    public void Hide()
    {
        MyRenderer.enabled = false;
        // Resets the animation to its off pose along with hiding the renderer.
        MyAnimatior.Play("PageOff");
    }
    /// <summary>
    /// Shows the sticker without animating
    /// </summary>
    public void Show()
    {
    }
    /// <summary>
    /// Animate the sticker
    /// </summary>
    public void Animate(ScoreIconStyle style, int moves = 1)
    {
        // If the score display is hidden,
        // then don't do anything either.
        if (style == ScoreIconStyle.Hidden)
        {
            // Hidden and Unknown both hide the sticker, yet the flip animation below still plays.
            MyRenderer.enabled = false;
        }
        else if (style == ScoreIconStyle.Unknown)
        {
            MyRenderer.enabled = false;
        }
        else
        {
            MyRenderer.enabled = true;
            if (style == ScoreIconStyle.Perfect)
            {
                // sharedMaterials changes the material asset, so every renderer using these
                // materials shows the new texture; the renderer needs at least two materials.
                MyRenderer.sharedMaterials[0].mainTexture = _PerfectTexture;
                MyRenderer.sharedMaterials[1].mainTexture = _PerfectTexture;
            }
            else if (style == ScoreIconStyle.Okay)
            {
                MyRenderer.sharedMaterials[0].mainTexture = _OkayTexture;
                MyRenderer.sharedMaterials[1].mainTexture = _OkayTexture;
            }
            else
            {
                MyRenderer.sharedMaterials[0].mainTexture = _FailTexture;
                MyRenderer.sharedMaterials[1].mainTexture = _FailTexture;
            }
        }

        // Restarts the flip from frame 0 even if it was already playing.
        MyAnimatior.Play("PageFlip", 0, 0);
    }

}
