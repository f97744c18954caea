/*
 * Holds a list of label strings; no logic.
 */
using System.Collections.Generic;
using UnityEngine;

public class WBLabels : MonoBehaviour
{
    public List<string> Labels;
}
