/*
 * Lists the registry Run keys and startup folders a startup entry can come from.
 */
namespace CleanupToolbox.Startup;

/// <summary>启动项来源。</summary>
internal enum StartupSource
{
    CurrentUserRun,
    LocalMachineRun,
    LocalMachineRun32,
    UserStartupFolder,
    CommonStartupFolder,
}
