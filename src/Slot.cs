/*
 * Manages the ship objects shown for one shipyard slot: a main ship and a list of support ships.
 * The first support is the base ship, and any extra copies are called variants. Saved data is not
 * held here; Data asks the Shipyard for the SlotData at Index on each access, and a build is
 * picked from it by BuildIndex. LoadBuild and ReloadBuild push saved builds into the live ships,
 * adding or removing variants according to LoadVariantsMode. GetActualShipBuild reads the live
 * ships back into a new ShipBuildData. When Main is null the slot counts as empty, and most
 * operations then return without effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Modules;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;

public class Slot
{
	public const int MAX_BUILDS_CURRENT = 3;
	public const int MAX_BUILDS = 5;

	public Slot(int index, ShipService shipService, Shipyard shipyard, PlayerData player) {
		Index = index;
		_shipService = shipService;
		_shipyard = shipyard;
		_player = player;
	}

	public int Index { get; }
	public Ship Main { get; private set; }
	public List<Ship> Supports { get; private set; }
	public GameObject EmptyGraphics { get; private set; }
	/// <summary>
	/// Null when the shipyard has no data for this slot. BuildIndex then reads 0, but its setter
	/// needs Data to exist.
	/// </summary>
	public ShipBuildData CurrentBuild => Data?.Builds[BuildIndex];
	public ShipClass Class => Main.Blueprint.Class;
	public int BuildIndex {
		get => Data?.BuildIndex ?? 0;
		set => Data.BuildIndex = value;
	}

	public bool IsEmpty => Main == null;
	public int VariantsCountInSlot => Supports?.Count ?? 0;
	public Ship FirstSupport => Supports?.FirstOrDefault();

	/// <summary>
	/// Looked up on every access, so it always reflects the list Shipyard.SetShips stored last.
	/// </summary>
	public SlotData Data => _shipyard.GetSlotData(Index);

	public bool CanClaimWinStreakReward => Data?.CanClaimWinStreakReward ?? false;

	public int SupportCountInBlueprint => Main.Blueprint.supportShipCount;
	public bool HasSupportInBlueprint => SupportCountInBlueprint > 0;
	public bool HasSupportInData => Data.VariantsCountInData > 0;
	public bool HasSupportInSlot => VariantsCountInSlot > 0;
	/// <summary>
	/// Variants exist only when the blueprint allows more than one support ship; a single support
	/// is not a variant.
	/// </summary>
	public bool HasVariantsInBlueprint => SupportCountInBlueprint > 1;
	public bool HasVariantsInData => Data.HasVariantsInData;
	public bool HasVariantsInSlot => VariantsCountInSlot > 1;
	public Blueprint Blueprint => Main?.Blueprint;
	readonly ShipService _shipService;
	readonly PlayerData _player;
	private readonly Shipyard _shipyard;

	public void CloneVariants(ModulesData modulesData) {
		if (IsEmpty) return;

		var supportCountInBlueprint = SupportCountInBlueprint;
		if (supportCountInBlueprint <= 1) return; // Nothing to clone

		// Each copy sits 40 units further along x than the first support, so copy i is placed at i
		// × 40.
		var offset = new Vector3(40f, 0, 0);
		var firstSupport = FirstSupport;
		var parent = firstSupport.Transform.parent;
		var data = firstSupport.GetShipSaveData();
		// Adds supportCountInBlueprint − 1 copies of the first support's save data, starting at
		// index 1 whatever the slot already holds. Each copy is named after the list count once it
		// is added.
		for (var i = 1; i < supportCountInBlueprint; i++) {
			var support = _shipService.InstantiateShip(ShipKind.Build, true, modulesData, firstSupport.Parent, parent);
			support.Transform.position = firstSupport.Transform.position + offset * i;
			support.LoadData(data, ShipLoadState.BuildUi);
			Supports.Add(support);
			support.RenameShip(false, Supports.Count);
		}
	}

	public void CopyVariants() {
		if (IsEmpty) {
			return;
		}

		if (SupportCountInBlueprint <= 1) {
			return; // Nothing to clone
		}

		// Only supports already in the slot are overwritten; this method creates none.
		var varsInSlot = VariantsCountInSlot;
		if (varsInSlot <= 1) {
			return; // Nothing to clone
		}

		var support = FirstSupport;
		var data = support.GetShipSaveData();
		// Each later support reloads the first support's modules with its undo history cleared and
		// copies its trial flags, so all variants match the first.
		for (var i = 1; i < varsInSlot; i++) {
			Ship sup = Supports[i];
			sup.ReloadModules(data, clearUndo: true);
			sup.RenameShip(false, i + 1);
			sup.IsTrial = support.IsTrial;
			sup.ShipTrialId = support.ShipTrialId;
		}
	}

	public void LoadVariants(List<ShipData> supports, ModulesData modulesData, ShipLoadState targetState) {
		if (IsEmpty) {
			return;
		}

		if (!HasVariantsInBlueprint) {
			return; // Nothing to clone
		}

		// A single saved support gives nothing to add.
		if (supports == null || supports.Count <= 1) {
			return;
		}

		Vector3 offset = new Vector3(40f, 0, 0);
		Ship firstSupport = FirstSupport;

		int supportCountInBlueprint = SupportCountInBlueprint;
		int supportsCountInSlot = Supports.Count;
		// Fills only the gap between the supports present and the blueprint count. With 1 present
		// and 3 allowed, ships for indices 1 and 2 are created; each loads the data at its own
		// index and takes the first support's trial flags.
		for (int index = supportsCountInSlot; index < supportCountInBlueprint; ++index) {
			Ship support = _shipService.InstantiateShip(
				ShipKind.Build,
				true, 
				modulesData, 
				firstSupport.Parent, 
				firstSupport.Transform.parent);
			support.Transform.position = firstSupport.Transform.position + offset * index;
			support.LoadData(supports[index], targetState);
			support.IsTrial = firstSupport.IsTrial;
			support.ShipTrialId = firstSupport.ShipTrialId;
			Supports.Add(support);
			support.RenameShip(false, Supports.Count);
		}
	}

	public void DestroyVariants() {
		if (IsEmpty) {
			return;
		}

		if (!HasVariantsInBlueprint) {
			return; // Nothing to destroy
		}

		// Walks backward down to index 1, so a removal never shifts an entry not yet visited, and
		// the first support stays.
		for (var i = Supports.Count - 1; i > 0; i--) {
			UnityEngine.Object.Destroy(Supports[i].gameObject);
			Supports.RemoveAt(i);
		}
	}

	public void InvokeOnShips([NotNull] Action<Ship> action) {
		if (IsEmpty) {
			return;
		}

		// The main ship is visited first, then every support in list order.
		action.Invoke(Main); // Main

		if (HasSupportInSlot) {
			for (int i = 0; i < Supports.Count; ++i) {
				var variant = Supports[i];
				action.Invoke(variant);
			}
		}
	}

	public void KillTweens() {
		InvokeOnShips((ship) => {
			ship.Transform.DOKill(false);
		});
	}

	public void SetGridVisibility(bool isVisible, bool instant = false) {
		InvokeOnShips((ship) => {
			ship.SetGridVisibility(isVisible, instant);
		});
	}

	public void CancelHighlight(bool instant) {
		InvokeOnShips(x => {
			x.CancelHighlight(instant);
		});
	}

	public void SetShipsVisibility(bool isVisible) {
		InvokeOnShips(x => {
			x.gameObject.SetActive(isVisible);
		});
	}

	public void HidePreviewMods() {
		InvokeOnShips((ship) => {
			ship.SetPreviewMods(false, 0);
			ship.SetGridVisibility(false, true);
		});
	}

	void DestroyShips() {
		InvokeOnShips((ship) => { UnityEngine.Object.Destroy(ship.gameObject); });
		// Clearing Main makes IsEmpty true; Supports becomes null, so the support counts read 0.
		Main = null;
		Supports = null;
	}

	void DestroyEmptyGraphics() {
		if (EmptyGraphics != null) {
			UnityEngine.Object.Destroy(EmptyGraphics);
			EmptyGraphics = null;
		}
	}

	public void DestroyAll() {
		DestroyShips();
		DestroyEmptyGraphics();
	}

	public void SetEmptyGraphics(GameObject empty) {
		DestroyShips();
		// Any ships are destroyed, but an existing empty-graphics instance is kept rather than
		// replaced.
		if (EmptyGraphics == null) {
			EmptyGraphics = UnityEngine.Object.Instantiate(empty);
		}
	}

	public void SetShips(Ship main, Ship support) {
		SetShips(main, support == null ? null : new List<Ship> { support });
	}

	public void SetShips(Ship main, List<Ship> support) {
		// Both the current ships and the empty graphics are destroyed before the new ships are
		// taken, so the slot never shows both.
		DestroyShips();
		DestroyEmptyGraphics();
		Main = main;
		Supports = support;
	}

	public ShipBuildData GetActualShipBuild() {
		if (IsEmpty) {
			return null;
		}

		// A fresh snapshot of the live ships; Supports stays unset when the slot has no supports.
		var build = new ShipBuildData { Main = Main.GetShipSaveData() };

		if (HasSupportInSlot) {
			build.Supports = Supports.Select(x => x.GetShipSaveData()).ToList();
		}

		return build;
	}

	public void ReloadBuild(ShipLoadState targetState, LoadVariantsMode loadVariantsMode) {
		LoadBuild(CurrentBuild, targetState, loadVariantsMode);
	}

	public void RestoreBuildData() {
		var build = CurrentBuild;
		if (!IsEmpty) {
			// Uses SetData rather than LoadData, so no ShipLoadState is involved; supports are
			// matched to saved entries by position.
			Main.SetData(build.Main);
		}

		if (HasSupportInBlueprint) {
			for (var i = 0; i < Supports.Count; i++) {
				Supports[i].SetData(build.Supports[i]);
			}
		}
	}

	void LoadBuild(ShipBuildData build, ShipLoadState targetState, LoadVariantsMode loadVariantsMode) {
		if (!IsEmpty) {
			Main.LoadData(build.Main, targetState);
		}

		// A blueprint with support ships requires saved support data; the method throws otherwise.
		if (HasSupportInBlueprint) {
			if (!HasSupportInData)
				throw new Exception($"Support exists in blueprint {Main?.Blueprint?.name}, but does not exist in data");
			var datas = build.Supports;
			switch (loadVariantsMode) {
				case LoadVariantsMode.NoChange:
					// Do nothing
					break;
				case LoadVariantsMode.SingleVariant:
					if (Supports.Count > 1) {
						// Destroy variants
						DestroyVariants();
					}

					break;
				case LoadVariantsMode.AllDataVariants:
					// Only moves between one support and several are handled. One live support
					// with several saved grows to the blueprint count through LoadVariants.
					// Several live supports with one saved shrink to the first.
					if (Supports.Count == 1 && datas.Count > 1) {
						LoadVariants(datas, _player.ModulesData, targetState);
					} else if (Supports.Count > 1 && datas.Count == 1) {
						// Destroy variants
						DestroyVariants();
					}

					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(loadVariantsMode), loadVariantsMode, null);
			}

			// After any resizing, each live support loads the saved entry at its position, so the
			// saved list needs at least as many entries as there are live supports.
			for (var i = 0; i < Supports.Count; i++) {
				Supports[i].LoadData(datas[i], targetState);
			}
		}
	}

	public HashSet<BuildFaults> GetSupportBuildFaults() {
		// The faults of all supports are merged, and duplicates collapse in the set.
		return !HasSupportInSlot ? new HashSet<BuildFaults>() : new HashSet<BuildFaults>(Supports.SelectMany(x => x.GetBuildFaults()));
	}

	internal void SetShipsActive(bool isActive, Ship except = null) {
		InvokeOnShips((s) => {
			if (s != except) {
				s.gameObject.SetActive(isActive);
			}
		});
	}

	public List<Ship> GetAllShips(bool singleSupport = false) {
		// Main is included even when it is null. Supports follow, or only the first support when
		// singleSupport is set.
		var result = new List<Ship>() {Main};
		if (!HasSupportInSlot) {
			return result;
		}
		
		if (singleSupport) {
			result.Add(FirstSupport);
		} else {
			result.AddRange(Supports);
		}

		return result;
	}

	public Ship GetShip(int index) {
		if(index < 0 ) 
			return null;
		// Index 0 is the main ship, and 1 to Supports.Count map to supports shifted by one, so
		// index 2 returns Supports[1]. Any other index gives null.
		if(index == 0) 
			return Main;
		if(HasSupportInSlot && index <= Supports.Count) 
			return Supports[index - 1];
		return null;
	}

	public void LoadBuild(int index, ShipLoadState targetState, LoadVariantsMode loadVariantsMode) {
		var build = Data.Builds[index];
		LoadBuild(build, targetState, loadVariantsMode);
		// BuildIndex is written to the slot data only after the build has loaded.
		BuildIndex = index;
	}

	public bool IsBuildChanged() {
		var actual = GetActualShipBuild();
		var save = Data.Builds[BuildIndex];
		// Compares a snapshot of the live ships with the saved build at BuildIndex through Equals.
		return !actual.Equals(save);
	}

	public void ApplyDataModMask(int mask, bool support) {
		// The mask is ORed into every saved build, not just the current one, on either all
		// supports or the main ship.
		Data.Builds.ForEach(ship => {
			if(support) {
				ship.Supports?.ForEach(supportData => {
					supportData.ModMask |= mask;
				});
			} else {
				ship.Main.ModMask |= mask;
			}
		});
	}
}
