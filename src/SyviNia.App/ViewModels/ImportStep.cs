namespace SyviNia.App.ViewModels;

/// <summary>Where the bank-statement import stands.</summary>
public enum ImportStep
{
    ChooseFile,
    ChooseColumns,
    Preview,
}
