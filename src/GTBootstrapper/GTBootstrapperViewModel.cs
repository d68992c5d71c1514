/*
 * Holds the state that the window and pages bind to: the page list and current page, the chosen
 * language with its string tables, and engine variables exposed as properties. Strings are read
 * through the indexer for the current language. Next asks the current page whether it may advance,
 * then moves one page on or raises Finished past the last page. Install asks the engine to plan
 * the launch action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using GTBootstrapper.Pages;
using WixToolset.BootstrapperApplicationApi;

namespace GTBootstrapper;

public class GTBootstrapperViewModel : INotifyPropertyChanged
{
    private readonly IEngine _engine;
    private readonly LaunchAction _action;
    private readonly Dictionary<string, Dictionary<string, string>> _translations = new()
    {
        ["en"] = new()
        {
            ["title"] = "Setup",
            ["next"] = "Next",
            ["page_language"] = "Please choose your language:",
            ["page_license_accept"] = "I accept the license agreement",
            ["page_target"] = "Installation folder:",
            ["page_start"] = "Click Next to start.",
            ["page_finish"] = "Setup has finished.",
            ["page_failed"] = "Setup has failed.",
        },
        ["de"] = new()
        {
            ["title"] = "Installation",
            ["next"] = "Weiter",
            ["page_language"] = "Bitte wählen Sie Ihre Sprache:",
            ["page_license_accept"] = "Ich akzeptiere die Lizenzvereinbarung",
            ["page_target"] = "Installationsordner:",
            ["page_start"] = "Klicken Sie auf Weiter, um zu beginnen.",
            ["page_finish"] = "Die Installation ist abgeschlossen.",
            ["page_failed"] = "Die Installation ist fehlgeschlagen.",
        },
    };
    private ImageSource _icon;
    private BootstrapperPage _currentPage;
    private string _language = "en";

    public GTBootstrapperViewModel(IEngine engine, LaunchAction action, Dictionary<string, Dictionary<string, string>> moreTranslations)
    {
        _engine = engine;
        _action = action;
        foreach (var (language, strings) in moreTranslations)
        {
            // TryAdd keeps an existing table, so a new language starts empty while a key in a
            // known language is overwritten. For example, an en entry next=Continue replaces Next.
            _translations.TryAdd(language, new());
            foreach (var (key, value) in strings)
            {
                _translations[language][key] = value;
            }
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler Finished;

    public ImageSource Icon { get => _icon; set { _icon = value; Changed(nameof(Icon)); } }
    public ObservableCollection<BootstrapperPage> Pages { get; set; }
    public BootstrapperPage CurrentPage { get => _currentPage; set { _currentPage = value; Changed(nameof(CurrentPage)); } }
    /// <summary>
    /// ApplyStatus is set when Apply completes, and the finish page treats 0 as success.
    /// </summary>
    public int ApplyStatus { get; set; }
    /// <summary>
    /// The offered languages are exactly the table keys, so a language added only through
    /// moreTranslations is listed too.
    /// </summary>
    public IEnumerable<string> Languages => _translations.Keys;

    // A change refreshes every binding, the strings among them.
    public string Language { get => _language; set { _language = value; Changed(""); } }

    /// <summary>
    /// This throws KeyNotFoundException when the current language lacks the key. A language given
    /// only some keys does not fall back to en.
    /// </summary>
    public string this[string key] => _translations[Language][key];

    public string InstallFolder
    {
        get => _engine.GetVariableString("InstallFolder");
        // Passing false stores the folder as a literal rather than a formatted string.
        set => _engine.SetVariableString("InstallFolder", value, false);
    }

    public bool EulaAccepted
    {
        // The ContainsVariable check makes the result false when the variable was never set, so no
        // missing name is read.
        get => _engine.ContainsVariable("EulaAcceptCheckbox") && _engine.GetVariableNumeric("EulaAcceptCheckbox") != 0;
        set => _engine.SetVariableNumeric("EulaAcceptCheckbox", value ? 1 : 0);
    }

    public void Install() => _engine.Plan(_action);

    public void Next()
    {
        if (!CurrentPage.CanGoNext())
        {
            return;
        }
        // IndexOf gives -1 when CurrentPage is not in Pages, so -1 + 1 = 0 sends Next to the first
        // page.
        var index = Pages.IndexOf(CurrentPage) + 1;
        if (index < Pages.Count)
        {
            CurrentPage = Pages[index];
        }
        else
        {
            // Past the last page nothing moves, and the application closes the window on Finished.
            Finished?.Invoke(this, EventArgs.Empty);
        }
    }

    private void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
