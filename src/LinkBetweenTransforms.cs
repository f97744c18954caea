/*
 * Base for components that draw a link between two transforms. Awake runs Setup then Hide.
 * LateUpdate shows the link and passes both offset world positions to SetPositions while both ends
 * exist and are active. OnDisable hides it.
 */
using UnityEngine;

public abstract class LinkBetweenTransforms : MonoBehaviour {
	public Vector3 FromOffset;
	public Vector3 ToOffset;
	public Transform From;
	public Transform To;

	protected abstract void Setup();
	protected abstract void Hide();
	protected abstract void SetPositions(Vector3 from, Vector3 to);
	protected abstract void Show();

	void Awake() {
		Setup();
		Hide();
	}

	void LateUpdate () {
		if (From == null || To == null) {
			return;
		}
		if (!From.gameObject.activeInHierarchy || !To.gameObject.activeInHierarchy) {
			return;
		}
		Show();
		Vector3 from = From.position + FromOffset;
		Vector3 to = To.position + ToOffset;

		SetPositions(from, to);
	}

	void OnDisable() {
		Hide();
	}

}
