using System.Collections.Generic;
using System.Linq;
using TalGameCommon.Utils;
using Promises;
using TalGame.Common.Api;
using UnityEngine;
using ApiChallenges = TalGame.Common.Api.ApiChallenges;
using Product = TalGame.Common.Api.ApiProducts.Product;

/// <summary>
/// Groups listed in itemGroupIdEmptyEntryIdMap save and list through products. All other groups go
/// through challenge status. Server responses are cached per session id.
/// </summary>
public class DataServiceCustomizations : UKUnitySingletonManuallyCreated<DataServiceCustomizations>
{
    /// <summary>
    /// Seconds a cached status, customize info or product list is reused. It is passed to each
    /// cache only when that cache is first created, so changing it later does not affect an
    /// existing cache.
    /// </summary>
    public int CacheTimeout = 300;

    public string LangNone;
    public string SpriteNone;

    /// <summary>
    /// Keys decide which groups use the products flow. Values are the ids of the extra "none" entry
    /// listed first for that group.
    /// </summary>
    private Dictionary<string, string> itemGroupIdEmptyEntryIdMap = new Dictionary<string, string>()
    {
        { "Pets", "none-Pets"},
        { "AnimationsDance", "none-AnimationsDance"},
        { "AnimationsTaunt", "none-AnimationsTaunt"},
        { "Animations", "none-Animations"},
        { "Skins", "none-Skins"},
        { "SkinsRemains", "none-SkinsRemains"},
        { "SkinsBow", "none-SkinsBow"},
        { "SkinsScythe", "none-SkinsScythe"},
        { "SkinsStaff", "none-SkinsStaff"},
        { "SkinsTotem", "none-SkinsTotem"},
        { "SkinsRobe", "none-SkinsRobe"},
        { "SkinsLeather", "none-SkinsLeather"},
        { "SkinsSplint", "none-SkinsSplint"},
    };

    void Start()
    {
        // Logging in or receiving rewards can change what is owned or active, so every cached
        // response is dropped.
        UKMessenger.AddListener ("session.login.ok", base.gameObject, Clear);

        /// Challenges, ...
        UKMessenger.AddListener("challenge.received_rewards", base.gameObject, Clear);
    }
    
    public void Clear()
    {
        // Caches are created lazily on first request, so any of them may still be null here.
        if (cachedGetCustomizeInfos != null) {
            cachedGetCustomizeInfos.Clear();
        }

        if (cachedGetProducts != null)
        {
            cachedGetProducts.Clear();
        }

        if (cacheGetStatus != null)
        {
            cacheGetStatus.Clear();
        }
    }

    /// <summary>
    /// Saves the selected item.
    /// This is used to know which sort of saving system we use, lets abstract it away from
    /// the consumer then, to see if we save it using Product toggle active or use Challenges set status.
    /// We should use Products if possible.
    /// </summary>
    /// <param name="entryId">The Entry id to save as selected, if it is NoneEntryId, will simply save and deselect
    /// everything else under the group.</param>
    /// <param name="groupId">The group of the id (Skins, Pets, Animations.. ..)</param>
    /// <returns>A promise with nothing</returns>
    public Promise SaveSelection(string entryId, string groupId)
    {
        if (itemGroupIdEmptyEntryIdMap.ContainsKey(groupId))
        {
            return SaveSelection_Items(entryId, groupId);
        } else {
            return SaveSelection_Challenges(entryId, groupId);
        }
    }

    /// <summary>
    /// Requests entries for this group, used when entering the page, gets all completed or unlocked
    /// things the player can select.
    /// </summary>
    /// <param name="groupId">The group of the id (Skins, Pets, Animations.. ..)</param>
    /// <returns>A promise with the list of entries to add.</returns>
    public Promise<List<UnityUICustomizeCharacterSelectionList.Entry>> RequestEntries(string groupId)
    {
        if (itemGroupIdEmptyEntryIdMap.ContainsKey(groupId))
        {
            return RequestEntries_Items(groupId);
        } else {
            return RequestEntries_Challenges(groupId);
        }
    }

    #region ====== Products Save / Request

    /// <summary>
    /// Saves using the new items flow (toggle active product)
    /// </summary>
    /// <param name="entryId">Entry identifier.</param>
    /// <param name="groupId">Group identifier.</param>
    private Promise SaveSelection_Items(string entryId, string groupId)
    {        
        Deferred d = new Deferred();
 
        CachedGetProducts().Done(delegate(List<Product> products)            
        {
            try
            {
                // Only products whose state differs from the target are toggled. entryId becomes
                // active and every other active product in the group is switched off. If no
                // product in the group has entryId, all active ones are switched off.
                Deferred.WhenE(
                    (from it in products
                    where it.CustomizeGroup == groupId
                    where (it.Id == entryId && !it.IsActive)
                    || (it.Id != entryId && it.IsActive)
                    select ProductsRestApi.Instance.ToggleActive(
                        NewSession.Instance.SessionId, it.Id)).Cast<Promise>())
                    .Done(delegate() 
                    { 
                        // The product cache still holds the states from before the toggles, so it
                        // is dropped before resolving.
                        Clear (); 
                        d.Resolve();
                    })
                    .Fail(() => d.Reject());
            }
            catch
            {
                // Any exception inside the callback rejects the promise instead of leaving it
                // pending.
                d.Reject();
            }
        })
        .Fail(() => d.Reject());
        
        return d;
    }

