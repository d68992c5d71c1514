/*
 * Shows the success or failure text according to ApplyStatus, chosen each time the page loads.
 */
namespace GTBootstrapper.Pages;

public class FinishPage : BootstrapperPage
{
    public FinishPage(GTBootstrapperViewModel viewModel) : base(viewModel) =>
        Loaded += (_, _) => Show(Text(ViewModel.ApplyStatus == 0 ? "page_finish" : "page_failed"));
}
