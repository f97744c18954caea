/*
 * A marker component whose instances are collected in the listed-behaviour registry.
 */
using PrilaRia;
using TalGameCommon.Data.Map;
using UnityEngine;

public class AudioGround : UKListedBehaviour<AudioGround>
{
}
