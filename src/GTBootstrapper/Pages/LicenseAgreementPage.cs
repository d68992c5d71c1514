/*
 * Shows a read-only rich-text license with an acceptance checkbox bound to the EulaAccepted engine
 * variable. Next holds until the box is checked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace GTBootstrapper.Pages;

public class LicenseAgreementPage : BootstrapperPage
{
    public LicenseAgreementPage(GTBootstrapperViewModel viewModel) : base(viewModel)
    {
        var license = new RichTextBox { IsReadOnly = true, Height = 260 };
        var accept = new CheckBox();
        accept.SetBinding(ContentProperty, "[page_license_accept]");
        accept.SetBinding(ToggleButton.IsCheckedProperty, nameof(viewModel.EulaAccepted));
        Show(license, accept);
        // Loaded on showing, in the language chosen before.
        Loaded += (_, _) =>
        {
            // LanguageLicenseFileUris must be set before loading and hold an entry for the current
            // language, or the lookup throws. The text is replaced on every load.
            using var rtf = Application.GetResourceStream(LanguageLicenseFileUris[ViewModel.Language]).Stream;
            new TextRange(license.Document.ContentStart, license.Document.ContentEnd).Load(rtf, DataFormats.Rtf);
        };
    }

    public Dictionary<string, Uri> LanguageLicenseFileUris { get; set; }

    public override bool CanGoNext() => ViewModel.EulaAccepted;
}
