// Small working replacement for the CommandQueue plugin.
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using RoR2;

namespace CommandQueue;

[BepInPlugin("com.kuberoot.commandqueue", "CommandQueue", "1.0.0")]
public class CommandQueuePlugin : BaseUnityPlugin
{
	static IEnumerator SubmitQueuedChoiceNextFrame(PickupPickerController picker, ItemTier tier, PickupIndex pickup, NetworkUIPromptController prompt, LocalUser user, CameraRigController camera) {
		yield return null;
		int index = Array.FindIndex(picker.options, option => option.available && option.pickup.pickupIndex == pickup);
		if (index >= 0 && QueueManager.queue.Remove((tier, pickup))) picker.SubmitChoice(index);
	}
}

public static class QueueManager
{
	public static readonly List<(ItemTier tier, PickupIndex pickup)> queue = new();

	public static IEnumerable<(ItemTier, PickupIndex)> PeekAllUnreserved() => queue.ToArray();
}
