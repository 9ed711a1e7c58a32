/*
 * Lets the player drag a block icon from a list onto the block bar or a block slot. A press over
 * an image under "Content" starts the drag, and the icon follows the cursor while held. Release
 * raycasts the UI to place the id. The static dragging flag also turns building off during a drag.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Dragger : MonoBehaviour
{
	public RawImage thisrimg;
	/// <summary>
	/// Id of the dragged block, read from the source image's z scale.
	/// </summary>
	ushort blockid;
	public PlayerBuild bld;
	void Awake()
	{
		thisrimg = GetComponent<RawImage>();
		dragging=false;

	}

	void Update()
	{
		if (!Input.GetMouseButton(0))
		{
			if (dragging)
			{
				PointerEventData p = new PointerEventData(EventSystem.current);
				List<RaycastResult> hits = new List<RaycastResult>();
				p.position = Input.mousePosition;
				EventSystem.current.RaycastAll(p, hits);
				bool isSlot=false;
				foreach(RaycastResult rr in hits)
				{
					
					if(rr.gameObject.name.StartsWith("Image")&&rr.gameObject.transform.parent.name=="Panel")
					{
						// The name after the five-letter "Image" prefix is the bar index, so
						// "Image3" sets entry 3.
						bld.blockbar[int.Parse(rr.gameObject.name.Remove(0,5))]=blockid;
					}
					else if(rr.gameObject.name=="BlockSlot")
					{
						isSlot=true;
						if(bld.solidBlocks.Contains(blockid))
						{
							// Puts the id in the slot's z scale, matching how list images carry
							// it.
							rr.gameObject.GetComponent<RectTransform>().localScale=new Vector3(1,1,blockid);
							RawImage img=rr.gameObject.GetComponent<RawImage>();
							img.texture=thisrimg.texture;
							img.color=thisrimg.color;
						}
					}
				}
				// Releasing away from every slot selects the dragged block for use.
				if(!isSlot)
				{
					bld.blockuse=blockid;
				}
				dragging=false;
			}
		}
		else 
		{
			if(!dragging)
			if(Input.GetMouseButtonDown(0))
			{
			PointerEventData p= new PointerEventData(EventSystem.current);
			List<RaycastResult> hits = new List<RaycastResult>();
			p.position = new Vector2(Input.mousePosition.x,Input.mousePosition.y);
			EventSystem.current.RaycastAll(p, hits);
			foreach(RaycastResult rr in hits)
			{
					if(rr.gameObject.name.StartsWith("Image")&&rr.gameObject.transform.parent.name=="Content")
					{
						blockid=(ushort)rr.gameObject.transform.GetComponent<RectTransform>().localScale.z;
						dragging=true;
						RawImage img=rr.gameObject.transform.GetChild(0).GetComponent<RawImage>();
						thisrimg.texture=img.texture;
						thisrimg.color=img.color;
					}
			}
			}
		}
			
		RectTransform rt=GetComponent<RectTransform>();
		thisrimg.enabled=dragging;
		if(dragging)
		{
			Vector2 pos=Input.mousePosition;
			// Converts pixels to parent units: for example, x 960 on a 1920-wide screen with an
			// 800-wide parent gives 400.
			pos.x*=transform.parent.GetComponent<RectTransform>().sizeDelta.x/Screen.width;
			pos.y*=transform.parent.GetComponent<RectTransform>().sizeDelta.y/Screen.height;
			rt.anchoredPosition =pos;
			
		}
	bld.build=!dragging;
	}
	public static bool dragging=false;
}
