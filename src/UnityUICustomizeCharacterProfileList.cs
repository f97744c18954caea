/*
 * Table of layered profile images. Each entry sets an image by URL or name, a tint, and a
 * rectangle given by position and size; rows are equal when every field matches.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UnityUICustomizeCharacterProfileList : UnityUITable<UnityUICustomizeCharacterProfileList.Entry> {
	public struct Entry {
		public string Id;
		public string Image;
		public Color Color;
		public float X;
		public float Y;
		public float Width;
		public float Height;
	}

	protected override void SetContent(int idx, Entry entry, GameObject contentEntry) {
		var probileImage = contentEntry.GetComponent<UnityUICustomizeCharacterProfileListItem>().ProfileImage;

		UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.SetImageByUrlOrName(entry.Image, probileImage, null);
		probileImage.color = entry.Color;
		// Y is negated so that entries give a downward offset from the anchor, e.g. Y 20 places
		// the image at -20.
		probileImage.rectTransform.anchoredPosition = new Vector2(entry.X, -entry.Y);
		probileImage.rectTransform.sizeDelta = new Vector2(entry.Width, entry.Height);
	}

	protected override bool IsContentEntryEqual(Entry a, Entry b) {
		return a.Equals(b);
	}
}
