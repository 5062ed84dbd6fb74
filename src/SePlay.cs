/*
 * Drama command: plays the sound effect named in argument 1 from the drama sound bank and
 * finishes at once.
 */
namespace DramaCommandCommon {
    public class SePlay : DramaCommandBase {

        string se_name = "";

        public override void OnCommandPars(
            DramaController owner , string[] cmd_data,int need_length = 0){
                base.OnCommandPars(owner,cmd_data,2);
                this.se_name = cmd_data[1];
        }

        public override bool Action(float delta){
            SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE( eSeq.drama_se.ToString() , this.se_name );
            return true;
        }
    }
}
