/*
 * Name command: reads a side and a name from the script line and passes them to the owner on the
 * first Action poll, finishing at once.
 */
using UnityEngine;
using DG.Tweening;

public class DramaCommandName : DramaCommandBase
{
	private string dest_side;
	private string dest_name;

	public override void OnCommandPars( DramaController owner, string[] cmd_data, int need_length = 0 )
	{
		base.OnCommandPars(owner, cmd_data, 0);
		this.dest_side = cmd_data[1];
		this.dest_name = cmd_data[2];
	}

	public override bool Action(float delta)
	{
		this.owner.CommandSetName(this.dest_side, this.dest_name);
		return true;
	}

}
