/*
 * Pairs a skill id with the Image that shows its icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUISkillIcon : MonoBehaviour
{
	public int SkillId;
	public Image Sprite;
}
