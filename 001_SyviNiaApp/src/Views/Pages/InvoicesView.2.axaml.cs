using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace SyviNia.App.Views.Pages;

public partial class InvoicesView : UserControl
{
}
