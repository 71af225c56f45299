using CommunityToolkit.Mvvm.ComponentModel;
using SyviNia.Core.Abstractions;

namespace SyviNia.App.ViewModels;

/// <summary>
/// Base for the content pages the app switches between. A page loads whatever it shows when it is
/// navigated to (<see cref="OnNavigatedTo"/>) rather than in its constructor.
/// </summary>
public abstract partial class PageViewModelBase : ViewModelBase
{
    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>The heading shown above the page.</summary>
    public abstract string Title { get; }

    /// <summary>Optional supporting copy under the heading. Pages with nothing to say leave it <c>null</c>.</summary>
    public virtual string? Subtitle => null;

    /// <summary>Called when the page is shown. Pages with nothing to load leave it empty.</summary>
    public virtual void OnNavigatedTo()
    {
    }

    /// <summary>
    /// Resets and runs the page's load. Swallows a failure into <see cref="ErrorMessage"/> rather than
    /// faulting the awaited task, so a label noting that a page did not load is the failure mode, not a crash dialog.
    /// </summary>
    protected async Task RunGuardedAsync(Func<Task> action, string whatFailed)
    {
        try
        {
            // Cleared first so a retry that succeeds no longer shows the earlier failure.
            ErrorMessage = null;
            await action();
        }
        catch (Exception ex)
        {
            // Log is NullAppLog until a page is given one, so until then a failure is seen only
            // through ErrorMessage.
            Log.Error(GetType().Name, whatFailed, ex);
            // Every exception is caught, cancellation included. The text is whatFailed followed by
            // the exception's message, so whatFailed reads best as a full sentence, e.g. "Invoices
            // did not load." and then the cause.
            ErrorMessage = $"{whatFailed} {ex.Message}";
        }
    }

    /// <summary>Where this page's guarded failures go.</summary>
    public IAppLog Log { get; set; } = NullAppLog.Instance;
}

/// <summary>A log that discards everything; the default until a page is given the app log.</summary>
public sealed class NullAppLog : IAppLog
{
    /// <summary>The one such sink there needs to be.</summary>
    public static readonly NullAppLog Instance = new();

    private NullAppLog()
    {
    }

    public void Write(LogLevel level, string area, string message, Exception? exception = null)
    {
    }
}
