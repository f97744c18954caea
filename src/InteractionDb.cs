using System;
using TalGameCommon.Data;
using UnityEngine;

/// <summary>
/// The cursor and the hover tooltip for each kind of interaction with an entity
/// (InteractionToCursor, UnityUIHoverCursor, UnityUICursorText), one entry per interaction type.
/// </summary>
public class InteractionDb : MonoBehaviour
{
	[Serializable]
	public class InteractionDbEntry
	{
		public InteractionType Interaction;
		/// <summary>
		/// The name of the cursor handed to SetMouseCursorPrio; null keeps the default cursor.
		/// </summary>
		public string Cursor;
		/// <summary>
		/// Translation key of the hover text; {0} is replaced by the USE key.
		/// </summary>
		public string Tooltip;
	}

	public InteractionDbEntry[] Entries;

	/// <summary>
	/// Returns the first entry for this interaction type, or null if there is none.
	/// </summary>
	public InteractionDbEntry FindEntry(InteractionType interaction)
	{
		if (Entries == null) return null;
		foreach (InteractionDbEntry e in Entries)
		{
			if (e.Interaction == interaction) return e;
		}
		return null;
	}
}
