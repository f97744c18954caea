/*
 * Each frame, shows or hides the body's shadow objects depending on the ground beneath it. Ground
 * ids of 0 or less count as visible; otherwise the terrain definition's IsShadowVisible decides,
 * and a missing definition hides them. The list is filled when MeshBakerFinished collects every
 * descendant on the Shadow layer. Through lastIsShadowVisible, objects are toggled only when
 * visibility changes.
 */
using System;
using System.Linq;
using TalGameCommon.Data.Map;
using UnityEngine;

public class BodyShadow : MonoBehaviour {
	public AssetTerrainDb AssetTerrainDb;

	private void Refresh()
	{
		try
		{
			if (MapCurrent.Instance != null && MapCurrent.Instance.Map != null)
			{
				var groundType = MapCurrent.Instance.GetGroundTypeAt(this.transform.position);
				var isVisible = true;

				if (groundType.GroundId > 0)
            	{
            		var groundDef = this.AssetTerrainDb.FindByGroundId(groundType.GroundId);
            		isVisible = groundDef != null && groundDef.IsShadowVisible;
            	}

            	if (this.lastIsShadowVisible != isVisible)
            	{
            		this.lastIsShadowVisible = isVisible;

            		if (isVisible)
            		{
            			Show();
            		}
            		else
            		{
            			Hide();
            		}
            	}
			}
		}
		catch (Exception ex)
		{
			// Exceptions are logged as warnings instead of being thrown, so the next frame tries
			// again.
			Debug.LogWarning(ex.Message);
		}
	}

	private void Update()
	{
		Refresh();
	}
	
	private System.Collections.Generic.List<GameObject> shadowObjects = new System.Collections.Generic.List<GameObject>();
	private bool lastIsShadowVisible = true;

	private void Show()
	{
		foreach (var item in this.shadowObjects)
		{
			item.SetActive(true);
		}
	}

	private void Hide()
	{
		foreach (var item in this.shadowObjects)
		{
			item.SetActive(false);
		}
	}

	private void MeshBakerFinished()
	{
		this.CollectShadowChilds();
	}

	private void CollectShadowChilds()
	{
		var shadowLayer = LayerMask.NameToLayer("Shadow");

		this.shadowObjects.Clear();
		this.shadowObjects.AddRange(gameObject.EnumChildsDeep().Where(it => it.layer == shadowLayer));
	}
}
