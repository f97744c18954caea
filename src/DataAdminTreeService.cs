/*
 * Turns the data-admin server requests sent through InGameState into callbacks: reading one node's
 * value, writing it, and listing a node's children as name/path pairs. Each call does nothing, and
 * never calls back, unless both InGameState and the Game singleton exist.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using PrilaRia;
using TalGameCommon;
using TalGameCommon.Data.Admin;

public static class DataAdminTreeService
{
	public static void GetValueAt(string path, Action<string> callback)
	{
		if (!(InGameState.Instance == null) && !(UKUnitySingletonManuallyCreated<Game>.Instance == null))
		{
			InGameState.Instance.DeferredSendDataAdminGetValue(UKUnitySingletonManuallyCreated<Game>.Instance, path).Done(delegate(OperationResponse response)
			{
				// Stays null when the response lacks key 159, so the caller cannot tell a missing
				// value from a failed request.
				string value = null;
				if (response.Parameters.ContainsKey(159))
				{
					value = (string)response.Parameters[159];
				}
				if (callback != null)
				{
					callback(value);
				}
			}).Fail(delegate
			{
				if (callback != null)
				{
					callback(null);
				}
			});
		}
	}

	public static void SetValueAt(string path, string value, Action callback)
	{
		if (!(InGameState.Instance == null) && !(UKUnitySingletonManuallyCreated<Game>.Instance == null))
		{
			// Always runs the callback on success and on failure alike, without saying which
			// happened.
			InGameState.Instance.DeferredSendDataAdminSetValue(UKUnitySingletonManuallyCreated<Game>.Instance, path, value).Always(delegate
			{
				if (callback != null)
				{
					callback();
				}
			});
		}
	}

	public static void GetChildsAt(string path, Action<List<UKTuple<string, string>>> callback, int limit = 1000)
	{
		if (!(InGameState.Instance == null) && !(UKUnitySingletonManuallyCreated<Game>.Instance == null))
		{
			InGameState.Instance.DeferredSendDataAdminGetChildNames(UKUnitySingletonManuallyCreated<Game>.Instance, path).Done(delegate(OperationResponse response)
			{
				// A response without key 127 gives an empty list, while a failed request gives
				// null.
				List<UKTuple<string, string>> list = new List<UKTuple<string, string>>();
				if (response.Parameters.ContainsKey(127))
				{
					DataAdminChilds dataAdminChilds = TalGameCommon.Data.Data.Deserialize<DataAdminChilds>(response.Parameters[127] as byte[]);
					if (dataAdminChilds.Entries != null)
					{
						foreach (DataAdminChilds.Entry entry in dataAdminChilds.Entries)
						{
							list.Add(new UKTuple<string, string>(entry.Name, entry.Path));
							// The check runs after adding, so the list holds at most limit pairs.
							// A limit of zero or less keeps all of them.
							if (limit > 0 && list.Count >= limit)
							{
								break;
							}
						}
					}
				}
				if (callback != null)
				{
					callback(list);
				}
			}).Fail(delegate
			{
				if (callback != null)
				{
					callback(null);
				}
			});
		}
	}
}
