/*
 * Base ScriptableObject the pool can reuse, with empty Init and Recycle hooks.
 */
using UnityEngine;

public class PooledScriptableObject : ScriptableObject
{

    public virtual void Init()
    {

    }

    public virtual void Recycle()
    {

    }
}
