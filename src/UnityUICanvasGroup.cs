/*
 * Show and Hide set alpha, interactivity and raycast blocking together, so a hidden group draws
 * nothing and takes no input.
 */
using UnityEngine;

/// <summary>
/// Makes a <see cref="CanvasGroup"/> show or hide.
/// </summary>

[RequireComponent(typeof(CanvasGroup))]
public class UnityUICanvasGroup : MonoBehaviour
{
    private CanvasGroup canvas;

    private void Awake()
    {
        canvas = GetComponent<CanvasGroup>();
    }

    public void Show()
    {
        canvas.alpha = 1f;
        canvas.interactable = true;
        canvas.blocksRaycasts = true;
    }

    public void Hide()
    {
        canvas.alpha = 0f;
        canvas.interactable = false;
        canvas.blocksRaycasts = false;
    }
}
