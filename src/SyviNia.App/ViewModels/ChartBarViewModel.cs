using System;
using System.Collections.Generic;
using System.Linq;

namespace SyviNia.App.ViewModels;

/// <summary>One bar of a bar chart.</summary>
/// <param name="Label">Bar's label.</param>
/// <param name="Value">Raw total.</param>
/// <param name="HeightFraction">Height as a fraction of the chart's tallest bar.</param>
/// <param name="Tooltip">Tooltip text for the bar.</param>
public sealed record ChartBarViewModel(string Label, decimal Value, double HeightFraction, string Tooltip)
{
	/// <summary>Bar height for a plot of the given height, never below 2.</summary>
	public double HeightFor(double plotHeight) => Math.Max(2, HeightFraction * plotHeight);

	/// <summary>Scales raw totals against the largest absolute one of them.</summary>
	public static IReadOnlyList<ChartBarViewModel> Scale(
		IEnumerable<(string Label, decimal Value, string Tooltip)> points)
	{
		List<(string Label, decimal Value, string Tooltip)> materialized = points.ToList();
		// Max throws on an empty sequence, so empty input gets 0 instead.
		decimal tallest = materialized.Count == 0 ? 0 : materialized.Max(point => Math.Abs(point.Value));
		return materialized
			.Select(point => new ChartBarViewModel(
				point.Label,
				point.Value,
				tallest == 0 ? 0 : (double)(Math.Abs(point.Value) / tallest),
				point.Tooltip))
			.ToList();
	}
}
