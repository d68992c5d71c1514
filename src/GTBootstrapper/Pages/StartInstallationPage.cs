namespace GTBootstrapper.Pages;

public class StartInstallationPage : BootstrapperPage
{
    public StartInstallationPage(GTBootstrapperViewModel viewModel) : base(viewModel) => Show(Text("page_start"));

    /// <summary>Starts the install and holds until apply completes and the wizard moves to the last page.</summary>
    public override bool CanGoNext()
    {
        ViewModel.Install();
        return false;
    }
}
