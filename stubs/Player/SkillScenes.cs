// Part of the start (stubs/Player): the in-game scene's skill windows, built as the scene holds
// them: the skills window's manager (K), the level-up announcement, and the window contents that
// it and the item containers' window manager build: the skills with their details and cast mode
// buttons, the ability trainer's skill loadout, the skill library and the skill trainer (blank art).
using System.Collections.Generic;
using TalGameCommon.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// The skills window's manager in the in-game interface, and the announcement of a level up
        /// with the skill slots and points it brought (hidden until one comes).
        /// </summary>
        public static void SkillWindows(Transform ui)
        {
            var skills = Script(Obj("SkillsWindowManager", ui), "SkillsWindowManager");
            Set(skills, "LangAbilityInformation", "INGAME_UI.ABILITY_INFORMATION");
            Set(skills, "LangHelp", "HELP.SKILLS");
            var levelUp = Obj("LevelUp", ui);
            var announcement = Script(levelUp, "UnityUILevelUp");
            Set(announcement, "Canvas", levelUp.AddComponent<CanvasGroup>());
            Set(announcement, "ButtonCanvas", Btn("Close", levelUp.transform).gameObject.AddComponent<CanvasGroup>());
            Set(announcement, "Background", Obj("Background", levelUp.transform).AddComponent<Image>());
            foreach (var text in new[] { "Level", "Rank", "Gain" })
            {
                Set(announcement, text, Label(text, levelUp.transform));
            }
            Set(announcement, "FadeIn", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f)));
            Set(announcement, "FadeOut", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f)));
            Set(announcement, "FadeColor", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            Set(announcement, "FlashColor", Color.white);
            OnClick(levelUp.GetComponentInChildren<Button>(), announcement, "Hide");
        }

        /// <summary>
        /// Adds the skill windows' templates to UnityUITemplates (when it is in the build).
        /// </summary>
        public static void AddSkillTemplates(Component templates)
        {
            if (templates != null)
            {
                ((UnityUITemplates)templates).Templates.AddRange(SkillTemplates());
            }
        }

        /// <summary>
        /// The contents of the skills window ("Skills") and of the skill containers' windows
        /// ("SkillLoadout", "SkillLibrary", "SkillTrainer").
        /// </summary>
        public static List<GameObject> SkillTemplates()
        {
            var templates = new List<GameObject>();

            // a skill's details, with the button that switches its cast mode
            var detail = Prefab("SkillDetails");
            var image = Obj("Icon", detail.transform).AddComponent<Image>();
            var icon = Set(Script(detail, "UnityUISkillIcon"), "Sprite", image);
            var castMode = Btn("CastMode", detail.transform);
            Filled(castMode.gameObject, "UnityUICastModeButton", "TextCastMode", Obj("Mode", castMode.transform).AddComponent<Text>(), "ImageCastMode", castMode.gameObject.AddComponent<Image>());
            Filled(detail, "UnityUISkillDetails", "Icon", image, "SkillIcon", icon);
            Filled(Content("Skills", templates), "UnityUISkills", "SkillDetailsTemplate", detail);

            // the table of skills: a row each, draggable onto the bar, learned or forgotten
            var entry = Prefab("SkillEntry");
            var entryIcon = Obj("Icon", entry.transform);
            Filled(entry, "UnityUISkillLibraryEntry", "Icon", entryIcon.AddComponent<Image>(), "DragIcon", Script(entryIcon, "UnityUIDragable"), "Tooltip", Script(entry, "UnityUITooltipStatic"));
            var table = Prefab("SkillTable");
            Filled(table, "UnityUISkillTable", "ContentRect", Obj("Content", table.transform).GetComponent<RectTransform>(), "ContentTemplate", entry);

            // the loadout: a slot of the bar each (a drop target, its points set with + and -),
            // the staff and cloth skills, the counts of the classes, Apply and Reset
            var slot = Prefab("SkillInBelt");
            var sprite = Obj("Sprite", slot.transform).AddComponent<Image>();
            var inBelt = Filled(slot, "UnityUISkillLoadoutSkillInBelt", "Drag", Script(slot, "UnityUIDragable"), "DropArea", Script(slot, "UnityUISkillBeltDropArea"), "ImageSkill", sprite);
            OnClick(Part<Button>(inBelt, "ButtonAdd"), inBelt, "Up");
            OnClick(Part<Button>(inBelt, "ButtonSub"), inBelt, "Down");
            var loadoutGo = Content("SkillLoadout", templates);
            var classes = new List<UnityUISkillLoadout.ClassElementType>
            {
                new UnityUISkillLoadout.ClassElementType { Family = SkillFamily.WEAPON, Weapon = WeaponType.staff, Texts = new List<TextMeshProUGUI> { Label("Staff", loadoutGo.transform) }, ClassSelection = Obj("StaffSelected", loadoutGo.transform) },
                new UnityUISkillLoadout.ClassElementType { Family = SkillFamily.ARMOR, Armor = ArmorType.cloth, Texts = new List<TextMeshProUGUI> { Label("Cloth", loadoutGo.transform) }, ClassSelection = Obj("ClothSelected", loadoutGo.transform) },
            };
            var loadout = Filled(loadoutGo, "UnityUISkillLoadout", "SkillTableTemplate", table, "KnownSkillInBeltTemplate", slot, "ClassElements", classes);
            OnClick(Part<Button>(loadout, "ButtonApply"), loadout, "ClickApply");
            OnClick(Btn("Reset", loadoutGo.transform), loadout, "ClickReset");

            // the library: its patterns (Learn), the counts and the known skills (Forget)
            var pattern = Prefab("Pattern");
            var item = Set(Script(pattern, "UnityUIItem"), "LabelName", Label("Name", pattern.transform));
            Set(item, "LabelStack", Obj("Stack", pattern.transform).AddComponent<Text>());
            OnClick(Btn("Learn", pattern.transform), Script(pattern, "UnityUIItemSendToParentButton"), "OnExecute");
            var libraryGo = Content("SkillLibrary", templates);
            var patternsGo = Obj("Patterns", libraryGo.transform);
            var patterns = Set(Set(Script(patternsGo, "UnityUIItemList"), "ItemTemplate", pattern), "PanelContent", Obj("Items", patternsGo.transform));
            Set(Script(patternsGo, "UnityUIItemListWhereType"), "WhereAnyOfType", new List<string> { "pattern" });
            var library = Filled(libraryGo, "UnityUISkillLibrary", "Patterns", patterns, "SkillTableTemplate", table);
            foreach (var text in new[] { "TextLearned", "TextArmor", "TextArmorPoints", "TextWeapon", "TextWeaponPoints", "TextCapacity" })
            {
                Set(library, text, Obj(text, libraryGo.transform).AddComponent<Text>());
            }

            // the trainer: a row per skill with its points (+ and -), the totals, Save and Cancel
            var row = Prefab("TrainerSkill");
            var details = Filled(row, "UnityUISkillTrainerDetails");
            foreach (var text in new[] { "LabelPoints", "LabelName", "LabelDescription" })
            {
                Set(details, text, Obj(text, row.transform).AddComponent<Text>());
            }
            OnClick(Part<Button>(details, "ButtonAdd"), details, "OnAddPoint");
            OnClick(Part<Button>(details, "ButtonRemove"), details, "OnRemovePoint");
            var trainerGo = Content("SkillTrainer", templates);
            var trainer = Filled(trainerGo, "UnityUISkillTrainer", "SkillTrainerDetailsTemplate", row);
            foreach (var text in new[] { "LabelCharacterLevel", "LabelSkillPoints", "LabelSkillCount", "LabelAttention" })
            {
                Set(trainer, text, Obj(text, trainerGo.transform).AddComponent<Text>());
            }
            OnClick(Part<Button>(trainer, "ButtonSave"), trainer, "OnButtonSave");
            OnClick(Btn("Cancel", trainerGo.transform), trainer, "OnButtonCancel");
            return templates;
        }

        /// <summary>
        /// A prefab with a RectTransform (a row or part of a window).
        /// </summary>
        private static GameObject Prefab(string name)
        {
            var go = GameObject.MakePrefab(Obj(name));
            go.AddComponent<RectTransform>();
            return go;
        }

        /// <summary>
        /// A window content named name, with its UnityUIProperties.
        /// </summary>
        private static GameObject Content(string name, List<GameObject> templates)
        {
            var go = Prefab(name);
            Script(go, "UnityUIProperties");
            templates.Add(go);
            return go;
        }

        /// <summary>
        /// The script on go with the given field values (name, value, ...) and a part for each UI
        /// reference it leaves empty.
        /// </summary>
        private static Component Filled(GameObject go, string script, params object[] fields)
        {
            var component = Script(go, script);
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                Set(component, (string)fields[i], fields[i + 1]);
            }
            return component != null ? Parts(component, go.transform) : null;
        }
    }
}
