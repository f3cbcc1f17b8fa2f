using UnityEngine;

/// <summary>
/// Build menu for the local player's station. Choosing a piece starts build mode: a preview
/// follows the mouse on the play plane, snapping to the nearest free attach point of the player's
/// station, tinted by whether the piece may be built there, and the free attach points show their
/// build nodes. A left click (OnBuildPiece) builds; Escape or closing the menu ends build mode. The
/// first piece, the control center, founds the station where it is placed.
/// </summary>
public class UIScreen_Build : UIScreen
{
	public SSBuildPreview BuildPreviewPrefab;
	// How far from the mouse a free attach point is still snapped to.
	public float AttachPointSnapDistance = 300.0f;

	private SSPieceComponent selectedPiece;
	private SSBuildPreview preview;

	/// <summary>
	/// Each piece button of the menu passes its piece prefab.
	/// </summary>
	public void OnPieceButtonPressed(SSPieceComponent piecePrefab)
	{
		Player localPlayer = PlayerService.Instance.LocalPlayer;
		if (localPlayer == null || localPlayer.Controlled == null)
		{
			return;
		}

		this.selectedPiece = piecePrefab;
		localPlayer.Controlled.SetInBuildMode(true);
		SetBuildNodesVisible(true);

		if (this.preview == null)
		{
			this.preview = GameManager.Instance.InstantiateGameObject(this.BuildPreviewPrefab.gameObject, Vector3.zero, Quaternion.identity, false).GetComponent<SSBuildPreview>();
		}
		this.preview.SetMeshAndMaterials(piecePrefab.PreviewMesh.GetComponent<MeshFilter>().sharedMesh, piecePrefab.PreviewMesh.GetComponent<MeshRenderer>().sharedMaterials);
	}

	/// <summary>
	/// Builds the chosen piece at the mouse when every placement check passes; the failed check
	/// is shown as a HUD message. Build mode stays on for the next piece.
	/// </summary>
	public void OnBuildPiece()
	{
		Player localPlayer = PlayerService.Instance.LocalPlayer;
		Vector3 position;
		Quaternion rotation;
		SSAttachPoint attachPoint;
		if (this.selectedPiece == null || !FindPlacement(localPlayer, out position, out rotation, out attachPoint))
		{
			return;
		}

		if (SSManagerComponent.CanBuildAtPosition(localPlayer, this.selectedPiece, ref position, ref rotation, attachPoint, true))
		{
			if (NetworkService.Instance.IsServer)
			{
				BuildStationPiece(localPlayer, this.selectedPiece, position, rotation);
				SetBuildNodesVisible(true);
			}
			else
			{
				LogService.LogMessage(ELogChannel.Warning, "Building is only possible on the hosting machine: no build request reaches the server.");
			}
		}
	}

	public void DisableBuildMode()
	{
		Player localPlayer = PlayerService.Instance.LocalPlayer;
		if (localPlayer != null && localPlayer.Controlled != null)
		{
			localPlayer.Controlled.SetInBuildMode(false);
		}
		SetBuildNodesVisible(false);

		this.selectedPiece = null;
		if (this.preview != null)
		{
			GameManager.Instance.DestroyOrRecycleObject(this.preview.gameObject);
			this.preview = null;
		}
	}

	public override void TransitionOff()
	{
		DisableBuildMode();

		base.TransitionOff();
	}

	public void OnCloseButtonPressed()
	{
		UIService.Instance.DeactivateScreen(this.GetType());
	}

	/// <summary>
	/// Server side: founds the player's station with the first piece (owned by the player, in the
	/// player's faction), then adds the piece to it in the order Init, AddPiece, PostInit, as the
	/// station does with its own pieces, and charges the build cost.
	/// </summary>
	private static void BuildStationPiece(Player player, SSPieceComponent piecePrefab, Vector3 position, Quaternion rotation)
	{
		SSManagerComponent station = player.SpaceStation;
		if (station == null)
		{
			GameObject stationGO = GameManager.Instance.InstantiateGameObject(player.SpaceStationPrefab.gameObject, position, Quaternion.identity, false);
			station = stationGO.GetComponent<SSManagerComponent>();
			station.SetPlayerOwner(player.GameID);
			station.StationName = player.PlayerName;
			stationGO.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
			FactionComponent faction = stationGO.GetComponent<FactionComponent>();
			if (faction != null)
			{
				faction.SetFaction(player.Faction.ToString());
			}
			player.SetSpaceStation(station);
			stationGO.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);
		}

		GameObject pieceGO = GameManager.Instance.InstantiateGameObject(piecePrefab.gameObject, position, rotation, false);
		pieceGO.transform.parent = station.transform;
		pieceGO.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
		station.AddPiece(pieceGO.GetComponent<SSPieceComponent>());
		pieceGO.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);

		player.ModifyCredits(-piecePrefab.BuildCost);
		LogService.LogMessage(ELogChannel.General, player.PlayerName + " built " + piecePrefab.name + " at " + position);
	}

	private void Update()
	{
		Player localPlayer = PlayerService.Instance.LocalPlayer;
		Vector3 position;
		Quaternion rotation;
		SSAttachPoint attachPoint;
		if (this.selectedPiece != null && FindPlacement(localPlayer, out position, out rotation, out attachPoint))
		{
			bool valid = SSManagerComponent.CanBuildAtPosition(localPlayer, this.selectedPiece, ref position, ref rotation, attachPoint, false);
			this.preview.transform.position = position;
			this.preview.transform.rotation = rotation;
			this.preview.SetValidBuildLocation(valid);
		}
	}

	/// <summary>
	/// The mouse point on the play plane (y = 0) and the nearest free attach point of the
	/// player's station within AttachPointSnapDistance, if any.
	/// </summary>
	private bool FindPlacement(Player player, out Vector3 position, out Quaternion rotation, out SSAttachPoint attachPoint)
	{
		position = Vector3.zero;
		rotation = Quaternion.identity;
		attachPoint = null;

		if (player == null || Camera.main == null)
		{
			return false;
		}

		float distance;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		if (!new Plane(Vector3.up, Vector3.zero).Raycast(ray, out distance))
		{
			return false;
		}
		position = ray.GetPoint(distance);

		if (player.SpaceStation != null)
		{
			float nearest = this.AttachPointSnapDistance * this.AttachPointSnapDistance;
			foreach (SSPieceComponent piece in player.SpaceStation.GetStationPieces())
			{
				foreach (SSAttachPoint point in piece.GetAttachPoints())
				{
					float sqrDistance = (point.transform.position - position).sqrMagnitude;
					if (!point.AttachedToNeighbour && sqrDistance < nearest)
					{
						nearest = sqrDistance;
						attachPoint = point;
					}
				}
			}
		}
		return true;
	}

	private void SetBuildNodesVisible(bool visible)
	{
		Player localPlayer = PlayerService.Instance.LocalPlayer;
		if (localPlayer != null && localPlayer.SpaceStation != null)
		{
			foreach (SSPieceComponent piece in localPlayer.SpaceStation.GetStationPieces())
			{
				foreach (SSAttachPoint point in piece.GetAttachPoints())
				{
					point.SetBuildNodeVisible(visible && !point.AttachedToNeighbour);
				}
			}
		}
	}
}
