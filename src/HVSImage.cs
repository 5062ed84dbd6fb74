/*
 * Pulses the brightness of a UI element by looping a UIHsvModifier value from its maximum down to
 * its minimum and back, pausing between swings. Start prepares the modifier and begins the loop
 * when _always_luminus is set; StartLuminus does nothing before Start or while a loop exists, and
 * ResetLuminus restarts only a running loop.
 */
using UnityEngine;
using Coffee.UIEffects;
using DG.Tweening;


#pragma warning disable 414
#pragma warning disable 168
#pragma warning disable 193

public class HVSImage : MonoBehaviour 
{
	
	private UIHsvModifier _hsvModifer;
	
	[SerializeField]
	private float _max_value = 0.2f;

	[SerializeField]
	private float _min_value = -0.2f;


	[SerializeField]
	private float _interval_time = 0.5f;
	
	[SerializeField]
	private float _tween_time = 2.0f;
	
	[SerializeField]
	private bool _always_luminus = false;//常に明るさを変える
	
	[SerializeField]
	[Custom.Disable]
	private Sequence _luminus_seq = null;

	void Start () 
	{
		_hsvModifer = this.GetComponent <UIHsvModifier>();
		
		_hsvModifer.targetColor = Color.white;
		_hsvModifer.range = 1f;
		_hsvModifer.value = 0f;
		
		if(_always_luminus)
		{
			StartLuminus();
		}
	}
	
	void Update () 
	{

	}

	public  void StartLuminus()
	{
		if(_hsvModifer == null)
		{
			return;
		}
		
		if(_luminus_seq != null)
		{
			return;
		}

		Sequence seq = DOTween.Sequence();
		
		// The value jumps to the maximum first; with the defaults each cycle goes 0.2 to -0.2 over
		// 2 s, waits 0.5 s, returns over 2 s and waits 0.5 s, 5 s in all.
		_hsvModifer.value = this._max_value;
		
		seq.Append(
			DOTween.To(()=> _hsvModifer.value,
						val => _hsvModifer.value = val,
						this._min_value,
						this._tween_time)
		);
		
		seq.AppendInterval(this._interval_time);
		
		
		seq.Append(
			DOTween.To(()=> _hsvModifer.value,
			           val => _hsvModifer.value = val,
			           this._max_value,
						this._tween_time)
		);
		
		seq.AppendInterval(this._interval_time);
		seq.SetLoops( -1 );


		this._luminus_seq = seq;

	}
	
	public void ResetLuminus()
	{
		if(_luminus_seq != null && _luminus_seq.IsActive())
		{
			StopLuminus();
			
			StartLuminus();
		}
	}


	public void StopLuminus()
	{
		if(_luminus_seq != null && _luminus_seq.IsActive())
		{
			_luminus_seq.Kill();
			_luminus_seq = null;
		}
	
	}
	
	
	public void OnDestroy()
	{
		StopLuminus();
	}
	
}
