using System.Collections.Generic;
using TalGameCommon.Data;

using PrilaRia;
using UnityEngine;

public class DataServiceBodyUpdates : UKUnitySingletonManuallyCreated<DataServiceBodyUpdates>
{
    void Start()
    {
        // Keeps the latest full update per body id and overwrites older ones. The name service is
        // updated as well.
        UKMessenger.AddListener<TalGameCommon.Data.Body>( "ui.body.updateAll", this.gameObject, ( TalGameCommon.Data.Body body ) =>
        {
            DataServiceEntityName.SetName( body.Id, body.Name );
            updateAllBodyMap[body.Id] = body;
        } );
    }

    /// <summary>
    /// Returns null for bodies that never got a full update.
    /// </summary>
    public Body GetLastUpdate( int bodyId )
    {
        Body ret = null;
        updateAllBodyMap.TryGetValue( bodyId, out ret );
        return ret;
    }

    // Stores the latest body when it encounters updateAll on a body. Only gets updated when a body is updated with data.
    Dictionary<int, Body> updateAllBodyMap = new Dictionary<int, Body>();
}
