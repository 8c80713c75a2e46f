namespace System.Runtime.CompilerServices;

/// <summary>net48 lacks this marker type, which the compiler needs for <c>init</c> accessors and records.</summary>
internal static class IsExternalInit
{
}
