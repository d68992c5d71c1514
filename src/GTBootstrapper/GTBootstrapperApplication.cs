/*
 * Runs the setup wizard. It first runs detection, then builds a view model, a window and the page
 * list for the launch action, and starts WPF's message loop. Planning ends by starting Apply. When
 * Apply completes, the wizard jumps to the last page and records the status, which is passed to
 * engine.Quit once the loop ends. Subclasses supply the pages, extra strings and whether the run
 * is silent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GTBootstrapper.Pages;
using WixToolset.BootstrapperApplicationApi;

namespace GTBootstrapper;

public abstract class GTBootstrapperApplication : BootstrapperApplication
{
    private LaunchAction _action;

    protected virtual bool Silent => false;

    protected override void OnCreate(CreateEventArgs args)
    {
        base.OnCreate(args);
        // The launch action is kept here because it later picks the page list and is what Install
        // plans.
        _action = args.Command.Action;
    }

    /// <summary>
    /// Entries returned here are merged into the built-in tables, and a key given here overrides
    /// the built-in one.
    /// </summary>
    protected virtual Dictionary<string, Dictionary<string, string>> MoreTranslations() => new();

    public abstract ObservableCollection<BootstrapperPage> CreateInstallPages(GTBootstrapperViewModel viewModel);
    public abstract ObservableCollection<BootstrapperPage> CreateUninstallPages(GTBootstrapperViewModel viewModel);

    internal GTBootstrapperViewModel CreateViewModel() => new(engine, _action, MoreTranslations());

    protected virtual Window CreateWindow(GTBootstrapperViewModel viewModel)
    {
        var page = new ContentControl();
        page.SetBinding(ContentControl.ContentProperty, nameof(viewModel.CurrentPage));
        var next = new Button { HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(8) };
        // These bindings resolve against the window's DataContext, the view model. "[next]" and
        // "[title]" go through its indexer, so they follow Language.
        next.SetBinding(ContentControl.ContentProperty, "[next]");
        next.Click += (_, _) => viewModel.Next();
        var panel = new DockPanel();
        DockPanel.SetDock(next, Dock.Bottom);
        panel.Children.Add(next);
        panel.Children.Add(page);
        var window = new Window { DataContext = viewModel, Content = panel, Width = 520, Height = 420 };
        window.SetBinding(Window.TitleProperty, "[title]");
        window.SetBinding(Window.IconProperty, nameof(viewModel.Icon));
        return window;
    }

    protected override void Run()
    {
        engine.Detect();
        // The pack URIs of the window and the pages need WPF's Application to exist first.
        var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        var viewModel = CreateViewModel();
        var window = CreateWindow(viewModel);
        // Any action other than Install, such as Uninstall, Repair or Modify, gets the uninstall
        // pages.
        viewModel.Pages = _action == LaunchAction.Install ? CreateInstallPages(viewModel) : CreateUninstallPages(viewModel);
        // This throws if a subclass returns an empty page list.
        viewModel.CurrentPage = viewModel.Pages[0];
        var culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // A UI language of fr falls back to en, while de is kept because it has a table.
        viewModel.Language = viewModel.Languages.Contains(culture) ? culture : "en";

        PlanComplete += (_, _) => engine.Apply(IntPtr.Zero);
        // The completion is handed to the WPF dispatcher, so it runs only once app.Run is pumping,
        // and then on the UI thread.
        ApplyComplete += (_, e) => app.Dispatcher.BeginInvoke(() =>
        {
            viewModel.ApplyStatus = e.Status;
            viewModel.CurrentPage = viewModel.Pages[^1];
            if (Silent) window.Close();
        });
        viewModel.Finished += (_, _) => window.Close();
        window.Closed += (_, _) => app.Shutdown();

        if (Silent)
        {
            // Presses Next until a page holds, which is the start page waiting for the apply.
            for (BootstrapperPage page = null; page != viewModel.CurrentPage;)
            {
                page = viewModel.CurrentPage;
                viewModel.Next();
            }
        }
        else
        {
            window.Show();
        }
        app.Run();
        // ApplyStatus is still 0 if Apply never completed, for instance when the window was closed
        // first.
        engine.Quit(viewModel.ApplyStatus);
    }
}
