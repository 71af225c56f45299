using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using SyviNia.App.Controls;
using SyviNia.App.ViewModels.Pages;

namespace SyviNia.App.Views.Pages;

public partial class InvoicesView : UserControl
{
}
