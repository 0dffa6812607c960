/// <summary>
/// The profiler's columns, in the order Benchmarker draws its rows.
/// </summary>
public enum Benchmark
{
	Name,
	Percent,
	Average,
	Count,
	Total
}
