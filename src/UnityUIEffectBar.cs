/*
 * Shows active effects as icons in a positive bar and a negative bar. Both bars are rebuilt on
 * start, on enable, and whenever the bound effect data signals a rebuild. Each effect type gets
 * one icon showing the longest remaining time among its entries, and each bar holds at most
 * MaxEffectCount icons. Types without a matching sprite are left out, and a bar with no icons is
 * hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TalGameCommon.Data;



public class UnityUIEffectBar : MonoBehaviour {
	public UnityUIDataEffects DataEffects;
	public GameObject PositiveEffectBar;
	public GameObject NegativeEffectBar;
	public GameObject EffectPrefab;

	public Color PositiveColor = Color.green;
	public Color NegativeColor = Color.red;

	public int MaxEffectCount = 4;
				
	Dictionary<EffectType, UnityUIEffect> effectList;
	int currentPositiveEffectCount = 0;
	int currentNegativeEffectCount = 0;

	void Start () {
		Rebuild();
	}

	public void SetDataEffects(UnityUIDataEffects effects){
		OnSetDataEffects(effects);
	}

	void OnSetDataEffects(UnityUIDataEffects effects){
		// Unbinding first stops the old data from calling Rebuild after the swap.
		UnBind ();
		DataEffects = effects;
		Bind ();
	}

	void OnEnable () {
		Bind();
	}

	void Bind () {
		if (DataEffects == null)
			return;

		DataEffects.EvRebuid += Rebuild;
		Rebuild();
	}

	void OnDisable () {
		UnBind();
	}

	private void UnBind () {
		if (DataEffects == null)
			return;

		DataEffects.EvRebuid -= Rebuild;
	}

	void Rebuild () {
		if (DataEffects == null)
			return;

		if (UnityUISprites.Instance == null)
			return;

		// Earlier icons are handed back to the recycler before the bars are refilled.
		UKObjectRecycler.DepositAllChilds(PositiveEffectBar, true);
		UKObjectRecycler.DepositAllChilds(NegativeEffectBar, true);

		effectList = new Dictionary<EffectType, UnityUIEffect>();
		currentPositiveEffectCount = 0;
		currentNegativeEffectCount = 0;

		foreach (var item in DataEffects.Effects) {
			if (effectList.ContainsKey(item.Type)) {
				// Get the higher effect
				if (effectList[item.Type].timeout < (float)item.TimeUntil) {
					effectList[item.Type].SetCountDownTimeout((float)item.TimeUntil);
				}
			} else {

				string spriteName = UnityUIHelper.ConvertEffectToSpriteName(item.Type);
				if (UnityUISprites.Instance.HasSpriteByName(spriteName)) {

					bool isPositive = UnityUIHelper.IsEffectPositiv(item.Type);
					// Only show the first X effects
					if (isPositive) {
						// A type skipped because its bar is full is never added to effectList, so
						// its later entries are skipped the same way.
						if (currentPositiveEffectCount >= MaxEffectCount)
							continue;
						currentPositiveEffectCount++;
					} else {
						if (currentNegativeEffectCount >= MaxEffectCount)
							continue;
						currentNegativeEffectCount++;
					}

					// Create effect
					var obj = UKObjectRecycler.Instance.GetObject(EffectPrefab);
					UnityUIEffect effect = obj.GetComponent<UnityUIEffect>();
					obj.transform.SetParent(isPositive ? PositiveEffectBar.transform : NegativeEffectBar.transform);
					UnityUIHelper.ResetTransform(obj.transform);

					Sprite icon = UnityUISprites.Instance.GetByName(spriteName, null);
					UnityUIHelper.SetSprite(effect.Icon, icon);
					UnityUIHelper.SetColor(effect.Icon, isPositive ? PositiveColor : NegativeColor, 0.1f);
					effect.SetCountDownTimeout((float)item.TimeUntil);
					effectList.Add(item.Type, effect);
				}
			}

		}

		PositiveEffectBar.SetActive(currentPositiveEffectCount > 0);
		NegativeEffectBar.SetActive(currentNegativeEffectCount > 0);
	}
}
