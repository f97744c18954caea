/*
 * Chooses which named cursor the sibling SetMouseCursor shows. A non-empty UI cursor wins while
 * the pointer is over UI; next comes the override cursor, if override mode is on and it is
 * non-empty; otherwise the base cursor is used. Each setter stores its value and calls Refresh at
 * once. Update re-checks every frame only while a UI cursor is set, because hovering UI changes
 * without any setter call.
 */
using PrilaRia;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(SetMouseCursor))]
public class SetMouseCursorPrio : UKUnitySingletonManuallyCreated<SetMouseCursorPrio> {
	public string BaseCursor;
	public string OverrideCursor;
	public bool IsOverride = false;
	public string UICursor = null;
	
	SetMouseCursor mouseCursor;

	/// <summary>
	/// Unlike Refresh, this returns OverrideCursor in override mode even when it is null or empty.
	/// </summary>
	public string cursor {
		get { 
			if (false == IsOverride) return BaseCursor;
			return OverrideCursor;
		}
	}
	
	protected override void Awake () {
		base.Awake();
		this.mouseCursor = GetComponent<SetMouseCursor>();
	}

	void Start () {
		UKMessenger.AddListener(
			"state.leave",
			gameObject,
			new UKCallback<GameState>(
				(gameState) => {
					// Leaving the in-game state drops override mode and its cursor without calling
					// Refresh.
					if (gameState == GameState.InGame) {
						IsOverride = false;
						OverrideCursor = null;
					}
				}
			)
		);
	}
	
	public void SetBaseCursor(string cursor) {
		this.BaseCursor = cursor;

		this.Refresh();
	}

	public void SetOverrideCursor(string cursor) {
		this.OverrideCursor = cursor;
		
		this.Refresh();
	}

	public void SetOverrideMode(bool mode) {
		this.IsOverride = mode;
		
		this.Refresh();
	}

	void Refresh() {
		bool isPointerOverUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
		
		var cursorName = this.BaseCursor;
		if (this.IsOverride && !string.IsNullOrEmpty(this.OverrideCursor)) {
			cursorName = this.OverrideCursor;
		}

		if (!string.IsNullOrEmpty(UICursor) && isPointerOverUI) {
			cursorName = UICursor;
		}
		
		this.mouseCursor.SetCursorTo(cursorName);
	}

	void Update() {
		if (!string.IsNullOrEmpty(UICursor)) {
			Refresh();
		}
	}
}
