/*
 * Gives popups shared enter and exit tweens on a CanvasGroup and the transform, using DOTween.
 * Begin looks up the CanvasGroup and animates in. Dismiss either destroys the object at once or
 * runs AnimateOut, which destroys it when the tween that owns the exit ends. Subclasses do their
 * own setup before calling base.Begin, and may override DestroyOnFadeOut to change what the end of
 * an exit does.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractPopup : AbstractOverlay
{	
	private const float START_HEIGHT = -200f;

	private const float FADE_SPEED = 0.15f;
	private const float ANIMATE_SPEED = 0.2f;
	
	[SerializeField] protected CanvasGroup _canvasGroup;
	
	public override void Begin( OverlayInfo info, PopupAnim anim = PopupAnim.Fade )
	{
		_canvasGroup = GetComponent<CanvasGroup>();
		
		// With None the popup shows at once; VerticalMoveFade fades over 0.2 s and Fade over 0.15
		// s.
		if (anim != PopupAnim.None)
		{
			AnimateIn(anim, (anim == PopupAnim.VerticalMoveFade) ? ANIMATE_SPEED : FADE_SPEED, 0f);
		}
	}

	public override void Dismiss( PopupAnim anim = PopupAnim.Fade )
	{
		if (anim != PopupAnim.None)
		{
			AnimateOut(anim);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	protected void AnimateIn(PopupAnim anim, float fadeSpeed, float delay)
	{
		if (anim == PopupAnim.Fade || anim == PopupAnim.VerticalMoveFade)
		{
			if (_canvasGroup != null)
			{
				// Killing running tweens first stops a half-done exit fade from fighting this one.
				// SetUpdate(true) runs the tween on unscaled time, so it still plays while
				// Time.timeScale is 0.
				_canvasGroup.DOKill();
				_canvasGroup.alpha = 0f;
				_canvasGroup.DOFade(1f, fadeSpeed).SetEase(Ease.OutSine).SetDelay(delay).SetUpdate(true);
			}
		}
		
		if (anim == PopupAnim.VerticalMoveFade)
		{
			transform.DOKill();
			transform.localPosition = new Vector3(0f, START_HEIGHT, 0f);
			transform.DOLocalMoveY(0f, ANIMATE_SPEED ).SetEase(Ease.OutSine).SetDelay(delay).SetUpdate(true);
		}
	}

	protected void AnimateOut( PopupAnim anim, bool destroy = true )
	{
		// Set once some tween will destroy the popup, so the last check doesn't destroy it early.
		// With a CanvasGroup, Fade waits 0.1 s and then fades for 0.15 s, so destruction comes
		// after 0.25 s.
		bool noneLeft = false;
		
		if (anim == PopupAnim.VerticalMoveFade)
		{
			transform.DOKill();
			transform.DOLocalMoveY(START_HEIGHT, ANIMATE_SPEED).SetEase(Ease.OutSine).SetUpdate(true).OnComplete(() => 
			{
				if (destroy)
				{
					DestroyOnFadeOut();
				}
			});
			
			noneLeft = true;
		}

		if (anim == PopupAnim.Fade || anim == PopupAnim.VerticalMoveFade)
		{
			if (_canvasGroup != null)
			{
				_canvasGroup.DOKill();
				if (!noneLeft)
				{
                    _canvasGroup.DOFade(0f, FADE_SPEED).SetEase(Ease.OutSine).SetDelay(anim == PopupAnim.VerticalMoveFade ? 0f : 0.1f).SetUpdate(true).OnComplete(() => 
                    {
                        if (destroy)
                        {
                            DestroyOnFadeOut();
                        }
                    });
				}
				else
				{
                    _canvasGroup.DOFade(0f, FADE_SPEED).SetEase(Ease.OutSine).SetDelay(anim == PopupAnim.VerticalMoveFade ? 0f : 0.1f).SetUpdate(true);
				}
				noneLeft = true;
			}
		}

        if(anim == PopupAnim.Delay)
        {
            noneLeft = true;

            DOTween.Sequence().AppendInterval(0.3f).AppendCallback(() =>
            {
                if(destroy)
				{
                    DestroyOnFadeOut();
				}
            }).Play();
        }

        if(!noneLeft && destroy)
		{
			DestroyOnFadeOut();
		}
	}

    protected virtual void DestroyOnFadeOut()
    {
        Destroy(gameObject);
    }
}
