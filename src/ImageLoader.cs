/*
 * Shows a sprite, fetched by name or URL, on this object's Image. It displays Loading until the
 * lookup finishes and Failed if the lookup fails.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageLoader : MonoBehaviour
{
	public Sprite Loading;

	public Sprite Failed;

	private Image image;

	private string currentSpriteNameOrUrl;

	private void Awake()
	{
		image = GetComponent<Image>();
	}

	public void SetSprite(string spriteNameOrUrl, Dictionary<string, string> headers = null)
	{
		// Passing the current name or URL again does nothing, so no new request starts.
		if (currentSpriteNameOrUrl != spriteNameOrUrl)
		{
			UnityUISprites instance = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance;
			currentSpriteNameOrUrl = spriteNameOrUrl;
			if (image == null)
			{
				image = GetComponent<Image>();
			}
			image.sprite = Loading;
			instance.GetByUrlOrName(spriteNameOrUrl, headers).Done(delegate(Sprite s)
			{
				// Drops a result that arrives after a newer SetSprite call or after the Image was
				// destroyed, so an older, slow request cannot overwrite a newer sprite.
				if (!(currentSpriteNameOrUrl != spriteNameOrUrl) && !(image == null))
				{
					image.sprite = s;
				}
			}).Fail(delegate
			{
				if (!(currentSpriteNameOrUrl != spriteNameOrUrl) && !(image == null))
				{
					image.sprite = Failed;
				}
			});
		}
	}
}
