// Plain stand-in for the game and its generated hook, with the host's set-up.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using Picker = RoR2.PickupPickerController;

namespace RoR2
{
	/// <summary>
	/// The game's ItemTier also has Lunar, void and NoTier values, with Boss after Lunar; here only
	/// four tiers exist, which sets the order of tier text.
	/// </summary>
	public enum ItemTier { Tier1, Tier2, Tier3, Boss }
	public enum ItemIndex { None = -1 }
	public record struct ItemDef(string name);

	public static class ItemCatalog
	{
		static string[] names = { };

		public static void SetItemDefs(params string[] itemNames) => names = itemNames;
		public static ItemIndex FindItemIndex(string name) => (ItemIndex)Array.IndexOf(names, name);
		public static ItemDef GetItemDef(ItemIndex index) => new(names[(int)index]);
	}

	public record struct PickupIndex(ItemIndex itemIndex)
	{
		public static readonly PickupIndex none = new(ItemIndex.None);

		public override string ToString() => this == none ? "none" : ItemCatalog.GetItemDef(itemIndex).name;
	}

	public static class RoR2Application
	{
		public static Action onLoad, onUpdate;

		public static void RunFrames(int count) {
			for (int frame = 0; frame < count; frame++, Time.time += 0.05f) onUpdate();
		}
	}

	public class Run : MonoBehaviour
	{
		public static Run instance;
		public static Action<Run> onRunStartGlobal;

		void OnEnable() => onRunStartGlobal?.Invoke(instance = this);
	}

	public class CharacterMaster : MonoBehaviour { }
	public class CameraRigController : MonoBehaviour { }
	public class HealthComponent : MonoBehaviour { public bool alive = true; }
	public class InputBankTest : MonoBehaviour { public Vector3 aimOrigin; }

	public class CharacterBody : MonoBehaviour
	{
		public CharacterMaster master;
		public HealthComponent healthComponent;
		public InputBankTest inputBank;
		public Vector3 corePosition => transform.position;
	}

	public class LocalUser { public CharacterBody cachedBody; public CharacterMaster cachedMaster; }

	public static class LocalUserManager
	{
		static LocalUser firstUser;

		public static LocalUser GetFirstLocalUser() => firstUser;

		public static void AddLocalPlayer() {
			var body = new GameObject().AddComponent<CharacterBody>();
			body.healthComponent = body.gameObject.AddComponent<HealthComponent>();
			body.gameObject.AddComponent<Interactor>();
			body.master = new GameObject().AddComponent<CharacterMaster>();
			firstUser = new LocalUser { cachedBody = body, cachedMaster = body.master };
		}
	}

	public enum Interactability { Disabled, Available }

	public class Interactor : MonoBehaviour
	{
		public void AttemptInteraction(GameObject target) {
			var picker = target.GetComponent<Picker>();
			if (picker.GetInteractability(this) != Interactability.Available) return;
			var prompt = picker.GetComponent<NetworkUIPromptController>();
			prompt.currentParticipantMaster = GetComponent<CharacterBody>().master;
			picker.OnDisplayBegin(prompt, LocalUserManager.GetFirstLocalUser(), null);
		}
	}

	public static class InstanceTracker
	{
		static class Instances<T> { public static readonly List<T> list = new(); }

		public static List<T> GetInstancesList<T>() => Instances<T>.list;
	}

	public class NetworkUIPromptController : MonoBehaviour
	{
		public CharacterMaster currentParticipantMaster;

		void OnEnable() => InstanceTracker.GetInstancesList<NetworkUIPromptController>().Add(this);
	}

	public record struct UniquePickup(PickupIndex pickupIndex, bool isTempItem = false, bool isRental = false);

	public class PickupPickerController : MonoBehaviour
	{
		public record struct Option(UniquePickup pickup, bool available = true);

		public Option[] options;
		public GameObject panelPrefab;
		public float cutoffDistance;
		// What the host reads.
		public PickupIndex given = PickupIndex.none;
		public bool menuOpened;

		void OnEnable() => InstanceTracker.GetInstancesList<Picker>().Add(this);

		public Interactability GetInteractability(Interactor activator) => given == PickupIndex.none ? Interactability.Available : Interactability.Disabled;

		// The game's own body opens the menu.
		public void OnDisplayBegin(NetworkUIPromptController prompt, LocalUser user, CameraRigController camera) =>
			On.RoR2.PickupPickerController.Wrap((self, _, _, _) => self.menuOpened = true)(this, prompt, user, camera);

		public void SubmitChoice(int index) {
			given = options[index].pickup.pickupIndex;
			GetComponent<NetworkUIPromptController>().currentParticipantMaster = null;
		}
	}
}

namespace RoR2.Artifacts
{
	public static class CommandArtifactManager
	{
		public static readonly GameObject commandCubePrefab = new();

		static CommandArtifactManager() {
			var picker = commandCubePrefab.AddComponent<Picker>();
			(picker.enabled, picker.panelPrefab, picker.cutoffDistance) = (false, new(), 6);
		}

		// The host's set-up.
		public static Picker CreateEssence(Vector3 position, params Picker.Option[] options) {
			var essence = new GameObject();
			essence.transform.position = position;
			essence.AddComponent<NetworkUIPromptController>();
			var picker = essence.AddComponent<Picker>();
			var prefab = commandCubePrefab.GetComponent<Picker>();
			(picker.panelPrefab, picker.cutoffDistance, picker.options) = (prefab.panelPrefab, prefab.cutoffDistance, options);
			return picker;
		}
	}
}

namespace On.RoR2
{
	public static class PickupPickerController
	{
		public delegate void orig_OnDisplayBegin(Picker self, NetworkUIPromptController prompt, LocalUser user, CameraRigController camera);
		public delegate void hook_OnDisplayBegin(orig_OnDisplayBegin orig, Picker self, NetworkUIPromptController prompt, LocalUser user, CameraRigController camera);

		public static event hook_OnDisplayBegin OnDisplayBegin;

		// The hook added last runs first.
		internal static orig_OnDisplayBegin Wrap(orig_OnDisplayBegin orig) =>
			OnDisplayBegin?.GetInvocationList().Cast<hook_OnDisplayBegin>().Aggregate(orig, (next, hook) => (s, p, u, c) => hook(next, s, p, u, c)) ?? orig;
	}
}
