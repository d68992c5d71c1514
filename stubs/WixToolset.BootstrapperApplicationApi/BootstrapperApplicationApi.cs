// Stand-in for the WiX bootstrapper application API, not served here, and the Burn engine behind it:
// only the members that src/ calls. Engine keeps the variables in memory and prints what Burn logs.
using System;
using System.Collections.Generic;
using System.Threading;

namespace WixToolset.BootstrapperApplicationApi;

public enum LaunchAction { Install, Uninstall, Modify, Repair }
public enum LogLevel { Standard, Error }
public enum BOOTSTRAPPER_CACHE_TYPE { Remove, Keep }

public interface IBootstrapperCommand
{
    LaunchAction Action { get; }
    string CommandLine { get; }
}

public interface IEngine
{
    void Log(LogLevel level, string message);
    void SetVariableString(string name, string value, bool formatted);
    void SetVariableNumeric(string name, long value);
    string GetVariableString(string name);
    long GetVariableNumeric(string name);
    bool ContainsVariable(string name);
    void Detect();
    void Plan(LaunchAction action);
    void Apply(IntPtr hwndParent);
    void Quit(int exitCode);
}

public record CreateEventArgs(IEngine Engine, IBootstrapperCommand Command);
public record StatusEventArgs(int Status);
public record PlanPackageBeginEventArgs(string PackageId)
{
    public BOOTSTRAPPER_CACHE_TYPE CacheType { get; set; } = BOOTSTRAPPER_CACHE_TYPE.Keep;
}

public abstract class BootstrapperApplication
{
    protected IEngine engine;
    public event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin;
    public event EventHandler<StatusEventArgs> PlanComplete;
    public event EventHandler<StatusEventArgs> ApplyComplete;

    protected virtual void OnCreate(CreateEventArgs args) => engine = args.Engine;
    protected abstract void Run();

    internal void Create(CreateEventArgs args) => OnCreate(args);
    internal void RunApplication() => Run();
    internal void RaisePlanPackageBegin(PlanPackageBeginEventArgs e) => PlanPackageBegin?.Invoke(this, e);
    internal void RaisePlanComplete(int status) => PlanComplete?.Invoke(this, new StatusEventArgs(status));
    internal void RaiseApplyComplete(int status) => ApplyComplete?.Invoke(this, new StatusEventArgs(status));
}

public class Engine(BootstrapperApplication application, params string[] packageIds) : IEngine
{
    private record Command(LaunchAction Action, string CommandLine) : IBootstrapperCommand;

    private readonly Dictionary<string, object> _variables = new();

    public void Create(LaunchAction action, string commandLine) =>
        application.Create(new CreateEventArgs(this, new Command(action, commandLine)));

    public void Log(LogLevel level, string message) => Console.WriteLine($"{level}: {message}");
    /// <summary>
    /// The formatted flag is dropped in this stub, whereas Burn keeps it and expands such a value
    /// when it is read.
    /// </summary>
    public void SetVariableString(string name, string value, bool formatted) => Set(name, value);
    public void SetVariableNumeric(string name, long value) => Set(name, value);
    public string GetVariableString(string name) => _variables.GetValueOrDefault(name)?.ToString();
    public long GetVariableNumeric(string name) => Convert.ToInt64(_variables.GetValueOrDefault(name, 0L));
    public bool ContainsVariable(string name) => _variables.ContainsKey(name);
    /// <summary>
    /// Detect does nothing in this stub, whereas Burn's Detect scans the machine and raises the
    /// detect events.
    /// </summary>
    public void Detect() { }
    /// <summary>
    /// This stub raises ApplyComplete with status 0 at once, on the calling thread, whereas Burn
    /// applies in the background and reports later.
    /// </summary>
    public void Apply(IntPtr hwndParent) => application.RaiseApplyComplete(0);
    public void Quit(int exitCode) => Console.WriteLine($"Quit: exit code {exitCode}");

    /// <summary>
    /// Planning here is synchronous: it raises PlanPackageBegin for each constructor package, then
    /// PlanComplete with 0. Burn plans in the background.
    /// </summary>
    public void Plan(LaunchAction action)
    {
        foreach (var packageId in packageIds)
        {
            var e = new PlanPackageBeginEventArgs(packageId);
            application.RaisePlanPackageBegin(e);
            Console.WriteLine($"Plan {action} {packageId}: cache type {e.CacheType}");
        }
        application.RaisePlanComplete(0);
    }

    private void Set(string name, object value)
    {
        _variables[name] = value;
        Console.WriteLine($"Variable {name} = {value}");
    }
}

public static class ManagedBootstrapperApplication
{
    public static void Run(BootstrapperApplication application)
    {
        var action = LaunchAction.Install;
        var rest = new List<string>();
        foreach (var arg in Environment.GetCommandLineArgs()[1..])
        {
            if (arg is "/uninstall" or "/repair" or "/modify") action = Enum.Parse<LaunchAction>(arg[1..], true);
            else rest.Add(arg);
        }
        var engine = new Engine(application);
        engine.Create(action, string.Join(" ", rest));
        var thread = new Thread(() =>
        {
            try { application.RunApplication(); }
            catch (Exception ex) { engine.Log(LogLevel.Error, ex.ToString()); }
        });
        thread.TrySetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
    }
}