    /// <summary>
    /// Requests the entries using new items flow.
    /// </summary>
    /// <returns>The entries.</returns>
    /// <param name="groupId">Group identifier.</param>
    protected Promise<List<UnityUICustomizeCharacterSelectionList.Entry>> RequestEntries_Items(string groupId)
    {
        Deferred<List<UnityUICustomizeCharacterSelectionList.Entry>> d = new Deferred<List<UnityUICustomizeCharacterSelectionList.Entry>>();

        CachedGetProducts().Done(delegate(List<Product> products)
        {
            try
            {
                var results = new List<UnityUICustomizeCharacterSelectionList.Entry>();
                
                // A group with no products yields an empty list, without even the none entry.
                if (
                    (from product in products 
                     where product.CustomizeGroup == groupId 
                     select product).Any()
                    )
                {                    
                    // Add a NoneEntry (predefined id to remove all for this slot)
                    var entryNoneId = itemGroupIdEmptyEntryIdMap[groupId];
                                        
                    if (!string.IsNullOrEmpty(entryNoneId))
                    {
                        // The none entry is selected exactly when no product in the group is
                        // active.
                        results.Add(new UnityUICustomizeCharacterSelectionList.Entry()
                        { 
                            Color = Color.white, 
                            Group = groupId,
                            Id = entryNoneId,
                            Image = UrlToThumbUrl (SpriteNone), 
                            Name = LangNone,
                            IsNone = true,
                            Selected = !(
                                (from products_ in products 
                                 where products_.CustomizeGroup == groupId 
                                 where products_.IsActive 
                                 select products_).Any())
                        });
                    }
                    results.AddRange(                    
                    (
                        from product in products
                        where product.CustomizeGroup == groupId
                        select new UnityUICustomizeCharacterSelectionList.Entry() 
                        { 
                                Color = Color.white, 
                                Group = groupId, 
                                Id = product.Id, 
                                Image = UrlToThumbUrl (product.Sprite), 
                                Name = product.Name, 
                                Selected = product.IsActive
                        }
                    ));
                }

                d.Resolve(results);
            }
            catch
            {
                d.Reject();
            }
        })
        .Fail(() => d.Reject());
        
        return d;
    }
    #endregion

    #region ====== Challenges save / request

    /// <summary>
    /// Saves using the challenges flow
    /// </summary>
    /// <param name="entryId">Entry identifier.</param>
    /// <param name="groupId">Group identifier.</param>
    private Promise SaveSelection_Challenges(string entryId, string groupId)
    {        
        Deferred d = new Deferred();
        // Status and customize info are fetched one after the other, and a failure of either
        // rejects.
        CachedGetStatus().Done(delegate(ApiChallenges.Status statusInfo)
        {
            CachedGetCustomizeInfos ()
            .Done(delegate(ApiChallenges.CustomizeInfo customizeInfo) 
            {          
                try
                {
                    var modifiedList = new List<string>();

                    // First copy all entries not in the give group
                    if (statusInfo.ActiveEntryIds != null) 
                    {                        
                        // Active entries of groupId are dropped, so after the save entryId is the
                        // only active entry of that group.
                        modifiedList.AddRange (from it in statusInfo.ActiveEntryIds
                                              where customizeInfo.GetEntryTypeByImageId (it) != groupId
                                              select it);
                    }        
                        
                    modifiedList.Add(entryId);
                    modifiedList.Sort();

                    ChallengesRestApi.Instance.
                    SetStatus(
                        NewSession.Instance.SessionId, 
                        modifiedList
                    )
                    .Done(() => { Clear(); d.Resolve(); }).Fail(() => d.Reject());
                }
                catch 
                {
                    d.Reject();
                }
            })
            .Fail(() => d.Reject());
        })
        .Fail(() => d.Reject());

        return d;
    }

