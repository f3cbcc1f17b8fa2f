/*
 * Hides a station piece on the server when it stops being relevant and hands it to its station's
 * relevancy component, which restores it later. Dead pieces are never hidden.
 */
using UnityEngine;

public class RelevancyComponent_StationPiece : RelevancyComponent
{
	private RelevancyComponent_Station stationRelevancyComp;
	private DamageComponent damageComp;


	#region GameComponent Methods
	protected override void Awake()
	{
		base.Awake();

		damageComp = GetComponent<DamageComponent>();
	}

	/// <summary>
	/// The station link is set before base.PostInit because that call runs the first relevancy
	/// check, which may already deactivate the piece.
	/// </summary>
	protected override void PostInit()
	{
		SSPieceComponent pieceComp = GetComponent<SSPieceComponent>();

		if (pieceComp != null && pieceComp.SpaceStation != null)
		{
			stationRelevancyComp = pieceComp.SpaceStation.GetComponent<RelevancyComponent_Station>();
		}

		base.PostInit();
	}

	public override void Recycle()
	{
		base.Recycle();

		stationRelevancyComp = null;
	}

	protected override void CheckRelevancy()
	{
		base.CheckRelevancy();

		if (NetworkService.Instance.IsServer)
		{
			if (IsRelevant)
			{
				if (!gameObject.activeSelf)
				{
					gameObject.SetActive(true);
				}
			}
			else if (gameObject.activeSelf)
			{
				if (damageComp == null || !damageComp.IsDead())
				{
					// Deactivating fires OnDisable, which stops this piece's repeating check. The
					// piece then stays hidden until the station's check reactivates it.
					gameObject.SetActive(false);

					if (stationRelevancyComp != null)
					{
						stationRelevancyComp.OnStationPieceDeactivated(this);
					}
				}
			}
		}
	}
	#endregion
}
