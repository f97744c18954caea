/*
 * Loads one page of the clan finder list and shows it with page controls. RefreshList is guarded
 * by lockList so only one load runs at a time. It requests the page's range, then the player's own
 * finder entry, and builds rows: an optional own-clan block between spacers, then the page's
 * clans. It then rebuilds the page buttons and prev/next, and releases the lock. It runs on
 * enable, and UnityUIClanDetailsEdit calls it after a save.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TalGame.Common.Api;
using TalGameCommon.Data.Clan;
using TalGameCommon.Utils;

public class UnityUIClanRecruiting : MonoBehaviour
{
    /// <summary>
    /// Page size, also used to turn a page number into an offset: page 2 at 10 per page requests
    /// from entry 20.
    /// </summary>
    public int MaxEntryPerPage = 10;
    public bool IsShowingOwnClanInFirstLine = true;
    public bool IsShowingClosedClans = true;

    public UnityUIClanRecruitingList ClanRecruitingList;
    public UnityUIPageList PageList;
    public UnityUIWindow OpenedWindow;
    public Button PrevPage;
    public Button NextPage;

    /// <summary>
    /// While a load is pending, further RefreshList calls return at once and are not queued, so a
    /// page change made then is dropped.
    /// </summary>
    private bool lockList = false;

    private void OnEnable()
    {
        RefreshList();
    }

    private void OnDestroy()
    {
        // Closes a window still referenced here when this object is destroyed.
        if (OpenedWindow != null)
        {
            OpenedWindow.Close();
        }
    }

    public void RefreshList(int page = 0)
    {
        if (lockList)
        {
            return;
        }
        lockList = true;

        // lockList is released in the callbacks, also when the list request fails.
        PromiseBreaker.IfNull(
            DataServiceFinder.ClanGetListAndMaxEntries(page * MaxEntryPerPage, MaxEntryPerPage, IsShowingClosedClans),
            gameObject)
        .Always(
            responseClanList =>
            {
                // A null list response releases the lock and leaves the current rows unchanged.
                if (responseClanList == null)
                {
                    lockList = false;
                    return;
                }

                // finder clan
                PromiseBreaker.IfNull(
                    DataServiceFinder.ClanGetMy(),
                    gameObject)
                .Always(
                    responseClan =>
                    {
                        // Runs whether or not ClanGetMy returned data; AddOwnClanIfThere handles
                        // the null case.
                        List<UnityUIClanRecruitingList.Entry> datas = new List<UnityUIClanRecruitingList.Entry>();

                        // own clan in first row
                        if (IsShowingOwnClanInFirstLine)
                        {
                            AddOwnClanIfThere(responseClan, datas);
                        }

                        // clan list
                        AddClans(responseClanList, datas);

                        // pages
                        RefreshPages(responseClanList, page);

                        if (ClanRecruitingList != null)
                        {
                            ClanRecruitingList.List.Set = datas;
                        }

                        // The lock is released only after both requests have answered and the rows
                        // are set.
                        lockList = false;
                    });
            });
    }

    /// <summary>
    /// Adds rows only when the player's body has a positive clan id, always as spacer, entry,
    /// spacer. A null response yields an empty entry with both flags false.
    /// </summary>
    private void AddOwnClanIfThere(TalGameCommon.Data.Clan.ClanFinderInfo responseClan, List<UnityUIClanRecruitingList.Entry> list)
    {
        TalGameCommon.Data.Body body = LocalControlled.Instance.GetBody();
        if (body != null && body.ClanId > 0)
        {
            // spacer
            list.Add(new UnityUIClanRecruitingList.Entry()
            {
                IsSpacer = true,
            });

            if (responseClan != null)
            {
                list.Add(new UnityUIClanRecruitingList.Entry()
                {
                    Data = responseClan.ClanEntry,
                    IsAllowedToSet = responseClan.IsAllowedToSet,
                    IsDataAvailable = responseClan.IsDataAvailable,
                    IsSpacer = false,
                });
            }
            else
            {
                list.Add(new UnityUIClanRecruitingList.Entry()
                {
                    Data = new ApiFinderSync.ClanEntry(),
                    IsAllowedToSet = false,
                    IsDataAvailable = false,
                    IsSpacer = false,
                });
            }

            // spacer
            list.Add(new UnityUIClanRecruitingList.Entry()
            {
                IsSpacer = true,
            });
        }
    }

    private void AddClans(ApiFinderSync.ClanListResult responseClanList, List<UnityUIClanRecruitingList.Entry> list)
    {
        var clans = responseClanList.List;
        if (clans != null)
        {
            foreach (ApiFinderSync.ClanEntry entry in clans)
            {
                // Rows from the page list are never editable and are always marked as having data.
                list.Add(new UnityUIClanRecruitingList.Entry()
                    {
                        Data = entry,
                        IsAllowedToSet = false,
                        IsDataAvailable = true,
                        IsSpacer = false,
                    });
            }
        }
    }

    public void RefreshPages(ApiFinderSync.ClanListResult responseClanList, int page)
    {
        int responseTotal = responseClanList.Total;

        // pages
        List<UnityUIPageList.Entry> datasPage = new List<UnityUIPageList.Entry>();
        // At least one page even when empty: total 25 at 10 per page gives ceil(2.5) = 3, and
        // total 0 gives 1.
        int pages = Mathf.Max(1, Mathf.CeilToInt(responseTotal / (float)MaxEntryPerPage));
        for (int i = 0; i < pages; i++)
        {
            // With more than 9 pages, an index is kept only if it is one of the first two or last
            // two, within one of the current page, within the first five while page <= 3, or
            // within the last five while page >= pages - 4.
            if (pages > 9 && 
                i > 1 && i < pages - 2 &&
                (i < page - 1 || i > page + 1) &&
                (page > 3 || i > 4) &&
                (page < pages - 4 || i < pages - 5))
            {
                continue;
            }

            datasPage.Add(new UnityUIPageList.Entry()
                {
                    PageNumber = i,
                    IsPage = (pages <= 9 || i == 0 || i == pages - 1 || (i >= page - 1 && i <= page + 1) || i == page - 2 || (page <= 3 && i <= 4) || (page >= pages - 4 && i >= pages - 5)),
                    IsCurrent = i == page,
                });
        }
        if (PageList != null)
        {
            PageList.List.Set = datasPage;
        }

        // buttons
        if (PrevPage != null && NextPage != null)
        {
            PrevPage.onClick.RemoveAllListeners();
            NextPage.onClick.RemoveAllListeners();
            // Each listener captures this call's page, so it loads the neighbouring page. At
            // either end the button keeps no listener and is made non-interactable below.
            if (page > 0)
            {
                PrevPage.onClick.AddListener(() => RefreshList(page - 1));
            }
            if (page < pages - 1)
            {
                NextPage.onClick.AddListener(() => RefreshList(page + 1));
            }

            PrevPage.interactable = page > 0;
            NextPage.interactable = page < pages - 1;
        }
    }
}
