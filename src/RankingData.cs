/*
 * Packs score, play time and max combo into one 64-bit value, and splits that value back apart. It
 * also turns ranking records into display rows and derives a sortable rank score. CalcDetailScore
 * builds the packed value and MiscDetail decodes it. DispRankData reads the value from a record's
 * optional_data string and exposes it as capped values plus a formatted time, which GetDispTime
 * and StrTime produce.
 */
using System;
using UnityEngine;
using static ABaaSGs;

/// <summary>
/// 総合ランキング時にはキャラクターIDを打ち込む復でこいつが美味しく使われる。
/// </summary>
public class RankingData : MonoBehaviour {

	/// <summary>
	/// ミリ秒の最大設定値 (99:59:59.999)
	/// </summary>
	public const uint MAX_TIME_MILISECOND = 3599999999;
	/// <summary>
	/// スコア値のビットシフト数
	/// </summary>
	public const int SCORE_BIT_SIZE = 24;
	/// <summary>
	/// 時間値のビットシフト数
	/// </summary>
	public const int TIME_BIT_SIZE = 32;

	/// <summary>
	/// Splits a TimeSpan into hours, minutes, seconds and milliseconds, with days folded into
	/// hours. For example, 1 day 1 h 1 min 1 s 1 ms gives {25, 1, 1, 1}.
	/// </summary>
	public static int[] GetDispTime( TimeSpan time_span )
	{
		// timeSpanの各パーツを文字列にして数値に変換
		int day = int.Parse( time_span.ToString( "dd" ) );	 //日
		int hour = int.Parse( time_span.ToString( "hh" ) ); //時
		int min = int.Parse( time_span.ToString( "mm" ) ); //分
		int sec = int.Parse( time_span.ToString( "ss" ) );  //秒
		int msec = int.Parse( time_span.ToString( "fff" ) );  //ミリ秒

		int[] ret = new int[ 4 ];
		hour += day * 24;
		ret[ 0 ] = hour;
		ret[ 1 ] = min;
		ret[ 2 ] = sec;
		ret[ 3 ] = msec;

		return ret;
	}


	[Serializable]
	public class DispRankData
	{
		public DispRankData( ResponceRankingAll_Ranking_Record src_data, uint rank )
		{
			this.SetRank( rank );
			this.name = string.Copy( src_data.name );

			MiscDetail my_mdetail;
			UInt64 misc_v;
			// misc_detail is read from optional_data when it parses as a decimal UInt64, and is
			// MiscDetail( 0 ) otherwise.
			if( UInt64.TryParse( src_data.optional_data, out misc_v ))
			{
				my_mdetail = new MiscDetail( misc_v );	
				this.misc_detail = my_mdetail;
			}
			else
			{
				this.misc_detail = new MiscDetail( 0 );
			}
		}

        /// <summary>
        /// ConvNexToDispData calls this to renumber rows after sorting.
        /// </summary>
        public void SetRank( uint r ){ rank = r; }

		public uint Rank
		{
			get { return rank; }
		}
		public string UserName
		{
			get { return GetName( name ); }
		}

		public int Score
		{
			// Caps the displayed score at 9999999, although the packed score field can hold up to
			// 16777215.
			get { return misc_detail.score > 9999999 ? 9999999 : misc_detail.score; }
		}

		public double MilliSec
		{
			get { return misc_detail.milli_second; }
		}

		public int Combo
		{
			get { return misc_detail.max_combo; }
		}

		public string StrTime
		{
			get { return misc_detail.StrTime; }
		}

        public ulong PID
		{
			get { return 0; }
		}

		public bool IsInvalid
		{
			get
			{
				return false;
			}
		}

        public override string ToString()
		{
			return string.Format( "Rank:{0} UserName:{1} Score:{2} Time:{3} Combo:{4}", Rank, UserName, Score, StrTime, Combo );
		}

		public string name;
		public uint rank;
		public MiscDetail misc_detail;

		/// <summary>
		/// A null or empty name is displayed as a fixed placeholder name.
		/// </summary>
		public static string GetName( string name_data )
		{
			if( string.IsNullOrEmpty( name_data ) )
			{
				return "John Doe";
			}

			return name_data;
		}

	}