    /// <summary>
    /// Requests the entries using the challenges information.
    /// </summary>
    /// <returns>The entries.</returns>
    /// <param name="groupId">Group identifier.</param>
    protected Promise<List<UnityUICustomizeCharacterSelectionList.Entry>> RequestEntries_Challenges(string groupId)
    {
        Deferred<List<UnityUICustomizeCharacterSelectionList.Entry>> d = new Deferred<List<UnityUICustomizeCharacterSelectionList.Entry>>();

        CachedGetStatus ()
        .Done(delegate(ApiChallenges.Status statusInfo)
        {
            CachedGetCustomizeInfos ()
                .Done(delegate(ApiChallenges.CustomizeInfo customizeInfo) 
                {
                    try
                    {
                        var results = new List<UnityUICustomizeCharacterSelectionList.Entry>();

                        // Null Layers gives an empty list rather than a rejection.
                        if (customizeInfo.Layers != null) 
                        {
                            results.AddRange (
                                from  it 
                                in customizeInfo.Layers.SelectMany(it => it.Entries) 
                                where it.Type == groupId                                
                                select new UnityUICustomizeCharacterSelectionList.Entry()
                                { 
                                    // Selected stays false when the status or its active id list
                                    // is null.
                                    Id = it.Id,
                                    Group = groupId,
                                    Image = UrlToThumbUrl (it.Image),
                                    Name = it.Name,
                                    Selected = statusInfo != null && statusInfo.ActiveEntryIds != null && statusInfo.ActiveEntryIds.Contains (it.Id),
                                    Color = ConvertColor(it.Color),
                                }
                            );
                        }
                            
                        d.Resolve (results);
                    }
                    catch
                    {
                        d.Reject();
                    }
                })
                .Fail(() => d.Reject());
            
        })
        .Fail(() => d.Reject());
        
        return d;
    }
    #endregion

    #region ====== persistency

    private CachePromise<string, List<UnityUICustomizeCharacterSelectionList.Entry>> entriesCache;
    private CacheTimedPromise<string, ApiChallenges.Status> cacheGetStatus;
    private CacheTimedPromise<string, ApiChallenges.CustomizeInfo> cachedGetCustomizeInfos;
    private CacheTimedPromise<string, List<Product>> cachedGetProducts;

    /// <summary>
    /// Gets the status with cache. Per seconds
    /// </summary>
    /// <returns>The promise of the status of the current session</returns>
    private Promise<ApiChallenges.Status> CachedGetStatus()
    {        
        if(cacheGetStatus == null)
        {
            // Keyed by session id, so a new session fetches its own status.
            cacheGetStatus  = new CacheTimedPromise<string, ApiChallenges.Status>((sessionId) =>             
                ChallengesRestApi.Instance.GetStatus(sessionId), CacheTimeout);
        }
        return cacheGetStatus.Get(NewSession.Instance.SessionId);
    }

    /// <summary>
    /// Gets the customize infos with cache. Per seconds
    /// </summary>
    /// <returns>The promise of the status of customize infos</returns>
    private Promise<ApiChallenges.CustomizeInfo> CachedGetCustomizeInfos()
    {
        if(cachedGetCustomizeInfos == null)
        {
            cachedGetCustomizeInfos = new CacheTimedPromise<string, ApiChallenges.CustomizeInfo>((sessionId) => 
                ChallengesRestApi.Instance.GetCustomizeInfos(sessionId), CacheTimeout);                
        }
        return cachedGetCustomizeInfos.Get (NewSession.Instance.SessionId);
    }

    /// <summary>
    /// Gets the entries with cache. Per seconds
    /// </summary>
    /// <returns>The promise of the status of entries</returns>
    private Promise<List<Product>> CachedGetProducts()
    {
        if (cachedGetProducts == null)
        {
            cachedGetProducts = new CacheTimedPromise<string, List<Product>>((sessionId) =>
                ProductsRestApi.Instance.GetProducts(sessionId), CacheTimeout);
        }
        return cachedGetProducts.Get(NewSession.Instance.SessionId);
    }
    #endregion

    #region ====== helpers

    /// <summary>
    /// Channels arrive as 0 to 255 and are scaled to Unity's 0 to 1. For example, R 255, G 128, B 0
    /// gives (1, 0.502, 0) with alpha 1. A missing color gives white.
    /// </summary>
    private Color ConvertColor(ApiChallenges.ColorInfo colorInfo)
    {
        if (colorInfo != null) 
        {
            return new Color(
                colorInfo.R / 255f,
                colorInfo.G / 255f,
                colorInfo.B / 255f);
        }
        return Color.white;
    }

    /// <summary>
    /// Every "/normal/" segment becomes "/thumb/", so "a/normal/b.png" gives "a/thumb/b.png". Null
    /// or empty input is returned unchanged.
    /// </summary>
    private string UrlToThumbUrl(string url)
    {
        if (string.IsNullOrEmpty (url)) 
        {
            return url;
        }
        return url.Replace("/normal/", "/thumb/");
    }
    #endregion
} // DataServiceCustomizations
