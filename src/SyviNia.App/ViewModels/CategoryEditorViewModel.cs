using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels;

/// <summary>
/// Adds or edits a category: its name, whether it's income or expense, and the
/// Schedule C line it belongs on.
/// </summary>
public sealed partial class CategoryEditorViewModel : ObservableObject
{
	private readonly Category? _editing;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(CanSave))]
	public partial string Name { get; set; } = string.Empty;

	/// <summary>
	/// Index 1 is the Expense row of TypeOption.All, so reordering that list changes the default
	/// type.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsExpense))]
	public partial TypeOption Type { get; set; } = TypeOption.All[1];   // Expense

	/// <summary>
	/// Index 0 is always None, because ScheduleCLineOption.All puts it before the expense lines.
	/// </summary>
	[ObservableProperty]
	public partial ScheduleCLineOption ScheduleCLine { get; set; } = ScheduleCLineOption.All[0];   // None

	/// <summary>
	/// Starts blank for a new category, or from <paramref name="editing"/> when one is given.
	/// </summary>
	public CategoryEditorViewModel(Category? editing = null)
	{
		_editing = editing;
		if (editing is not null)
		{
			Name = editing.Name;
			// First throws if no option matches the stored value, so every stored type and line
			// must have a row here.
			Type = TypeOption.All.First(option => option.Type == editing.Type);
			ScheduleCLine = ScheduleCLineOption.All.First(option => option.Line == editing.ScheduleCLine);
		}
	}

	public IReadOnlyList<TypeOption> Types => TypeOption.All;

	public IReadOnlyList<ScheduleCLineOption> ScheduleCLines => ScheduleCLineOption.All;

	public bool IsEditing => _editing is not null;

	/// <summary>Gates the Schedule C picker.</summary>
	public bool IsExpense => Type.Type == SyviNia.Core.Models.EntryType.Expense;

	/// <summary>Disables the Income/Expense toggle for a <see cref="Category.IsSystemDefault">
	/// system default</see> category.
	/// </summary>
	public bool CanChangeType => _editing is null || !_editing.IsSystemDefault;

	public string HeaderText => IsEditing ? $"Edit {_editing!.Name}" : "New category";

	public string SaveLabel => IsEditing ? "Save changes" : "Add category";

	public bool CanSave => !string.IsNullOrWhiteSpace(Name);

	/// <summary>Raised with the updated category record when the user saves.</summary>
	public event EventHandler<Category>? Saved;

	public event EventHandler? Cancelled;

	[RelayCommand]
	private void Save()
	{
		// Blank or whitespace-only names are never saved.
		if (!CanSave)
		{
			return;
		}

		// When editing, the passed-in category is changed in place and raised as-is. A new one
		// gets a placeholder name that the next line replaces.
		Category category = _editing ?? new Category { Name = string.Empty };
		category.Name = Name.Trim();
		// Both rows in TypeOption.All carry a type. A null one would save as Expense.
		category.Type = Type.Type ?? SyviNia.Core.Models.EntryType.Expense;
		// The picker keeps its last choice when the type is toggled, so income categories are
		// forced back to None here.
		category.ScheduleCLine = category.Type == SyviNia.Core.Models.EntryType.Expense
			? ScheduleCLine.Line
			: SyviNia.Core.Models.ScheduleCLine.None;
		Saved?.Invoke(this, category);
	}

	[RelayCommand]
	private void Cancel() => Cancelled?.Invoke(this, EventArgs.Empty);

	/// <summary>A selectable Income/Expense row.</summary>
	public sealed record TypeOption(string Label, SyviNia.Core.Models.EntryType? Type)
	{
		public static IReadOnlyList<TypeOption> All { get; } =
		[
			new("Income", SyviNia.Core.Models.EntryType.Income),
			new("Expense", SyviNia.Core.Models.EntryType.Expense)
		];

		public override string ToString() => Label;
	}
}

/// <summary>A selectable Schedule C line row.</summary>
public sealed record ScheduleCLineOption(ScheduleCLine Line)
{
	/// <summary>Every line: none first, then the expense lines in their order.</summary>
	public static IReadOnlyList<ScheduleCLineOption> All { get; } = new List<ScheduleCLineOption>
	{
		new(ScheduleCLine.None)
	}.Concat(ScheduleCLines.ExpenseLines.Select(line => new ScheduleCLineOption(line))).ToList();

	public string Label => ScheduleCLines.Describe(Line);

	public override string ToString() => Label;
}