	[Serializable]
	public class MiscDetail
	{
		public MiscDetail( UInt64 misc )
		{
			this.base_num = misc;
			score = GetScore( misc );
			milli_second = GetTotalMilliSecond( misc );
			max_combo = GetMaxCombo( misc );
		}

		public static int GetScore( UInt64 misc_val )
		{
			 // The score sits in bits 0-23; 16777215 is 2^24 - 1.
			 return (int)(( misc_val ) & 16777215);
		}

		public static double GetTotalMilliSecond( UInt64 misc_val )
		{
			// Milliseconds sit in bits 24-55. The 32-bit mask allows up to 4294967295, so
			// MAX_TIME_MILISECOND (3599999999) fits.
			return (double)(( misc_val >> SCORE_BIT_SIZE ) & 4294967295);
		}

		public static int GetMaxCombo( UInt64 misc_val )
		{
			// The combo sits in the top 8 bits, so it ranges from 0 to 255.
			return (int)(( misc_val >> 56 ) & 255);
		}

		public string StrTime
		{
			get
			{
				TimeSpan tsp = TimeSpan.FromMilliseconds( milli_second );
				int[] time = RankingData.GetDispTime( tsp );
                
				// Hours are padded to at least three digits. For example, 90061001 ms displays as
				// 025:01:01.001.
				return string.Format( "{0:000}:{1:00}:{2:00}.{3:000}", time[ 0 ], time[ 1 ], time[ 2 ], time[ 3 ] );
			}
		}

        public override string ToString()
		{
			TimeSpan tsp = TimeSpan.FromMilliseconds( milli_second );
			return string.Format( "ベース値:{0} スコア:{1} ミリ秒:{2} コンボ:{3} 表示時間:{4}", base_num, score, milli_second, max_combo,StrTime );
		}

        public ulong base_num;
		public int score;
		public double milli_second;
		public int max_combo;
	}

	public static uint CalcRankScore( int score, double total_milli_sec, int max_combo, int total_eat )
	{
		Debug.Log( string.Format( "スコア:{0} ミリ秒:{1} コンボ:{2}", score, total_milli_sec, max_combo ) );
		// Integer division drops the last digit, so a score of 123459 becomes 12345.
		int calc_score = Mathf.FloorToInt( score / 10 );

		// Times up to one second are treated as exactly one second. The divisor is therefore never
		// below 1.
		if( total_milli_sec <= 1000 )
		{
			total_milli_sec = 1000;
		}
        
        // Worked example: score 123450 over 60000 ms gives calc_score 12345 and floor(12345 / 60)
        // = 205, so the result is 12345205. Because calc_time stays within 0-999, a higher
        // calc_score always outranks any time component.
        int calc_time = 0 ;
        float time_sec = (float)(total_milli_sec / 1000) ;
        calc_time = Mathf.FloorToInt( calc_score / time_sec ) ;
        if ( calc_time > 999 )
        {
            calc_time = 999 ;
        }
        
        if ( calc_time < 0 )
        {
            calc_time = 0 ;
        }

        // 大きく増えたスコアによって前後しないよう、秒を掛けることとする。
        return (uint)( calc_score * 1000 + calc_time ) ;
	}

	/// <summary>
	/// Combines score, milliseconds and combo into the layout MiscDetail decodes. The fields stay
	/// separate only if score is below 2^24, milliseconds below 2^32 and combo below 256. For
	/// example, score 1234, 65000 ms and combo 7 encode as 1234 | 65000&lt;&lt;24 | 7&lt;&lt;56;
	/// max_eat is not used.
	/// </summary>
	public static ulong CalcDetailScore( int score, double milli_second, int max_combo, int max_eat )
	{
		Debug.Log( string.Format( "ミスク値計算 入力>スコア:{0} ミリ秒:{1} コンボ:{2}", score, milli_second, max_combo ) );

		// タイムは足りない上位ビットを０埋めしたい
		ulong t_val = (ulong)( ( milli_second ) );
		// Shifts the time past the 24 score bits so it occupies bits 24 upward.
		t_val <<= SCORE_BIT_SIZE;
		
		ulong combo_val = (ulong)(max_combo);
		combo_val <<= 56;

		return (ulong)score | t_val | combo_val;
	}

	public MiscDetail ParseMisc( UInt64 misc_val )
	{
		MiscDetail detail = new MiscDetail( misc_val );
		return detail;
	}
}
