/*
 * Automatically opens nearby Command pickers for the local player when one of them offers an item
 * ID held in the CommandQueue plugin's queue, then hands the choice to that plugin instead of
 * showing the menu. RegisterHooks resolves two methods from that plugin by reflection into
 * delegates, and hooks nothing if either is missing. Update runs every frame but is throttled. It
 * picks the nearest eligible picker, records it in pendingInteraction and interacts with it.
 * OnDisplayBegin, hooked again at each run start, intercepts the menu only for that recorded
 * picker and starts the plugin's submit coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;


namespace AutoItemPickup.Hooks;

//CommandQueue has its own object queue, separate from the game's command-cube menus.
// It stores only IDs, so the matching CommandArtifact pickers must be discovered here.
// This merely reproduces the local user's manual menu choice if that option is still available.
public class CommandQueueHandler : AbstractHookHandler
{
	/// <summary>
	/// Returns the queue's (tier, pickup) pairs in queue order; null until RegisterHooks has
	/// resolved both methods.
	/// </summary>
	Func<IEnumerable<(ItemTier, PickupIndex)>>? peekAllUnreserved;
	float nextScan;
	BaseUnityPlugin? queuePluginInstance;
	/// <summary>
	/// The picker Update last tried to open; OnDisplayBegin intercepts only this instance and
	/// clears it once it is consumed.
	/// </summary>
	PickupPickerController? pendingInteraction;
	float pendingUntil;
	Func<PickupPickerController, ItemTier, PickupIndex, NetworkUIPromptController?, LocalUser, CameraRigController, IEnumerator>? submitQueuedChoice;
	/// <summary>
	/// Tracks the display hook so it is never subscribed twice and is removed only if it was added.
	/// </summary>
	bool displayHookRegistered;
	/// <summary>
	/// Time before which further caught errors are not logged.
	/// </summary>
	float nextErrorLog;
	
	public override void RegisterHooks() {
		// Without the queue plugin, no delegates are bound and no events are subscribed, so Update
		// and the display hook never run.
		if (!Chainloader.PluginInfos.TryGetValue("com.kuberoot.commandqueue", out var queuePlugin)) return;
		
		var peek = queuePlugin.Instance.GetType().Assembly.GetType("CommandQueue.QueueManager")?
			.GetMethod("PeekAllUnreserved", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
		// The return type must match exactly, or the cast after CreateDelegate would fail.
		if (peek == null || peek.ReturnType != typeof(IEnumerable<(ItemTier, PickupIndex)>)) {
			Log.LogWarning("CommandQueue does not expose PeekAllUnreserved; automatic Command interaction is disabled.");
			return;
		}
		
		// A non-public static method; GetMethod returns null unless all six parameter types match
		// exactly.
		var submit = queuePlugin.Instance.GetType().GetMethod("SubmitQueuedChoiceNextFrame", BindingFlags.NonPublic | BindingFlags.Static, null,
		                                   new[] { typeof(PickupPickerController), typeof(ItemTier), typeof(PickupIndex), typeof(NetworkUIPromptController), typeof(LocalUser), typeof(CameraRigController) }, null);
		if (submit == null || submit.ReturnType != typeof(IEnumerator)) {
			Log.LogWarning("CommandQueue does not expose the supported queued-choice coroutine; automatic Command interaction is disabled.");
			return;
		}
		submitQueuedChoice = (Func<PickupPickerController, ItemTier, PickupIndex, NetworkUIPromptController?, LocalUser, CameraRigController, IEnumerator>)
			Delegate.CreateDelegate(typeof(Func<PickupPickerController, ItemTier, PickupIndex, NetworkUIPromptController?, LocalUser, CameraRigController, IEnumerator>), submit);
		
		peekAllUnreserved = (Func<IEnumerable<(ItemTier, PickupIndex)>>)Delegate.CreateDelegate(typeof(Func<IEnumerable<(ItemTier, PickupIndex)>>), peek);
		queuePluginInstance = queuePlugin.Instance;
		Run.onRunStartGlobal += OnRunStart;
		// When hooks are registered mid-run, onRunStartGlobal has already fired, so the run-start
		// setup is applied directly.
		if (Run.instance) OnRunStart(Run.instance);
		RoR2Application.onUpdate += Update;
		Log.LogInfo("CommandQueue integration ready: nearby queued Command essences can be opened automatically for the local player.");
	}
	
	public override void UnregisterHooks() {
		RoR2Application.onUpdate -= Update;
		Run.onRunStartGlobal -= OnRunStart;
		if (displayHookRegistered) On.RoR2.PickupPickerController.OnDisplayBegin -= OnDisplayBegin;
		displayHookRegistered = false;
		peekAllUnreserved = null;
		submitQueuedChoice = null;
		queuePluginInstance = null;
		pendingInteraction = null;
	}
	
	/// <summary>
	/// Removes the display hook before adding it, so repeated run starts leave a single
	/// subscription; it also drops any stale pending picker and makes the next scan run
	/// immediately.
	/// </summary>
	void OnRunStart(Run run) {
		if (displayHookRegistered) {
			On.RoR2.PickupPickerController.OnDisplayBegin -= OnDisplayBegin;
		}
		On.RoR2.PickupPickerController.OnDisplayBegin += OnDisplayBegin;
		displayHookRegistered = true;
		pendingInteraction = null;
		nextScan = 0;
	}
	
	void OnDisplayBegin(On.RoR2.PickupPickerController.orig_OnDisplayBegin orig, PickupPickerController self, NetworkUIPromptController prompt, LocalUser user, CameraRigController camera) {
		if (self == pendingInteraction && ModConfig.autoOpenQueuedCommand.Value && queuePluginInstance && queuePluginInstance.isActiveAndEnabled && user == LocalUserManager.GetFirstLocalUser()) {
			// Suppress the usual menu, then submit the next available queued ID through
			// CommandQueue's own validated queued-choice path for this same picker instance.
			pendingInteraction = null;
			// The outer loop follows queue order, so the earliest queued ID offered wins. For
			// example, with queue [A, B] and a menu offering B then A, A is submitted. Temporary
			// and rental pickups are skipped, as in Update. If nothing matches, the code falls
			// through and the normal menu opens.
			foreach ((ItemTier tier, PickupIndex wanted) in peekAllUnreserved!()) {
				foreach (var option in self.options) {
					if (option.available && option.pickup.pickupIndex == wanted && !option.pickup.isTempItem && !option.pickup.isRental) {
						self.StartCoroutine(submitQueuedChoice!(self, tier, wanted, prompt, user, camera));
						return;
					}
				}
			}
		}
		orig(self, prompt, user, camera);
	}
	
	void Update() {
		if (!Plugin || !Plugin.isActiveAndEnabled || !ModConfig.autoOpenQueuedCommand.Value || !Run.instance) return;
		if (Time.time < nextScan) return;
		nextScan = Time.time + 0.2f; // Cheap throttle for the cross-mod queue query.
		try {
		if (!queuePluginInstance || !queuePluginInstance.isActiveAndEnabled) return;
		if (pendingInteraction && Time.time < pendingUntil) return; // Give the same hook/coroutine one second to submit before trying another object.
		
		LocalUser? user = LocalUserManager.GetFirstLocalUser();
		CharacterBody? body = user?.cachedBody;
		CharacterMaster? master = user?.cachedMaster;
		// A missing or dead body stops the scan, so nothing is opened for a dead player.
		if (!body || !master || !body.healthComponent || !body.healthComponent.alive) return;
		
		Interactor? interactor = body.GetComponent<Interactor>();
		if (!interactor) return;
		
		// Don't open another choice while a prompt is already open for this player.
		foreach (NetworkUIPromptController prompt in InstanceTracker.GetInstancesList<NetworkUIPromptController>()) {
			// A prompt whose participant is this player's master means a menu is already open for
			// them.
			if (prompt && prompt.currentParticipantMaster == master) return;
		}
		
		// Command pickers are recognised by sharing the command cube prefab's panel; pickers with
		// another panel are ignored.
		var commandPrefab = RoR2.Artifacts.CommandArtifactManager.commandCubePrefab;
		var commandController = commandPrefab ? commandPrefab.GetComponent<PickupPickerController>() : null;
		if (!commandController || !commandController.panelPrefab) return;
		
		HashSet<PickupIndex> wanted = new HashSet<PickupIndex>();
		foreach ((ItemTier _, PickupIndex id) in peekAllUnreserved!())
			if (id != PickupIndex.none) wanted.Add(id);
		// An empty queue skips the picker scan entirely.
		if (wanted.Count == 0) return;
		
		PickupPickerController? target = null;
		float distanceSqr = float.PositiveInfinity;
		Vector3 origin = body.inputBank ? body.inputBank.aimOrigin : body.corePosition;
		// Iterates over an array copy of the tracked list, not the live list.
		foreach (PickupPickerController picker in InstanceTracker.GetInstancesList<PickupPickerController>().ToArray()) {
			if (!picker || !picker.isActiveAndEnabled || picker.panelPrefab != commandController.panelPrefab
			    || picker.GetInteractability(interactor) != Interactability.Available)
				continue;
			
			// The reach is the configured radius capped at the picker's cutoff minus 0.5, and
			// never below 0. With a radius of 10 and a cutoff of 6, maxDistance is 5.5. With a
			// cutoff of 0.3 it is 0.
			float maxDistance = Mathf.Min(ModConfig.queuedCommandRadius.Value, Mathf.Max(0, picker.cutoffDistance - .5f));
			float sqr = (picker.transform.position - origin).sqrMagnitude;
			// Squared distances avoid a square root. Skipping anything not strictly closer keeps
			// the nearest picker, and the first one seen on a tie.
			if (sqr > maxDistance * maxDistance || sqr >= distanceSqr) continue;
			
			bool contains = false;
			foreach (var option in picker.options)
			if (option.available && wanted.Contains(option.pickup.pickupIndex) && !option.pickup.isTempItem && !option.pickup.isRental) {
				contains = true; break;
			}
			if (contains) { target = picker; distanceSqr = sqr; }
		}
		
		if (target) {
			// Recorded before interacting so the display hook can recognise the picker. Another
			// target is tried only after the one-second window.
			pendingInteraction = target;
			pendingUntil = Time.time + 1f;
			interactor.AttemptInteraction(target.gameObject);
		}
		} catch (Exception e) {
			// Game/UI objects can be destroyed while this Update callback is in flight. Treat a
			// missed scan as per-frame noise instead of an unhandled Unity callback exception.
			nextScan = Time.time + 2f;
			// A failure also pushes the next scan 2 seconds out, and errors are logged at most
			// once every 10 seconds.
			if (Time.time >= nextErrorLog) {
				nextErrorLog = Time.time + 10f;
				Log.LogError($"Automatic CommandQueue interaction failed; retrying after a short delay.\n{e}");
			}
		}
	}
}
