/*
 * Browses a hierarchical data tree served by DataAdminTreeService as nested UI rows.
 * UnityUITreeRoot holds the current root path, loads its direct children as UnityUITreeNode rows,
 * and publishes a highlight string that every node observes to recolour its name. Each node can
 * fetch or write the value at its path, and can expand its own children on demand by instantiating
 * the root's PrefabNode. The root path is saved to PlayerPrefs on destroy and restored on start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using TalGameCommon.Utils;
using System.Security.Cryptography;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.IO;
using U3D.KVO;
using PrilaRia;
using TalGame.Common;
using TalGameCommon.Game.Helpers;

public class UnityUITreeNode : MonoBehaviour {
    public string Path;

    public Text Name;
    public Button ToggleChilds;

    public Color ColorNormal = Color.black;
    public Color ColorHighlighted = UnityEngine.Color.magenta;

    public InputField Value;
    public Button SetValue;
    public Button GetValue;

    public Transform ChildsRoot;

    public UnityUITreeRoot TreeRoot;

    /// <summary>
    /// Expanding a node stops adding rows at this count, and any further entries the service
    /// returns are ignored.
    /// </summary>
    public const int ChildLimit = 300;

    List<UnityUITreeNode> childs = new List<UnityUITreeNode>();

    bool isChildsOpen = false;

    /// <summary>
    /// Makes this node's path the new tree root, which rebuilds the root's whole listing through
    /// Reload.
    /// </summary>
    public void RootTreeToThisPath() {
        TreeRoot.ResetPathTo(Path);
    }

    void Start() {        
        // The observer is scoped to this gameObject, and the direct call after it applies a
        // highlight that was set before this node existed.
        TreeRoot.Highlight.RegisterObserverScoped(gameObject, (highlight) => {
            RefreshHighlight(highlight);   
        });

        RefreshHighlight(TreeRoot.Highlight.@get);
    }

    void RefreshHighlight(string highlight) {
        // An empty filter clears the highlight; otherwise the name is matched loosely against the
        // filter text.
        bool highlighted = !string.IsNullOrEmpty(highlight) && StringUtil.MatchesLoose(Name.text, highlight);

        if (highlighted) {
            Name.color = ColorHighlighted;
        } else {
            Name.color = ColorNormal;
        }        
    }

    public void OnSetValue() {
        // The literal <null> that Readable shows for a null value maps back to null, so a fetched
        // null is written back as null.
        string value = (Value.text != "<null>" ? Value.text: null);
        DataAdminTreeService.SetValueAt(Path, value, () => {
        });
    }

    string Readable(string s) {
        return s != null ? s : "<null>";
    }

    public void OnGetValue() {
        // The reply can arrive after the input field is gone, so it is checked before its text is
        // written.
        DataAdminTreeService.GetValueAt(Path, (val) => {
            if (Value != null && Value.gameObject != null) {
                Value.text = Readable(val);
            }            
        });
    }

    void RemoveAllChilds() {
        // Always removes from the front; entries already destroyed elsewhere are simply dropped
        // from the list.
        while (childs.Count > 0) {
            if (childs[0] != null) {
                GameObject.Destroy(childs[0].gameObject);
            }

            childs.RemoveAt(0);
        }
    }

    public void OnToggleChilds() {
        if (isChildsOpen) {            
            RemoveAllChilds();

            ToggleChilds.transform.Find("Text").GetComponent<Text>().text = ">";
            isChildsOpen = false;
        } else {
            DataAdminTreeService.GetChildsAt(Path, (List<UKTuple<string, string>> l) => {
                if (this == null) {
                    return; // deleted since
                }
                
                // Clears rows before filling, so two toggles sent before any reply arrives do not
                // leave duplicate children.
                RemoveAllChilds();

                if (l != null) {
                    foreach (UKTuple<string, string> pair in l) {
                        UnityUITreeNode node = GameObject.Instantiate(TreeRoot.PrefabNode);
                        GameObject nodeGo = node.gameObject;                    

                        node.TreeRoot = TreeRoot;
                        // pair.a is the display name and pair.b the child's path.
                        node.Name.text = Readable(pair.a);
                        node.Path = pair.b;

                        nodeGo.transform.SetParent(ChildsRoot);

                        childs.Add(node);

                        // Checked after each add, so a list of 500 entries yields exactly 300
                        // rows.
                        if (childs.Count >= ChildLimit) {
                            break;
                        }
                    }   
                }

                ToggleChilds.transform.Find("Text").GetComponent<Text>().text = "v";
                isChildsOpen = true;
            }, 1000);
        }
    }
}


public class UnityUITreeRoot : MonoBehaviour {
    public string Path;

    public UnityUITreeNode PrefabNode;

    public Text TextRoot;
    public InputField InputFieldRoot;

    public InputField InputFieldHighlight;

    private ValueObserving<string> highlight = new ValueObserving<string>();
    /// <summary>
    /// Read-only view for the nodes; only Update writes the backing value.
    /// </summary>
    public ReadOnlyValueObserving<string> Highlight {
        get {
            return highlight;
        }
    }

    List<UnityUITreeNode> childs = new List<UnityUITreeNode>();

    public void ResetPathTo(string path) {
        Path = path;

        Reload();
    }

    public void ResetPathToInputField() {
        if (InputFieldRoot != null) {
            ResetPathTo(InputFieldRoot.text);
        }
    }

    public void ResetPathToUp() {
        // The root has no parent, so going up from it stays at /.
        if (Path == "/") {
            ResetPathToRoot();
            return;
        }

        // Drops the last path segment: for example, /a/b splits into "", a and b, and joining the
        // first two gives /a.
        List<string> normalized = Path.Split('/').ToList();
        normalized.RemoveAt(normalized.Count - 1);

        string upPath = String.Join("/", normalized.ToArray());

        ResetPathTo(upPath);
    }

    public void ResetPathToRoot() {
        ResetPathTo("/");
    }

    void Update() {
        // Sets the value only when the field text differs, so the highlight is not reassigned
        // every frame.
        if (InputFieldHighlight != null && highlight.@get != InputFieldHighlight.text) {
            highlight.@set = InputFieldHighlight.text;
        }
    }

    void Reload() {
        if (TextRoot != null) {
            TextRoot.text = Path;
        }

        if (InputFieldRoot != null) {
            InputFieldRoot.text = Path;
        }

        DataAdminTreeService.GetChildsAt(Path, (List<UKTuple<string, string>> l) => {
            // Unlike node expansion, the root listing has no ChildLimit cap and shows names
            // without Readable.
            while (childs.Count > 0) {
                GameObject.Destroy(childs[0].gameObject);
                childs.RemoveAt(0);
            }

            if (l != null) {
                foreach (UKTuple<string, string> pair in l) {
                    UnityUITreeNode node = GameObject.Instantiate(PrefabNode);
                    GameObject nodeGo = node.gameObject;                    

                    node.TreeRoot = this;
                    node.Name.text = pair.a;
                    node.Path = pair.b;

                    nodeGo.transform.SetParent(this.transform);

                    childs.Add(node);
                }   
            }            
        }, 1000);
    }

    public void GetAllValues() {
        // Sends a submit event to every descendant Button whose object is named ButtonGet.
        PointerEventData eventData = new PointerEventData(EventSystem.current);

        foreach (GameObject childGo in gameObject.EnumChildsDeep()) {
            Button b = childGo != null ? childGo.GetComponent<Button>() : null;

            if (b != null) {
                if (childGo.name == "ButtonGet") {
                    ExecuteEvents.Execute(childGo, eventData, ExecuteEvents.submitHandler);
                }
            }
        }
    }

    void Start() {
        // Restores the root path that OnDestroy saved under the same key.
        if (PlayerPrefs.HasKey("AdminTreeTree")) {
            Path = PlayerPrefs.GetString("AdminTreeTree");
        }

        // Loads only if no rows exist yet.
        if (childs.Count == 0) {
            Reload();
        }
    }

    void OnDestroy() {
        PlayerPrefs.SetString("AdminTreeTree", Path);
    }
}
