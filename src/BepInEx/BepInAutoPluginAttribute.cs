/*
 * Marks a class as a plugin with an optional id, name and version; because the attribute is
 * conditional on CodeGeneration, its uses stay in metadata only when that symbol is defined.
 */
namespace BepInEx;

#pragma warning disable

#nullable enable
[System.AttributeUsage(
    System.AttributeTargets.Class,
    Inherited = false,
    AllowMultiple = false)]
[System.Diagnostics.Conditional("CodeGeneration")]
internal sealed class BepInAutoPluginAttribute(string? id = null, string? name = null, string? version = null) : System.Attribute
{
}
