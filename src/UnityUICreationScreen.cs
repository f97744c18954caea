/*
 * Singleton that holds the weapon and armor types picked on the creation screen. Each
 * parameterless Select method overwrites one of the two fields with a fixed enum value, so the
 * last choice of each kind wins.
 */
using TalGameCommon.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UnityUICreationScreen : UKUnitySingletonManuallyCreated<UnityUICreationScreen>
{
    /// <summary>
    /// Until a Select method is called, both fields keep their enum default or the value stored on
    /// the component.
    /// </summary>
    public WeaponType Weapon;
    public ArmorType Armor;

    public void ShowCreationScreen()
    {
    }

    public void HideCreationScreen()
    {
    }

    public void SelectWeaponScythe()
    {
        Weapon = WeaponType.scythe;
    }

    public void SelectWeaponStaff()
    {
        Weapon = WeaponType.staff;
    }

    public void SelectWeaponBow()
    {
        Weapon = WeaponType.bow;
    }

    public void SelectWeaponTotem()
    {
        Weapon = WeaponType.totem;
    }

    public void SelectArmorRobe()
    {
        Armor = ArmorType.robe;
    }

    public void SelectArmorLeather()
    {
        Armor = ArmorType.leather;
    }

    public void SelectArmorSplint()
    {
        Armor = ArmorType.splint;
    }

    public void SelectArmorCloth()
    {
        Armor = ArmorType.cloth;
    }
}
