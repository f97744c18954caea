/*
 * Tracks which cells of a grid laid over the current map the player has uncovered, draws them into
 * one Alpha8 texture shared by the minimap and world map images, and stores them under the
 * character's unique server id. Each Update first rebuilds the grid and texture through ChangeFoW
 * when Global.MinimapSprite changes, then turns the player's world x/z into a cell. When the
 * player enters a new cell, the cells around it are revealed, and the texture is applied and
 * saved. mapData, texWidth and texHeight are shared by every method, so the grid must be sized and
 * loaded before any reveal or lookup.
 */
using TalGameCommon.Data;
using UnityEngine;
using UnityEngine.UI;


public class UnityUIFoW : MonoBehaviour
{
    /// <summary>
    /// World units per fog cell. For example, a map 512 units wide with a value of 16 gives 32
    /// texture columns.
    /// </summary>
    public int Resolution = 16;
    public Color FogColor = new Color(0f, 0f, 0f, 1f);
    public Color NoFogColor = new Color(0f, 0f, 0f, 0f);
    public RawImage FoWMinimapImage;
    public RawImage FoWWorldmapImage;

    public UnityUIDataGlobal Global;
    public UnityUIDataCharacter Player;
    /// <summary>
    /// True only during the frame in which newly revealed cells were applied; Update clears it at
    /// its start.
    /// </summary>
    public bool HasChanged;
    public string ResetFogMessage;
    public string HideFogMessage;

    /// <summary>
    /// Because this starts empty, the first differing MinimapSprite value triggers a rebuild.
    /// </summary>
    private string oldMap = "";
    private Texture2D tex;
    private int texWidth;
    private int texHeight;
    private Vector2 oldPosition;
    /// <summary>
    /// Row-major grid indexed as y * texWidth + x, where true means the cell is revealed.
    /// </summary>
    private bool[] mapData;
    private int playerX;
    private int playerY;
    private int oldPlayerX;
    private int oldPlayerY;
    private bool isDirty;

    private void Start()
    {
        if (!string.IsNullOrEmpty(ResetFogMessage))
        {
            // One shared message name carries many texts, and only an exact match with
            // ResetFogMessage covers the map again.
            UKMessenger.AddListener<string>("client_custom", gameObject, delegate (string text) 
            {
                if (text == ResetFogMessage)
                {
                    ResetFog();
                }                
            });
        }

        // DevTools management
        if (UKUnitySingletonManuallyCreated<DevTools>.Instance != null)
        {
            // The toggle's flag goes straight to SetFog, where true reveals the whole map.
            UKUnitySingletonManuallyCreated<DevTools>.Instance.RegisterToggle("HideFow", false, gameObject,
                delegate (bool isHide) 
                {
                    SetFog(isHide);
                }
            );
        }
    }

    private void Update()
    {
        this.HasChanged = false;
        var currentMap = this.Global.MinimapSprite;
        if (oldMap != currentMap)
        {
            oldMap = currentMap;
            ChangeFoW();
        }

        // check the fow muck
        if (!string.IsNullOrEmpty(oldMap) && Player.InGameCharacterTransform)
        {
            // World z is used as the texture's y axis. FloorToInt maps, for example, x = 40 with
            // Resolution 16 to cell 2.
            playerX = Mathf.FloorToInt(Player.InGameCharacterTransform.position.x / Resolution);
            playerY = Mathf.FloorToInt(Player.InGameCharacterTransform.position.z / Resolution);

            if (playerX != oldPlayerX || playerY != oldPlayerY)
            {
                oldPlayerX = playerX;
                oldPlayerY = playerY;


                // Reveals a 5x5 square centred on the player's cell.
                for (int x = -2; x <= 2; ++x)
                {
                    for (int y = -2; y <= 2; ++y)
                    {
                        // Clamping folds cells beyond the map edge onto the edge cells, so the
                        // index always stays inside the grid.
                        var cx = Mathf.Clamp(this.playerX + x, 0, this.texWidth - 1);
                        var cy = Mathf.Clamp(this.playerY + y, 0, this.texHeight - 1);
                        var index = (cy * this.texWidth) + cx;
                        // Skips the four corners, where |x|+|y| is 4 (for example (2,2)), which
                        // leaves 21 cells. Skipping cells that are already revealed means isDirty
                        // is set only on a real change.
                        if(!this.mapData[index] && (Mathf.Abs(x) + Mathf.Abs(y)!=4))
                        {
                            this.mapData[index] = true;
                            this.isDirty = true;
                            this.tex.SetPixel(cx, cy, this.NoFogColor);
                        }
                    }
                }
            }

            // ChangeFoW also sets isDirty, so a map change applies and saves once even if no cell
            // was revealed.
            if(this.isDirty)
            {
                this.isDirty = false;
                this.HasChanged = true;
                this.tex.Apply();
                this.SaveFoW();
            }
        }
    }

