/*
 * Lets the user edit the install folder, bound directly to the InstallFolder engine variable.
 */
using System.Windows.Controls;

namespace GTBootstrapper.Pages;

public class TargetDirectoryPage : BootstrapperPage
{
    public TargetDirectoryPage(GTBootstrapperViewModel viewModel) : base(viewModel)
    {
        var folder = new TextBox();
        folder.SetBinding(TextBox.TextProperty, nameof(viewModel.InstallFolder));
        Show(Text("page_target"), folder);
    }
}
