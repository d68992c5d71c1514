/*
 * Tests GitBootstrapperApplication against the in-memory Engine. They check that command-line
 * options become engine variables, that strings resolve in both languages, and that planning
 * changes each package's cache type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

namespace GitManagedBA.Tests;

public class GitBootstrapperApplicationTests
{
    /// <summary>
    /// Only OnCreate runs, with an Install action, and Run is never called, so no window or WPF
    /// application is made.
    /// </summary>
    private static (GitBootstrapperApplication, Engine) Create(string commandLine, params string[] packageIds)
    {
        var application = new GitBootstrapperApplication();
        var engine = new Engine(application, packageIds);
        engine.Create(LaunchAction.Install, commandLine);
        return (application, engine);
    }

    [Fact]
    public void InstallOptionsBecomeVariables()
    {
        var (_, engine) = Create(@"installDir=D:\GT createShares=1 createService=1 silent=true");

        Assert.Equal(@"D:\GT", engine.GetVariableString("InstallFolder"));
        Assert.Equal(1, engine.GetVariableNumeric("CreateShares"));
        Assert.Equal(1, engine.GetVariableNumeric("CreateService"));
        // FOUNDINSTALL is read as a string, so it is compared with the text "0".
        Assert.Equal("0", engine.GetVariableString("FOUNDINSTALL"));
        Assert.Equal(1, engine.GetVariableNumeric("EulaAcceptCheckbox"));

        (_, engine) = Create(@"installDir=""D:\My GT"" silent=true");
        Assert.Equal(@"D:\My GT", engine.GetVariableString("InstallFolder"));
    }

    [Fact]
    public void WithoutOptionsTheDefaultFolderIsSetAndTheLicenseIsNotAccepted()
    {
        var (_, engine) = Create("");

        Assert.Equal(@"C:\GTSTARTER", engine.GetVariableString("InstallFolder"));
        Assert.False(engine.ContainsVariable("CreateShares"));
        Assert.False(engine.ContainsVariable("EulaAcceptCheckbox"));
    }

    [Fact]
    public void NonNumericOptionIsLoggedAndLaterOptionsAreSkipped()
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Console.Out is swapped to catch Engine's console writes and restored in finally, so
        // later tests write to the real console again.
        Console.SetOut(output);
        try
        {
            var (_, engine) = Create("createShares=yes createService=1 silent=true");

            // Engine.Log prints "level: message", so this match means the exception text was
            // logged at Error level rather than escaping Create.
            Assert.Contains("Error: System.FormatException", output.ToString());
            Assert.False(engine.ContainsVariable("CreateService"));
            Assert.False(engine.ContainsVariable("FOUNDINSTALL"));
            Assert.False(engine.ContainsVariable("EulaAcceptCheckbox"));
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void ViewModelFindsWizardAndMoreTranslationsStringsInBothLanguages()
    {
        var (application, _) = Create("");
        var viewModel = application.CreateViewModel();

        // page_share_title is not in the built-in tables, so both languages must get it from
        // MoreTranslations.
        viewModel.Language = "de";
        Assert.Equal("Netzwerkfreigaben", viewModel["page_share_title"]);
        Assert.Equal("Weiter", viewModel["next"]);
        viewModel.Language = "en";
        Assert.Equal("Network Shares", viewModel["page_share_title"]);
        Assert.Equal("Next", viewModel["next"]);
    }

    [Fact]
    public void PlanSetsEveryPackageToCacheTypeRemove()
    {
        var (application, engine) = Create("", "first", "second");
        var cacheTypes = new List<BOOTSTRAPPER_CACHE_TYPE>();
        // Handlers run in subscription order, so this one, added after Create, sees any cache type
        // the application's own handler set.
        application.PlanPackageBegin += (_, e) => cacheTypes.Add(e.CacheType);

        engine.Plan(LaunchAction.Install);

        // Each package starts at Keep, so Remove for both shows that every package was changed.
        Assert.Equal(new[] { BOOTSTRAPPER_CACHE_TYPE.Remove, BOOTSTRAPPER_CACHE_TYPE.Remove }, cacheTypes);
    }
}
