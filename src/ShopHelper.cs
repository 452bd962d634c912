/*
 * Agent for the shop helper; the attributes make Unity add its ShopHelperMind and a PolyNav2DBody.
 */
using UnityEngine;

[RequireComponent(typeof(ShopHelperMind))]
[RequireComponent(typeof(PolyNav2DBody))]
public class ShopHelper : Agent
{
}