    /// <summary>
    /// Rewrites every pixel from mapData, and any cell with no entry stays fogged. Only alpha is
    /// kept, because the texture is Alpha8.
    /// </summary>
    public void RefreshFoW()
    {
        for (int y = 0; y < texHeight; ++y)
        {
            for (int x = 0; x < texWidth; ++x)
            {
                var color = FogColor;
                int data = (y * texWidth) + x;
                if (mapData != null && data >= 0 && data < mapData.Length && mapData[data])
                {
                    color = NoFogColor;
                }
                tex.SetPixel(x, y, color);
            }
        }
        this.tex.Apply();
    }

    public void ChangeFoW()
    {
        // Sizes round to the nearest cell, so 500 / 16 = 31.25 becomes 31 columns.
        texWidth = Mathf.RoundToInt(Global.MapBoundsInWorldSpace.width / Resolution);
        texHeight = Mathf.RoundToInt(Global.MapBoundsInWorldSpace.height / Resolution);

        tex = new Texture2D(texWidth, texHeight, TextureFormat.Alpha8, false, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;

        // Loading must come before RefreshFoW, which reads mapData.
        this.LoadFoW();
        this.RefreshFoW();

        FoWMinimapImage.texture = this.tex;
        FoWWorldmapImage.texture = this.tex;


        this.isDirty = true;
        Debug.Log(Global.MapBoundsInGameSpace);
        Debug.Log(Global.MapBoundsInWorldSpace);
    }

    /// <summary>
    /// Returns true when the cell holding the point is marked in mapData, which is the revealed
    /// state, and false when no data is loaded. Out-of-map points read the nearest edge cell.
    /// </summary>
    public bool HasFogByPosition(float x, float y)
    {
        var mapX = Mathf.Clamp(Mathf.FloorToInt(x / Resolution), 0, texWidth - 1);
        var mapY = Mathf.Clamp(Mathf.FloorToInt(y / Resolution), 0, texHeight - 1);
        var data = (mapY * texWidth) + mapX;
        // check the data
        return (mapData != null && data >= 0 && data < mapData.Length && mapData[data]);        
    }

    public void ResetFog()
    {
        this.SetFog(false);
    }

    /// <summary>
    /// Recomputes the grid size, then fills every cell with hide, where true reveals all and false
    /// covers all. The result is redrawn and saved.
    /// </summary>
    public void SetFog(bool hide)
    {
        texWidth = Mathf.RoundToInt(Global.MapBoundsInWorldSpace.width / Resolution);
        texHeight = Mathf.RoundToInt(Global.MapBoundsInWorldSpace.height / Resolution);
        this.mapData = new bool[texWidth * texHeight];

        for (int i = 0; i < this.mapData.Length;++i)
        {
            this.mapData[i] = hide;
        }

        this.RefreshFoW();
        this.SaveFoW();
    }

    /// <summary>
    /// Shorter stored arrays are padded with false (fogged) to fit the current grid, and longer
    /// ones are kept whole.
    /// </summary>
    public void LoadFoW()
    {
        var storage = Storage.Instance;
        var uscid = UKUnitySingletonManuallyCreated<NewSession>.Instance.UniqueServerCharacterId();
        if (storage.Exists(uscid))
        {
            this.mapData = TalGameCommon.Data.Data.Deserialize<bool[]>(storage.LoadBinary(uscid));
            if (this.mapData.Length < texWidth * texHeight)
            {
                System.Array.Resize(ref this.mapData, texWidth * texHeight);
            }
        }
        else
        {
            mapData = new bool[texWidth * texHeight];
        } 
    }

    public void SaveFoW()
    {
        var storage = Storage.Instance;
        var uscid = UKUnitySingletonManuallyCreated<NewSession>.Instance.UniqueServerCharacterId();
        storage.SaveBinary(uscid, TalGameCommon.Data.Data.Serialize(this.mapData));
    }
}
