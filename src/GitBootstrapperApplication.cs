/*
 * A WiX managed bootstrapper application that reads an existing install from the registry, applies
 * command-line overrides as engine variables, and supplies the installer window and page lists.
 * Main hands a new instance to ManagedBootstrapperApplication.Run. OnCreate runs before any UI and
 * quits at once for any action other than Install. It sets InstallFolder, CreateShares,
 * CreateService, FOUNDINSTALL and, for silent runs, the EULA variable and the Silent flag that the
 * base class reads. OnPlanPackageBegin, hooked in OnCreate, sets the cache type of each package as
 * the engine plans it.
 */
using System;
using System.Collections.Generic;
using GTBootstrapper;
using WixToolset.BootstrapperApplicationApi;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.Windows;
using GTBootstrapper.Pages;
using System.Collections.ObjectModel;
using System.Linq;
using System.Globalization;
using System.Threading;

namespace GitManagedBA;

internal class GitBootstrapperApplication : GTBootstrapperApplication
{
    /// <summary>
    /// Starts false and becomes true only in OnCreate, when an install command line contains
    /// "silent=true".
    /// </summary>
    private bool _silent;
    protected override bool Silent => _silent;

    protected override Window CreateWindow(GTBootstrapperViewModel viewModel)
    {
        var window = base.CreateWindow(viewModel);
        // Merging CustomPages.xaml into the window's resources lets the window resolve the
        // resources that file defines. The pack URI points into the GitManagedBA assembly.
        window.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/GitManagedBA;component/CustomPages.xaml") });
        ((GTBootstrapperViewModel)window.DataContext).Icon = new BitmapImage(new Uri("pack://application:,,,/GitManagedBA;component/gts_metro_icon_window_grey.ico"));
        // The window is returned already hidden.
        window.Hide();
        return window;
    }
    /// <summary>
    /// Both languages define the same twelve keys, so a page that looks up any of them finds it in
    /// either "en" or "de".
    /// </summary>
    protected override Dictionary<string, Dictionary<string, string>> MoreTranslations()
    {
        var translations = new Dictionary<string, Dictionary<string, string>>();

        var key = "en";
        var value = new Dictionary<string, string>();
        value["page_service_selection"] = "Please select your option:";
        value["page_service_type"] = "Register GENIUS TOOLS starter service";
        value["page_service_title"] = "GT Starter Service";
        value["page_service_question"] = "Would you like to set up GENIUS TOOLS Starter service for file synchronization?";
        value["page_share_selection"] = "Please select your options";
        value["page_share_type"] = "Create network shares";
        value["page_share_type_one"] = "Network Shares";
        value["page_share_type_two"] = "Create network shares CADDEPOT / GTSTARTER";
        value["page_share_ask"] = "Would you like to create the shared network folders CADDEPOT and GTStarter? If these net shares already exist, they will be deleted before being created.";
        value["page_share_title"] = "Network Shares";
        value["page_share_net"] = "Netshares:";
        value["page_share_box"] = "Create network shares CADDEPOT / GTSTARTER";
        translations[key] = value;

        key = "de";
        value = new Dictionary<string, string>();
        value["page_service_selection"] = "Bitte treffen Sie eine Auswahl:";
        value["page_service_type"] = "GENIUS TOOLS Starter Service registrieren";
        value["page_service_title"] = "GT Starter Service";
        value["page_service_question"] = "Soll GENIUS TOOLS Starter Service für die Dateisynchronisation registriert werden?";
        value["page_share_ask"] = "Sollen die Freigaben CADDEPOT und GTSTARTER erstellt werden? Falls die Freigaben bereits existieren, werden diese vorher gelöscht.";
        value["page_share_type_one"] = "Freigaben:";
        value["page_share_type_two"] = "Freigaben CADDEPOT / GTSTARTER erstellen.";
        value["page_share_selection"] = "Bitte treffen Sie eine Auswahl";
        value["page_share_type"] = "";
        value["page_share_title"] = "Netzwerkfreigaben";
        value["page_share_net"] = "Freigaben:";
        value["page_share_box"] = "Freigaben CADDEPOT / GTSTARTER erstellen.";
        translations[key] = value;

        return translations;
    }

