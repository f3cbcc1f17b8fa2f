/*
 * Declares an empty MonoBehaviour; attaching it adds only its type to a GameObject.
 */
using UnityEngine;

public class SSPieceBuildCollider : MonoBehaviour {

}
