/*
 * Extends the relevancy check for a space station so that station pieces switched off as
 * irrelevant get switched back on. Pieces register through OnStationPieceDeactivated. On the
 * server, once any controlled player is within their relevancy range of the station, every listed
 * piece is reactivated and the list emptied.
 */
using UnityEngine;
using System.Collections.Generic;

public class RelevancyComponent_Station : RelevancyComponent
{
	[HideInInspector]
	public List<RelevancyComponent_StationPiece> deactivatedPieces;


	#region GameComponent Methods
	protected override void Awake()
	{
		base.Awake();

		deactivatedPieces = new List<RelevancyComponent_StationPiece>();
	}

	public override void Recycle()
	{
		base.Recycle();

		deactivatedPieces.Clear();
	}

	protected override void CheckRelevancy()
	{
		base.CheckRelevancy();

		if (NetworkService.Instance.IsServer)
		{
			IEnumerable<Player> players = PlayerService.Instance.GetActivePlayers();

			foreach (Player player in players)
			{
				if (player != null && player.Controlled != null)
				{
					float relevancyRange = player.GetRelevancyRange();

					// Uses only the player's own range, not RelevancyRangeOverride, and the first
					// player in range is enough.
					if ((transform.position - player.Controlled.transform.position).sqrMagnitude < relevancyRange * relevancyRange)
					{
						foreach (RelevancyComponent_StationPiece deactivatedPiece in deactivatedPieces)
						{
							if (deactivatedPiece != null)
							{
								deactivatedPiece.gameObject.SetActive(true);
							}
						}

						deactivatedPieces.Clear();
						break;
					}
				}
			}
		}
	}
	#endregion


	#region Main Methods
	public void OnStationPieceDeactivated(RelevancyComponent_StationPiece piece)
	{
		deactivatedPieces.Add(piece);
	}
	#endregion
}
