/*
 * Wraps one Spine character drawn either as a SkeletonGraphic on a UI canvas or as a
 * SkeletonAnimation inside an off-screen render room, which is shown here through a RawImage of
 * that room's texture. One of the two static factories builds the object and decides which backing
 * field is set, and later calls check which field is non-null and act on it. Positions are given
 * in canvas units and converted for the off-screen skeleton, where scales are also multiplied by a
 * base scale. Animation calls share one AnimationState and can use per-character loop frames to
 * split an intro from its loop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Spine.Unity;

using Spine;

public class LayoutSpine : MonoBehaviour {
	/// <summary>
	/// SetScale multiplies by this for off-screen skeletons, so a scale of 1 there gives 0.17.
	/// </summary>
	private const float SKELTON_ANIME_BASE_SCALE = 0.17f;
	private bool is_oneshot;
	private TrackEntry oneshot_trackentry;

	/// <summary>
	/// Maps a side code to a canvas position at height -980: L and R sit at ±540, OL and OR at
	/// ±1400. Any other code, null included, gives (0, 0).
	/// </summary>
	public static Vector2 GetSidePos( string p ) {
		int offset = -980;
		Vector2 pos = Vector2.zero;
		if ( p == "L" ) {
				pos = new Vector2(-540, offset );
		}
		else if ( p == "R" ) {
				pos = new Vector2( 540, offset );
		}
		else if ( p == "OL" ) {
			pos = new Vector2( -1400, offset );
		}
		else if ( p == "OR" ) {
			pos = new Vector2( 1400, offset );
		}

		return pos;
	}

	public string NowAnimeName{ get { return now_anime_name; } }

	public CanvasGroup cGroup{ get{ return _canvasgroup; } }
	private CanvasGroup _canvasgroup = null;
	public SkeletonGraphic SkelGraph { get { return _skele_grap; } }
	private SkeletonGraphic _skele_grap = null;
	[SerializeField][Custom.Disable]
	private SkeletonAnimation _skel_anime = null;
	public SkeletonAnimation SkelAnime{ get{ return _skel_anime; } }
	[SerializeField]
	private RawImage _rawImg;
	[SerializeField]
	private int _roomID = -1;
	private string now_anime_name = "";

	public RawImage RawImg{ get{ return _rawImg; } }

	/// <summary>
	/// Returns the existing RectTransform or adds one, so the result is never null.
	/// </summary>
	public RectTransform rectTransform { 
		get { 
			RectTransform obj = gameObject.GetComponent<RectTransform>();
			if ( obj == null ) {
				obj = gameObject.AddComponent<RectTransform>();
			}
			return obj; 
		} 
	}
	
	/// <summary>
	/// Prefers the UI graphic's state over the off-screen one. With neither set it logs the object
	/// name and returns null, so the animation methods below need a factory to have run first.
	/// </summary>
	public AnimationState _animeState { 
		get { 
			if ( _skele_grap != null ) {
				return _skele_grap.AnimationState;
			}
			else if ( _skel_anime != null ) {
				return _skel_anime.AnimationState;
			}
			Debug.Log("<color=red>スパインインスタンスがありません:</color>" + gameObject.name );
			return null;
		} 
	}

	private List<SkeletonAnimation> _skelAnimeList;
	private SpineDataMgr.SpineData _sdmgr_spdata = null;

	public SpineDataMgr.SpineData spineData{
		get{ return _sdmgr_spdata; }
	}

	public string charaName{
		get{ return spineData.file_name; }
	}
	/// <summary>
	/// Only an off-screen skeleton is handed back, to the room it was made in. Clearing the field
	/// makes a second call do nothing.
	/// </summary>
	public void DestroySelf() {
		if ( _skel_anime != null ) {
			OffScreenSpineMgr.Instance.DestroyAnime( _roomID, _skel_anime );
			_skel_anime = null;
		}
	}

	void SetupComponent() {
		if ( _canvasgroup == null ) {
			_canvasgroup = this.gameObject.AddComponent<CanvasGroup>();
		}
	}

	/// <summary>
	/// _roomID stays -1 and _skel_anime stays null, so every off-screen branch is skipped for this
	/// object.
	/// </summary>
	public static LayoutSpine CreateSkeletonGraphic( string name, Transform parent, SpineDataMgr.SpineData spineData, string starting_anime=null ) {
		var obj = SkeletonGraphic.NewSkeletonGraphicGameObject( spineData.skeleton_data, parent, SpineDataMgr.Instance.GetSpineUIMaterial(SpineDataMgr.MaterialType.Default) );
		obj.name = name;
		
		LayoutSpine paren = obj.gameObject.AddComponent<LayoutSpine>();
		paren.SetupComponent();
		paren._skele_grap = obj;
		paren._sdmgr_spdata = spineData;

		return paren;
	}

	/// <summary>
	/// The RawImage shows the whole room at native size, while the manager places the skeleton
	/// inside that room. _roomID must be set before AddSkeltonAnime runs.
	/// </summary>
	public static LayoutSpine CreateSkeltonAnime( int room_id, string obj_name, Transform parent, SpineDataMgr.SpineData spineData ) {
		GameObject go = new GameObject( obj_name );
		go.transform.SetParent( parent, false );
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;

		LayoutSpine paren = go.AddComponent<LayoutSpine>();
		paren.SetupComponent();
		paren._roomID = room_id;

		paren._rawImg = go.AddComponent<RawImage>();
		paren._rawImg.texture = OffScreenSpineMgr.Instance.GetRoomRenderTex( room_id );
		paren._rawImg.SetNativeSize();
		
		paren.AddSkeltonAnime( obj_name + "_" + spineData.file_name, spineData );

		
		return paren;
	}
	
	void AddSkeltonAnime( string name, SpineDataMgr.SpineData spineData ) {
		_sdmgr_spdata = spineData;

		SkeletonAnimation anime 
			= OffScreenSpineMgr.Instance.SetSkeltonAnime( _roomID, spineData.skeleton_data );

		anime.gameObject.name = name;
		anime.transform.localScale = new Vector3( SKELTON_ANIME_BASE_SCALE, SKELTON_ANIME_BASE_SCALE, SKELTON_ANIME_BASE_SCALE );
		
		_skel_anime = anime;
	}
	/// <summary>
	/// x is scaled by 0.0016851852 and y by 0.001989584. For example, GetSidePos("L") (-540, -980) becomes about (-0.91, -1.95),
	/// with z unchanged.
	/// </summary>
	Vector3 CanvasPos2WorldPos( Vector3 src ) {
		//URP_Editorシーン/wk/Scenesの変換
		float y = src.y * 0.001989584f;

		float x = src.x * 0.0016851852f;

		Vector3 dest =  new Vector3( x, y, src.z ); 
		return dest;
	}

	/// <summary>
	/// Off-screen, the skeleton moves inside its room while the RawImage stays put. On canvas, this
	/// object's own transform moves.
	/// </summary>
	public void SetPos( Vector3 p ) {
		if ( _skel_anime != null ) {
			_skel_anime.transform.localPosition = CanvasPos2WorldPos( p );
		}
		if ( _skele_grap != null ) {
			this.transform.localPosition = p;
		}
	}

	public void SetAnchordPos( Vector2 p ) {
		if ( _skele_grap != null ) {
			_skele_grap.rectTransform.anchoredPosition = p; 
		}
	}
	/// <summary>
	/// Uses the same conversion as SetPos. oncomplete is invoked without a null check when each
	/// tween ends, so it must not be null.
	/// </summary>
	public void LocalMove( Vector3 dest, float time, System.Action oncomplete ) {
		if ( _skel_anime != null ) {
			_skel_anime.transform.DOLocalMove( CanvasPos2WorldPos( dest ), time ).OnComplete( 
				delegate() {
					oncomplete();
				} 
			);
		}
		if ( _skele_grap != null ) {
			this.transform.DOLocalMove( dest, time ).OnComplete( 
				delegate() {
					oncomplete();
				} 
			);
		}
	}

	/// <summary>
	/// Off-screen the factors are relative to the base scale, so SetScale(2, 2) gives 0.34. On
	/// canvas they are used as given.
	/// </summary>
	public void SetScale( float sx, float sy, float sz = 1 ) {
		if ( _skel_anime != null ) {
			sx = SKELTON_ANIME_BASE_SCALE * sx;
			sy = SKELTON_ANIME_BASE_SCALE * sy;
			_skel_anime.transform.localScale = new Vector3( sx, sy, SKELTON_ANIME_BASE_SCALE*sz );
		}
		if ( _skele_grap != null ) {
			this.transform.localScale = new Vector3( sx, sy, sz );
		}
	}
	
	/// <summary>
	/// With no data, or with a loop start equal to the SPINE_ANIME_LOOP_FRAME marker, the clip
	/// plays plainly. Otherwise the intro plays once and is cut at the loop start. A looping copy
	/// is then queued that starts there and ends at the loop end, unless that end is the marker. In
	/// this case the loop flag is ignored, and frames become seconds by dividing by SPINE_FRAME.
	/// </summary>
	public void SetAnimation( string anime, bool loop = true ) {
		string aname = "";

		aname = anime;

		now_anime_name = string.Copy( aname );

		SpineCharaData.AnimeData anime_data = SpineDataMgr.Instance.GetCharaAnimeData( charaName, anime );
		if ( anime_data == null || anime_data.loop_start_frame == SpineDataMgr.SPINE_ANIME_LOOP_FRAME ) {
			_animeState.SetAnimation( 0, aname, loop );
		}
		else {
			var track = _animeState.SetAnimation( 0, aname, false );
			track.AnimationEnd = anime_data.loop_start_frame/SpineDataMgr.SPINE_FRAME;
			var loopTrack = _animeState.AddAnimation( 0, aname, true, 0 );
			loopTrack.AnimationStart = anime_data.loop_start_frame/SpineDataMgr.SPINE_FRAME;
			if ( anime_data.loop_end_frame != SpineDataMgr.SPINE_ANIME_LOOP_FRAME ) {
				loopTrack.AnimationEnd = anime_data.loop_end_frame/SpineDataMgr.SPINE_FRAME;
			}
		}
	}

	public TrackEntry StdSetAnimation( string aname, bool loop, int track=0 ) {

		return _animeState.SetAnimation( track, aname, loop );
	}
	public void StdAddAnimation( string aname, bool loop ) {
		_animeState.AddAnimation( 0, aname, loop, 0 );

	}
	/// <summary>
	/// With frame data, the effect mixes in over 0.2 s, is cut at the loop start unless that is -1,
	/// and is followed by wait_anime looping, which becomes NowAnimeName. Without data nothing is
	/// queued and the name is left as it was.
	/// </summary>
	public void SetGameEffectAnime( string anime, string wait_anime ) {
		string aname = "";

		aname = anime;
		SpineCharaData.AnimeData anime_data = SpineDataMgr.Instance.GetCharaAnimeData( charaName, anime );
		if ( anime_data == null ) {
			_animeState.SetAnimation( 0, aname, false );
		}
		else {
			var track = _animeState.SetAnimation( 0, aname, false );
			track.MixDuration = 0.2f;
			if ( anime_data.loop_start_frame != SpineDataMgr.SPINE_ANIME_LOOP_FRAME ) {
				track.AnimationEnd = anime_data.loop_start_frame/SpineDataMgr.SPINE_FRAME;
			}
			_animeState.AddAnimation( 0, wait_anime, true, 0 );
			now_anime_name = string.Copy( wait_anime );
		}
	}

	/// <summary>
	/// An unknown clip calls the delegate with null and returns null, so callers must handle both.
	/// Otherwise a frozen graphic is unfrozen, and the clip restarts from time 0 with the given
	/// mix.
	/// </summary>
	public TrackEntry OneShowtAnimation( string anime_name, float mixtime = 0.0f, AnimationState.TrackEntryDelegate _compDelegate = null) {

		// ロードされていない場合の例外処理
		if ( !_animeState.SucFindAnimation( anime_name ) ) {
			if (_compDelegate != null) {
				_compDelegate(null);
			}
			return null;
		}
		
		if( SkelGraph != null) {
			SkelGraph.freeze = false;
		}

		var track = _animeState.SetAnimation( 0, anime_name, false );
		track.AnimationStart = 0;
		track.MixDuration = mixtime;
		
		if (_compDelegate != null) {
			track.Complete += _compDelegate;
		}
		
		return track;
	}

	public void ResetAnime() {
		_animeState.SetEmptyAnimation( 0, 0 );
	}

	/// <summary>
	/// Unlike ResetAnime, this queues the clear after the current entry instead of cutting it.
	/// </summary>
	public void AddResetAnime() {
		_animeState.AddEmptyAnimation( 0, 0, 0 );
	}

	/// <summary>
	/// Update(0) applies frame 0 without advancing time, so the pose shows before the next frame.
	/// Only the graphic can be frozen, and an unknown name changes nothing.
	/// </summary>
	public void SetAnimeFirstFrame( string anime_name, bool freeze = false ) {

		if ( _animeState.SucFindAnimation( anime_name ) ) {
			_animeState.SetAnimation( 0, anime_name, false );
			if( SkelGraph != null) {
				SkelGraph.Update(0);
				SkelGraph.freeze = freeze;
			}
			if( _skel_anime != null) {
				_skel_anime.Update(0);
			}
		}
	}

	public void SetFreeze( bool f ) {
		if( SkelGraph != null) {
			SkelGraph.freeze = f;
		}
	}

	public void SetSkin( string skin_name ) {
		
		if( _skele_grap != null) {
			_skele_grap.Skeleton.SetSkin( skin_name );
		}
		if( _skel_anime != null) {
			_skel_anime.Skeleton.SetSkin( skin_name );
		}
	}

	/// <summary>
	/// Off-screen only: slots go back to the setup pose, and the current animation is then
	/// reapplied so the new skin's attachments show at once.
	/// </summary>
	public void InitSkin() {
		if( _skel_anime != null) {
			_skel_anime.Skeleton.SetSlotsToSetupPose();
			_skel_anime.AnimationState.Apply( _skel_anime.Skeleton );
		}
	}

	public void BugTest() {
		InitSkin();
	}

	/// <summary>
	/// Disables the component rather than the GameObject, so the object and its transform stay.
	/// </summary>
	public void SetVisible( bool b ) {
		if( _skele_grap != null) {
			_skele_grap.enabled = b;
		}
		if( _skel_anime != null) {
			_skel_anime.enabled = b;
		}
	}

	/// <summary>
	/// Off-screen only. False negates the current x scale, so two calls with false restore it, and
	/// true writes the scale back unchanged.
	/// </summary>
	public void SetFilipX( bool is_front ) {
		if( _skel_anime != null) {
			Vector3 scale = _skel_anime.transform.localScale;
			if ( !is_front ) {
				scale.x = scale.x * -1;
			}
			_skel_anime.transform.localScale = scale;
		}
	}
	
}
