/*
 * Toggles groups of labelled UI objects in response to three messenger events. Toggle 1, 2 and 3
 * map to the labels "ingame-ui", "ingame-hud" and "debug".
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnityUIShowHide : MonoBehaviour
{
    private void Start()
    {
        UKMessenger.AddListener("showhide.toggle.1", gameObject, delegate
        {
            Toggle("ingame-ui");
        });
        UKMessenger.AddListener("showhide.toggle.2", gameObject, delegate
        {
            Toggle("ingame-hud");
        });
        UKMessenger.AddListener("showhide.toggle.3", gameObject, delegate
        {
            Toggle("debug");
        });
    }

    /// <summary>
    /// Flips each matching object's own active flag separately, so group members that start out of
    /// step stay out of step.
    /// </summary>
    public void Toggle(string label)
    {
        List<UnityUIShowHideLabel> list = (from it in UKListedBehaviour<UnityUIShowHideLabel>.InstancesAll
                                        where it.Label == label
                                        select it).ToList();
        list.ForEach(delegate (UnityUIShowHideLabel it)
        {
            it.gameObject.SetActive(!it.gameObject.activeSelf);
        });
    }
}