    protected override void OnCreate(CreateEventArgs args)
    {
        base.OnCreate(args);
        // Subscribed here so the handler is attached before the engine starts planning packages.
        PlanPackageBegin += OnPlanPackageBegin;

        if (args.Command.Action != LaunchAction.Install)
        {
            // Environment.Exit ends the process right after telling the engine to quit, so nothing
            // below runs for a non-install action.
            engine.Quit(0);
            Environment.Exit(0);
        }
        try
        {
            // The key may be null. A using declaration accepts null, and the registry lookups
            // below then fall back to their defaults.
            using var key = GetHKLMKey(@"SOFTWARE\GALRORA\GENIUS TOOLS Starter", engine);
            var installDir = key?.GetValue("InstallDir")?.ToString() ?? @"C:\GTSTARTER";

            // Contains is only a first check. The loop keeps just a token that begins with the
            // prefix. Example: installDir="C:\Program Files\X" is one token and yields C:\Program
            // Files\X.
            if (args.Command.CommandLine.Contains("installDir="))
            {
                // A quoted value, spaces and all, is one token.
                var strings = System.Text.RegularExpressions.Regex.Matches(args.Command.CommandLine, "(?:\"[^\"]*\"|[^ ])+").Select(m => m.Value);
                foreach (var s in strings)
                {
                    if (s.StartsWith("installDir="))
                    {
                        // Takes everything after "installDir=", without quotes. The first matching
                        // token wins.
                        installDir = s.Substring("installDir=".Length).Trim('"');
                        break;
                    }
                }
            }

            // Passing false stores the path as a plain string, not a formatted one.
            engine.SetVariableString("InstallFolder", installDir, false);
            if (args.Command.CommandLine.Contains("createShares="))
            {
                // The line is split on single spaces. Example: createShares=1 sets CreateShares to
                // 1. A value that is not a number, such as createShares=yes, makes Convert.ToInt32
                // throw. The catch below then skips every later step.
                var strings = args.Command.CommandLine.Split(' ');
                foreach (var s in strings)
                {
                    if (s.StartsWith("createShares="))
                    {
                        engine.SetVariableNumeric("CreateShares", Convert.ToInt32(s.Substring("createShares=".Length)));
                        break;
                    }
                }
            }
            else if (key is not null)
            {
                engine.SetVariableNumeric("CreateShares", 0);
            }

            if (args.Command.CommandLine.Contains("createService="))
            {
                var strings = args.Command.CommandLine.Split(' ');
                foreach (string s in strings)
                {
                    if (s.StartsWith("createService="))
                    {
                        // This uses the same splitting as createShares, and a value that is not a
                        // number has the same effect.
                        engine.SetVariableNumeric("CreateService", Convert.ToInt32(s.Substring("createService=".Length)));
                        break;
                    }
                }
            }

            // The value is copied from the registry key, or "0" when the key or the value is
            // missing.
            engine.SetVariableString("FOUNDINSTALL", key?.GetValue("FOUNDINSTALL")?.ToString() ?? "0", false);

            if (args.Command.Action == LaunchAction.Install && args.Command.CommandLine.Contains("silent=true"))
            {
                _silent = true;
                // A silent install never shows the license page, so the acceptance variable is set
                // to 1 up front.
                engine.SetVariableNumeric("EulaAcceptCheckbox", 1);
            }
        }
        catch (Exception ex)
        {
            // Any failure is only logged. OnCreate still returns normally, and the variables set
            // before the failure stay set.
            engine.Log(LogLevel.Error, ex.ToString());
        }
    }

    public override ObservableCollection<BootstrapperPage> CreateInstallPages(GTBootstrapperViewModel viewModel)
    {
        var lang = CultureInfo.CurrentCulture.Name;
        // The UI culture is rebuilt from the current culture's name, so page resources follow the
        // system locale.
        Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
        return new ObservableCollection<BootstrapperPage>(
            new BootstrapperPage[]
            {
                new LanguageSelectionPage(viewModel),
                new LicenseAgreementPage(viewModel)
                {
                    LanguageLicenseFileUris = new Dictionary<string, Uri>()
                    {
                        { "en", new Uri("pack://application:,,,/GitManagedBA;component/Licenses/License_en.rtf", UriKind.Absolute) },
                        { "de", new Uri("pack://application:,,,/GitManagedBA;component/Licenses/License_de.rtf", UriKind.Absolute) },
                    }
                },
                new TargetDirectoryPage(viewModel),
                new StartInstallationPage(viewModel),
                    new FinishPage(viewModel),
            }.Select((page, i) =>
            {
                // Step numbers are 1-based and follow the array order: language 1, license 2,
                // target directory 3, start 4, finish 5.
                page.StepNumber = $"{i + 1}";
                return page;
            }));
    }
    public override ObservableCollection<BootstrapperPage> CreateUninstallPages(GTBootstrapperViewModel viewModel)
    {
        return new ObservableCollection<BootstrapperPage>(
            new BootstrapperPage[]
            {
                new StartInstallationPage(viewModel),
                    new FinishPage(viewModel),
            }.Select((page, i) =>
            {
                // The uninstall flow numbers the start page 1 and the finish page 2.
                page.StepNumber = $"{i + 1}";
                return page;
            }));
    }

    public static int Main(string[] args)
    {
        ManagedBootstrapperApplication.Run(new GitBootstrapperApplication());
        // Main returns 0 no matter how the run went.
        return 0;
    }

    /// <summary>
    /// Tries the 64-bit registry view first, then the 32-bit view. It returns null when neither
    /// view has the path or when opening throws; a thrown error is logged. The caller owns the
    /// returned key and must dispose it.
    /// </summary>
    static RegistryKey GetHKLMKey(string registryPath, IEngine engine)
    {
        try
        {
            var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,RegistryView.Registry64).OpenSubKey(registryPath);
            if (key is not null)
            {
                return key;
            }
            return RegistryKey
                .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey(registryPath);
        }
        catch (Exception ex)
        {
            engine.Log(LogLevel.Error, ex.ToString());
        }
        return null;
    }
    static RegistryKey GetHKLMKey32(string registryPath)
    {
        return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(registryPath);
    }
    private void OnPlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
    {
        // Every package planned gets the Remove cache type.
        e.CacheType = BOOTSTRAPPER_CACHE_TYPE.Remove;
    }
}
