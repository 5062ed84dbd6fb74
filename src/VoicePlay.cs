/*
 * Drama command: plays the voice cue in argument 2 of the character whose id is argument 1 and
 * finishes at once.
 */
namespace DramaCommandCommon {
    public class VoicePlay : DramaCommandBase {

        int chara_id = 0;
        string cue_name = "";

        public override void OnCommandPars(
            DramaController owner , string[] cmd_data,int need_length = 0){
                base.OnCommandPars(owner,cmd_data,3);
                int.TryParse( cmd_data[1] , out this.chara_id );
                this.cue_name = cmd_data[2];
        }

        public override bool Action(float delta){
            SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoiceCore( 0 , GameDefine.GetSoundBankVoiceChara( this.chara_id ) , this.cue_name , 0 );
            return true;
        }
    }
}
