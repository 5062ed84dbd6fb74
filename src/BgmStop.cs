/*
 * Drama command: fades the background music out over the seconds in argument 1 (1 s when it is
 * missing or not a number) and finishes at once.
 */
namespace DramaCommandCommon {
    public class BgmStop : DramaCommandBase {

        float fade_time = 1f;

        public override void OnCommandPars(
            DramaController owner , string[] cmd_data,int need_length = 0){
                base.OnCommandPars(owner,cmd_data,1);
                if( cmd_data.Length < 2 || !float.TryParse( cmd_data[1] , out this.fade_time ) ) {
                    this.fade_time = 1f;
                }
        }

        public override bool Action(float delta){
            SingletonMonoBehaviour<SoundMgr>.Instance.StopBGM( this.fade_time );
            return true;
        }
    }
}
