/*
 * Owns a set of child FracturePiece objects and moves them together between hidden, attached and
 * detached states.
 */
using UnityEngine;
using System.Collections.Generic;

public class FracturePieceGroup : MonoBehaviour
{
    [HideInInspector]
    public List<FracturePiece> FracturePieces;

    [HideInInspector]
    public bool IsFractured;

    void Awake()
    {
        FracturePieces = new List<FracturePiece>();

        // Pieces are found while still active, then deactivated, and Init records their placement.
        FracturePiece[] pieces = GetComponentsInChildren<FracturePiece>();
        foreach (FracturePiece piece in pieces)
        {
            piece.Owner = this;
            FracturePieces.Add(piece);

            piece.gameObject.SetActive(false);
            piece.Init();
        }
    }

    public void Fracture(Rigidbody parentRigidBody)
    {
        // A second call does nothing until ResetPieces or RepairPieces clears the flag.
        if(!IsFractured)
        {
            foreach (FracturePiece piece in FracturePieces)
            {
                piece.Detach(parentRigidBody);
            }

            IsFractured = true;
        }
    }

    public void ResetPieces()
    {
        foreach (FracturePiece piece in FracturePieces)
        {
            piece.ResetPiece();
            // Reset leaves the pieces hidden, while RepairPieces below leaves them visible in
            // place.
            piece.gameObject.SetActive(false);
        }

        IsFractured = false;
    }

    public void RepairPieces()
    {
        foreach (FracturePiece piece in FracturePieces)
        {
            piece.ResetPiece();
            piece.gameObject.SetActive(true);
        }

        IsFractured = false;
    }

    public void OnFracturePieceTransitionOff(FracturePiece piece)
    {
        // Handles a single piece finishing its shrink by resetting and hiding it; IsFractured
        // stays true.
        if (piece != null)
        {
            piece.ResetPiece();
            piece.gameObject.SetActive(false);
        }
    }
}
