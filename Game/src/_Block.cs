/*
 * Holds a block id with optional data and works out which id is shown.
 */
using System.Collections.Generic;
using PlayerIOClient;
public class _Block {
	public ushort bid;
	public List<object> data=new List<object>();
	public _Block(ushort id,List<object> dat)
	{
		data=dat;
		bid=id;
	}
	public _Block(ushort id)
	{
		bid=id;
	}
	/// <summary>
	/// Hidden cells show 15. Collected coins (16) show 0. Block 34 shows its world data[0] id
	/// unless the player is in god mode.
	/// </summary>
	public ushort visibleid(HandleWorld hw,int index)
	{
		int id=bid;
		if(!hw.visibility[index])
		{id=15;}
		else	if(bid==16&&hw.collectedcoins[index]) //player already collected that coin .. invisible
				{
					id=0;
				}
					else if(bid==34&&!hw.phys.isgod)
					{
						id=(int)hw.world[index].data[0];
					}
		return (ushort)id;
	}
}
