/*
 * Asset that lists a component's possible movement states and names the one it starts in.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovementStateCollection : PooledScriptableObject
{
    public MovementState StartingState;
    public List<MovementState> States;
}
