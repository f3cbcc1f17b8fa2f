/*
 * Checks the core services in a freshly built scene: that they start without logged errors and are
 * each found again by their type id, that a saved profile is read back by name, that a timed radar
 * effect scales a ship's radar range only while it lasts, and that soft references stop resolving
 * once their object is destroyed or recycled. One radar effect is built when the class is first
 * used and is shared by two of the tests.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The core services: start, profiles and worlds on disk, dynamic values, soft references.</summary>
public class CoreTests
{
	/// <summary>A pooled radar boost of half a second, registered before any scene is built.</summary>
	static readonly GameEffect_RadarRangeModifier boost = Boost();

	/// <summary>
	/// The object is inactive while the component is added and its modifier and duration are set,
	/// and it is handed to Resources.Register before it is activated.
	/// </summary>
	static GameEffect_RadarRangeModifier Boost()
	{
		GameObject go = new GameObject("CoreTestsRadarBoost") { tag = "Pooled" };
		go.SetActive(false);
		GameEffect_RadarRangeModifier effect = go.AddComponent<GameEffect_RadarRangeModifier>();
		effect.Modifier = 1.5f;
		effect.Duration = 0.5f;
		Resources.Register(go);
		go.SetActive(true);
		return effect;
	}

	[Fact]
	public void TheServicesStartInTheAwakeSequenceWithoutErrors()
	{
		// Output captures everything the scene build prints, so any logged error or exception line
		// fails the test.
		string log = TestGame.Output(TestGame.Fresh);
		Assert.DoesNotContain("Error: ", log);
		Assert.DoesNotContain("Exception: ", log);
		// Each service component must be the one the manager returns for its type's id, so two
		// services with the same id would fail here.
		foreach (GameService service in GameManager.Instance.GetComponents<GameService>())
			Assert.Same(service, GameManager.Instance.GetServiceByTypeID(TypeIDService.Instance.GetIDFromType(service.GetType())));
	}

	[Fact]
	public void AProfileIsSavedAndLoadedBackByName()
	{
		TestGame.Fresh();
		PlayerProfile saved = new PlayerProfile { ProfileName = "Carol", Credits = 42 };
		saved.InventoryData.Add(new InventoryItemSaveData { PrefabID = 7, Count = 3 });
		saved.SaveProfile();
		PlayerProfile loaded = PlayerProfile.LoadProfile("Carol");
		Assert.Equal(new object[] { "Carol", saved.ProfileGuid, saved.FactionGuid, 42, 7, 3 },
			new object[] { loaded.ProfileName, loaded.ProfileGuid, loaded.FactionGuid, loaded.Credits, loaded.InventoryData[0].PrefabID, loaded.InventoryData[0].Count });
		// A name with no saved profile yields null rather than throwing.
		Assert.Null(PlayerProfile.LoadProfile("Nobody"));
	}

	[Fact]
	public void AGameEffectsModifierChangesAValueUntilTheEffectEnds()
	{
		PlayerControllerComponent ship = TestGame.Hosted();
		float radar = ship.RadarRange.CurrentValue;
		ship.GetComponent<GameEffectComponent>().ApplyGameEffect(boost);
		// With the 1.5 modifier, a radar range of 100 reads 150 right after the effect is applied.
		Assert.Equal(radar * 1.5f, ship.RadarRange.CurrentValue);
		// The effect lasts half a second, so within a second of game time the range must return to
		// its starting value.
		Assert.True(TestGame.Until(() => ship.RadarRange.CurrentValue == radar, 1f));
	}

	[Fact]
	public void ASoftReferenceResolvesUntilItsObjectIsDestroyed()
	{
		TestGame.Fresh();
		GameObject go = GameManager.Instance.InstantiateGameObject(boost.gameObject, Vector3.zero, Quaternion.identity);
		SoftReference<GameObject> toObject = SoftReferenceService.Instance.GetSoftRef(go);
		SoftReference<GameEffect> toComponent = SoftReferenceService.Instance.GetSoftRef<GameEffect>(go.GetComponent<GameEffect>());
		Assert.True(toObject.GetObject() == go && toComponent.GetObject() == go.GetComponent<GameEffect>());
		GameManager.Instance.DestroyOrRecycleObject(go);
		// Both references give null after the object is destroyed or recycled, including the one
		// held through a component.
		Assert.True(toObject.GetObject() == null && toComponent.GetObject() == null);
	}
}
