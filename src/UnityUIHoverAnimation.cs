/*
 * Plays an enter or leave animation on pointer hover once SetActive has been called. curAnimation
 * records the last chosen clip, so the same clip never plays twice in a row. SetActive and
 * SetInActive preset it so that the next hover starts with the enter clip.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UnityUIHoverAnimation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Animation Effect;

    public string EnterAnimation;

    public string LeaveAnimation;
    
    private string curAnimation;

    /// <summary>
    /// Hover events do nothing until SetActive is called.
    /// </summary>
    private bool active = false;
        
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Stores the name and plays the animation. A new animation is not
        // picked while the current one is still playing.
        if (active && !Effect.isPlaying && curAnimation != EnterAnimation)
        {
            curAnimation = EnterAnimation;
            Effect.Play(curAnimation);
        }
    }


    public void OnPointerExit(PointerEventData eventData)
    {
        if (active && !Effect.isPlaying && curAnimation != LeaveAnimation)
        {
            curAnimation = LeaveAnimation;
            Effect.Play(curAnimation);
        }
    }

    public void SetActive()
    {
        if (curAnimation != LeaveAnimation)
        {
            // Marking the leave clip as current makes the next pointer enter play the enter clip
            // and a stray exit play nothing.
            curAnimation = LeaveAnimation;
        }
        active = true;
    }

    public void SetInActive()
    {
        if (curAnimation != EnterAnimation)
        {
            curAnimation = EnterAnimation;
        }
        active = false;
    }
}
