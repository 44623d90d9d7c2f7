/*
 * Marks a class as a preloader patcher with an optional id, name and version; because it is
 * conditional on CodeGeneration, its uses stay in metadata only when that symbol is defined.
 */
namespace BepInEx.Preloader.Core.Patching;

#pragma warning disable

#nullable enable
[System.AttributeUsage(
    System.AttributeTargets.Class,
    Inherited = false,
    AllowMultiple = false)]
[System.Diagnostics.Conditional("CodeGeneration")]
internal sealed class PatcherAutoPluginAttribute(string? id = null, string? name = null, string? version = null) : System.Attribute
{
}
