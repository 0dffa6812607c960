/*
 * Orders benchmark names for sorting by the column chosen in Benchmarker.sortBy. Names compare as
 * strings in ascending order; the numeric columns compare their values so that larger values come
 * first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class CompareBenchmarks : IComparer {
	public virtual int Compare(object a, object b) {
		string order1 = System.Convert.ToString(a);
		string order2 = System.Convert.ToString(b);
		
		if(Benchmarker.sortBy == Benchmark.Name)
			return order1.CompareTo(order2);
		
		double first = 0;
		double second = 0;
		switch(Benchmarker.sortBy) {
		case Benchmark.Total:
			first = Benchmarker.totals[order1];
			second = Benchmarker.totals[order2];
			break;
		case Benchmark.Average:
			first = Benchmarker.avgs[order1];
			second = Benchmarker.avgs[order2];
			break;
		case Benchmark.Count:
			first = Benchmarker.counts[order1];
			second = Benchmarker.counts[order2];
			break;
		case Benchmark.Percent:
			// A name with no percent entry counts as 0.
			if(Benchmarker.pcts.ContainsKey(order1)) first = Benchmarker.pcts[order1]; else first = 0;
			if(Benchmarker.pcts.ContainsKey(order2)) second = Benchmarker.pcts[order2]; else second = 0;
			break;
		default: break;
		}
		
		// Inverted results put the largest value first.
		if(first < second) return 1; else if(first > second) return -1; else return 0;
	}
}
