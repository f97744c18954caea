/*
 * Highlights one entity at a time. Mesh mode copies the target's shared mesh and transform onto
 * this object and its main texture onto SelectionRenderer's material. Object mode writes a
 * _Selection float on the target renderer's material. Show switches targets only when the entity
 * differs from the last one and calls Hide first. The glow timer restarts at maxGlow, and Update
 * lowers it toward minGlow.
 */
using TalGameCommon.Data;
using UnityEngine;

public class ObjectSelection : MonoBehaviour
{
	public float minGlow = 0.5f;
	public float maxGlow = 0.85f;
	public float timeFactor = 0.75f;
	public Material SelectionMaterial;
	public Renderer SelectionRenderer;
	private float timer;
	private EntityInfo lastEntity;


	private Transform objectSelection;
	private SelectionType objectSelectionType;
	void Awake()
	{
		// Works on a per-object copy, so setting mainTexture later leaves the SelectionMaterial
		// asset unchanged.
		SelectionRenderer.material = Instantiate<Material>(SelectionMaterial);
	}
	// Update is called once per frame
	void Update()
	{
		if (this.objectSelectionType != SelectionType.None)
		{
			// With maxGlow 0.85 and timeFactor 0.75, the timer is about 0.625 after 0.3 s. It
			// stops once it reaches minGlow or drops just below it.
			if (timer > minGlow)
			{
				timer -= Time.deltaTime * timeFactor;
			}
			
			if (this.objectSelectionType == SelectionType.Object && objectSelection != null)
			{
				// The value written is the timer squared, so 0.85 becomes 0.7225.
				objectSelection.GetComponent<Renderer>().material.SetFloat("_Selection", timer * timer);
			}
		}

	}

	public void Show(EntityInfo entity, SelectionType type)
	{
		// Repeated calls for the same entity are ignored, even when the type changes.
		if (this.lastEntity != entity)
		{
			if (type == SelectionType.Mesh)
			{
				Hide();
				CustomCursorSelectionObject otherselect = entity.GetComponent<CustomCursorSelectionObject>();
				if (otherselect != null && otherselect.SelectionObject != null)
				{
					this.objectSelection = otherselect.SelectionObject;
				}
				else
				{
					// Without a CustomCursorSelectionObject override, the target is the direct
					// child named "mesh".
					this.objectSelection = entity.transform.Find("mesh");
				}

				if (this.objectSelection != null)
				{
					// The target needs a MeshFilter, and its renderer needs a material with a main
					// texture.
					Mesh mesh = this.objectSelection.GetComponent<MeshFilter>().sharedMesh;
					this.GetComponent<MeshFilter>().sharedMesh = mesh;
					this.transform.position = this.objectSelection.transform.position;
					this.transform.rotation = this.objectSelection.transform.rotation;
					this.transform.localScale = this.objectSelection.transform.localScale;

					this.SelectionRenderer.material.mainTexture = this.objectSelection.GetComponent<Renderer>().sharedMaterial.mainTexture;
				}

			}

			else if (type == SelectionType.Object)
			{
				// The previous selection is cleared first so its highlight does not persist.
				Hide();
				if(entity.gameObject != null)
				{
					// Prefers a descendant named "Renderer", then falls back to the first Renderer
					// anywhere in the children.
					var GO = entity.gameObject.FindChildByNameDeep("Renderer");
					if (GO !=  null)
						objectSelection = GO.transform;
					else
					{
						var firstrenderer = entity.gameObject.GetComponentInChildren<Renderer>();
						objectSelection = firstrenderer != null ? firstrenderer.transform : null;
					}
				}
				
				
			}
			
			// Every new selection restarts the glow at its brightest value.
			this.timer = maxGlow;
			
			this.objectSelectionType = type;
			this.lastEntity = entity;


		}
	}

	public void Hide()
	{
		// Does nothing when nothing is selected.
		if (this.objectSelectionType != SelectionType.None)
		{
			if (this.objectSelectionType == SelectionType.Mesh)
			{
				this.GetComponent<MeshFilter>().sharedMesh = null;
			}

			else if (this.objectSelectionType == SelectionType.Object)
			{
				if (this.objectSelection != null)
				{
					// Setting the value to 0 removes the highlight from the target's material.
					this.objectSelection.GetComponent<Renderer>().material.SetFloat("_Selection", 0);
				}
			}

			this.objectSelection = null;
			this.lastEntity = null;

			this.objectSelectionType = SelectionType.None;
		}
	}
}
