/*
 * Base for the wizard pages. Each page uses the shared view model as its DataContext and builds
 * its content as a padded vertical stack of elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace GTBootstrapper.Pages;

public abstract class BootstrapperPage : UserControl
{
    protected BootstrapperPage(GTBootstrapperViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = viewModel;
    }

    public string StepNumber { get; set; }
    protected GTBootstrapperViewModel ViewModel { get; }

    /// <summary>Asked by Next; the page holds while it answers false.</summary>
    public virtual bool CanGoNext() => true;

    protected static TextBlock Text(string key)
    {
        var text = new TextBlock();
        // The text is bound through the view model's indexer, so it changes when Language does.
        text.SetBinding(TextBlock.TextProperty, $"[{key}]");
        return text;
    }

    protected void Show(params UIElement[] elements)
    {
        var panel = new StackPanel { Margin = new Thickness(8) };
        foreach (var element in elements)
        {
            panel.Children.Add(element);
        }
        Content = panel;
    }
}
