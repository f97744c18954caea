/*
 * Serializable holder for one Unity layer index and its bit mask.
 */
using System;
using UnityEngine;

[Serializable]
public class SingleUnityLayer
{
    [SerializeField]
    private int m_LayerIndex = 0;

    public int LayerIndex
    {
        get { return m_LayerIndex; }
    }

    public void Set( int _layerIndex )
    {
        // Only 1 to 31 are accepted; 0 and out-of-range values leave the index unchanged.
        if (_layerIndex > 0 && _layerIndex < 32)
        {
            m_LayerIndex = _layerIndex;
        }
    }

    public int Mask
    {
        // For example, layer 8 gives 1 << 8 = 256.
        get { return ( 1 << m_LayerIndex ); }
    }
}
