/*
 * Declares a MonoBehaviour with no members, so it adds no behaviour of its own.
 */
using UnityEngine;
using I2.Loc;
using Parse;

using DG.Tweening;
using LandeTor;

public class SharedSocialManager : MonoBehaviour
{
}
