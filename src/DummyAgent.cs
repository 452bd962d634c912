/*
 * Agent with no behaviour of its own; the attributes make Unity add the DummyMind and DummyBody it
 * runs with.
 */
using UnityEngine;

[RequireComponent(typeof(DummyMind))]
[RequireComponent(typeof(DummyBody))]
public class DummyAgent : Agent
{

}
