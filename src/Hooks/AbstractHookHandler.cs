/*
 * Base for hook handlers: the plugin sets Plugin, then calls RegisterHooks and later
 * UnregisterHooks; ModConfig reads the plugin's settings on each access.
 */
using AutoItemPickup.Configuration;

namespace AutoItemPickup.Hooks;

public abstract class AbstractHookHandler
{
	public AutoItemPickupPlugin Plugin { get; internal set; } = null!;
	public Config ModConfig => Plugin.modConfig;

	public abstract void RegisterHooks();
	public abstract void UnregisterHooks();
}
