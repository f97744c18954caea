/*
 * Serializable struct pairing a Movement vector with a ViewAt vector.
 */
using System;
using UnityEngine;

[Serializable]
public struct InputData
{
    public Vector3 Movement;

    public Vector3 ViewAt;
}
