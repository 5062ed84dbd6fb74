/*
 * Weighted random selection and array shuffling driven by a MersenneTwister the caller passes in,
 * so results follow that generator's seed.
 */
using UnityEngine;
using System.Collections.Generic;
using PseudoRandom;

/// <summary>
/// 任意のレア度(確率)を作る
/// </summary>
public class RandomPick{
	/// <summary>
	/// 指定のレア度(確率)に当たり値でindexを返却する
	/// </summary>
	/// <param name="src_rate_array">rate数値の配列</param>
	/// <param name="random">seed値のRandom.</param>
	public static int Pick( int[] src_rate_array , MersenneTwister random ){
		//各登場確率を配列に内部保存
		List<PickData> rate_array = new List<PickData>();

		int i = 0;
		// Weights of zero or below are dropped, and each kept entry remembers its original index.
		for(i = 0 ; i < src_rate_array.Length ; i++ ){
			//0以下確率は認めない
			if( src_rate_array[i] > 0 ){
				rate_array.Add( new PickData( i ,src_rate_array[i] ));
			}
		}

		// Sorted ascending by weight, so smaller buckets are walked first.
		rate_array.Sort ( delegate(PickData a, PickData b) {
			return a.src_value - b.src_value;
		} );

		//登場確率を合計
		int all_value = 0;
		// The total is summed over the source array's positive weights, the same as the kept entries.
		for (int k=0; k < src_rate_array.Length; k++) {
			all_value += src_rate_array[k] > 0 ? src_rate_array[k] : 0;
		}

		//int[all_value] の乱数を生成
		int r = Mathf.FloorToInt( (float)random.genrand_real1() * all_value );
		int ret = 0;
		//乱数が0に対して等確率で存在
		if( rate_array.Count > 0 ){
			ret = rate_array[ Mathf.Min( Mathf.FloorToInt( (float)random.genrand_real1() * rate_array.Count ), rate_array.Count - 1 ) ].src_index;
		}

		// Example: weights {5,0,3} keep [(2,3),(0,5)] with total 8; r = 4 is not below 3, so r
		// becomes 1, which is below 5, giving index 0.
		for( i = 0 ; i < rate_array.Count ; i++ ){
			if( r < rate_array[i].src_value ){
				ret = rate_array[i].src_index;
				break;
			}
			r -= rate_array[i].src_value;
		}

		return ret;
	}

	public class PickData{
		public int src_index;
		public int src_value;

		public PickData ( int idx , int val ){
			src_index = idx;
			src_value = val;
        }
	}

	/// <summary>
	/// 配列をシャッフル
	/// </summary>
	/// <param name="a">List Item.</param>
	/// <param name="mt">random Object.</param>
    public static void Shuffle(ref int[] a ,MersenneTwister mt)
    {
        for(int i = a.Length - 1; i > 0; i--) {
            // Fisher-Yates from the end: j falls in 0..i, and each position swaps with itself or
            // an earlier one.
            int j = mt.genrand_N( int.MaxValue ) % (i + 1);
            int t = a[i]; a[i] = a[j]; a[j] = t;
        }
    }
}
