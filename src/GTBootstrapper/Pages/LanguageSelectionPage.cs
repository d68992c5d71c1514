/*
 * Offers the view model's languages in a drop-down whose selection is bound to Language, so a pick
 * retranslates every bound string.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GTBootstrapper.Pages;

public class LanguageSelectionPage : BootstrapperPage
{
    public LanguageSelectionPage(GTBootstrapperViewModel viewModel) : base(viewModel)
    {
        var languages = new ComboBox { ItemsSource = viewModel.Languages };
        languages.SetBinding(Selector.SelectedItemProperty, nameof(viewModel.Language));
        Show(Text("page_language"), languages);
    }
}
