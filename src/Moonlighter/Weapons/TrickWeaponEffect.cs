/*
 * Empty subclass of MoonlighterEffect that the trick weapon effects extend.
 */
using DG.Tweening;
using Moonlighter.Weapons;
using UnityEngine;

namespace Moonlighter.Weapons
{
    public class TrickWeaponEffect : MoonlighterEffect
    {

    }
}
